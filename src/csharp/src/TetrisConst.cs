/*
 * Shared constants for the game's grid size, spawn cell and other limits.
 */
namespace TetrisPk
{
	public class TetrisConst
	{
		public const int Width = 10;
		/// <summary>
		/// Rows 20..22 sit above the visible rows 0..19, so a piece starting at row 20 with cells
		/// above its center still fits in the array.
		/// </summary>
		public const int Height = 23; // 比实际矩阵多了3格
		public const int Grid_X_Min = 0;
		public const int Grid_X_Max = 9;
		public const int Grid_Y_Min = 0;
		public const int Grid_Y_Max = 19;
		/// <summary>
		/// Equals Spawn_Y; the AI also drops its candidates from this row.
		/// </summary>
		public const int GameOver_Y = 20;

		public const float Block_Width = 52.0f;
		public const float Block_Height = 52.0f;

		public const float pos_x_begin = -322.0f;
		public const float pos_y_begin = -68.0f;

		public const int Spawn_X = 5;
		public const int Spawn_Y = 20;

		public const float time_long_press = 0.2f;
		public const float time_auto_move = 0.04f;
		public const float time_auto_put = 1.0f;
		public const float time_auto_down_max = 1.0f;
		public const float time_spin_delay_put = 0.2f;
		public const int speed_min = 1;
		public const int speed_max = 16;
		public const int speed_up_lines = 20;


		public const int difficulty_min = 1;
		public const int difficulty_max = 9;
		public const float option_spin_space = 0.1f;
	}
}
