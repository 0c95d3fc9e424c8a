namespace StaticData
{
    public partial class XmlData
    {
        public MJXueLiuConfig mjXueLiuConfig = new MJXueLiuConfig();
    }

    /// <summary>The XueLiu room's waits, in seconds.</summary>
    public class MJXueLiuConfig
    {
        /// <summary>To pick the three cards to exchange.</summary>
        public int ExchangeCardTime;
        /// <summary>To pick the void suit.</summary>
        public int DingQueTime;
        /// <summary>To hand out a card.</summary>
        public int OutCardWaitTime;
        /// <summary>To take or pass a peng, gang, eat or hu.</summary>
        public int PengGangEatWaitTime;
        /// <summary>To hand out a card once the seat has won (its hand is fixed).</summary>
        public int TingWaitTime;
    }
}
