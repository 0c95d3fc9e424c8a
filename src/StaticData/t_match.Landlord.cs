namespace StaticData
{
    public partial class t_match
    {
        /// <summary>The room fee, in percent of the base stake, taken from each player at a round's start.</summary>
        public double f_backwater;
    }
}
