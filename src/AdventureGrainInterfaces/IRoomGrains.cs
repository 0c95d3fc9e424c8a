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
        Task FirstInit(ulong roomUuid, System.Collections.Generic.List<Protocols.stRoomRoleItem> lstPlayerItems, Protocols.ThreeLandlord.RoomConfig config);
        Task<Protocols.ThreeLandlord.RoomConfig> GetRoomConfig();
        Task<System.Collections.Generic.Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.ThreeLandlord.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task HandleLeaveRoom(ulong roleid);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> RoleIsSettleState(ulong playerId);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task<bool> IsNull();
        Task<bool> IsInCallLandlordState(ulong playerId);
        Task<bool> IsInRobLandlordState(ulong playerId);
        Task<bool> IsInDoubleState(ulong playerId);
        Task<bool> IsInHandOutState(ulong playerId);
        Task<bool> IsInCanDismissState(ulong playerId);
        Task OnClientCallLandlord(ulong playerId, bool bCall, Protocols.ThreeLandlord.EScoreType score);
        Task OnClientRobLandlord(ulong playerId, bool bRob, Protocols.ThreeLandlord.EScoreType score);
        Task OnClientDoubleScales(ulong playerId, bool bDouble);
        Task<bool> CheckCardsValid(ulong playerId, bool bHandOut, System.Collections.Generic.List<uint> lstCards);
        Task OnClientHandOutCards(ulong playerId, bool bHandOut, System.Collections.Generic.List<uint> lstCards);
        Task<int> OnClientDismissGame(ulong playerId);
        Task OnClientDismissAgree(ulong playerId, bool bAgree);
        Task OnClientChat(ulong playerId, uint chatId);
        Task OnClientEmoticon(ulong playerId, uint iconId);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task CloseRoomByGm();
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
