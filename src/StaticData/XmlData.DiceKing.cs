namespace StaticData
{
    public partial class XmlData
    {
        public DiceKingConfig diceKingConfig = new DiceKingConfig();
    }

    public class DiceKingConfig
    {
        /// <summary>Players a room holds.</summary>
        public int MaxPlayerCount;
        /// <summary>Gold a seated player keeps at least, or the room stands it up.</summary>
        public double SitDownMinGold;
        /// <summary>Gold a player puts up at least to rob the bank.</summary>
        public double BankMinGold;
        /// <summary>Share of a round's winnings that flows back (抽水).</summary>
        public double BackWaterPercent;
        /// <summary>Rounds in a thousand whose dice are a triple (豹子通杀).</summary>
        public int AllKillRatio;
    }
}
