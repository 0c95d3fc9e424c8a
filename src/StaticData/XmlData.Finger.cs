namespace StaticData
{
    public partial class XmlData
    {
        public FingerConfig fingerConfig = new FingerConfig();
    }

    /// <summary>Finger PK: the most rounds a game has (two won rounds end it sooner), and the seconds to show a hand in a round.</summary>
    public class FingerConfig
    {
        public int MaxRound;
        public int SingleSecond;
    }
}
