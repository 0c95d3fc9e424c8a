/*
 * Hosts one dragon-tiger room as an Orleans grain around a DragonTigerFightRoom object that holds
 * all the room logic. Every interface method forwards straight to that object and wraps its
 * synchronous result in a completed task. Because nothing awaits, each call finishes within one
 * grain turn and does not interleave with the timer. A timer ticks the room every 10 ms and asks
 * for deactivation once the room reports it is closed.
 */
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.DragonTigerFight;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace DragonTigerFight
{
    public class DragonTigerFightRoomGrain : Grain, IDragonTigerFightRoomGrain
    {
        private ILogger logger;
        /// <summary>
        /// Created in OnActivateAsync, so each activation starts with a new room object.
        /// </summary>
        DragonTigerFightRoom room;

        public DragonTigerFightRoomGrain(
                IGrainActivationContext grainActivationContext
                , IRedisServiceClient redisServiceClient
                , ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DragonTigerFightRoomGrain>();
        }

        public override async Task OnActivateAsync()
        {
            // The room is built before the timer is registered, so the first tick always has a
            // room to drive.
            room = new DragonTigerFightRoom(GrainFactory);
            await base.OnActivateAsync();
            // The first tick comes 100 ms after activation, then one every 10 ms.
            RegisterTimer(HanlderTimer
                , null
                , System.TimeSpan.FromMilliseconds(100)
                , System.TimeSpan.FromMilliseconds(10)
                );
        }



        private Task HanlderTimer(object o)
        {
            room.OnTick();
            // A closed room asks the runtime to deactivate the grain once idle; the check repeats
            // on every tick until then.
            if(room.IsClose)
            {
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }


        Task IDragonTigerFightRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task IDragonTigerFightRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The id is set before FirstInit so the room already knows it while processing the three
        /// initial role lists.
        /// </summary>
        Task IDragonTigerFightRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> noSeatItems1, List<stRoomRoleItem> noSeatItems2, List<stRoomRoleItem> seatItems)
        {
            room.roomUuid = roomUuid;
            room.FirstInit(noSeatItems1, noSeatItems2, seatItems);
            return Task.CompletedTask;
        }

        Task<bool> IDragonTigerFightRoomGrain.IsRoomFull()
        {
            return Task.FromResult(room.IsRoomFull());
        }

        Task<RoomInfo> IDragonTigerFightRoomGrain.GetRoomInfo(ulong selfRoleId)
        {
            return Task.FromResult(room.GetRoomInfo(selfRoleId));
        }

        Task IDragonTigerFightRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }
        Task IDragonTigerFightRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        Task<bool> IDragonTigerFightRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        Task<bool> IDragonTigerFightRoomGrain.IsWaitSelectState()
        {
            return Task.FromResult(room.IsWaitSelectState);
        }

        Task<bool> IDragonTigerFightRoomGrain.HasSeat(ESeatPosition seat)
        {
            return Task.FromResult(room.HasSeat(seat));
        }

        Task<ulong> IDragonTigerFightRoomGrain.GetSeatHasRoleid(ESeatPosition seat)
        {
            return Task.FromResult(room.GetSeatHasRoleid(seat));
        }

        Task<bool> IDragonTigerFightRoomGrain.IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId)
        {
            return Task.FromResult(room.IsBigSeatRoleGold(selfRoleId, otherRoleId));
        }

        Task IDragonTigerFightRoomGrain.KickOneRoleFormSeats(ulong kickRoleid, ulong roleid)
        {
            // The interface name and the room method differ; both ids pass through in the same
            // order.
            room.RoleSitDownKickOut(kickRoleid, roleid);
            return Task.CompletedTask;
        }

        Task<List<ulong>> IDragonTigerFightRoomGrain.NoSeatRoleLst()
        {
            return Task.FromResult(room.NoSeatRoleIds);
        }

        Task<List<ulong>> IDragonTigerFightRoomGrain.HasSeatRoleLst()
        {
            return Task.FromResult(room.SeatRoleIds);
        }

        Task<List<stRoomRoleInfo>> IDragonTigerFightRoomGrain.GetRoomRoleInfoLst(List<ulong> roleIdLst)
        {
            return Task.FromResult(room.GetRoomRoleInfoLst(roleIdLst));
        }

        Task<List<ulong>> IDragonTigerFightRoomGrain.RobotLst()
        {
            return Task.FromResult(room.RobotIds);
        }

        Task<bool> IDragonTigerFightRoomGrain.IsSettleState()
        {
            return Task.FromResult(room.IsSettleState);
        }

        Task<bool> IDragonTigerFightRoomGrain.IsRoleBottomChip(ulong playerId)
        {
            return Task.FromResult(room.IsRoleBottomChip(playerId));
        }

        Task<ulong> IDragonTigerFightRoomGrain.BankerId()
        {
            return Task.FromResult(room.BankerId);
        }

        Task IDragonTigerFightRoomGrain.OnClientSitDown(ulong playerId, ESeatPosition seat)
        {
            room.OnClientSitDown(playerId, seat);
            return Task.CompletedTask;
        }

        Task IDragonTigerFightRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        Task IDragonTigerFightRoomGrain.OnClientConfirmChip(ulong playerId, double chip, EChipResultType selectType)
        {
            room.OnClientConfirmChip(playerId, chip, selectType);
            return Task.CompletedTask;
        }

        Task IDragonTigerFightRoomGrain.OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            room.OnClientEffect(playerId, itemId, objRoleId);
            return Task.CompletedTask;
        }

        Task IDragonTigerFightRoomGrain.AddRole(stRoomRoleItem item)
        {
            // Roles added here are created with robot type One and are not seated; only AddRobot
            // seats a role.
            room.AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, eRobotType.One);
            return Task.CompletedTask;
        }

        Task IDragonTigerFightRoomGrain.AddRobot(stRoomRoleItem item, int robotType)
        {
            // This is the same creation as AddRole, after which the robot type is overwritten from
            // the integer argument and the role is seated through SetRoleSeat.
            var role = room.AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, eRobotType.One);
            role.robotType = (eRobotType)robotType;
            room.SetRoleSeat(role);
            return Task.CompletedTask;
        }

        Task<(List<stRoomRoleInfo>, int)> IDragonTigerFightRoomGrain.OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob)
        {
            // The tuple computed by the room is returned unchanged.
            return Task.FromResult(room.OnClientRobBanker(playerId, ropGold, isAutoRob));
        }

        Task IDragonTigerFightRoomGrain.OnClientUnderBanker(ulong playerId)
        {
            room.OnClientUnderBanker(playerId);
            return Task.CompletedTask;
        }

        Task<bool> IDragonTigerFightRoomGrain.BankGoldEnough(EChipResultType selectType, double chip)
        {
            return Task.FromResult(room.BankGoldEnough(selectType, chip));
        }

    }
}
