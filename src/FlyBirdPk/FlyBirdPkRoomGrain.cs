/*
 * Hosts one fly-bird PK room as an Orleans grain, forwarding every interface call to a single
 * FlyBirdOnlineRoom while a timer drives the room's game loop. The room object is created on
 * activation, and FirstInit or RaceFirstInit then supplies its uuid, config and players. Client
 * messages (load finished, jump, hits, standing on a stone, next step, leaving) and queries pass
 * straight through, with synchronous results wrapped in completed tasks. When a tick finds the
 * room closed, the grain asks to be deactivated.
 */
using System;
using AdventureGrainInterfaces;
using GameLib;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Providers;
using Orleans.Runtime;
using Protocols;
using Protocols.FlyBirdOnline;
using Utility;

namespace FlyBirdPk
{
    /// <summary>
    /// grain的接口类
    /// </summary>
    public class FlyBirdPkRoomGrain : Grain, IFlyBirdPkRoomGrain
    {
        /// <summary>
        /// Created in the constructor from the injected factory; the same logger instance is handed
        /// to the room on activation.
        /// </summary>
        ILogger logger;
        /// <summary>
        /// The one room this grain wraps; it is null until OnActivateAsync runs, and every
        /// interface method dereferences it.
        /// </summary>
        FlyBirdOnlineRoom room;
        /******************************************/
        // constructor
        /******************************************/
        public FlyBirdPkRoomGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<FlyBirdPkRoomGrain>();
        }

        /******************************************/
        // base function
        /******************************************/
        public override async Task OnActivateAsync()
        {
            // Built before the timer is registered, so the first tick always finds a room.
            room = new FlyBirdOnlineRoom(GrainFactory, logger);
            await base.OnActivateAsync();
            // First tick after 100 ms, then every 30 ms; each tick is one OnTick of the room.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(30));
        }

        private Task HanlderTimer(object o)
        {
            room.OnTick();
            // Checked right after the tick so a room that closed during this tick is released;
            // DeactivateOnIdle only marks the grain, which is deactivated once idle, and its timer
            // goes with it.
            if (room.IsClose)
            {
                this.DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }


        Task IFlyBirdPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task IFlyBirdPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.FirstInit(ulong roomUuid, RoomConfig config, List<stRoomRoleItem> lstPlayerItems)
        {
            // The uuid and config are assigned before FirstInit and PostInit run, so both see
            // them; FirstInit always precedes PostInit with the same player list.
            room.roomUuid = roomUuid;
            room.config = config;
            room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ulong raceUuid)
        {
            room.roomUuid = roomUuid;
            // Race rooms get a config built here instead of passed in: race type, the given race
            // uuid and 25 stones in total, the same total the rank match center sets for ranked
            // rooms.
            RoomConfig config = new RoomConfig();
            config.eRoomType = ERoomType.Type_Race;
            config.raceUuid = raceUuid;
            config.totalStone = 25;
            room.config = config;
            room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }
        Task<bool> IFlyBirdPkRoomGrain.RoleCanChangeTable(ulong playerId)
        {
            return Task.FromResult(room.RoleCanChangeTable(playerId));
        }
        Task<bool> IFlyBirdPkRoomGrain.RoleIsSettleState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSettleState(playerId));
        }
        Task<bool> IFlyBirdPkRoomGrain.IsPlayState()
        {
            return Task.FromResult(room.IsPlayState());
        }
        Task<RoomInfo> IFlyBirdPkRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }
        /// <summary>
        /// Returns the room's own task, so the caller awaits the room's asynchronous gathering of
        /// role infos rather than a completed result.
        /// </summary>
        Task<Dictionary<ulong, stRoleItem>> IFlyBirdPkRoomGrain.GetAllRoleInfosAsync()
        {
            return room.GetAllRoleInfosAsync();
        }
        Task IFlyBirdPkRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        /******************************************/
        // player network message
        /******************************************/
        Task IFlyBirdPkRoomGrain.OnClientGetObstacle(ulong playerId)
        {
            room.OnClientGetObstacle(playerId);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.OnClientJumpStart(ulong playerId)
        {
            room.OnClientJumpStart(playerId);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Client-reported values (obstacle id, stone type, current stone count, seat) are passed
        /// through unchanged; this grain does no checking of its own.
        /// </summary>
        Task IFlyBirdPkRoomGrain.OnClientHitByStone(ulong playerId, uint obstacleId, EStoneType stoneType, uint currentStone)
        {
            room.OnClientHitByStone(playerId, obstacleId, stoneType, currentStone);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.OnClientHitByFire(ulong playerId, uint obstacleId, uint currentStone, ESeatPosition seat)
        {
            room.OnClientHitByFire(playerId, obstacleId, currentStone, seat);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.OnClientStandStone(ulong playerId, uint obstacleId, EStoneType stoneType, float positionX)
        {
            room.OnClientStandStone(playerId, obstacleId, stoneType, positionX);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.OnClientNextStep(ulong playerId)
        {
            room.OnClientNextStep(playerId);
            return Task.CompletedTask;
        }
        Task IFlyBirdPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }
    }
}
