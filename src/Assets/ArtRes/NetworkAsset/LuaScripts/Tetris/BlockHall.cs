/*
 * Holds one player's Tetris board as a 10-by-23 grid of placed blocks, of which rows 0 to 19 are
 * visible. It also holds the currently falling block group, which stays outside the grid until it
 * is put down. Input handlers test a move against the grid with the CheckGroup helpers and only
 * then ask the group to move or spin; spins try per-shape kick offsets when the plain rotation
 * does not fit. Putting a group down copies its cells into BlocksGrid as new TetrisBlock objects.
 * CheckRemoveLine then clears full rows and drops everything above, while CreateTrashLine pushes
 * all rows up and adds a garbage row at the bottom.
 */
using System.Collections.Generic;
using Utility;
using Log;
using Protocols.Tetris;

namespace TetrisPk
{
	/// <summary>
	/// 记录一个人的游戏大厅信息
	/// </summary>
	public class BlockHall
	{
		private const int grid_width = 10;
		/// <summary>
		/// Row 0 is the bottom; rows 20 to 22 sit above the visible area, and any placed block
		/// there is what CheckGameOver reports.
		/// </summary>
		private const int grid_height = 23;
		private const int grid_visible_height = 20;

		/// <summary>
		/// 此参数不要直接访问，用TetrisRoom.GetGridBlock() 更方便.
		/// </summary>
		public TetrisBlock[,] BlocksGrid = new TetrisBlock[grid_width, grid_height];
		/// <summary>
		/// 当前下落中的方块组. null表示游戏尚未准备好或游戏已结束
		/// </summary>
		public TetrisBlockGroup CurrGroup = null;

