using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    // The rooms of the games, as far as the player events reach them: a player going offline or coming back online.
    public interface IFlyBirdPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface ITetrisPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IGobangPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<Protocols.stRoomRoleItem> lstPlayerItems);
        Task<bool> IsRoomFull();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.GobangOnline.RoomInfo> GetRoomInfo();
        Task<bool> IsPlayState();
        Task<bool> RoleIsSetChessState(ulong playerId);
        /// <summary>Sets the player's stone: whether it was set, whether it makes five in a row, and its number in the game.</summary>
        Task<(bool, bool, uint)> RoleSetChess(ulong playerId, int x, int y);
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task<bool> CanChangeTable(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientRoleSetChess(ulong playerId, Protocols.Gobang.stChessPosition position, bool bWin, uint chessid);
        /// <summary>Takes back the last stone of the other player (and playerId's own when the other is on the move).</summary>
        Task<System.Collections.Generic.List<Protocols.Gobang.stChessPosition>> GetTargetRoleRegretChess(ulong playerId);
        Task OnClientAgreeRegret(ulong playerId, bool bAgree, System.Collections.Generic.List<Protocols.Gobang.stChessPosition> posLst);
        Task OnClientAgreeDrawn(ulong playerId, bool bAgree);
        Task OnClientNextStep(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientAdmitDefeat(ulong playerId);
    }

    public interface ILandlordPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IChineseChessPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface ILinkPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IStarlistPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IFingerPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task MatchFirstInit(ulong roomUuid, System.Collections.Generic.List<Protocols.stRoomRoleItem> lstPlayerItems);
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<Protocols.stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid);
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.FingerOnline.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> IsNull();
        Task OnClientHandOut(ulong playerId, Protocols.FingerOnline.EFingerType fingerType);
    }

    public interface IMJQueShenRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IMJXueLiuRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IThreeLandlordRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IHundredCattleRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IRedpacketDeminingRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }
}
