/*
 * Wire types for the LinkOnline pairing game, as protobuf-net contracts: room and role snapshots,
 * plus the notifications for a match, a round start, a role finishing loading, a removed pair, a
 * role leaving and the settle. The snapshots nest. A RoomInfo holds its RoomConfig and a map of
 * stRoomRoleInfo values, and both the match and round-start notifications carry a RoomInfo.
 * MsgDefine turns two ProtoMsgId values into int constants, so raw incoming ids can be compared
 * with them.
 */
using System.Collections.Generic;
using GameLib;
using ProtoBuf;

namespace Protocols.LinkOnline
{
    /// <summary>The picture on a board cell: eight fruits, three pairs of each, and four pairs of flowers; None once removed.</summary>
    public enum FruitType
    {
        /// <summary>
        /// Zero, so default(FruitType) and any cell value that was never set read as an empty cell.
        /// </summary>
        None = 0,
        apple = 1,
        banana = 2,
        cherry = 3,
        grape = 4,
        lemon = 5,
        orange = 6,
        pear = 7,
        watermelon = 8,
        flower1 = 9,
        flower2 = 10,
        flower3 = 11,
        flower4 = 12,
    }

    public enum ERoomRoleState
    {
        None = 0,
        Load = 1,
        /// <summary>
        /// Loading, Overload and Playing are extra names for the values of Load, Ready and Play. A
        /// switch cannot use both names of one value as case labels, and ToString on such a value
        /// may return either name.
        /// </summary>
        Loading = Load,
        /// <summary>Loaded, waiting for the other.</summary>
        Ready = 2,
        Overload = Ready,
        Play = 3,
        Playing = Play,
        Settle = 4,
    }

    /// <summary>
    /// Only members tagged ProtoMember are serialized, and each is matched by its tag number.
    /// Renumbering a tag breaks decoding with peers that still use the old number.
    /// </summary>
    [ProtoContract]
    public class RoomConfig
    {
        /// <summary>
        /// The bRace property below has no ProtoMember, so it is never sent. It is recomputed from
        /// this field on each read.
        /// </summary>
        [ProtoMember(1)] public ERoomType eRoomType;
        [ProtoMember(2)] public ERaceType raceType;
        [ProtoMember(3)] public ulong raceUuid;

        /// <summary>A race round (not a rank match).</summary>
        public bool bRace => eRoomType == ERoomType.RoomTypeLinkOnlineRace;
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ERoomRoleState roleState;
        /// <summary>The role's board, cell by cell.</summary>
        [ProtoMember(3)] public List<FruitType> fruitTypeList = new List<FruitType>();
        [ProtoMember(4)] public int finishPair;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        [ProtoMember(3)] public RoomConfig config = new RoomConfig();
        /// <summary>Seconds left of the round.</summary>
        [ProtoMember(4)] public int remainSecond;
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public bool bUpRace;

        /// <summary>
        /// Puts both fields back to their defaults, 0 and false, so one instance can be reused for
        /// the next settle.
        /// </summary>
        public void Clear()
        {
            winRoleId = 0;
            bUpRace = false;
        }
    }

    /// <summary>The message ids the robot tells apart.</summary>
    public static class MsgDefine
    {
        /// <summary>
        /// The casts make compile-time int constants, so these can serve as case labels when
        /// switching on a raw message id.
        /// </summary>
        public const int LinkOnlineMatchSuccessNtf = (int)ProtoMsgId.ID_S2C_Link_Online_Match_Success;
        public const int LinkOnlineRoundStartNtf = (int)ProtoMsgId.ID_S2C_Link_Online_Round_Start;
    }

    [ProtoContract]
    public class LinkOnlineMatchSuccessNtf : ProtoBody
    {
        /// <summary>
        /// Has no initializer, so it stays null when the notification arrives without a room.
        /// </summary>
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class LinkOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
    }

    [ProtoContract]
    public class LinkOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    /// <summary>The other role removed a pair: the pairs it has removed so far.</summary>
    [ProtoContract]
    public class LinkOnlineRemoveNtf : ProtoBody
    {
        [ProtoMember(1)] public int finishPair;
    }

    [ProtoContract]
    public class LinkOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class LinkOnlineRoundSettleNtf : ProtoBody
    {
        /// <summary>
        /// settleInfo and selfRankPos have no initializers and are null when absent from the
        /// message.
        /// </summary>
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
