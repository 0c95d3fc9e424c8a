/*
 * Hosts one LandlordOnlineRoom per grain activation and forwards each interface call to it,
 * wrapping its results in completed tasks. The room is created on activation, and a timer first
 * fires after 100 ms and then every second. Each tick runs the room's OnTick, and once the room
 * reports IsClose the grain asks to be deactivated. Both init calls set roomUuid and then run
 * FirstInit followed by PostInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.LandlordOnline;

namespace LandlordPk
{
    public class LandlordPkRoomGrain : Grain, ILandlordPkRoomGrain
    {
        private ILogger logger;


        private LandlordOnlineRoom room = null;

        public LandlordPkRoomGrain(IGrainActivationContext grainActivationContext,
            AdventureService.IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<LandlordPkRoomGrain>();
        }

        public override async Task OnActivateAsync()
        {
            // The room is created before the timer is registered, so the timer callback never sees
            // a null room.
            room = new LandlordOnlineRoom(GrainFactory);

            await base.OnActivateAsync();
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }

        private Task HanlderTimer(object o)
        {
            room.OnTick();

            if (room.IsClose)
            {
                // This only requests deactivation when idle; the room's state is dropped when the
                // activation ends.
                DeactivateOnIdle();
            }

            return Task.CompletedTask;
        }



        Task ILandlordPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task ILandlordPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        /// <summary>
        /// roomUuid is set first so IsNull turns false; PostInit must follow FirstInit because it
        /// looks up the roles that FirstInit added.
        /// </summary>
        Task ILandlordPkRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, RoomConfig config)
        {
            room.roomUuid = roomUuid;
            room.FirstInit(lstPlayerItems, config);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds a race config holding only the room type, race type and race id; the other config
        /// fields keep their defaults.
        /// </summary>
        Task ILandlordPkRoomGrain.RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, ulong raceUuid)
        {
            room.roomUuid = roomUuid;

            RoomConfig config = new RoomConfig();
            // 1-Gold 2-Race
            config.eRoomType = ERoomType.ERoomTypeRace;
            config.raceType = raceType;
            config.raceUuid = raceUuid;
            room.FirstInit(lstPlayerItems, config);
            room.PostInit(lstPlayerItems);
            return Task.CompletedTask;
        }

        Task<bool> ILandlordPkRoomGrain.IsRoomFull()
        {
            return Task.FromResult(this.room.IsRoomFull());
        }
        /// <summary>
        /// Returns the room's task directly, so callers await the sequential per-role lookups.
        /// </summary>
        Task<Dictionary<ulong, stRoleItem>> ILandlordPkRoomGrain.GetAllRoleInfosAsync()
        {
            return room.GetAllRoleInfosAsync();
        }

        Task<RoomInfo> ILandlordPkRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }

        Task ILandlordPkRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task ILandlordPkRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        Task<bool> ILandlordPkRoomGrain.RoleIsPlaying(ulong playerId)
        {
            return Task.FromResult(this.room.RoleIsPlaying(playerId));
        }

        Task ILandlordPkRoomGrain.OnClientHandOutCard(ulong playerId, List<uint> lstCards, bool bHandOut)
        {
            room.OnClientHandOutCard(playerId, lstCards, bHandOut);
            return Task.CompletedTask;
        }


        Task ILandlordPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }

        Task ILandlordPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        Task<bool> ILandlordPkRoomGrain.RoleIsHandOutCardState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsHandOutCardState(playerId));
        }

        Task<bool> ILandlordPkRoomGrain.RoleHasHandCard(ulong playerId, List<uint> lstCards)
        {
            return Task.FromResult(room.RoleHasHandCard(playerId, lstCards));
        }

        Task<bool> ILandlordPkRoomGrain.RoleCanHandCard(ulong playerId, List<uint> lstCards)
        {
            return Task.FromResult(room.RoleCanHandCard(playerId, lstCards));
        }

        Task<bool> ILandlordPkRoomGrain.IsNull()
        {
            return Task.FromResult(this.room.IsNull());
        }

        /// <summary>
        /// Does nothing when no role is seated; otherwise the first seated role is made winner and
        /// Settle is started, and this returns without waiting for it to finish.
        /// </summary>
        Task ILandlordPkRoomGrain.CloseRoomByGm()
        {
            if (this.room.lstRoles.Count <= 0)
                return Task.CompletedTask;

            this.room.roundInfo.settleInfo.winRoleId = this.room.lstRoles[0].roleid;
            this.room.Settle();
            return Task.CompletedTask;
        }
    }
}
