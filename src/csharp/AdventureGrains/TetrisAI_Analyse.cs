/*
 * Picks where an AI should drop a piece. For each rotation and center column, it drops the piece
 * from row 20 onto the grid, scores the resulting board with a weighted sum of features, and
 * returns the highest-scoring placement. SearchPutPosition fills the shared putInfoList, then
 * GetBestPut scores each entry through PierreDellacherie. That method builds the post-drop grid
 * with CalcPutGrid and measures it with the Calc_ helpers. Grids are indexed [x, y] with y = 0 as
 * the floor row; the helpers read rows up to 22, so a grid must be at least 10 by 23, and line
 * clearing only ever happens on a clone.
 */
using System;
using System.Collections.Generic;
using Protocols.Tetris;

namespace TetrisPk
{
	//负责计算和给出最佳落点
	public class TetrisAI_Analyse
	{
		//计算一次落点后的每个块的全局坐标
		private GroupBlockInfo CalcPutBlockPos(GroupPutInfo putInfo, int groupType)
		{
			// Same computation as CalcBlockPos, but the center and rotation come from a placement,
			// so y is the landed row rather than the start row.
			GroupBlockInfo info = new GroupBlockInfo();

			info.cx = putInfo.cx;
			info.cy = putInfo.cy;

			EBlockGroupType t = (EBlockGroupType)groupType;

			TetrisUtil.GetSecondBlockPos(info.cx, info.cy, t, putInfo.rotateTimes, out info.x2, out info.y2);
			TetrisUtil.GetThirdBlockPos(info.cx, info.cy, t, putInfo.rotateTimes, out info.x3, out info.y3);
			TetrisUtil.GetFourthBlockPos(info.cx, info.cy, t, putInfo.rotateTimes, out info.x4, out info.y4);

			return info;
		}

		//计算方块的实际坐标
		private GroupBlockInfo CalcBlockPos(int cx, int cy, int rotateTime, int groupType)
		{
			GroupBlockInfo info = new GroupBlockInfo();

			info.cx = cx;
			info.cy = cy;
			EBlockGroupType t = (EBlockGroupType)groupType;

			TetrisUtil.GetSecondBlockPos(info.cx, info.cy, t, rotateTime, out info.x2, out info.y2);
			TetrisUtil.GetThirdBlockPos(info.cx, info.cy, t, rotateTime, out info.x3, out info.y3);
			TetrisUtil.GetFourthBlockPos(info.cx, info.cy, t, rotateTime, out info.x4, out info.y4);

			return info;
		}

		//计算落点放下后的新矩阵状态
		//与此同时，统计落点消除并的行数和块数
		private void CalcPutGrid(int[,] originGrid, GroupBlockInfo blockInfo, out int[,] newGrid, out int removeLine, out int removeBlock)
		{
			// Works on a clone so each candidate is evaluated without touching the caller's grid;
			// the four piece cells are then marked 1.
			newGrid = (int[,])originGrid.Clone();
			newGrid[blockInfo.cx, blockInfo.cy] = 1;
			newGrid[blockInfo.x2, blockInfo.y2] = 1;
			newGrid[blockInfo.x3, blockInfo.y3] = 1;
			newGrid[blockInfo.x4, blockInfo.y4] = 1;

			removeLine = 0;
			removeBlock = 0;

			// Counts full rows before any are cleared, and for each one how many of the piece's
			// own cells lie in it; a piece that completes 2 rows with 3 of its cells in them gives
			// removeLine 2 and removeBlock 3.
			for (int i = TetrisConst.Grid_Y_Min; i <= TetrisConst.Grid_Y_Max; i++)
			{
				if (IsFullLine(i, newGrid) == true)
				{
					removeLine++;

					if (blockInfo.cy == i) removeBlock++;
					if (blockInfo.y2 == i) removeBlock++;
					if (blockInfo.y3 == i) removeBlock++;
					if (blockInfo.y4 == i) removeBlock++;
				}
			}

			//更新新矩阵格子
			for (int i = TetrisConst.Grid_Y_Min; i <= TetrisConst.Grid_Y_Max; i++)
			{
				// After row i is cleared and the rows above are pulled down, a row that has not
				// been checked now sits at index i, so i-- rechecks that index; this handles
				// stacked full rows.
				if (IsFullLine(i, newGrid) == true)
				{
					RemoveLine(i, newGrid);
					DecreaseLinesAbove(i, newGrid);

					i--;
				}
			}
		}

		//基本逻辑，不需联网同步
		//填充满的行，并消除，计算出消除的行数和块数
		private bool IsFullLine(int y, int[,] Grid)
		{
			// Rows outside 0..19 are never reported full, so the rows above the visible field are
			// never cleared.
			if (y < TetrisConst.Grid_Y_Min || y > TetrisConst.Grid_Y_Max) return false;

			for (int j = 0; j < TetrisConst.Width; j++)
			{
				if (Grid[j, y] == 0) return false;
			}

			return true;
		}

