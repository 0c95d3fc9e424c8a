/*
 * Orleans grain that hosts one mahjong room. It creates an MJQueShenRoom on activation, ticks it
 * once a second, and deactivates itself once the room reports it is closed. Every interface method
 * forwards to the room, and synchronous results are wrapped in completed tasks. FirstInit must
 * come before the gameplay calls, because it stores the room id and config that later calls read,
 * such as bRoomCard. The room lives only in memory, so deactivation discards it.
 */
using AdventureGrainInterfaces;
using System.Threading.Tasks;
using Orleans;
using GameLib;
using Orleans.Runtime;
using System;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using Log;
using Orleans.Concurrency;
using Protocols.MJQueShen;
using Protocols.Majiang;
using Protocols;

namespace MJQueShen
{
    public class MJQueShenRoomGrain : Grain, IMJQueShenRoomGrain
    {
        ILogger logger;

        MJQueShenRoom room;

        public MJQueShenRoomGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            // Only the logger is set up here; the room is built in OnActivateAsync.
            logger = loggerFactory.CreateLogger<MJQueShenRoomGrain>();
        }

        public async override Task OnActivateAsync()
        {
            // The room is built before the timer is registered, so the first tick, 100 ms later,
            // always finds it.
            room = new MJQueShenRoom(this.GrainFactory);
            await base.OnActivateAsync();

            // The first tick comes after 100 ms and later ticks once per second.
            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        }

        Task HanlderTimer(object o)
        {
            room.OnTick();
            if(room.IsClose) {
                // DeactivateOnIdle lets the current turn finish and then drops the activation; a
                // later call to the same grain id starts a fresh, empty room.
                this.DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }

        Task IMJQueShenRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        async Task IMJQueShenRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, RoomConfig config)
        {
            // Id and config are stored before the room's own init, which may read them.
            room.roomUuid = roomUuid;
            room.config = config;
            // PostInit runs only after the awaited FirstInit has completed, and both receive the
            // same player list.
            await room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
        }

        Task<bool> IMJQueShenRoomGrain.IsRoomFull()
        {
            return Task.FromResult(room.IsRoomFull());
        }

        Task<Dictionary<ulong, stRoleItem>> IMJQueShenRoomGrain.GetAllRoleInfosAsync()
        {
            // Returns the room's task directly, without awaiting it here.
            return room.GetAllRoleInfosAsync();
        }

        Task<RoomInfo> IMJQueShenRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }

        Task IMJQueShenRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task IMJQueShenRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        Task<bool> IMJQueShenRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        Task<bool> IMJQueShenRoomGrain.RoleHasHandCard(ulong roleid, uint cardid)
        {
            return Task.FromResult(room.RoleHasHandCard(roleid, cardid));
        }

        Task<bool> IMJQueShenRoomGrain.RoleIsHandingOutState(ulong roleid)
        {
            return Task.FromResult(room.RoleIsHandingOutState(roleid));
        }

        Task<bool> IMJQueShenRoomGrain.RoleIsAlreadyBaoTing(ulong roleid)
        {
            return Task.FromResult(room.RoleIsAlreadyBaoTing(roleid));
        }
        Task<bool> IMJQueShenRoomGrain.RoleIsPengGangHuEatReadyState(ulong roleid)
        {
            return Task.FromResult(room.RoleIsPengGangHuEatReadyState(roleid));
        }
        Task<stRoleOperationItem> IMJQueShenRoomGrain.GetRoleReadyItem(ulong roleid)
        {
            return Task.FromResult(room.GetRoleReadyItem(roleid));
        }

        Task<bool> IMJQueShenRoomGrain.RoleCanPeng(ulong roleid, EMJCardType cardType)
        {
            return Task.FromResult(room.RoleCanPeng(roleid, cardType));
        }
        Task<List<uint>> IMJQueShenRoomGrain.RoleGetPengCards(ulong roleid, EMJCardType cardType)
        {
            return Task.FromResult(room.RoleGetPengCards(roleid, cardType));
        }

        Task IMJQueShenRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        Task IMJQueShenRoomGrain.OnClientHandOutCard(ulong roleid, uint cardid)
        {
            room.OnClientHandOutCard(roleid, cardid);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards)
        {
            room.OnClientEatCard(roleid, handRoleid, lstEatCards);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards)
        {
            room.OnClientPengCard(roleid, handRoleid, lstPengCards);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientHuCard(ulong roleid)
        {
            room.OnClientHuCard(roleid);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientGangCard(ulong roleid, EGangCardType gangType, EMJCardType gangCardType)
        {
            room.OnClientGangCard(roleid, gangType, gangCardType);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientReadyCard(ulong roleid, uint cardid)
        {
            room.OnClientReadyCard(roleid, cardid);
            return Task.CompletedTask;
        }

        Task IMJQueShenRoomGrain.OnClientPass(ulong roleid)
        {
            room.OnClientPass(roleid);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientDismiss(ulong roleid)
        {
            room.OnClientDismiss(roleid);
            return Task.CompletedTask;
        }
        Task IMJQueShenRoomGrain.OnClientDismissAgree(ulong roleid, bool bAgree)
        {
            room.OnClientDismissAgree(roleid, bAgree);
            return Task.CompletedTask;
        }

        Task IMJQueShenRoomGrain.OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            room.OnClientEffect(playerId, itemId, objRoleId);
            return Task.CompletedTask;
        }

        Task<List<uint>> IMJQueShenRoomGrain.GetRoleNotSeeCardids(ulong roleid)
        {
            return Task.FromResult(room.GetRoleNotSeeCardids(roleid));
        }

        Task<bool> IMJQueShenRoomGrain.bRoomCard()
        {
            // Reads the config stored by FirstInit.
            return Task.FromResult(room.config.bRoomCard);
        }

        Task<bool> IMJQueShenRoomGrain.IsInCanDismissState()
        {
            return Task.FromResult(room.IsInCanDismissState);
        }

        Task<Dictionary<EMJCardType, int>> IMJQueShenRoomGrain.GetMapReadyItem(ulong roleid)
        {
            return Task.FromResult(room.GetMapReadyItem(roleid));
        }

        Task IMJQueShenRoomGrain.CloseRoomByGm()
        {
            // With no roles, the close request does nothing. Otherwise the room is settled with
            // argument 0, and deactivation is left to the timer, which acts only once IsClose is
            // true.
            if(room.lstRoles.Count <= 0) {
                return Task.CompletedTask;
            }
            room.Settle(0);
            return Task.CompletedTask;
        }
    }
}
