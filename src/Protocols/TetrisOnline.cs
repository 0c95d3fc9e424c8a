using System.Collections.Generic;
using GameLib;
using ProtoBuf;
using Protocols.Tetris;

namespace Protocols.TetrisOnline
{
    /// <summary>The ids of the messages the Tetris robot reads: the same numbers as their ProtoMsgId.</summary>
    public enum ERequestID
    {
        TETRISONLINE_MATCH_SUCCESS_NTF = ProtoMsgId.ID_S2C_TetrisOnline_Match_Success,
        TETRISONLINE_ROUND_START_NTF = ProtoMsgId.ID_S2C_TetrisOnline_Round_Start,
        TETRISONLINE_SPEED_CHANGE_NTF = ProtoMsgId.ID_S2C_TetrisOnline_Speed_Change,
        TETRISONLINE_PUT_BLOCKGROUP_RSP = ProtoMsgId.ID_S2C_TetrisOnline_Put_Block_Group_Rsp,
        TETRISONLINE_REMOVE_LINE_NTF = ProtoMsgId.ID_S2C_TetrisOnline_Remove_Line,
    }

    /// <summary>The two seats of a Tetris PK room (taken in order: Left first).</summary>
    public enum ESeatPosition
    {
        None = 0,
        East = 1,
        Left = 2,
        Right = 3,
    }

    public enum ERoomState
    {
        None = 0,
        Wait = 1,
        Load = 2,
        Playing = 3,
    }

    /// <summary>
    /// A role's state in the room: Login (seated), Loading, Overload (loaded, waits for the other),
    /// Game (playing), Settle, Forward (asked for the next round). The ERRS_ names are the same states.
    /// </summary>
    public enum ERoomRoleState
    {
        ERRS_NONE = 0,
        Login = 1,
        Loading = 2,
        Overload = 3,
        Game = 4,
        Settle = 5,
        Forward = 6,

        ERRS_INTO = Login,
        ERRS_WAIT = Overload,
        ERRS_PLAY = Game,
        ERRS_SETTLE = Settle,
        ERRS_DIE = Forward,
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
        [ProtoMember(2)] public ESeatPosition direction;
        [ProtoMember(3)] public ERoomRoleState roleState;
    }

    /// <summary>The result of a game: who won, and whether the settled player was in promotion games.</summary>
    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public bool bUpRace;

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
        [ProtoMember(3)] public RoomConfig config = new RoomConfig();
        [ProtoMember(4)] public stSettleInfo settleInfo = new stSettleInfo();
        [ProtoMember(5)] public ERoomState roomState;
        [ProtoMember(6)] public int speed;
    }

    [ProtoContract]
    public class TetrisOnlineMatchSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class TetrisOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public List<BlockGroupInfo> blockGroupLst = new List<BlockGroupInfo>();
    }

    [ProtoContract]
    public class TetrisOnlineSpeedChangeNtf : ProtoBody
    {
        [ProtoMember(1)] public int speed;
    }

    [ProtoContract]
    public class TetrisOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class TetrisOnlineNextStepNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class TetrisOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class TetrisOnlineMoveBlockNtf : ProtoBody
    {
        [ProtoMember(1)] public uint blockid;
        [ProtoMember(2)] public EMoveDirection moveDirection;
    }

    [ProtoContract]
    public class TetrisOnlineRotateBlockNtf : ProtoBody
    {
        [ProtoMember(1)] public uint blockid;
        [ProtoMember(2)] public int rotateDirection;
    }

    /// <summary>The answer to a put block group: the next block group of the putter's sequence.</summary>
    [ProtoContract]
    public class TetrisOnlinePutBlockGroupRsp : ProtoBody
    {
        public enum ErrorID
        {
            NONE = 0,
            Right = NONE,
        }

        [ProtoMember(1)] public ErrorID errorCode;
        [ProtoMember(2)] public BlockGroupInfo blockGroupInfo;
    }

    [ProtoContract]
    public class TetrisOnlinePutBlockGroupNtf : ProtoBody
    {
        [ProtoMember(1)] public uint blockid;
        [ProtoMember(2)] public int blockPostion;
        [ProtoMember(3)] public int rotateDirection;
        [ProtoMember(4)] public BlockGroupInfo productBlockGroup;
    }

    /// <summary>To the other player: the lines the player removed, the garbage lines (their empty column each) and the combo.</summary>
    [ProtoContract]
    public class TetrisOnlineRemoveLineNtf : ProtoBody
    {
        [ProtoMember(1)] public List<int> garbageLineLst = new List<int>();
        [ProtoMember(2)] public List<int> removeLine = new List<int>();
        [ProtoMember(3)] public int combo;
    }

    [ProtoContract]
    public class TetrisOnlineGameOverNtf : ProtoBody
    {
    }

    [ProtoContract]
    public class TetrisOnlineGetFirstBlockNtf : ProtoBody
    {
        [ProtoMember(1)] public BlockGroupInfo firstBlockGroup;
    }

    [ProtoContract]
    public class TetrisOnlineGetGarbageLineNtf : ProtoBody
    {
        [ProtoMember(1)] public List<int> garbageLineLst = new List<int>();
    }

    [ProtoContract]
    public class TetrisOnlineRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
