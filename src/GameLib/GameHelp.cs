using Protocols;

namespace GameLib
{
    /// <summary>Game rules shared by the grains.</summary>
    public static partial class GameHelp
    {
        /// <summary>Stars in one position of a rank type, and positions in one type.</summary>
        public const int NeedStar = 3;
        public const int NeedPos = 5;

        /// <summary>
        /// The rank position of a rank-race score (total stars): the first star opens Bronze 1 with 0 stars,
        /// then each NeedStar stars fill a position and each NeedPos positions a type, up to King, which has no top.
        /// </summary>
        public static RankPosInfo GetRankPos(int totalStar)
        {
            var resPos = new RankPosInfo();
            bool bFirstPos = totalStar == 0;
            totalStar = bFirstPos ? totalStar : totalStar - 1;
            var type = totalStar / (NeedStar * NeedPos) + 1;
            resPos.type = type < (int)ERankPosType.King ? (ERankPosType)type : ERankPosType.King;
            var star = type < (int)ERankPosType.King ? totalStar % (NeedStar * NeedPos) : totalStar - NeedStar * NeedPos * (int)ERankPosType.SuperMaster;
            resPos.position = star / NeedStar + 1;
            resPos.star = bFirstPos ? star % NeedStar : star % NeedStar + 1;
            return resPos;
        }

        /// <summary>The position as players read it, e.g. "Gold 2 ★3".</summary>
        public static string GetString(this RankPosInfo rankPos) => $"{rankPos.type} {rankPos.position} ★{rankPos.star}";
    }
}
