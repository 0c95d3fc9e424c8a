/*
 * Holds one cell's column and row and steps the row by one.
 */
namespace TetrisPk
{
	public class TetrisBlock
	{
		public int X;
		public int Y;

		public void DecreaseLine() { Y--; }

		public void IncreaseLine() { Y++; }
	}
}
