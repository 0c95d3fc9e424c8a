/*
 * Hosts one HundredCattleRoom per grain activation and passes each interface call straight to it,
 * wrapping the synchronous results in completed tasks. The room is built in OnActivateAsync, and
 * every method dereferences it, so they all depend on activation having run first; Orleans
 * finishes OnActivateAsync before it delivers any call. A grain timer drives the room through
 * OnTick and asks Orleans to deactivate the grain once the room reports IsClose. Timer ticks and
 * interface calls both run on the grain's single-threaded scheduler, so the room never sees two
 * callers at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;

using Protocols;
using Protocols.HundredCattle;
using AdventureGrainInterfaces;
using GameLib;
using AdventureService;
using Utility;

namespace HundredCattle
{
    public class HundredCattleRoomGrain : Grain, IHundredCattleRoomGrain
    {
        private ILogger logger;
    
        /// <summary>
        /// Null until OnActivateAsync; it is replaced with a fresh room on each activation, so room
        /// state lasts only as long as one activation.
        /// </summary>
        HundredCattleRoom room = null;

        /// <summary>
        /// Only the logger is built here; the other injected services are not stored, and the room
        /// is created later, during activation.
        /// </summary>
        public HundredCattleRoomGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<HundredCattleRoomGrain>();
      
        }

        public override async Task OnActivateAsync()
        {
            // Created before the timer is registered, so the first tick always finds a non-null
            // room.
            room = new HundredCattleRoom(GrainFactory);
            
            await base.OnActivateAsync();

            // The first tick comes 100 ms after activation, with a 1 ms period requested after
            // that; Orleans does not start a tick while the previous callback's task is still
            // pending, so ticks never overlap.
            base.RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(1));
        }

        /// <summary>
        /// Advances the room by one step, then checks IsClose, so a room that closes during this
        /// tick is marked for deactivation on the same tick; DeactivateOnIdle waits for the current
        /// turn to end, and the timer goes away with the activation.
        /// </summary>
        private Task HanlderTimer(Object o)
        {
            room.OnTick();

            if (room.IsClose)
            {
                base.DeactivateOnIdle();
            }

            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The uuid is assigned before FirstInit so the room already carries its id while it places
        /// the two no-seat lists and the seat list.
        /// </summary>
        Task IHundredCattleRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> noSeatItems1, List<stRoomRoleItem> noSeatItems2, List<stRoomRoleItem> seatItems)
        {
            room.roomUuid = roomUuid;
            room.FirstInit(noSeatItems1, noSeatItems2, seatItems);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The query methods from here down return the room's current value at the moment of the
        /// call, taken inside this grain turn.
        /// </summary>
        Task<bool> IHundredCattleRoomGrain.IsRoomFull()
        {
            return Task.FromResult(room.IsRoomFull());
        }


        Task<RoomInfo> IHundredCattleRoomGrain.GetRoomInfo(ulong selfRoleId)
        {
            RoomInfo info = room.GetRoomInfo(selfRoleId);
            return Task.FromResult(info);
        }

        Task IHundredCattleRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        Task<bool> IHundredCattleRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        Task<bool> IHundredCattleRoomGrain.IsWaitSelectState()
        {
            return Task.FromResult(room.IsWaitSelectState);
        }

        Task<bool> IHundredCattleRoomGrain.HasSeat(ESeatPosition seat)
        {
            return Task.FromResult(room.HasSeat(seat));
        }

        Task<ulong> IHundredCattleRoomGrain.GetSeatHasRoleid(ESeatPosition seat)
        {
            return Task.FromResult(room.GetSeatHasRoleid(seat));
        }

        Task<bool> IHundredCattleRoomGrain.IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId)
        {
            return Task.FromResult(room.IsBigSeatRoleGold(selfRoleId, otherRoleId));
        }

        /// <summary>
        /// Forwards to RoleSitDownKickOut with the same argument order: kickRoleid first, then
        /// roleid.
        /// </summary>
        Task IHundredCattleRoomGrain.KickOneRoleFormSeats(ulong kickRoleid, ulong roleid)
        {
            room.RoleSitDownKickOut(kickRoleid, roleid);
            return Task.CompletedTask;
        }

        Task<List<ulong>> IHundredCattleRoomGrain.NoSeatRoleLst()
        {
            return Task.FromResult(room.NoSeatRoleIds);
        }

        Task<List<ulong>> IHundredCattleRoomGrain.HasSeatRoleLst()
        {
            return Task.FromResult(room.SeatRoleIds);
        }

        Task<List<stRoomRoleInfo>> IHundredCattleRoomGrain.GetRoomRoleInfoLst(List<ulong> roleIdLst)
        {
            return Task.FromResult(room.GetRoomRoleInfoLst(roleIdLst));
        }

        Task<List<ulong>> IHundredCattleRoomGrain.RobotLst()
        {
            return Task.FromResult(room.RobotIds);
        }

        Task<bool> IHundredCattleRoomGrain.IsSettleState()
        {
            return Task.FromResult(room.IsSettleState);
        }
  
        Task<bool> IHundredCattleRoomGrain.IsRoleBottomChip(ulong playerId)
        {
            return Task.FromResult(room.IsRoleBottomChip(playerId));
        }

        Task<ulong> IHundredCattleRoomGrain.BankerId()
        {
            return Task.FromResult(room.BankerId);
        }

        Task IHundredCattleRoomGrain.OnClientSitDown(ulong playerId, ESeatPosition seat)
        {
            room.OnClientSitDown(playerId, seat);
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the room's (seat list, result code) tuple unchanged.
        /// </summary>
        Task<(List<stRoomRoleInfo> seatlst, int result)> IHundredCattleRoomGrain.OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob)
        {
            return Task.FromResult(room.OnClientRobBanker(playerId, ropGold, isAutoRob));
        }

        Task IHundredCattleRoomGrain.OnClientConfirmChip(ulong playerId, double chip, EDiceResultType selectType)
        {
            room.OnClientConfirmChip(playerId, chip, selectType);
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.OnClientUnderBanker(ulong playerId)
        {
            room.OnClientUnderBanker(playerId);
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            room.OnClientEffect(playerId, itemId, objRoleId);
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.AddRole(stRoomRoleItem item)
        {
            // The fields of item are passed through along with a fixed last argument of 1; the
            // role that AddRole returns is discarded here.
            room.AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 1);  
            return Task.CompletedTask;
        }

        Task IHundredCattleRoomGrain.AddRobot(stRoomRoleItem item, int robotType)
        {
            // Uses the same AddRole call as AddRole above, but keeps the returned role so it can
            // set robotType on it.
            HundredCattleRole role = room.AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 1);
            role.robotType = robotType;
            // Only robot type 3 is also placed into a seat through SetRoleSeat; robots of other
            // types are added without a seat.
            if (robotType == 3)
            {
                room.SetRoleSeat(role);
            }
            return Task.CompletedTask;
        }

        Task<bool> IHundredCattleRoomGrain.BankGoldEnough(EDiceResultType selectType, double chip)
        {
            return Task.FromResult(room.BankGoldEnough(selectType, chip));
        }
    }
}
