namespace StaticData
{
    public partial class XmlData
    {
        public ChineseChessConfig chineseChessConfig = new ChineseChessConfig();
    }

    public class ChineseChessConfig
    {
        /// <summary>Seconds a player has for one move.</summary>
        public int RemainSecond;
        /// <summary>Seconds a player has for all their moves of a game.</summary>
        public int RemainRoundSecond;
    }
}
