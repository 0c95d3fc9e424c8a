namespace StaticData
{
    public partial class t_match
    {
        /// <summary>The match's name in the public notices.</summary>
        public string f_gamename = "";
    }
}
