using System.Collections.Generic;
using ProtoBuf;
using Protocols.Gobang;

namespace Protocols.GobangOnline
{
    /// <summary>The room: waiting, loading (the clients load the game), playing.</summary>
    public enum ERoomState
    {
        None = 0,
        Wait = 1,
        Load = 2,
        Play = 3,
    }

    /// <summary>
    /// A role in the room: waiting, loading, loaded, on the move (PlaySetChess, read as SetChess) or waiting for the other's move
    /// (PlayOtherSetChess, read as WaitOtherSetChess), finished, asking for the next game.
    /// </summary>
    public enum ERoomRoleState
    {
        NotSet = 0,
        Wait = 1,
        Load = 2,
        Overload = 3,
        PlaySetChess = 4,
        SetChess = PlaySetChess,
        PlayOtherSetChess = 5,
        WaitOtherSetChess = PlayOtherSetChess,
        WaitRoundRes = 6,
        EnterSettle = 7,
        Finish = 8,
        NextStep = 9,
    }

    /// <summary>The two seats of the room.</summary>
    public enum ESeatPosition
    {
        none = 0,
        left = 1,
        right = 2,
        black = 3,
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

    /// <summary>The end of a game: the winner (0 for a draw), the stones of the winning row, the seconds both used, whether it was a promotion game.</summary>
    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public List<stChessPosition> winPostionLst = new List<stChessPosition>();
        [ProtoMember(3)] public int consumeTime;
        [ProtoMember(4)] public bool bUpRace;

        public void Clear()
        {
            winRoleId = 0;
            winPostionLst = new List<stChessPosition>();
            consumeTime = 0;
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
    }

    [ProtoContract]
    public class GobangOnlineMatchSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    /// <summary>A game starts: firstRoleid holds the black stones and moves first.</summary>
    [ProtoContract]
    public class GobangOnlineRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public ulong firstRoleid;
    }

    /// <summary>roleid is on the move: the seconds left for this move and for the whole game.</summary>
    [ProtoContract]
    public class GobangOnlineNeedSetChessNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public int remainSecond;
        [ProtoMember(3)] public int remainRoundSecond;
    }

    /// <summary>The other player asks to take back the last move.</summary>
    [ProtoContract]
    public class GobangOnlineRegretNtf : ProtoBody
    {
    }

    /// <summary>The other player offers a draw.</summary>
    [ProtoContract]
    public class GobangOnlineDrawnNtf : ProtoBody
    {
    }

    [ProtoContract]
    public class GobangOnlineOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    /// <summary>The other player set a stone: its number in the game and its point.</summary>
    [ProtoContract]
    public class GobangOnlineSetChessNtf : ProtoBody
    {
        [ProtoMember(1)] public uint chessid;
        [ProtoMember(2)] public stChessPosition position;
    }

    /// <summary>The answer to a request to take back: agreed or not, and the stones taken off.</summary>
    [ProtoContract]
    public class GobangOnlineAgreeRegretNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bAgree;
        [ProtoMember(2)] public List<stChessPosition> posLst = new List<stChessPosition>();
    }

    [ProtoContract]
    public class GobangOnlineAgreeDrawnNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bAgree;
    }

    [ProtoContract]
    public class GobangOnlineNextStepNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class GobangOnlineLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    /// <summary>The other player gave up.</summary>
    [ProtoContract]
    public class GobangOnlineAdmitDefeatNtf : ProtoBody
    {
    }

    /// <summary>The end of the game, with the player's rank position, consecutive wins and the season.</summary>
    [ProtoContract]
    public class GobangOnlineRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
