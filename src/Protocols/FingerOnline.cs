using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.FingerOnline
{
    /// <summary>A hand: none shown yet, stone (rock), scissors or paper.</summary>
    public enum EFingerType
    {
        ST_NONE = 0,
        Stone = 1,
        Scissors = 2,
        Paper = 3,
    }

    /// <summary>A role in the room: loading, loaded, to show a hand, hand shown, settled.</summary>
    public enum ERoomRoleState
    {
        None = 0,
        Load = 1,
        Overload = 2,
        Handout = 3,
        HandoutOver = 4,
        Settle = 5,
    }

    /// <summary>A match room, or a race room (raceType, raceUuid) whose results go to its race.</summary>
    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public ERoomType eRoomType = ERoomType.MatchRoom;
        [ProtoMember(2)] public ERaceType raceType;
        [ProtoMember(3)] public ulong raceUuid;

        public bool bRace => eRoomType == ERoomType.RaceRoom;
    }

    /// <summary>A role: its state, the rounds it has won, its hand of this round.</summary>
    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ERoomRoleState roleState;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public EFingerType fingerType;
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public bool bUpRace;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        [ProtoMember(3)] public RoomConfig config = new RoomConfig();
        [ProtoMember(4)] public int remainSecond;
    }

    [ProtoContract]
    public class FingerOnlineMatchSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class FingerOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
    }

    /// <summary>Show a hand within remainSecond seconds.</summary>
    [ProtoContract]
    public class FingerOnlineNeedHandOutNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainSecond;
    }

    /// <summary>The round's hands and its winner (0 for a draw).</summary>
    [ProtoContract]
    public class FingerOnlineShowHandNtf : ProtoBody
    {
        [ProtoMember(1)] public Dictionary<ulong, EFingerType> fingerMap = new Dictionary<ulong, EFingerType>();
        [ProtoMember(2)] public ulong winnerId;
    }

    [ProtoContract]
    public class FingerOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class FingerOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    /// <summary>The end of the game, with the player's rank position, consecutive wins and the season.</summary>
    [ProtoContract]
    public class FingerOnlineRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