		/// <summary>
		/// True only if (x, y) lies inside the 10x23 grid and holds no placed block; the falling
		/// group is not stored in BlocksGrid, so its own cells never block it.
		/// </summary>
		private bool CheckBlockMove(int x, int y)
		{
			//检查是否在边界内，不在返回
			if (x < 0 || x > grid_width-1 || y < 0 || y > grid_height-1){
				return false;
			}
			//检查目标是否有方块，返回
			if (BlocksGrid[x,y] != null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// A block may step left if the cell at X-1 on its row is in bounds and empty.
		/// </summary>
		private bool CheckBlockLeft(TetrisBlock block)
		{
			int x1 = block.X - 1;
			int y1 = block.Y;
			if(CheckBlockMove(x1, y1)) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// centerBlock is checked and then every entry of blockMap, the same cell set PutDownGroup
		/// writes; any one blocked cell vetoes the whole move.
		/// </summary>
		private bool CheckGroupLeft(TetrisBlockGroup blockGroup)
		{
			if(!CheckBlockLeft(blockGroup.centerBlock)) {
				return false;
			}

			//检查其他方块
			var itr = blockGroup.blockMap.GetEnumerator();
			while(itr.MoveNext()) {
				if(!CheckBlockLeft(itr.Current.Value)) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// A block may step right if the cell at X+1 on its row is in bounds and empty.
		/// </summary>
		private bool CheckBlockRight(TetrisBlock block)
		{
			int x1 = block.X + 1;
			int y1 = block.Y;
			if(CheckBlockMove(x1, y1)) {
				return true;
			} else {
				return false;
			}
		}

		private bool CheckGroupRight(TetrisBlockGroup blockGroup)
		{
			if(!CheckBlockRight(blockGroup.centerBlock)) {
				return false;
			}

			//检查其他方块
			var itr = blockGroup.blockMap.GetEnumerator();
			while(itr.MoveNext()) {
				if(!CheckBlockRight(itr.Current.Value)) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Down is Y-1 because row 0 is the floor.
		/// </summary>
		private bool CheckBlockDown(TetrisBlock block)
		{
			int x1 = block.X;
			int y1 = block.Y - 1;
			if(CheckBlockMove(x1, y1)) {
				return true;
			} else {
				return false;
			}
		}
		
		private bool CheckGroupDown(TetrisBlockGroup blockGroup)
		{
			if(!CheckBlockDown(blockGroup.centerBlock)) {
				return false;
			}
			
			//检查其他方块
			var itr = blockGroup.blockMap.GetEnumerator();
			while(itr.MoveNext()) {
				if(!CheckBlockDown(itr.Current.Value)) {
					return false;
				}
			}
			return true;
		}

		//旋转能否成功,校正成功则返回中心方块要校正的位置
		private bool CheckGroupSpin(TetrisBlockGroup blockGroup, out int cx, out int cy)
		{
			// cx, cy start at the current center, so a spin that fits without correction reports
			// the unchanged center.
			cx = blockGroup.centerBlock.X;
			cy = blockGroup.centerBlock.Y;
			// Returning false here makes OnPressSpin ignore the key for this type.
			if (blockGroup.Type == EBlockGroupType.ThreeDiag) {
				//田形形方块,不需要旋转
				return false;
			}
			int x1, y1, x2, y2, x3, y3;
			//follow的位置
			TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
			TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
			TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
			if(CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
				return true;
			}


			//矫正策略按组别枚举所有的可能情况
			if (blockGroup.Type == EBlockGroupType.IShape) {
				if (blockGroup.NextRotateLevel == 0) {
					//矫正方案1.向右矫正1格
					cx = blockGroup.centerBlock.X + 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
					//矫正方案2，向左矫正2格
					cx = blockGroup.centerBlock.X - 2;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					} 

				} else if (blockGroup.NextRotateLevel == 1) {
					//矫正方案1. 向上矫正1格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 1;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
					//矫正方案2. 向上矫正2格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 2;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				}
				
			} else if (blockGroup.Type == EBlockGroupType.LReverseShape) {
				// For the reverse-L, L and T shapes, level 2 kicks right, level 0 kicks left and
				// level 1 kicks up, with one option each.
				if (blockGroup.NextRotateLevel == 2) {

					//矫正方案1.向右矫正1格
					cx = blockGroup.centerBlock.X + 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					} 
				} else if (blockGroup.NextRotateLevel == 0) {
					//矫正方案1. 向左矫正1格
					cx = blockGroup.centerBlock.X - 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				} else if (blockGroup.NextRotateLevel == 1) {
					//矫正方案1. 向上矫正1格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 1;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				}
				
			} else if (blockGroup.Type == EBlockGroupType.LShape) {
				if (blockGroup.NextRotateLevel == 2) {

					//矫正方案1.向右矫正1格
					cx = blockGroup.centerBlock.X + 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					} 
				} else if (blockGroup.NextRotateLevel == 0) {
					//矫正方案1. 向左矫正1格
					cx = blockGroup.centerBlock.X - 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				} else if (blockGroup.NextRotateLevel == 1) {
					//矫正方案1. 向上矫正1格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 1;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				}

			} else if (blockGroup.Type == EBlockGroupType.SShape) {
				// SShape and ZShape get kicks only for next levels 0 and 1; any other level falls
				// through to the final false.
				if (blockGroup.NextRotateLevel == 0) {
					//矫正方案1.向右矫正1格
					cx = blockGroup.centerBlock.X + 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					} 
				} else if (blockGroup.NextRotateLevel == 1) {
					//矫正方案1. 向上矫正1格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 1;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				}

			} else if (blockGroup.Type == EBlockGroupType.TShape) {
				if (blockGroup.NextRotateLevel == 2) {
					//矫正方案1.向右矫正1格
					cx = blockGroup.centerBlock.X + 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					} 
				} else if (blockGroup.NextRotateLevel == 0) {
					//矫正方案1. 向左矫正1格
					cx = blockGroup.centerBlock.X - 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				} else if (blockGroup.NextRotateLevel == 1) {
					//矫正方案1. 向上矫正1格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 1;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				}
			}

			else if (blockGroup.Type == EBlockGroupType.ZShape) {
				if (blockGroup.NextRotateLevel == 0) {
					//矫正方案1.向右矫正1格
					cx = blockGroup.centerBlock.X + 1;
					cy = blockGroup.centerBlock.Y;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					} 
				} else if (blockGroup.NextRotateLevel == 1) {
					//矫正方案1. 向上矫正1格
					cx = blockGroup.centerBlock.X;
					cy = blockGroup.centerBlock.Y + 1;
					TetrisUtil.GetSecondBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x1, out y1);
					TetrisUtil.GetThirdBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x2, out y2);
					TetrisUtil.GetFourthBlockPos(cx, cy, blockGroup.Type, blockGroup.NextRotateLevel, out x3, out y3);
					if (CheckBlockMove(cx, cy) && CheckBlockMove(x1, y1) && CheckBlockMove(x2, y2) && CheckBlockMove(x3, y3)) {
						return true;
					}
				}
			}

			// No kick fit. cx, cy keep the last offset tried, which OnPressSpin ignores because
			// the result is false.
			return false;
		}
		
		/// <summary>
		/// 检查目标位置方块是否能放置下去，即下方有方块或者在最底部
		/// </summary>
		/// <returns><c>true</c>, if can put down, <c>false</c> otherwise.</returns>
		private bool IsPutPosition(int x, int y)
		{
			if (x< 0 || x > grid_width-1 || y < 0 || y > grid_height-1) { //边界检查
				return false;
			}
			// Row 0 is the floor, so any cell there rests.
			if (y == 0) {
				return true;
			}
			if (BlocksGrid[x, y-1] != null) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 得到最下面能放置的位置.
		/// </summary>
		public void GetGroupPutPos(TetrisBlockGroup blockGroup, out int cy)
		{
			// If no drop distance qualifies, the loop ends with top equal to centerBlock.Y,
			// leaving cy at 0.
			cy = blockGroup.centerBlock.Y;
			//从当前位置开始，只要能找到表示能放置的位置就返回，否则继续下降
			for (var top = 0; top <= blockGroup.centerBlock.Y; ++top) {
				//如果中心点满足放置条件
				cy = blockGroup.centerBlock.Y - top;
				// Candidate cells are not tested for occupancy; the first drop distance at which
				// any cell of the group sits on the floor or on a placed block is taken. Example:
				// on an empty grid with the center at Y=20 and its lowest cell at Y=19, top=19
				// puts that cell on row 0, so cy=1.
				if (IsPutPosition(blockGroup.centerBlock.X, cy)) {
					return; //能放置就退出
				}
				//否则查其他方块, 有一个满足条件都可以放置
				var itr = blockGroup.blockMap.GetEnumerator();
				while(itr.MoveNext()) {
					if (IsPutPosition(itr.Current.Value.X, itr.Current.Value.Y - top)) {
						return; //能放置就退出
					}
				}
			}
		}

		private void SetGridBlock(int x, int y)
		{
			// Writes a new TetrisBlock rather than the group's own block object, and does no
			// bounds check, so coordinates outside the grid throw.
			TetrisBlock block = new TetrisBlock();
			block.X = x;
			block.Y = y;
			BlocksGrid[x, y] = block;
		}
		
		/// <summary>
		/// 玩家按下左移键后的响应
		/// </summary>
		/// <returns><c>true</c>, if left was on pressed, <c>false</c> otherwise.</returns>
		public bool OnPressLeft()
		{
			// Each input handler returns false while no group is falling.
			if (CurrGroup == null) {
				return false;
			}
			if (CheckGroupLeft(CurrGroup)) {
				CurrGroup.MoveLeft();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 玩家按下右移键后的响应
		/// </summary>
		/// <returns><c>true</c>, if right was on pressed, <c>false</c> otherwise.</returns>
		public bool OnPressRight()
		{
			if (CurrGroup == null) {
				return false;
			}
			if (CheckGroupRight(CurrGroup)) {
				CurrGroup.MoveRight();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 玩家按下快速下移键后的响应
		/// </summary>
		/// <returns><c>true</c>, if down was on pressed, <c>false</c> otherwise.</returns>
		public bool OnPressDown()
		{
			if (CurrGroup == null) {
				return false;
			}
			// A blocked downward move only reports false; locking the group is left to
			// CheckPutDownGroup or OnPressStraight.
			if (CheckGroupDown(CurrGroup)) {
				CurrGroup.MoveDown();
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// 玩家按下旋转键后的响应
		/// </summary>
		/// <returns><c>true</c>, if spin was on pressed, <c>false</c> otherwise.</returns>
		public bool OnPressSpin()
		{
			if (CurrGroup == null) {
				return false;
			}
			int new_self_grid_x, new_self_grid_y;
			//带校正
			if (CheckGroupSpin(CurrGroup, out new_self_grid_x, out new_self_grid_y)) {
				CurrGroup.Spin(new_self_grid_x, new_self_grid_y);
				return true;
			}
			return false;
		}


		/// <summary>
		/// 玩家按下丢到底
		/// </summary>
		/// <returns><c>true</c>, if straight was on pressed, <c>false</c> otherwise.</returns>
		public bool OnPressStraight()
		{
			if (CurrGroup == null) {
				return false;
			}
			int put_y;
			// Drops straight to the resting row and locks the group in one step; returns true
			// whenever a group exists.
			GetGroupPutPos(CurrGroup, out put_y);
			PutDownGroup(put_y);
			return true;
		}
		
		/// <summary>
		/// 设置方块组放置
		/// </summary>
		public void PutDownGroup(int put_y)
		{
			if (CurrGroup == null) {
				return;
			}
			// The group is moved to put_y first, so the coordinates copied into the grid are the
			// landed ones.
			CurrGroup.PutDown(put_y);
			SetGridBlock(CurrGroup.centerBlock.X, CurrGroup.centerBlock.Y);
			// CurrGroup itself stays assigned after this.
			var itr = CurrGroup.blockMap.GetEnumerator();
			while(itr.MoveNext()) {
				SetGridBlock(itr.Current.Value.X, itr.Current.Value.Y);
			}
		}
		
		/// <summary>
		/// 当前方块组已到达下方时放下
		/// </summary>
		/// <returns><c>true</c>, if put down group was checked, <c>false</c> otherwise.</returns>
		public bool CheckPutDownGroup()
		{
			//放下当前方块组
			if (CurrGroup != null) {
				int put_y;
				//已达到下方，放下
				GetGroupPutPos(CurrGroup, out put_y);
				// The group is locked only when it already sits at its resting row; otherwise it
				// is left to keep falling.
				if (CurrGroup.centerBlock.Y == put_y) {
					PutDownGroup(put_y);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Determines whether this instance is line full the specified y.
		/// </summary>
		/// <returns><c>true</c> if this instance is line full the specified y; otherwise, <c>false</c>.</returns>
		/// <param name="y">Y.</param>
		private bool IsFullLine(int y)
		{
			// Only the 20 visible rows can count as full, so rows 20 to 22 are never cleared.
			if (y < 0 || y > grid_visible_height-1) {
				return false;
			}
			for (int x = 0; x <= grid_width-1; ++x) {
				if (BlocksGrid[x, y] == null) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// 直接移除这一行
		/// </summary>
		private void RemoveLine(int y)
		{
			if (y < 0 || y > grid_visible_height-1) {
				return;
			}
			for (int x = 0; x <= grid_width-1; ++x) {
				if (BlocksGrid[x, y] != null) {
					BlocksGrid[x, y] = null;
				} else {
					// Logged only; the row is still cleared.
					LogSys.Warn(string.Format("消除行出错.消除了未填满的行. x={0}, y={1}", x, y));
				}
			}
		}

		/// <summary>
		/// 移除这一行，并让其全部方块往下一格, 因为数据层已经修改. 需要修改方块中心值
		/// </summary>
		private void DecreaseLine(int y)
		{
			// Callers must pass y of at least 1, since row y-1 is written. Null cells in row y do
			// not clear row y-1, so that row must already be empty.
			for (int x = 0; x <= grid_width-1; ++x) {
				if (BlocksGrid[x, y] != null) {
					BlocksGrid[x, y-1] = BlocksGrid[x, y];
					BlocksGrid[x, y] = null;
					BlocksGrid[x, y-1].DecreaseLine(); //修改中心值
				}
			}
		}

		/// <summary>
		/// 从y开始将其上面(正相邻)的所有行都落下. y-1会被替换掉
		/// </summary>
		private void DecreaseLinesAbove(int y)
		{
			// Rows shift bottom-up, so each target row has already been emptied (by RemoveLine for
			// the first, by the previous shift for the rest) before the row above lands on it; row
			// 22 ends empty.
			for (int i = y; i < grid_height; ++i) DecreaseLine(i);
		}
		
		/// <summary>
		/// Reused across calls; CheckRemoveLine returns this same instance, and the next call
		/// overwrites it.
		/// </summary>
		List<int> removeLines = new List<int>();
		/// <summary>
		/// 返回移除的行号[bottom.....top]
		/// </summary>
		public List<int> CheckRemoveLine()
		{
			removeLines.Clear();
			//遍历+删行
			for (int y = 0; y <= grid_visible_height-1; ++y) {
				if (IsFullLine(y)) {
					removeLines.Add(y);
				}
			}
			for (int y = 0; y <= grid_visible_height-1; ++y) {
				if (IsFullLine(y)) {
					RemoveLine(y);
					DecreaseLinesAbove(y + 1);
					// The same index is examined again because the row above has just dropped into
					// it; in the example, old row 4 is now row 3 and is removed on the repeat.
					--y;
				}
			}
			return removeLines;
		}

		/// <summary>
		/// 是否清屏
		/// </summary>
		public bool CheckAllClear()
		{
			// Only the visible rows are checked.
			for (int y = 0; y <= grid_visible_height-1; ++y)
			{
				for (int x = 0; x <= grid_width-1; ++x) {
					if (BlocksGrid[x, y] != null) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Only placed blocks count; the falling group is not in BlocksGrid.
		/// </summary>
		public bool CheckGameOver()
		{
			//可见区域上方的行有方块即游戏结束
			for (int y = grid_visible_height; y < grid_height; ++y) {
				for (int x = 0; x < grid_width; ++x) {
					if (BlocksGrid[x, y] != null) {
						return true;
					}
				}
			}
			return false;
		}

		public void CreateBlockGroup(EBlockGroupType type, uint id)
		{
			if (CurrGroup != null) {
				// The existing group is only logged and is then replaced.
				LogSys.Warn("未放下当前方块组就创建了新的方块组. 当前方块组id={0}, type={1}, 新的方块组id={2}, type={3}", CurrGroup.Id, CurrGroup.Type, id, type);
			}
			//屏幕中间位置开始
			CurrGroup = new TetrisBlockGroup(id, type, grid_width / 2, grid_visible_height);
		}

		//创建一行垃圾方块, 内容都往上集中, 最底行创建. emptyPos表示空位置
		public void CreateTrashLine(int emptyPos)
		{
			// Scanning from the top down means row y+1 has already moved up or been dropped before
			// row y is copied into it. Cells in row 22 are discarded, and row 0 ends empty for the
			// fill below.
			for (int y = grid_height-1; y >= 0; --y) { 
				for (int x = 0; x < grid_width; ++x) {
					if (BlocksGrid[x, y] != null) {
						//最上面行直接丢弃
						if (y == grid_height-1) {
							BlocksGrid[x, y] = null;
						} else {
							//其他行顺沿下来
							BlocksGrid[x, y+1] = BlocksGrid[x, y];
							BlocksGrid[x, y] = null;
							BlocksGrid[x, y+1].IncreaseLine(); //修正中心值
						}	
					}
				}
			}

			//制造垃圾方块
			for (int x = 0; x < grid_width; ++x) { 
				// If emptyPos is outside 0 to 9, no column is skipped and the new row is
				// completely full.
				if (x == emptyPos) continue;
				SetGridBlock(x, 0);
			}
		}
	}
}
