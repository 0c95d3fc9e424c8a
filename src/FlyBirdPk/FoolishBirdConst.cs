/*
 * Shared tuning constants for the fly-bird game: gravity and jump speed, play-area edges, crash,
 * fall and burn timings, and collision ranges.
 */
using SharpDX;

namespace FlyBirdPk
{
    public class FoolishBirdConst
    {
        /// <summary>
        /// G and fallSpeed are negative while JumpVelocity is positive, so upward is +Y here.
        /// </summary>
        public const float G = -2400f;
        public const float JumpVelocity = 700f;

        /// <summary>
        /// The horizontal play area runs from -300 to 300, 600 units wide.
        /// </summary>
        public const float x_left_edge = -300f;
        public const float x_right_edge = 300f;
        public const float height_roll_fly = 350f;
        public const float rotateSpeed = 2000;
        public const float rollFlySpeed = 1000;
        public const float crashStayWallTime = 0.5f;
        public const float crashFallTime = 0.5f;
        public const float fallSpeed = -160f;
        public const float burnStayTime = 2f;

        public const float StepHeight = 48;

        public const float fire_hit_range_x = 50;
        public const float fire_hit_range_y = 53;

        /// <summary>
        /// FootStep compares absolute X and Y gaps between step and bird with these: under 108
        /// horizontally and at most 70 vertically counts as contact.
        /// </summary>
        public const float footstep_hit_range_x = 108;
        public const float footstep_hit_range_y = 70;


        public const float time_move_panel = 0.3f;
        public const float time_forzen = 5f;
        public const float snowball_speed = 1000f;
        public const float footstep_perfect_range = 1f;

        public const uint step_move_screen = 7;//第几步的时候启动背景移动
        public const uint step_hide_tip = 5;//第几步的时候关闭上下跳的提示

        public const float sky_height = 1280f;

    }
}
