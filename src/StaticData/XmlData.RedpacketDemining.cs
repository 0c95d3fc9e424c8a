namespace StaticData
{
    public partial class XmlData
    {
        public RedpacketDeminingConfig redpacketDeminingConfig = new RedpacketDeminingConfig();
    }

    public class RedpacketDeminingConfig
    {
        /// <summary>Share of a robber's or sender's winnings that flows back (抽水).</summary>
        public double BackWaterPercent;
        /// <summary>Share of winnings that goes into the room's award pool.</summary>
        public double JackpotBackPercent;
        /// <summary>Chance a round, 0 to 1, that the wealth god comes (彩神降临).</summary>
        public double WealthGodComePercent;
        /// <summary>Share of the award pool the wealth god gives away.</summary>
        public double JackpotAwardPercent;
    }
}
