using System.Collections.Generic;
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
        Task FirstInit(ulong roomUuid, List<Protocols.stRoomRoleItem> lstPlayerItems, Protocols.MJQueShen.RoomConfig config);
        Task<bool> IsRoomFull();
        Task<Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.MJQueShen.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> RoleHasHandCard(ulong roleid, uint cardid);
        Task<bool> RoleIsHandingOutState(ulong roleid);
        Task<bool> RoleIsAlreadyBaoTing(ulong roleid);
        Task<bool> RoleIsPengGangHuEatReadyState(ulong roleid);
        Task<Protocols.MJQueShen.stRoleOperationItem> GetRoleReadyItem(ulong roleid);
        Task<bool> RoleCanPeng(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task<List<uint>> RoleGetPengCards(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientHandOutCard(ulong roleid, uint cardid);
        Task OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards);
        Task OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards);
        Task OnClientHuCard(ulong roleid);
        Task OnClientGangCard(ulong roleid, Protocols.MJQueShen.EGangCardType gangType, Protocols.Majiang.EMJCardType gangCardType);
        Task OnClientReadyCard(ulong roleid, uint cardid);
        Task OnClientPass(ulong roleid);
        Task OnClientDismiss(ulong roleid);
        Task OnClientDismissAgree(ulong roleid, bool bAgree);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task<List<uint>> GetRoleNotSeeCardids(ulong roleid);
        Task<bool> bRoomCard();
        Task<bool> IsInCanDismissState();
        Task<Dictionary<Protocols.Majiang.EMJCardType, int>> GetMapReadyItem(ulong roleid);
        Task CloseRoomByGm();
    }

    public interface IMJXueLiuRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<Protocols.stRoomRoleItem> lstPlayerItems, Protocols.MJXueLiu.RoomConfig config);
        Task<bool> IsRoomFull();
        Task<Dictionary<ulong, Protocols.stRoleItem>> GetAllRoleInfosAsync();
        Task<Protocols.MJXueLiu.RoomInfo> GetRoomInfo();
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> RoleHasHandCard(ulong roleid, uint cardid);
        Task<bool> RoleIsHandingOutState(ulong roleid);
        Task<bool> RoleIsExchangeCardState(ulong roleid);
        Task<bool> RoleIsDingQueState(ulong roleid);
        Task<bool> RoleIsAlreadyBaoTing(ulong roleid);
        Task<bool> RoleIsAlreadyHu(ulong roleid);
        Task<bool> RoleIsPengGangHuEatReadyState(ulong roleid);
        Task<Protocols.MJXueLiu.stRoleOperationItem> GetRoleReadyItem(ulong roleid);
        Task<bool> RoleCanPeng(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task<List<uint>> RoleGetPengCards(ulong roleid, Protocols.Majiang.EMJCardType cardType);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientHandOutCard(ulong roleid, uint cardid);
        Task OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards);
        Task OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards);
        Task OnClientHuCard(ulong roleid);
        Task OnClientGangCard(ulong roleid, Protocols.MJXueLiu.EGangCardType gangType, Protocols.Majiang.EMJCardType gangCardType);
        Task OnClientReadyCard(ulong roleid, uint cardid);
        Task OnClientPass(ulong roleid);
        Task OnClientDismiss(ulong roleid);
        Task OnClientDismissAgree(ulong roleid, bool bAgree);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task<List<uint>> GetRoleNotSeeCardids(ulong roleid);
        Task<bool> bRoomCard();
        Task<bool> IsInCanDismissState();
        Task<List<Protocols.Majiang.ReadyItem>> GetMapReadyItem(ulong roleid);
        Task CloseRoomByGm();
        Task OnClientExchangeCard(ulong roleid, List<uint> exchangeCards);
        Task OnClientDingQue(ulong roleid, Protocols.Majiang.EMahjongCard queType);
        Task ChangePlayerCollocationState(ulong accountId, bool isCollocation);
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
