/*
 * Gives the column and row of a piece's second, third and fourth cells from its center cell, type
 * and rotation level, with y increasing upward. The three methods share one layout per type and
 * level, so their results together with the center form the piece. TetrisBlockGroup and the AI
 * both call all three. A type or level without a branch, such as O at any level but 0, leaves the
 * result at (-1, -1).
 */
using Protocols.Tetris;

namespace TetrisPk
{
	public class TetrisUtil
	{
		public static void GetSecondBlockPos(int _cx, int _cy, EBlockGroupType _type, int _rotateLevel, out int x2, out int y2)
		{
			// (-1, -1) marks an unsupported type or level; TetrisBlockGroup rejects such negative
			// coordinates.
			x2 = -1;
			y2 = -1;

			if (_type == EBlockGroupType.EBGT_I)
			{
				// I: level 0 is a row from cx-1 to cx+2; level 1 is a column from cy-2 to cy+1.
				if (_rotateLevel == 0)
				{
					x2 = _cx + 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x2 = _cx;
					y2 = _cy - 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_L)
			{
				// L: level 0 is a row cx-1..cx+1 with an extra cell above the left end; each
				// higher level turns it a quarter turn, so level 1 is a column cy-1..cy+1 with a
				// cell right of the top.
				if (_rotateLevel == 0)
				{
					x2 = _cx + 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x2 = _cx;
					y2 = _cy - 1;
				}
				else if (_rotateLevel == 2)
				{
					x2 = _cx - 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 3)
				{
					x2 = _cx;
					y2 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_J)
			{
				// J: level 0 is a row cx-1..cx+1 with a cell above the right end; level 1 is a
				// column with a cell right of the bottom.
				if (_rotateLevel == 0)
				{
					x2 = _cx + 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x2 = _cx;
					y2 = _cy - 1;
				}
				else if (_rotateLevel == 2)
				{
					x2 = _cx - 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 3)
				{
					x2 = _cx;
					y2 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_O)
			{
				// O: a 2x2 square with the center at its lower left; only level 0 exists.
				if (_rotateLevel == 0)
				{
					x2 = _cx;
					y2 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_Z)
			{
				// Z: level 0 has cx-1 and cx on row cy and cx and cx+1 on row cy+1; level 1 has
				// (cx, cy), (cx, cy+1), (cx+1, cy) and (cx+1, cy-1).
				if (_rotateLevel == 0)
				{
					x2 = _cx + 1;
					y2 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x2 = _cx + 1;
					y2 = _cy - 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_T)
			{
				// T: level 0 is a row cx-1..cx+1 with a cell above the center; level 2 puts that
				// cell below.
				if (_rotateLevel == 0)
				{
					x2 = _cx + 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x2 = _cx;
					y2 = _cy - 1;
				}
				else if (_rotateLevel == 2)
				{
					x2 = _cx - 1;
					y2 = _cy;
				}
				else if (_rotateLevel == 3)
				{
					x2 = _cx;
					y2 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_S)
			{
				// S: level 0 has cx and cx+1 on row cy and cx-1 and cx on row cy+1; level 1 has
				// (cx, cy-1), (cx, cy), (cx+1, cy) and (cx+1, cy+1).
				if (_rotateLevel == 0)
				{
					x2 = _cx - 1;
					y2 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x2 = _cx + 1;
					y2 = _cy + 1;
				}
			}
		}

		public static void GetThirdBlockPos(int _cx, int _cy, EBlockGroupType _type, int _rotateLevel, out int x3, out int y3)
		{
			x3 = -1;
			y3 = -1;

			if (_type == EBlockGroupType.EBGT_I)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx + 2;
					y3 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x3 = _cx;
					y3 = _cy - 2;
				}
			}
			else if (_type == EBlockGroupType.EBGT_L)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx - 1;
					y3 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x3 = _cx;
					y3 = _cy + 1;
				}
				else if (_rotateLevel == 2)
				{
					x3 = _cx + 1;
					y3 = _cy;
				}
				else if (_rotateLevel == 3)
				{
					x3 = _cx;
					y3 = _cy - 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_J)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx - 1;
					y3 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x3 = _cx;
					y3 = _cy + 1;
				}
				else if (_rotateLevel == 2)
				{
					x3 = _cx + 1;
					y3 = _cy;
				}
				else if (_rotateLevel == 3)
				{
					x3 = _cx;
					y3 = _cy - 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_O)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx + 1;
					y3 = _cy;
				}
			}
			else if (_type == EBlockGroupType.EBGT_Z)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx;
					y3 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x3 = _cx + 1;
					y3 = _cy;
				}
			}
			else if (_type == EBlockGroupType.EBGT_T)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx - 1;
					y3 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x3 = _cx;
					y3 = _cy + 1;
				}
				else if (_rotateLevel == 2)
				{
					x3 = _cx + 1;
					y3 = _cy;
				}
				else if (_rotateLevel == 3)
				{
					x3 = _cx;
					y3 = _cy - 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_S)
			{
				if (_rotateLevel == 0)
				{
					x3 = _cx;
					y3 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x3 = _cx + 1;
					y3 = _cy;
				}
			}
		}

		/// <summary>
		/// Fourth cell, which with the second and third completes the shape; for example, L at
		/// level 0 gives (cx-1, cy+1), the cell above the left end.
		/// </summary>
		public static void GetFourthBlockPos(int _cx, int _cy, EBlockGroupType _type, int _rotateLevel, out int x4, out int y4)
		{
			x4 = -1;
			y4 = -1;

			if (_type == EBlockGroupType.EBGT_I)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx - 1;
					y4 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x4 = _cx;
					y4 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_L)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx - 1;
					y4 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x4 = _cx + 1;
					y4 = _cy + 1;
				}
				else if (_rotateLevel == 2)
				{
					x4 = _cx + 1;
					y4 = _cy - 1;
				}
				else if (_rotateLevel == 3)
				{
					x4 = _cx - 1;
					y4 = _cy - 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_J)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx + 1;
					y4 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x4 = _cx + 1;
					y4 = _cy - 1;
				}
				else if (_rotateLevel == 2)
				{
					x4 = _cx - 1;
					y4 = _cy - 1;
				}
				else if (_rotateLevel == 3)
				{
					x4 = _cx - 1;
					y4 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_O)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx + 1;
					y4 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_Z)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx - 1;
					y4 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x4 = _cx;
					y4 = _cy + 1;
				}
			}
			else if (_type == EBlockGroupType.EBGT_T)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx;
					y4 = _cy + 1;
				}
				else if (_rotateLevel == 1)
				{
					x4 = _cx + 1;
					y4 = _cy;
				}
				else if (_rotateLevel == 2)
				{
					x4 = _cx;
					y4 = _cy - 1;
				}
				else if (_rotateLevel == 3)
				{
					x4 = _cx - 1;
					y4 = _cy;
				}
			}
			else if (_type == EBlockGroupType.EBGT_S)
			{
				if (_rotateLevel == 0)
				{
					x4 = _cx + 1;
					y4 = _cy;
				}
				else if (_rotateLevel == 1)
				{
					x4 = _cx;
					y4 = _cy - 1;
				}
			}
		}
	}
}
