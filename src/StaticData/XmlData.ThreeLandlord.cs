namespace StaticData
{
    public partial class XmlData
    {
        public LandlordConfig landlordConfig = new LandlordConfig();
    }

    public class LandlordConfig
    {
        /// <summary>Seconds a managed (offline) landlord seat waits before its cards are played for it.</summary>
        public int ManagedRemainSecond;
    }
}
