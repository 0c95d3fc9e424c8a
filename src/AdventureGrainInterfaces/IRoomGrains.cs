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
        Task FirstInit(ulong roomUuid, List<Protocols.stRoomRoleItem> noSeatItems1, List<Protocols.stRoomRoleItem> noSeatItems2, List<Protocols.stRoomRoleItem> seatItems);
        Task<bool> IsRoomFull();
        Task<Protocols.HundredCattle.RoomInfo> GetRoomInfo(ulong selfRoleId);
        Task SendRoomMsg(Protocols.ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> IsWaitSelectState();
        Task<bool> HasSeat(Protocols.HundredCattle.ESeatPosition seat);
        Task<ulong> GetSeatHasRoleid(Protocols.HundredCattle.ESeatPosition seat);
        Task<bool> IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId);
        Task KickOneRoleFormSeats(ulong kickRoleid, ulong roleid);
        Task<List<ulong>> NoSeatRoleLst();
        Task<List<ulong>> HasSeatRoleLst();
        Task<List<Protocols.HundredCattle.stRoomRoleInfo>> GetRoomRoleInfoLst(List<ulong> roleIdLst);
        Task<List<ulong>> RobotLst();
        Task<bool> IsSettleState();
        Task<bool> IsRoleBottomChip(ulong playerId);
        Task<ulong> BankerId();
        Task OnClientSitDown(ulong playerId, Protocols.HundredCattle.ESeatPosition seat);
        Task OnClientLeaveRoom(ulong playerId);
        Task<(List<Protocols.HundredCattle.stRoomRoleInfo> seatlst, int result)> OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob);
        Task OnClientConfirmChip(ulong playerId, double chip, Protocols.HundredCattle.EDiceResultType selectType);
        Task OnClientUnderBanker(ulong playerId);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task AddRole(Protocols.stRoomRoleItem item);
        Task AddRobot(Protocols.stRoomRoleItem item, int robotType);
        Task<bool> BankGoldEnough(Protocols.HundredCattle.EDiceResultType selectType, double chip);
    }

    public interface IRedpacketDeminingRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<Protocols.stRoomRoleItem> fewMoneyRobotLst, List<Protocols.stRoomRoleItem> muchMoneyRobotLst, uint matchId);
        Task<Protocols.RedpacketDemining.RoomInfo> GetRoomInfo(ulong selfRoleId);
        Task<bool> IsNull();
        Task AddRobot(Protocols.stRoomRoleItem roomRoleItem, int robotType);
        Task AddRole(Protocols.stRoomRoleItem item);
        Task<bool> IsSettleState();
        Task OnClientLeaveRoom(ulong playerId);
        Task<List<ulong>> RobotLst();
        Task<Protocols.RedpacketDemining.stDeminingRedpacketItem> GetCurrentRobRedpacket();
        Task OnClientRobRedpacket(ulong playerId);
        Task OnClientSendRedpacket(ulong playerId, double redpacketValue, int sendCount, int mineCode);
        Task<List<Protocols.RedpacketDemining.stDeminingRedpacketItem>> GetPlayerSendRedpacketLst(ulong playerId);
        Task OnClientCancelSendRedpacket(ulong playerId, List<string> cancelList);
        Task<List<Protocols.RedpacketDemining.AllRedpacketRobRecord>> GetRoomRoleRobInfo();
        Task<bool> PlayerIsRobedCurPacket(ulong robId);
    }
}
