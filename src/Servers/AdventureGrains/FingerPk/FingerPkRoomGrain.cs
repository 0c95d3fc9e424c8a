/*
 * Hosts one finger-guessing room per grain: activation builds a FingerOnlineRoom, and every
 * interface call is passed straight through to that room object, with the grain only wrapping
 * results in tasks. A timer ticks the room about once a second and asks Orleans to deactivate the
 * grain once the room reports it is closed. The room is set up by MatchFirstInit or RaceFirstInit,
 * which set its uuid and config before calling FirstInit and then PostInit with the same player
 * list. All calls share the single room field, and Orleans runs turns of a non-reentrant grain one
 * at a time.
 */
using AdventureGrainInterfaces;
using GameLib;
using Microsoft.Extensions.Logging;
using Protocols;
using Orleans;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace FingerPk
{
    /// <summary>
    /// 猜拳房间，每个猜拳房间一个grain
    /// </summary>
    public class FingerPkRoomGrain : Grain, IFingerPkRoomGrain
    {
        private Microsoft.Extensions.Logging.ILogger logger;

        public FingerPkRoomGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext,
                                    AdventureService.IRedisServiceClient redisServiceClient,
                                    Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<FingerPkRoomGrain>();
        }

        private FingerOnlineRoom room;

        public override async Task OnActivateAsync()
        {
            // The room is created before base activation and before the timer exists, so every
            // interface call and timer tick finds it non-null.
            room = new FingerOnlineRoom(this.GrainFactory);

            await base.OnActivateAsync();

            // The first tick comes 100 ms after activation and later ticks come every second.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }

        private Task HanlderTimer(object o)
        {
            room.OnTick();
            if (room.IsClose)
            {
                // Deactivation happens only after the current work; a later call with the same key
                // would activate a new grain with a fresh, uninitialised room.
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }

        Task IFingerPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task IFingerPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A match room sets only the room type, so the race fields of the config keep their
        /// defaults.
        /// </summary>
        Task IFingerPkRoomGrain.MatchFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems)
        {
            Protocols.FingerOnline.RoomConfig config = new Protocols.FingerOnline.RoomConfig();
            config.eRoomType = Protocols.ERoomType.MatchRoom;
            // The uuid and config are assigned before FirstInit so that initialisation and
            // PostInit already see them.
            room.roomUuid = roomUuid;
            room.config = config;
            room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }

        Task IFingerPkRoomGrain.RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, Protocols.ERaceType raceType, ulong raceUuid)
        {
            Protocols.FingerOnline.RoomConfig config = new Protocols.FingerOnline.RoomConfig();
            // Unlike a match room, a race room also records the race type and race uuid so the
            // room can refer back to its race.
            config.eRoomType = Protocols.ERoomType.RaceRoom;
            config.raceType = raceType;
            config.raceUuid = raceUuid;
            room.roomUuid = roomUuid;
            room.config = config;
            room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }

        Task<Dictionary<ulong, Protocols.stRoleItem>> IFingerPkRoomGrain.GetAllRoleInfosAsync()
        {
            // The room's own task is returned as is, so the caller awaits the room's work
            // directly.
            return room.GetAllRoleInfosAsync();
        }

        Task<Protocols.FingerOnline.RoomInfo> IFingerPkRoomGrain.GetRoomInfo()
        {
            // The room info is built synchronously and then wrapped in a completed task.
            return Task.FromResult(room.GetRoomInfo());
        }

        Task IFingerPkRoomGrain.SendRoomMsg(Protocols.ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task IFingerPkRoomGrain.HandleLeaveRoom(ulong roleid)
        {
            room.HandleLeaveRoom(roleid);
            return Task.CompletedTask;
        }

        Task IFingerPkRoomGrain.SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        Task<bool> IFingerPkRoomGrain.RoleIsPlaying(ulong playerId)
        {
            bool result = this.room.RoleIsPlaying(playerId);
            return Task.FromResult(result);
        }

        Task<bool> IFingerPkRoomGrain.RoleIsSettleState(ulong playerId)
        {
            bool result = this.room.RoleIsSettleState(playerId);
            return Task.FromResult(result);
        }

        Task IFingerPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }

        Task IFingerPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        Task<bool> IFingerPkRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        Task IFingerPkRoomGrain.OnClientHandOut(ulong playerId, Protocols.FingerOnline.EFingerType fingerType)
        {
            room.OnClientHandOut(playerId, fingerType);
            return Task.CompletedTask;
        }
    }
}
