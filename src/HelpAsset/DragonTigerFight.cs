namespace HelpAsset.DragonTigerFight
{
    /// <summary>
    /// The cards of DragonTigerFight: 1 to 52, four suits of each number in turn (1-4 are the aces, 49-52 the kings),
    /// so a higher card of another number is a higher number.
    /// </summary>
    public static class DragonTigerFightHelp
    {
        /// <summary>The card's number, 1 (A) to 13 (K).</summary>
        public static uint CardNumber(uint card) => (card - 1) / 4 + 1;
    }
}
