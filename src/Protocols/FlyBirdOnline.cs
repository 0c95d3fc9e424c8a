/*
 * Declares the protobuf-net contracts for a two-player FlyBird room: enums for seats, stone kinds,
 * room states and role states, the room's config, players and settle result, and the notifications
 * sent as a round is matched, started, loaded, played and settled. Several enums give one value
 * many names, and the aliases share a number, so they are interchangeable on the wire and in
 * comparisons. EMsgId maps the FlyBird notifications to their GameLib.ProtoMsgId numbers as int
 * constants, so handlers can compare them with an incoming message id.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.FlyBirdOnline
{
    /// <summary>The two seats of a FlyBird room; each naming the code uses stands for the same seat.</summary>
    public enum ESeatPosition
    {
        /// <summary>
        /// Because aliases share a value, a switch may use only one name per seat: case labels for
        /// both Left and SEAT_LEFT do not compile, and ToString on 1 may return any of its four
        /// names.
        /// </summary>
        Null = 0,
        SEAT_NONE = Null,
        ESP_NONE = Null,
        Position_None = Null,
        Left = 1,
        SEAT_LEFT = Left,
        ESP_ROLE_1 = Left,
        Position_Left = Left,
        Right = 2,
        SEAT_RIGHT = Right,
        ESP_ROLE_2 = Right,
        Position_Right = Right,
    }

    /// <summary>
    /// The stones a bird jumps on: a normal one, a spring (jump) one, and the end stone (the last of the round,
    /// the snow one: the other bird is thrown a snowball when one stands on it).
    /// </summary>
    public enum EStoneType
    {
        /// <summary>
        /// Stone kinds start at 1, so an unset stoneType field is 0 and matches no name.
        /// </summary>
        Normal = 1,
        ET_NORMAL = Normal,
        Type_Normal = Normal,
        Jump = 2,
        ET_SPRING = Jump,
        End = 3,
        ET_SNOW = End,
    }

    public enum ERoomState
    {
        Idle = 0,
        Load = 1,
        Play = 2,
    }

    public enum ERoomRoleState
    {
        /// <summary>
        /// Join is 0, the state of a role whose roleState has not been set.
        /// </summary>
        Join = 0,
        Seat = 1,
        Load = 2,
        Overload = 3,
        Play = 4,
        Wait = 5,
        Settle = 6,
    }

    [ProtoContract]
    public class RoomConfig
    {
        /// <summary>
        /// Defaults to Type_Rank, which is 1 in ERoomType. bRace below is true only for the value
        /// 2, so any name sharing 2, such as Race or RaceRoom, also marks a race room.
        /// </summary>
        [ProtoMember(1)] public ERoomType eRoomType = ERoomType.Type_Rank;
        [ProtoMember(2)] public ulong raceUuid;
        /// <summary>Stones to stand on to reach the goal.</summary>
        [ProtoMember(3)] public uint totalStone;
        /// <summary>
        /// Defaults to 2, one role for each of the two seats, Left and Right.
        /// </summary>
        [ProtoMember(4)] public int roleCount = 2;

        /// <summary>A room of a race (not of the rank PK).</summary>
        public bool bRace => eRoomType == ERoomType.Type_Race;
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ESeatPosition direction;
        [ProtoMember(3)] public ERoomRoleState roleState;
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public bool bUpRace;

        /// <summary>
        /// Resets to no winner (role id 0) and no race advance.
        /// </summary>
        public void Clear()
        {
            winRoleId = 0;
            bUpRace = false;
        }
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        /// <summary>
        /// config and settleInfo have no initializer, so they are null in a new RoomInfo until set.
        /// </summary>
        [ProtoMember(3)] public RoomConfig config;
        [ProtoMember(4)] public stSettleInfo settleInfo;
        [ProtoMember(5)] public ERoomState roomState;
    }

    [ProtoContract]
    public class FlyBirdOnlineMatchSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class FlyBirdOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
    }

    [ProtoContract]
    public class FlyBirdOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class FlyBirdOnlineJumpNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class FlyBirdOnlineGetStoneNtf : ProtoBody
    {
        [ProtoMember(1)] public uint obstacleId;
        [ProtoMember(2)] public uint speed;
        [ProtoMember(3)] public ulong roleid;
        [ProtoMember(4)] public EStoneType stoneType;
    }

    [ProtoContract]
    public class FlyBirdOnlineGetFireNtf : ProtoBody
    {
        [ProtoMember(1)] public uint obstacleId;
        [ProtoMember(2)] public uint speed;
        [ProtoMember(3)] public ulong roleid;
    }

    [ProtoContract]
    public class FlyBirdOnlineOnStoneNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint obstacleId;
        /// <summary>
        /// The landing x position is carried as a float beside the stone's id, kind and the role's
        /// current stone count.
        /// </summary>
        [ProtoMember(3)] public float positionX;
        [ProtoMember(4)] public EStoneType stoneType;
        [ProtoMember(5)] public uint currentStone;
    }

    [ProtoContract]
    public class FlyBirdOnlinebHitByStoneNtf : ProtoBody
    {
        [ProtoMember(1)] public uint obstacleId;
        [ProtoMember(2)] public ulong roleid;
        [ProtoMember(3)] public EStoneType stoneType;
        [ProtoMember(4)] public uint currentStone;
    }

    [ProtoContract]
    public class FlyBirdOnlinebHitByFireNtf : ProtoBody
    {
        [ProtoMember(1)] public uint obstacleId;
        /// <summary>
        /// A fire hit names the seat as well as the role.
        /// </summary>
        [ProtoMember(2)] public ESeatPosition seat;
        [ProtoMember(3)] public ulong roleid;
        [ProtoMember(4)] public uint currentStone;
    }

    [ProtoContract]
    public class FlyBirdOnlineNextStepNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class FlyBirdOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class FlyBirdOnlineRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}

namespace Protocols
{
    /// <summary>The message ids as the robots compare them with ProtoMsg.MsgId.</summary>
    public static partial class EMsgId
    {
        /// <summary>
        /// These are const, so their values are copied into any code that reads them when that code
        /// is compiled, and the partial class lets other declarations add ids for other games.
        /// </summary>
        public const int FlyBirdOnline_MatchSuccessNtf = (int)GameLib.ProtoMsgId.ID_S2C_FlyBirdOnline_Match_Success;
        public const int FlyBirdOnline_RoundStartNtf = (int)GameLib.ProtoMsgId.ID_S2C_FlyBirdOnline_Round_Start;
        public const int FlyBirdOnline_GetStoneNtf = (int)GameLib.ProtoMsgId.ID_S2C_FlyBirdOnline_Get_Stone;
        public const int FlyBirdOnline_GetFireNtf = (int)GameLib.ProtoMsgId.ID_S2C_FlyBirdOnline_Get_Fire;
        public const int FlyBirdOnline_HitByFireNtf = (int)GameLib.ProtoMsgId.ID_S2C_FlyBirdOnline_bHitByFire;
        public const int FlyBirdOnline_OnStoneNtf = (int)GameLib.ProtoMsgId.ID_S2C_FlyBirdOnline_On_Stone;
    }
}
