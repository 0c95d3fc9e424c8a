namespace StaticData
{
    public partial class XmlData
    {
        public HundredCattleConfig hundredCattleConfig = new HundredCattleConfig();
    }

    public class HundredCattleConfig
    {
        /// <summary>Players a room holds.</summary>
        public int MaxPlayerCount;
        /// <summary>Gold a seated player keeps at least, or the room stands it up.</summary>
        public double SitDownMinGold;
        /// <summary>Gold a banker keeps robbed at least.</summary>
        public double BankMinGold;
        /// <summary>Share of a round's winnings that flows back (抽水).</summary>
        public double BackWaterPercent;
    }
}
