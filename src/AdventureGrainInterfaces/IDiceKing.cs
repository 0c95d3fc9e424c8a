/*
 * Orleans grain contracts for the DiceKing game: one integer-keyed center, plus rooms and robots
 * keyed by strings. A room is set up by FirstInit with its uuid and three role lists, two without
 * seats and one with seats. It then takes roles and robots through AddRole and AddRobot, and takes
 * client actions by player id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Event;
using GameLib;
using Orleans;
using Protocols;
using Protocols.DiceKing;

namespace AdventureGrainInterfaces
{
    /// <summary>Finds or makes a DiceKing room to enter, and replaces the robots that leave rooms.</summary>
    public interface IDiceKingCenter : IGrainWithIntegerKey
    {
        Task HandleEventDiceKingRobotLeaveRoom(EventDiceKingRobotLeaveRoom ev);
        /// <summary>
        /// Gives the room uuid as a ulong, while the room grain's own key is a string.
        /// </summary>
        Task<ulong> GetOneRoomUuid();
    }

    /// <summary>A DiceKing (big or small dice) room: players bet against the banker each round.</summary>
    public interface IDiceKingRoomGrain : IGrainWithStringKey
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
        Task<bool> HasSeat(ESeatPosition seat);
        Task<ulong> GetSeatHasRoleid(ESeatPosition seat);
        Task<bool> IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId);
        Task KickOneRoleFormSeats(ulong kickRoleid, ulong roleid);
        Task<List<ulong>> NoSeatRoleLst();
        Task<List<ulong>> HasSeatRoleLst();
        Task<List<stRoomRoleInfo>> GetRoomRoleInfoLst(List<ulong> roleIdLst);
        Task<List<ulong>> RobotLst();
        Task<bool> IsSettleState();
        Task<bool> IsRoleBottomChip(ulong playerId);
        Task<ulong> BankerId();
        Task OnClientSitDown(ulong playerId, ESeatPosition seat);
        Task OnClientLeaveRoom(ulong playerId);
        /// <summary>
        /// Returns the room role infos together with a count, as one tuple.
        /// </summary>
        Task<(List<stRoomRoleInfo>, int)> OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob);
        /// <summary>
        /// A bet names a chip amount and an EDiceResultType, the same pair that BankGoldEnough
        /// takes.
        /// </summary>
        Task OnClientConfirmChip(ulong playerId, double chip, EDiceResultType selectType);
        Task OnClientUnderBanker(ulong playerId);
        Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId);
        Task AddRole(stRoomRoleItem item);
        Task AddRobot(stRoomRoleItem item, int robotType);
        Task<bool> BankGoldEnough(EDiceResultType selectType, double chip);
    }

    /// <summary>A robot player in a DiceKing room: it gets the room's messages and bets.</summary>
    public interface IDiceKingRobot : IGrainWithStringKey
    {
        /// <summary>
        /// Each message reaches a robot with the player id and the room uuid beside the ProtoMsg.
        /// </summary>
        Task SendMsgToRobot(ulong playerId, ulong roomUuid, ProtoMsg msg);
    }
}