		//消除行
		private void RemoveLine(int y, int[,] Grid)
		{
			if (y < TetrisConst.Grid_Y_Min || y > TetrisConst.Grid_Y_Max) return;

			for (int j = 0; j < TetrisConst.Width; j++)
			{
				if (Grid[j, y] != 0)
					Grid[j, y] = 0;
			}
		}

		//行下降一行
		private void DecreaseLine(int y, int[,] Grid)
		{
			// Copies only non-zero cells from row y into row y-1, so row y-1 must already be
			// empty, as it is after RemoveLine; empty cells in row y do not overwrite it.
			for (int j = 0; j < TetrisConst.Width; j++)
			{
				if (Grid[j, y] != 0)
				{
					Grid[j, y - 1] = Grid[j, y];
					Grid[j, y] = 0;
				}
			}
		}

		//下降y以上的所有行
		private void DecreaseLinesAbove(int y, int[,] Grid)
		{
			// Starts at the cleared row y, which is all zero and so moves nothing; each higher row
			// up to Height-1 then drops by one, shifting everything above y down one row.
			for (int i = y; i < TetrisConst.Height; i++)
				DecreaseLine(i, Grid);
		}

		//The landing height of the piece,the height at which it was placed
		private int Calc_landingHeight(GroupPutInfo putInfo)
		{
			int score = 0;

			// Uses the center cell's landed row; the piece's other cells may sit a row or two
			// above or below it.
			score = putInfo.cy;
			return score;
		}

		//Row Transitions does not count the area outside the field on either side.
		//This,along with the Column Transition value,scores holes inside overhangs,
		//and scores ridges along any surface.
		//Row Transitions signifies how jagged the wall is, horizontally
		private int Calc_rowTransitions(int[,] putGrid)
		{
			int T = 0;

			// Compares each pair of horizontally adjacent cells in rows 0..19, without counting
			// the side walls; with 0/1 cells, the row 1100011111 gives 2.
			for (int i = 0; i <= TetrisConst.Grid_Y_Max; i++)
			{
				int last = putGrid[0, i];
				for (int j = 1; j <= TetrisConst.Grid_X_Max; j++)
				{
					if (putGrid[j, i] != last)
					{
						T++;
						last = putGrid[j, i];
					}
				}
			}

			return T;
		}

		//Column Transitions counts the number of times a cell's state toggles in a column.
		//This counts the walls of holes,and intertwined terrain.
		private int Calc_colTransitions(int[,] putGrid)
		{
			int T = 0;

			for (int i = TetrisConst.Grid_X_Min; i <= TetrisConst.Grid_X_Max; i++)
			{
				// Scans each column upward from row 0 to row 19; the floor below row 0 does not
				// count as a change.
				int last = putGrid[i, 0];
				for (int j = 1; j <= TetrisConst.Grid_Y_Max; j++)
				{
					if (putGrid[i, j] != last)
					{
						T++;
						last = putGrid[i, j];
					}
				}
			}

			return T;
		}

		//Block树洞数量
		//Each empty cell in a column with their vertical view obstructed by blocks
		//Covered cells are each counted once,regardless how far the cell is covered.
		private int Calc_holes(int[,] putGrid)
		{
			int H = 0;
			int tag = 0;

			//Grid 10*23,TetrisConst.Grid_X_Max=9,TetrisConst.Grid_Y_Max=19
			for (int i = 0; i <= TetrisConst.Grid_X_Max; i++)//x,宽度
			{
				// Finds the topmost occupied row in the column; an empty column leaves tag at -1
				// and a lone top cell in row 0 leaves 0, and both skip the count.
				tag = TetrisConst.Grid_Y_Max;
				for (; tag >= 0; tag--)//y,高度
				{
					if (putGrid[i, tag] != 0)
					{
						break;
					}
				}

				if (tag > 0)
				{
					// Every empty cell below the top cell is a hole; a top cell at row 5 with rows
					// 2 and 0 empty adds 2.
					for (int j = tag - 1; j >= 0; j--)//y,高度
					{
						if (putGrid[i, j] == 0)
							H++;
					}
				}
			}

			return H;
		}

