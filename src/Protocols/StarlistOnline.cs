/*
 * Protobuf-net contracts of an online star-block room. A RoomInfo holds each role's state, star
 * colours and total score, along with the room config and the seconds left. The match-success and
 * round-start notices carry that RoomInfo. The overload, remove and leave notices carry a single
 * role id or score. The round-settle notice gives the winner, each role's score, the player's rank
 * position, the win count and the season.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.StarlistOnline
{
    /// <summary>The colours of the star blocks; 0 is no block.</summary>
    public enum StarBlockType
    {
        /// <summary>
        /// NONE is 0, which is also what an unset star holds, so it stands for no block rather than
        /// a colour.
        /// </summary>
        NONE = 0,
        RED = 1,
        YELLOW = 2,
        BLUE = 3,
        GREEN = 4,
        PURPLE = 5,
    }

    public enum ERoomRoleState
    {
        LOAD = 0,
        OVER_LOAD = 1,
        PLAY = 2,
        SETTLE = 3,
    }

    [ProtoContract]
    public class RoomConfig
    {
        /// <summary>
        /// Defaults to RankMatchPk, so bRace is false until the type is set to ActivityMatchPk.
        /// Every other room type also gives false.
        /// </summary>
        [ProtoMember(1)] public ERoomType eRoomType = ERoomType.RankMatchPk;
        [ProtoMember(2)] public ERaceType raceType;
        [ProtoMember(3)] public ulong raceUuid;
        /// <summary>The chance in percent that the client changes the stars of a player (see OnClientChange).</summary>
        [ProtoMember(4)] public int changeStarProbability;

        /// <summary>A room of a race (not of the rank PK).</summary>
        public bool bRace => eRoomType == ERoomType.ActivityMatchPk;
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ERoomRoleState roleState;
        [ProtoMember(3)] public List<StarBlockType> starLst = new List<StarBlockType>();
        [ProtoMember(4)] public int totalScore;
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public bool bUpRace;
        /// <summary>Each role's total score of the round.</summary>
        [ProtoMember(3)] public Dictionary<ulong, int> scoreMap = new Dictionary<ulong, int>();

        /// <summary>
        /// Resets the result for reuse. scoreMap is emptied in place rather than replaced, so
        /// anyone holding that dictionary sees it empty too.
        /// </summary>
        public void Clear()
        {
            winRoleId = 0;
            bUpRace = false;
            scoreMap.Clear();
        }
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        /// <summary>
        /// This field has no initialiser, unlike mapRoles, so a RoomInfo built in code or received
        /// without this field has config null.
        /// </summary>
        [ProtoMember(3)] public RoomConfig config;
        /// <summary>Seconds left of the round.</summary>
        [ProtoMember(4)] public int remainSecond;
    }

    [ProtoContract]
    public class StarlistOnlineMatchSuccessNtf : ProtoBody
    {
        /// <summary>
        /// Likewise null unless set or received, so readers of the notice check it before use.
        /// </summary>
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class StarlistOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
    }

    [ProtoContract]
    public class StarlistOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class StarlistOnlineRemoveNtf : ProtoBody
    {
        [ProtoMember(1)] public int totalScore;
    }

    [ProtoContract]
    public class StarlistOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class StarlistOnlineRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
