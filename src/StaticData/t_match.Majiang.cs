namespace StaticData
{
    public partial class t_match
    {
        /// <summary>The house's share of the bottom score, in percent, taken from each player at a round's start.</summary>
        public double f_backwater;
        /// <summary>The match's name, as announced.</summary>
        public string f_gamename = "";
    }
}