		//Column Wells tracks narrow gaps.
		//Given a well of depth d,score it as d(d+1)/2.
		//Thus,a well of depth 1 is scored as 1,depth 2 = 3,and depth 3 = 6.
		//Only the actual depth of the well is scored,
		//leftover space on another surface of wide well is not scored
		private int Calc_bordWells(int[,] putGrid)
		{
			int WellSum = 0;
			int WellLen = 0;

			//left
			for (int j = 0; j <= TetrisConst.Grid_Y_Max; j++)
			{
				// Left edge well: column 0 is empty while column 1 is filled on the same row, and
				// consecutive such rows form one well.
				if ((putGrid[0, j] == 0) && (putGrid[1, j] != 0))
				{
					WellLen++;
				}
				else
				{
					// A run ends at any non-well row; table[0] is 0, so rows outside a run add
					// nothing, and a run of 3 adds 6.
					WellSum += wellDepthTable[WellLen];//equal to (WellLen*(WellLen+1))>>1
					WellLen = 0;
				}
			}

			// Closes a run that reaches row 19, which the loop never ends by itself.
			WellSum += wellDepthTable[WellLen];
			WellLen = 0;

			//right
			for (int j = 0; j <= TetrisConst.Grid_Y_Max; j++)
			{
				// Right edge well: column 9 is empty beside a filled column 8.
				if ((putGrid[8, j] != 0) && (putGrid[9, j] == 0))
				{
					WellLen++;
				}
				else
				{
					WellSum += wellDepthTable[WellLen];//equal to (WellLen*(WellLen+1))>>1
					WellLen = 0;
				}
			}

			WellSum += wellDepthTable[WellLen];
			WellLen = 0;

			//middle
			for (int i = 1; i < TetrisConst.Grid_X_Max; i++)
			{
				for (int j = 0; j <= TetrisConst.Grid_Y_Max; j++)
				{
					// Inner columns 1..8 form a well where the cell is empty and both neighbours
					// on that row are filled.
					if ((putGrid[i, j] == 0) && (putGrid[i - 1, j] != 0) && (putGrid[i + 1, j] != 0))
					{
						WellLen++;
					}
					else
					{
						WellSum += wellDepthTable[WellLen];//equal to (WellLen*(WellLen+1))>>1
						WellLen = 0;
					}
				}

				WellSum += wellDepthTable[WellLen];
				WellLen = 0;
			}

			return WellSum;
		}

		//计算加权和的估值函数，返回算法综合评分（PierreDellacherie's algorithm）
		private int PierreDellacherie(GroupPutInfo putInfo, int groupType, int[,] grid)
		{
			int score = 0;

			//放置出方块后的新矩阵
			GroupBlockInfo blockInfo = CalcPutBlockPos(putInfo, groupType);
			int[,] newGrid;
			int _numRemove;
			int _vert_removed;
			CalcPutGrid(grid, blockInfo, out newGrid, out _numRemove, out _vert_removed);

			int _landingHeight = Calc_landingHeight(putInfo);//落点高度
			// Eroded cells are lines cleared times the piece's cells in those lines, for example 2
			// × 3 = 6.
			int _erodedPieceCellsMetric = _numRemove * _vert_removed;
			int _rowTransitions = Calc_rowTransitions(newGrid);
			int _colTransitions = Calc_colTransitions(newGrid);
			int _holes = Calc_holes(newGrid);
			int _boardWells = Calc_bordWells(newGrid);

			// Higher is better, and only eroded cells raise the score. For example, landing height
			// 2, no clears, 10 row transitions, 8 column transitions, 1 hole and wells 3 give -90
			// - 320 - 744 - 79 - 102 = -1335.
			score = -45 * _landingHeight + 34 * _erodedPieceCellsMetric - 32 * _rowTransitions - 93 * _colTransitions - 79 * _holes - 34 * _boardWells;
			return score;
		}

		//计算4种旋转状态下的方块坐标
		private void SearchPutPosition(int groupType, int[,] Grid)
		{
			// putInfoList is instance state: it is rebuilt on every call and read afterwards by
			// GetBestPut.
			putInfoList.Clear();

			EBlockGroupType t = (EBlockGroupType)groupType;

			// Number of extra rotations tried: 1 for I, Z and S, 3 for L, T and J, and 0 for O or
			// any other type.
			int rotateMax = 0;
			if (t == EBlockGroupType.EBGT_I
				|| t == EBlockGroupType.EBGT_Z
				|| t == EBlockGroupType.EBGT_S)
				rotateMax = 1;
			else if (t == EBlockGroupType.EBGT_L
				|| t == EBlockGroupType.EBGT_T
				|| t == EBlockGroupType.EBGT_J)
				rotateMax = 3;

			for (int r = 0; r <= rotateMax; r++)
			{
				int xBegin = 0;
				int xMax = 9;
				if (t == EBlockGroupType.EBGT_I)
				{
					if (r == 0)
					{
						xBegin = 1;
						xMax = 7;
					}
				}
				else if (t == EBlockGroupType.EBGT_L
					|| t == EBlockGroupType.EBGT_T
					|| t == EBlockGroupType.EBGT_J)
				{
					if (r == 0 || r == 2)
					{
						xBegin = 1;
						xMax = 8;
					}
					else if (r == 1)
					{
						xBegin = 0;
						xMax = 8;
					}
					else if (r == 3)
					{
						xBegin = 1;
						xMax = 9;
					}
				}
				else if (t == EBlockGroupType.EBGT_O)
				{
					xBegin = 0;
					xMax = 8;
				}
				else if (t == EBlockGroupType.EBGT_I
					|| t == EBlockGroupType.EBGT_Z
					|| t == EBlockGroupType.EBGT_S)
				{
					if (r == 0)
					{
						xBegin = 1;
						xMax = 8;
					}
					else if (r == 1)
					{
						xBegin = 0;
						xMax = 8;
					}
				}

				for (int i = xBegin; i <= xMax; i++)
				{
					// Each candidate starts with its center at row 20, just above the visible
					// rows, and GetPutCY drops it straight down.
					GroupBlockInfo info = CalcBlockPos(i, 20, r, groupType);

					int cy;
					bool rst = GetPutCY(info, Grid, out cy);
					if (rst)
					{
						GroupPutInfo pi = new GroupPutInfo();
						pi.cx = i;
						pi.cy = cy;
						pi.rotateTimes = r;
						putInfoList.Add(pi);
					}
				}
			}
		}

