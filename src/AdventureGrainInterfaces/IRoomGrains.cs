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
    }

    public interface ILandlordPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<Protocols.stRoomRoleItem> lstPlayerItems, Protocols.LandlordOnline.RoomConfig config);
        Task RaceFirstInit(ulong roomUuid, System.Collections.Generic.List<Protocols.stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid);
        Task<bool> IsRoomFull();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.LandlordOnline.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task OnClientHandOutCard(ulong playerId, System.Collections.Generic.List<uint> lstCards, bool bHandOut);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> RoleIsHandOutCardState(ulong playerId);
        Task<bool> RoleHasHandCard(ulong playerId, System.Collections.Generic.List<uint> lstCards);
        Task<bool> RoleCanHandCard(ulong playerId, System.Collections.Generic.List<uint> lstCards);
        Task<bool> IsNull();
        Task CloseRoomByGm();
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
