namespace StaticData
{
    public partial class XmlData
    {
        public LinkConfig linkConfig = new LinkConfig();
    }

    public class LinkConfig
    {
        /// <summary>Seconds a round lasts; then the one with more pairs removed wins.</summary>
        public int TotalSecond;
    }
}
