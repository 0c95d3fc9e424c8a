namespace StaticData
{
    /// <summary>The single-valued settings, from xmlData.xml; each game's sections stand in a file of its own.</summary>
    public partial class XmlData
    {
        public AwardConfig awardConfig = new AwardConfig();
        public RankMgrConfig rankMgrConfig = new RankMgrConfig();
    }

    public class AwardConfig
    {
        /// <summary>Gold-match wins of an invited player that earn the inviter a cash red packet.</summary>
        public int InviteRedPackageRmbWinCount;
    }

    public class RankMgrConfig
    {
        /// <summary>Season rewards of ranks up to this one are announced to everyone.</summary>
        public int RankAwardNoticeNum;
        /// <summary>A climb into the ranks above this one is announced to everyone.</summary>
        public int RankRangeNoticeNum;
    }
}
