using GameLib;
using System.Collections.Generic;
using System.Threading.Tasks;
using Event;
using Orleans;
using Protocols;
using Protocols.DragonTigerFight;

namespace AdventureGrainInterfaces
{
    /// <summary>The DragonTigerFight (龙虎斗) rooms and their robots: finds a room for a player, replaces the robots that leave.</summary>
    public interface IDragonTigerCenter : IGrainWithIntegerKey
    {
        Task<ulong> GetOneRoomUuid();
        Task HandleEventRobotLeaveRoom(EventDragonTigerFightRobotLeaveRoom ev);
    }

    /// <summary>A DragonTigerFight room, keyed by its uuid: rounds run by its own timer, bets against the banker.</summary>
    public interface IDragonTigerFightRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<stRoomRoleItem> noSeatItems1, List<stRoomRoleItem> noSeatItems2, List<stRoomRoleItem> seatItems);
        Task<bool> IsRoomFull();
        Task<RoomInfo> GetRoomInfo(ulong selfRoleId);
        Task SendRoomMsg(ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, ProtoBody msg);
        Task<bool> IsNull();
        Task<bool> IsWaitSelectState();
        Task<bool> IsSettleState();
        Task<bool> HasSeat(ESeatPosition seat);
        Task<ulong> GetSeatHasRoleid(ESeatPosition seat);
        Task<bool> IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId);
        Task KickOneRoleFormSeats(ulong kickRoleid, ulong roleid);
        Task<List<ulong>> NoSeatRoleLst();
        Task<List<ulong>> HasSeatRoleLst();
        Task<List<stRoomRoleInfo>> GetRoomRoleInfoLst(List<ulong> roleIdLst);
        Task<List<ulong>> RobotLst();
        Task<bool> IsRoleBottomChip(ulong playerId);
        Task<ulong> BankerId();
        Task AddRole(stRoomRoleItem item);
        Task AddRobot(stRoomRoleItem item, int robotType);
        Task OnClientSitDown(ulong playerId, ESeatPosition seat);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientConfirmChip(ulong playerId, double chip, EChipResultType selectType);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        /// <summary>Asks for the bank from the next round on; gives the roles that asked and their count.</summary>
        Task<(List<stRoomRoleInfo>, int)> OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob);
        Task OnClientUnderBanker(ulong playerId);
        Task<bool> BankGoldEnough(EChipResultType selectType, double chip);
    }
}