		//当前位置是否可以放置
		private bool IsPutPosition(int x, int y, int[,] grid)
		{
			// A cell rests when it is on floor row 0 or the cell directly below it is filled.
			if (y == 0) return true;
			else
			{
				if (grid[x, y - 1] != 0) return true;
				else return false;
			}
		}

		//计算落点放下的Y坐标
		private bool GetPutCY(GroupBlockInfo blockInfo, int[,] grid, out int cy)
		{
			cy = blockInfo.cy;

			// Shifts the whole piece down one row at a time and stops at the first shift where any
			// cell rests; an O piece starting at row 20 on an empty grid stops after 20 shifts
			// with cy = 0. A landing center outside rows 0..19 returns false.
			for (int i = 0; i <= blockInfo.cy; i++)
			{
				cy = blockInfo.cy - i;
				if (IsPutPosition(blockInfo.cx, cy, grid)
					|| IsPutPosition(blockInfo.x2, blockInfo.y2 - i, grid)
					|| IsPutPosition(blockInfo.x3, blockInfo.y3 - i, grid)
					|| IsPutPosition(blockInfo.x4, blockInfo.y4 - i, grid)
				)
				{
					//GameOver
					if (cy > TetrisConst.Grid_Y_Max || cy < TetrisConst.Grid_Y_Min)
						return false;

					return true;
				}
			}

			//GameOver
			return false;
		}

		//计算出最佳落点
		public GroupPutInfo GetBestPut(int groupType, int[,] grid)
		{
			// When no candidate landed inside rows 0..19, the caller gets a default GroupPutInfo
			// with rotation 0, column 0 and row 0.
			GroupPutInfo tInfo = new GroupPutInfo();

			SearchPutPosition(groupType, grid);

			if (putInfoList.Count == 0)
			{
				return tInfo;
			}

			// Strict > keeps the first of tied scores, so ties go to the lowest rotation and then
			// the leftmost column, the order SearchPutPosition adds them in.
			int maxVal = Int32.MinValue;
			for (int i = 0; i < putInfoList.Count; i++)
			{
				int sc = PierreDellacherie(putInfoList[i], groupType, grid);
				if (sc > maxVal)
				{
					tInfo = putInfoList[i];
					maxVal = sc;
				}
			}
			return tInfo;
		}

		//当前位置放置方块及其旋转信息
		public struct GroupPutInfo
		{
			/// <summary>
			/// Rotation level as used by TetrisUtil, plus the landed center cell.
			/// </summary>
			public int rotateTimes;
			public int cx;
			public int cy;
		}

		private struct GroupBlockInfo
		{
			/// <summary>
			/// Center cell plus the other three cells, in the order TetrisUtil's second, third and
			/// fourth offsets give them.
			/// </summary>
			public int cx;
			public int cy;

			public int x2;
			public int y2;

			public int x3;
			public int y3;

			public int x4;
			public int y4;
		}

		List<GroupPutInfo> putInfoList = new List<GroupPutInfo>();

		/// <summary>
		/// Triangular numbers n(n+1)/2 for n = 0..20, indexed by well depth; the 21 entries cover a
		/// run through all 20 rows.
		/// </summary>
		static private int[] wellDepthTable = new int[]{
0 ,
1 ,
3 ,
6 ,
10 ,
15 ,
21 ,
28 ,
36 ,
45 ,
55 ,
66 ,
78 ,
91 ,
105 ,
120 ,
136 ,
153 ,
171 ,
190 ,
210 };
	}
}
