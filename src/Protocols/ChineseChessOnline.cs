using System.Collections.Generic;
using GameLib;
using Protocols.ChineseChess;
using ProtoBuf;

namespace Protocols.ChineseChess
{
    /// <summary>The side a player plays: red moves first.</summary>
    public enum EChessType
    {
        None = 0,
        RedChess = 1,
        BlackChesst = 2,
    }
}

namespace Protocols.ChineseChessOnline
{
    public enum ERoomState
    {
        Wait = 0,
        Loading = 1,
        Play = 2,
    }

    /// <summary>A role's state in the room; the room file and the role file name the same states differently.</summary>
    public enum ERoomRoleState
    {
        eSPS_Null = 0,
        Wait = eSPS_Null,
        eSPS_Load = 1,
        Loading = eSPS_Load,
        /// <summary>Loaded, waiting for the other to load.</summary>
        eSPS_Overload = 2,
        Play = eSPS_Overload,
        /// <summary>Its turn to move.</summary>
        eSPS_SetChess = 3,
        Chess = eSPS_SetChess,
        /// <summary>Playing, the other's turn.</summary>
        eSPS_WaitSettle = 4,
        OtherSet = eSPS_WaitSettle,
        eSPS_Settle = 5,
        Settle = eSPS_Settle,
        eSPS_WaitNextRound = 6,
    }

    public enum ESeatPosition
    {
        None = 0,
        Bottom = 1,
        Top = 2,
        eSP_Left = 3,
    }

    /// <summary>How a game ended: None is a game won on the board (the client's checkmate), the others as named.</summary>
    public enum ESettleType
    {
        None = 0,
        eSTT_OverRemainSecond = 1,
        LeaveRoom = 2,
        EqualHand = 3,
        AdmitDefeat = 4,
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public int roleCount = 2;
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public EChessType chessType;
        [ProtoMember(3)] public ERoomRoleState roleState;
        /// <summary>Seconds left for this move.</summary>
        [ProtoMember(4)] public int remainSecond;
        /// <summary>Seconds left of the player's whole game time.</summary>
        [ProtoMember(5)] public int remainRoundSecond;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        [ProtoMember(3)] public RoomConfig config = new RoomConfig();
        [ProtoMember(4)] public ERoomState roomState;
        /// <summary>The moves played so far, in order.</summary>
        [ProtoMember(5)] public List<int> mvLst = new List<int>();
        [ProtoMember(6)] public bool fightWithRobot;
        /// <summary>A robot is to move and waits for its move (ChineseChessOnlineAIMoveMethodNtf).</summary>
        [ProtoMember(7)] public bool aiSet;
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public ESettleType settleType;
        /// <summary>Seconds the two players used together.</summary>
        [ProtoMember(3)] public int consumeTime;
        [ProtoMember(4)] public bool bUpRace;

        public void Clear()
        {
            winRoleId = 0;
            settleType = ESettleType.None;
            consumeTime = 0;
            bUpRace = false;
        }
    }

    [ProtoContract]
    public class ChineseChessOnlineMatchSuccessNtf : ProtoBody
    {
        public const int MsgID = (int)ProtoMsgId.ID_S2C_Chinese_Chess_Online_Match_Success;
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class ChineseChessOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public ulong firstRoleid;
    }

    [ProtoContract]
    public class ChineseChessOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class ChineseChessOnlineNeedSetChessNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public int remainSecond;
        [ProtoMember(3)] public int remainRoundSecond;
        /// <summary>For a robot's move: the search depth the client's engine uses to find it.</summary>
        [ProtoMember(4)] public int limitDepth;
    }

    [ProtoContract]
    public class ChineseChessOnlineSetChessNtf : ProtoBody
    {
        [ProtoMember(1)] public int mv;
    }

    /// <summary>The move found for a robot, sent to the robot's role.</summary>
    [ProtoContract]
    public class ChineseChessOnlineAIMoveMethodNtf : ProtoBody
    {
        public const int MsgID = (int)ProtoMsgId.ID_S2C_Chinese_Chess_Online_AI_Move_Method;
        [ProtoMember(1)] public int mv;
    }

    /// <summary>The other player asks to take back the last moves.</summary>
    [ProtoContract]
    public class ChineseChessOnlineRegretNtf : ProtoBody
    {
        public const int MsgID = (int)ProtoMsgId.ID_S2C_Chinese_Chess_Online_Regret;
    }

    [ProtoContract]
    public class ChineseChessOnlineAgreeRegretNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bAgree;
    }

    /// <summary>The other player offers a draw.</summary>
    [ProtoContract]
    public class ChineseChessOnlineDrawnNtf : ProtoBody
    {
        public const int MsgID = (int)ProtoMsgId.ID_S2C_Chinese_Chess_Online_Drawn;
    }

    [ProtoContract]
    public class ChineseChessOnlineAgreeDrawnNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bAgree;
    }

    [ProtoContract]
    public class ChineseChessOnlineAdmitDefeatNtf : ProtoBody
    {
    }

    [ProtoContract]
    public class ChineseChessOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class ChineseChessOnlineRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
