namespace StaticData
{
    public partial class t_match
    {
        /// <summary>The percent of the base score a round costs each player (the system's rebate).</summary>
        public double f_backwater;
        /// <summary>The match's name in the public notices.</summary>
        public string f_gamename = "";
    }
}
