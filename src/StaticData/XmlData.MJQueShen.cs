namespace StaticData
{
    public partial class XmlData
    {
        public MJQueShenConfig mjQueShenConfig = new MJQueShenConfig();
    }

    /// <summary>The QueShen room's waits, in seconds.</summary>
    public class MJQueShenConfig
    {
        /// <summary>To hand out a card.</summary>
        public int OutCardWaitTime;
        /// <summary>To take or pass a peng, gang, eat, hu or ready.</summary>
        public int PengGangEatWaitTime;
        /// <summary>To hand out a card once the seat declared ready (its hand is fixed).</summary>
        public int TingWaitTime;
        /// <summary>To hand out a card for a seat left to the system (托管).</summary>
        public int ManagedOutCardWaitTime;
        /// <summary>To take or pass for a seat left to the system.</summary>
        public int ManagedPengGangEatWaitTime;
    }
}
