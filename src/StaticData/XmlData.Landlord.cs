namespace StaticData
{
    public partial class XmlData
    {
        public LandlordConfig landlordConfig = new LandlordConfig();
    }

    /// <summary>The landlord PK's hand-out timings, in seconds.</summary>
    public class LandlordConfig
    {
        /// <summary>Time of the lord's first hand-out of a round.</summary>
        public int FirstRemainSecond;
        /// <summary>Time of a hand-out, after which the room plays for the player.</summary>
        public int RemainSecond;
        /// <summary>Time of a hand-out of a managed (offline) player.</summary>
        public int ManagedRemainSecond;
    }
}
