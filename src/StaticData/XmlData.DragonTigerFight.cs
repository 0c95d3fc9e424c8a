namespace StaticData
{
    public partial class XmlData
    {
        public DragonTigerFightConfig dragonTigerFightConfig = new DragonTigerFightConfig();
    }

    public class DragonTigerFightConfig
    {
        public int MaxPlayerCount;
        /// <summary>The gold robots are given around, by kind (0.3 to 6 times this).</summary>
        public double RobotBaseGold;
        /// <summary>The gold a player needs to keep a seat.</summary>
        public double SitDownMinGold;
        /// <summary>The gold one must offer, and hold, to be the banker.</summary>
        public double BankMinGold;
        /// <summary>The share of a winner's gain the system keeps.</summary>
        public double BackWaterPercent;
    }
}
