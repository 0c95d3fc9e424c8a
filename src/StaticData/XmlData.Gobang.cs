namespace StaticData
{
    public partial class XmlData
    {
        public Config.GobangConfig gobangConfig = new Config.GobangConfig();
    }
}

namespace Config
{
    /// <summary>Gobang PK timings: the seconds a player has for one move, and for all his moves of a game.</summary>
    public class GobangConfig
    {
        public int RemainSecond;
        public int RemainRoundSecond;
    }
}
