/*
 * Models a falling piece as a center cell plus three cells keyed 2, 3 and 4. Their positions are
 * recomputed from the center, type and rotation level through TetrisUtil. The move methods shift
 * every cell by one, Spin advances the rotation level and recomputes, and PutDown sets the center
 * row and recomputes.
 */
using System.Collections.Generic;
using Protocols.Tetris;

namespace TetrisPk
{
	//方块组
	public class TetrisBlockGroup
	{
		//中心点方块
		public TetrisBlock centerBlock;

		//其他绑定方块
		public Dictionary<int, TetrisBlock> blockMap = new Dictionary<int, TetrisBlock>();

		public uint Id;

		public EBlockGroupType Type = EBlockGroupType.EBGT_None;

		//当前旋转的等级
		private int rotateLevel = 0;
		/// <summary>
		/// Highest rotation level: 1 for I, Z and S, 3 for L, J and T, and 0 for O or any other
		/// type; levels wrap to 0 after it, so an L at level 3 has NextRotateLevel 0.
		/// </summary>
		private int rotateMax = 0;

		public int NextRotateLevel
		{
			get
			{
				if (rotateLevel < rotateMax)
					return rotateLevel + 1;
				else
					return 0;
			}
		}

		public int CurrRotateLevel
		{
			get
			{
				return rotateLevel;
			}
		}

		//用groupId和type创建
		public TetrisBlockGroup(uint id, EBlockGroupType type, int cx, int cy)
		{
			Id = id;
			Type = type;
			rotateLevel = 0;

			if (Type == EBlockGroupType.EBGT_I
				|| Type == EBlockGroupType.EBGT_Z
				|| Type == EBlockGroupType.EBGT_S
			)
				rotateMax = 1;
			else if (Type == EBlockGroupType.EBGT_L
				|| Type == EBlockGroupType.EBGT_J
				|| Type == EBlockGroupType.EBGT_T
			)
				rotateMax = 3;

			centerBlock = new TetrisBlock();
			centerBlock.X = cx;
			centerBlock.Y = cy;

			// Keys 2..4 match the second, third and fourth offsets that UpdateBlockPos writes into
			// them.
			for (int i = 2; i <= 4; i++)
			{
				TetrisBlock block = new TetrisBlock();
				blockMap.Add(i, block);
			}

			UpdateBlockPos();
		}

		//计算方块组中所有节点的坐标
		public void UpdateBlockPos()
		{
			int x2, y2;
			TetrisUtil.GetSecondBlockPos(centerBlock.X, centerBlock.Y, Type, rotateLevel, out x2, out y2);
			// A cell outside columns 0..9 or below row 0, including TetrisUtil's -1 for an unknown
			// type or level, is logged and keeps its previous coordinates; there is no upper row
			// limit, so rows above 19 pass.
			if (x2 < 0 || x2 > 9 || y2 < 0)
			{
				Log.LogSys.Warn(string.Format("无法计算第二块方块的正确坐标. cx={0}, cy={1}, type={2}, rotate={3}", centerBlock.X, centerBlock.Y,
					Type, rotateLevel));
			}
			else
			{
				blockMap[2].X = x2;
				blockMap[2].Y = y2;
			}

			int x3, y3;
			TetrisUtil.GetThirdBlockPos(centerBlock.X, centerBlock.Y, Type, rotateLevel, out x3, out y3);
			if (x3 < 0 || x3 > 9 || y3 < 0)
			{
				Log.LogSys.Warn(string.Format("无法计算第三块方块的正确坐标. cx={0}, cy={1}, type={2}, rotate={3}", centerBlock.X, centerBlock.Y,
					Type, rotateLevel));
			}
			else
			{
				blockMap[3].X = x3;
				blockMap[3].Y = y3;
			}

			int x4, y4;
			TetrisUtil.GetFourthBlockPos(centerBlock.X, centerBlock.Y, Type, rotateLevel, out x4, out y4);
			if (x4 < 0 || x4 > 9 || y4 < 0)
			{
				Log.LogSys.Warn(string.Format("无法计算第四块方块的正确坐标. cx={0}, cy={1}, type={2}, rotate={3}", centerBlock.X, centerBlock.Y,
					Type, rotateLevel));
			}
			else
			{
				blockMap[4].X = x4;
				blockMap[4].Y = y4;
			}
		}

		//方块组旋转，校准中心方块的位置
		public void Spin(int cx, int cy)
		{
			if (Type == EBlockGroupType.EBGT_O) return;

			// The other cells are shifted by the same offset first, so a cell whose new position
			// UpdateBlockPos rejects still moves with the center.
			int offX = cx - centerBlock.X;
			int offY = cy - centerBlock.Y;

			if (offX != 0 || offY != 0)
			{
				centerBlock.X = cx;
				centerBlock.Y = cy;

				Dictionary<int, TetrisBlock>.Enumerator itr = blockMap.GetEnumerator();
				while (itr.MoveNext())
				{
					itr.Current.Value.X += offX;
					itr.Current.Value.Y += offY;
				}
			}

			//旋转等级加1
			if (rotateLevel < rotateMax)
				rotateLevel += 1;
			else
				rotateLevel = 0;

			UpdateBlockPos();
		}

		//方块组左移动
		public void MoveLeft()
		{
			// Moves every cell one column without checking the grid or the walls.
			centerBlock.X -= 1;

			Dictionary<int, TetrisBlock>.Enumerator itr = blockMap.GetEnumerator();
			while (itr.MoveNext())
			{
				itr.Current.Value.X -= 1;
			}
		}

		//方块组右移动
		public void MoveRight()
		{
			centerBlock.X += 1;

			Dictionary<int, TetrisBlock>.Enumerator itr = blockMap.GetEnumerator();
			while (itr.MoveNext())
			{
				itr.Current.Value.X += 1;
			}
		}

		//方块组下移动
		public void MoveDown()
		{
			centerBlock.Y -= 1;

			Dictionary<int, TetrisBlock>.Enumerator itr = blockMap.GetEnumerator();
			while (itr.MoveNext())
			{
				itr.Current.Value.Y -= 1;
			}
		}

		//方块组快速下移动
		public void PutDown(int y)
		{
			// Only the center row is set; the other cells follow through UpdateBlockPos, and the
			// column is unchanged.
			centerBlock.Y = y;
			UpdateBlockPos();
		}
	}
}
