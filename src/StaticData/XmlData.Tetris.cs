namespace StaticData
{
    public partial class XmlData
    {
        /// <summary>
        /// Starts as a fresh TetrisConfig whose OnlineMaxSpeed defaults to 0.
        /// </summary>
        public TetrisConfig tetrisConfig = new TetrisConfig();
    }

    public class TetrisConfig
    {
        /// <summary>The top speed a Tetris PK room rises to (speeds run from 1 to 16).</summary>
        public int OnlineMaxSpeed;
    }
}
