/*
 * Holds one AI placement choice for a falling piece: a horizontal shift and a rotation count.
 */
namespace TetrisPk
{
    public struct TetrisAIOption
    {
        /// <summary>
        /// 
        /// ■□□
        /// 
        /// △■■
        /// </summary>
        public int deltaX;

        //旋转次数
        public int rotateTime;
    }
}
