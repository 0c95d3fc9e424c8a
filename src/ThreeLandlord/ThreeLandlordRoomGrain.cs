/*
 * An Orleans grain that owns one ThreeLandlordRoom and passes each interface call straight through
 * to it, wrapping synchronous results in already-completed tasks. The room is built on activation
 * with the grain factory and logger. A timer then drives room.OnTick, and the grain asks Orleans
 * to deactivate itself once the room reports IsClose. FirstInit stores the room id and config on
 * the room before running its two-step initialisation. The per-player state queries answer false
 * for players the room has no role for.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Providers;
using Orleans.Runtime;
using Protocols;
using Protocols.ThreeLandlord;

namespace ThreeLandlord
{
    public class ThreeLandlordRoomGrain : Orleans.Grain, IThreeLandlordRoomGrain
    {
        /// <summary>
        /// Created in the constructor and handed to the room, so the grain and the room log under
        /// the ThreeLandlordRoomGrain category.
        /// </summary>
        private ILogger logger = null;
        /// <summary>
        /// Null until OnActivateAsync runs; every interface method dereferences it, relying on
        /// Orleans activating the grain before delivering calls.
        /// </summary>
        private ThreeLandlordRoom room;

        /// <summary>
        /// Only the logger factory is used here; the other injected services are not stored.
        /// </summary>
        public ThreeLandlordRoomGrain(IGrainActivationContext grainActivationContext,
            IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<ThreeLandlordRoomGrain>();
        }

        public override async Task OnActivateAsync()
        {
            // The room is built before the timer is registered, so the first tick never finds it
            // null.
            room = new ThreeLandlordRoom(GrainFactory, logger);
            await base.OnActivateAsync();
            // The first tick fires 100 ms after activation, then once per second for the life of
            // the activation.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }

        private Task HanlderTimer(object o)
        {
            room.OnTick();
            // Closing is polled once per tick, so after the room closes, deactivation can lag by
            // up to about a second.
            if (room.IsClose)
            {
                // This only marks the activation for collection after the current turn, and the
                // room object goes with it.
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }

        public Task OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        public Task OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        /// <summary>
        /// roomUuid and config are assigned before FirstInit so the room can read them during
        /// setup; PostInit runs only after the awaited FirstInit finishes.
        /// </summary>
        public async Task FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, RoomConfig config)
        {
            room.roomUuid = roomUuid;
            room.config = config;
            await room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
        }

        public Task<RoomConfig> GetRoomConfig()
        {
            // Returns whatever config the room holds, which FirstInit set; earlier calls see the
            // room's initial value.
            return Task.FromResult(room.config);
        }

        public Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            return room.GetAllRoleInfosAsync();
        }

        public Task<RoomInfo> GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }

        public Task SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        public Task HandleLeaveRoom(ulong roleid)
        {
            room.HandleLeaveRoom(roleid);
            return Task.CompletedTask;
        }

        public Task SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The room decides whether the player is in settlement; the grain only wraps the answer.
        /// </summary>
        public Task<bool> RoleIsSettleState(ulong playerId)
        {
            return Task.FromResult(room.RoleIsSettleState(playerId));
        }

        public Task OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }

        public Task OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        public Task<bool> IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        /// <summary>
        /// A player with no role in this room is reported as not in the call-landlord state, rather
        /// than raising an error; the four queries below follow the same rule.
        /// </summary>
        public Task<bool> IsInCallLandlordState(ulong playerId)
        {
            var role = room.GetRole(playerId);
            if (role == null)
                return Task.FromResult(false);
            return Task.FromResult(role.IsCallLandlordState);
        }

        public Task<bool> IsInRobLandlordState(ulong playerId)
        {
            var role = room.GetRole(playerId);
            if (role == null)
                return Task.FromResult(false);
            return Task.FromResult(role.IsRobLandlordState);
        }

        public Task<bool> IsInDoubleState(ulong playerId)
        {
            var role = room.GetRole(playerId);
            if (role == null)
                return Task.FromResult(false);
            return Task.FromResult(role.IsDoubleScaleState);
        }

        public Task<bool> IsInHandOutState(ulong playerId)
        {
            var role = room.GetRole(playerId);
            if (role == null)
                return Task.FromResult(false);
            return Task.FromResult(role.IsInHandOutState);
        }

        public Task<bool> IsInCanDismissState(ulong playerId)
        {
            var role = room.GetRole(playerId);
            if (role == null)
                return Task.FromResult(false);
            return Task.FromResult(role.IsInCanDismissState);
        }

        public Task OnClientCallLandlord(ulong playerId, bool bCall, EScoreType score)
        {
            room.OnClientCallLandlord(playerId, bCall, score);
            return Task.CompletedTask;
        }

        public Task OnClientRobLandlord(ulong playerId, bool bRob, EScoreType score)
        {
            room.OnClientRobLandlord(playerId, bRob, score);
            return Task.CompletedTask;
        }


        public Task OnClientDoubleScales(ulong playerId, bool bDouble)
        {
            room.OnClientDoubleScales(playerId, bDouble);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the room's verdict without changing state, so callers can validate a play before
        /// sending it with OnClientHandOutCards.
        /// </summary>
        public Task<bool> CheckCardsValid(ulong playerId, bool bHandOut, List<uint> lstCards)
        {
            bool bResult = room.CheckCardsValid(playerId, bHandOut, lstCards);
            return Task.FromResult(bResult);
        }

        public Task OnClientHandOutCards(ulong playerId, bool bHandOut, List<uint> lstCards)
        {
            room.OnClientHandOutCards(playerId, bHandOut, lstCards);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The room's integer result code is passed back to the caller unchanged.
        /// </summary>
        public Task<int> OnClientDismissGame(ulong playerId)
        {
            int result = room.OnClientDismissGame(playerId);
            return Task.FromResult(result);
        }

        public Task OnClientDismissAgree(ulong playerId, bool bAgree)
        {
            room.OnClientDismissAgree(playerId, bAgree);
            return Task.CompletedTask;
        }

        public Task OnClientChat(ulong playerId, uint chatId)
        {
            room.OnClientChat(playerId, chatId);
            return Task.CompletedTask;
        }

        public Task OnClientEmoticon(ulong playerId, uint iconId)
        {
            room.OnClientEmoticon(playerId, iconId);
            return Task.CompletedTask;
        }

        public Task OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            room.OnClientEffect(playerId, itemId, objRoleId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// With no roles the GM close does nothing and the room is not settled.
        /// </summary>
        public Task CloseRoomByGm()
        {
            if(room.lstRoles.Count <= 0)
                return Task.CompletedTask;

            // The first role in the list is declared winner before settling, e.g. with roles [A,
            // B, C], winRoleId becomes A's roleid.
            room.roundInfo.winRoleId = room.lstRoles[0].roleid;
            // The Settle task is returned, not awaited here, so the caller's await completes when
            // settlement does.
            return room.Settle();
        }
    }
}
