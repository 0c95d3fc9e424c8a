namespace StaticData
{
    public partial class XmlData
    {
        public StarlistConfig starlistConfig = new StarlistConfig();
    }

    public class StarlistConfig
    {
        /// <summary>Seconds of a Starlist PK round; the higher score then wins.</summary>
        public int TotalSecond;
        /// <summary>The chance in percent that the stars of a player are changed (told to the clients in the room config).</summary>
        public int ChangeStarProbability;
    }
}
