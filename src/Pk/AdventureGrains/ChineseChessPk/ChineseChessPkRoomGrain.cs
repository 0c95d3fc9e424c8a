/*
 * Orleans grain that owns one ChineseChessOnlineRoom and exposes it through
 * IChineseChessPkRoomGrain. Each activation builds a fresh room in memory, and a timer ticks it
 * once a second. Once settlement sets IsClose, the timer deactivates the grain. Every interface
 * method forwards straight to the room and wraps results in completed tasks; Orleans runs these
 * calls one at a time on the grain, and the room itself holds no locks.
 */
using AdventureGrainInterfaces;
using GameLib;
using Microsoft.Extensions.Logging;
using Protocols;
using Protocols.ChineseChessOnline;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChineseChessPk
{
    public class ChineseChessPkRoomGrain : Orleans.Grain, IChineseChessPkRoomGrain
    {
        private ILogger logger;
        private ChineseChessOnlineRoom room;
        /// <summary>
        /// Only the logger factory is used; the activation context and Redis client are accepted
        /// but not stored.
        /// </summary>
        public ChineseChessPkRoomGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<ChineseChessPkRoomGrain>();
        }
        public override async Task OnActivateAsync()
        {
            // Created here rather than in the constructor so GrainFactory can be passed in; each
            // activation starts from an empty room in Wait.
            room = new ChineseChessOnlineRoom(GrainFactory);
            await base.OnActivateAsync();
            // The first tick comes after 100 ms, then one every second.
            RegisterTimer(HanlderTimer, null, System.TimeSpan.FromMilliseconds(100), System.TimeSpan.FromSeconds(1));
        }
        Task HanlderTimer(object o)
        {
            room.OnTick();
            if (room.IsClose)
            {
                // Lets the activation end once current work finishes; a later call would then
                // activate a new, empty room.
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }

        Task IChineseChessPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems)
        {
            // The id is set before roles are added, so IsNull turns false for this activation.
            room.roomUuid = roomUuid;
            room.FirstInit(lstPlayerItems);
            return Task.CompletedTask;
        }
        Task<bool> IChineseChessPkRoomGrain.IsRoomFull()
        {
            return Task.FromResult(room.IsRoomFull());
        }
        Task<Dictionary<ulong, stRoleItem>> IChineseChessPkRoomGrain.GetAllRoleInfosAsync()
        {
            // Returns the room's task directly, so the call completes only after every role's info
            // has been awaited.
            return room.GetAllRoleInfosAsync();
        }
        Task<RoomInfo> IChineseChessPkRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }
        Task<bool> IChineseChessPkRoomGrain.IsPlayState()
        {
            return Task.FromResult(room.IsPlayState());
        }
        Task<bool> IChineseChessPkRoomGrain.RoleIsSetChessState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSetChessState(playerId));
        }
        Task IChineseChessPkRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.HandleLeaveRoom(ulong roleid)
        {
            room.HandleLeaveRoom(roleid);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }
        Task<bool> IChineseChessPkRoomGrain.RoleIsPlaying(ulong playerId)
        {
            return Task.FromResult(room.RoleIsPlaying(playerId));
        }
        Task<bool> IChineseChessPkRoomGrain.RoleIsSettleState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSettleState(playerId));
        }

        Task IChineseChessPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.OnClientAgreeDrawn(ulong playerId, bool bAgree)
        {
            room.OnClientAgreeDrawn(playerId, bAgree);
            return Task.CompletedTask;
        }

        Task IChineseChessPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.OnClientAdmitDefeat(ulong playerId)
        {
            room.OnClientAdmitDefeat(playerId);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.OnClientSetChess(ulong playerId, int mv)
        {
            room.OnClientSetChess(playerId, mv);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.OnClientAgreeRegret(ulong playerId, bool bAgree)
        {
            room.OnClientAgreeRegret(playerId, bAgree);
            return Task.CompletedTask;
        }
        Task IChineseChessPkRoomGrain.OnClientSettle(ulong winRoleId, ESettleType settleType)
        {
            // The caller's winner and settle type pass through unchecked.
            room.OnClientSettle(winRoleId, settleType);
            return Task.CompletedTask;
        }
        Task<bool> IChineseChessPkRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }
        Task<bool> IChineseChessPkRoomGrain.IsAISet()
        {
            // Reports whether a robot has ever held the turn in this room.
            return Task.FromResult(room.aiSet);
        }
    }
}
