/*
 * Holds one StarlistOnlineRoom per activation, keyed by room uuid, and passes each interface call
 * on to it. Results from synchronous room methods are wrapped in completed tasks. MatchFirstInit
 * builds a rank-match config and RaceFirstInit builds an activity-race config with race type and
 * uuid. Both read the change-star probability from static data and set uuid and config before
 * FirstInit and then PostInit. A timer ticks the room and deactivates the grain once the room
 * reports it is closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.StarlistOnline;
using Utility;

namespace StarlistPk
{
    public class StarlistPkRoomGrain : Grain, IStarlistPkRoomGrain
    {
        ILogger logger;
        StarlistOnlineRoom room;
        public StarlistPkRoomGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<StarlistPkRoomGrain>();
        }
        public override async Task OnActivateAsync()
        {
            // The room is built before the timer starts, so a tick never finds it null. Each new
            // activation starts with a fresh, uninitialised room.
            room = new StarlistOnlineRoom(GrainFactory);
            await base.OnActivateAsync();
            // The first tick comes 100 ms after activation, then one tick every second.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }


        private Task HanlderTimer(object o)
        {
            room.OnTick();
            if(room.IsClose==true)
            {
                // After deactivation, the next call to this key activates a new grain with a new
                // empty room.
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }

        Task IStarlistPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task IStarlistPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        Task IStarlistPkRoomGrain.MatchFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems)
        {
            RoomConfig c = new RoomConfig();
            // The rank-match path sets only the room type; the race fields stay at their defaults.
            c.eRoomType = ERoomType.RankMatchPk;
            c.changeStarProbability = StaticData.StaticDataMgr.GetInstance().xmlData.starlistConfig.ChangeStarProbability;

            this.room.roomUuid = roomUuid;
            this.room.config = c;
            room.FirstInit(lstPlayerItems);
            // FirstInit and PostInit receive the same role list, in that order.
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }


        Task IStarlistPkRoomGrain.RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, ulong raceUuid)
        {
            RoomConfig c = new RoomConfig();
            // This path differs from MatchFirstInit only in the room type and the race type and
            // uuid it records.
            c.eRoomType = ERoomType.ActivityMatchPk;
            c.raceType = raceType;
            c.raceUuid = raceUuid;
            c.changeStarProbability = StaticData.StaticDataMgr.GetInstance().xmlData.starlistConfig.ChangeStarProbability;

            this.room.roomUuid = roomUuid;
            this.room.config = c;
            room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }
        Task<Dictionary<ulong, stRoleItem>> IStarlistPkRoomGrain.GetAllRoleInfosAsync()
        {
            return room.GetAllRoleInfosAsync();
        }
        Task<RoomInfo> IStarlistPkRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }
        Task IStarlistPkRoomGrain.SendRoomMsg(Protocols.ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task IStarlistPkRoomGrain.HandleLeaveRoom(ulong roleid)
        {
            room.HandleLeaveRoom(roleid);
            return Task.CompletedTask;
        }

        Task IStarlistPkRoomGrain.SendRoomMsgEx(ulong roleid, Protocols.ProtoBody msg)
        {
            room.SendRoomMsgEx( roleid,  msg);
            return Task.CompletedTask; 
        }

        Task<bool> IStarlistPkRoomGrain.RoleIsPlaying(ulong playerId)
        {
            return Task.FromResult(room.RoleIsPlaying(playerId)); 
        }

        Task<bool> IStarlistPkRoomGrain.RoleIsSettleState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSettleState(playerId));
        }

        Task IStarlistPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }

        Task IStarlistPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom( playerId);
            return Task.CompletedTask;
        }

        Task<bool> IStarlistPkRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        Task<(int score, int combo)> IStarlistPkRoomGrain.OnClientRemove(ulong playerId, List<StarBlockType> starLst, int count, bool bCombo)
        {
            // The room's score and combo pair is returned unchanged inside a completed task.
            var tuple = room.OnClientRemove(playerId, starLst, count, bCombo);
            return Task.FromResult<(int score, int combo)>(tuple);
        }

        Task IStarlistPkRoomGrain.OnClientChange(ulong playerId, List<StarBlockType> starLst)
        {
            this.room.OnClientChange(playerId, starLst);
            return Task.CompletedTask;
        }
    }
}
