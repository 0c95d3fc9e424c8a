/*
 * Hosts one Gobang room as an Orleans grain. Each activation creates a fresh GobangOnlineRoom, and
 * every interface call is forwarded to it, with synchronous results wrapped in completed tasks. A
 * timer ticks the room once a second, starting 100 ms after activation, and asks Orleans to
 * deactivate the grain once the room reports it has closed. Room state lives only in this
 * activation's memory, so it is gone once the grain deactivates.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.Service;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.Gobang;
using Protocols.ProtoMessage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace GobangPk
{
    public class GobangPkRoomGrain : Grain, IGobangPkRoomGrain
    {
        private ILogger logger;
        private GobangOnlineRoom room;
        /// <summary>
        /// Only the logger is kept here; the room is built in OnActivateAsync, where GrainFactory
        /// can be passed to it.
        /// </summary>
        public GobangPkRoomGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<GobangPkRoomGrain>();
        }
        public async override Task OnActivateAsync()
        {
            // A new, empty room per activation; nothing carries over from an earlier activation.
            room = new GobangOnlineRoom(GrainFactory);
            await base.OnActivateAsync();
            // First tick 100 ms after activation, then one every second while the activation
            // lives.
            base.RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }
        /// <summary>
        /// Ticks the room first, then requests deactivation once it is closed; Orleans deactivates
        /// after current work, so this tick completes normally.
        /// </summary>
        private Task HanlderTimer(object o)
        {
            room.OnTick();
            if (room.IsClose)
            {
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// The room notifies the others and settles the match, so the next timer tick sees it
        /// closed.
        /// </summary>
        Task IGobangPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }
        /// <summary>
        /// roomUuid is set before roles are added and loading starts, so it is already in place for
        /// anything that reads it during setup.
        /// </summary>
        Task IGobangPkRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems)
        {
            room.roomUuid = roomUuid;
            room.FirstInit(lstPlayerItems);
            return Task.CompletedTask;
        }
        Task<bool> IGobangPkRoomGrain.IsRoomFull()
        {
            return Task.FromResult(room.IsRoomFull());
        }
        Task<Dictionary<ulong, stRoleItem>> IGobangPkRoomGrain.GetAllRoleInfosAsync()
        {
            // Returns the room's task directly; the room queries each role in turn.
            return room.GetAllRoleInfosAsync();
        }
        Task<Protocols.GobangOnline.RoomInfo> IGobangPkRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }
        Task<bool> IGobangPkRoomGrain.IsPlayState()
        {
            return Task.FromResult(room.IsPlayState());
        }
        Task<bool> IGobangPkRoomGrain.RoleIsSetChessState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSetChessState(playerId));
        }
        Task<(bool, bool, uint)> IGobangPkRoomGrain.RoleSetChess(ulong playerId, int x, int y)
        {
            // An unknown player yields (false, false, 0) from the room.
            return Task.FromResult(room.RoleSetChess(playerId, x, y));
        }
        Task IGobangPkRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }
        Task<bool> IGobangPkRoomGrain.RoleIsPlaying(ulong playerId)
        {
            return Task.FromResult(room.RoleIsPlaying(playerId));
        }
        Task<bool> IGobangPkRoomGrain.RoleIsSettleState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSettleState(playerId));
        }
        Task<bool> IGobangPkRoomGrain.CanChangeTable(ulong playerId)
        {
            return Task.FromResult(room.CanChangeTable(playerId));
        }
        Task IGobangPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.OnClientRoleSetChess(ulong playerId, stChessPosition position, bool bWin, uint chessid)
        {
            // bWin is passed through as given; the room settles on it without recomputing the win.
            room.OnClientRoleSetChess(playerId, position, bWin, chessid);
            return Task.CompletedTask;
        }
        Task<List<stChessPosition>> IGobangPkRoomGrain.GetTargetRoleRegretChess(ulong playerId)
        {
            // An empty list means the player or an opponent is missing from the room.
            return Task.FromResult(room.GetTargetRoleRegretChess(playerId));
        }
        Task IGobangPkRoomGrain.OnClientAgreeRegret(ulong playerId, bool bAgree, List<stChessPosition> posLst)
        {
            room.OnClientAgreeRegret(playerId, bAgree, posLst);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.OnClientAgreeDrawn(ulong playerId, bool bAgree)
        {
            room.OnClientAgreeDrawn(playerId, bAgree);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.OnClientNextStep(ulong playerId)
        {
            room.OnClientNextStep(playerId);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }
        Task IGobangPkRoomGrain.OnClientAdmitDefeat(ulong playerId)
        {
            room.OnClientAdmitDefeat(playerId);
            return Task.CompletedTask;
        }
    }
}
