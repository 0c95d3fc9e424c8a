/*
 * Runs one MJXueLiuRoom as an Orleans grain. OnActivateAsync builds the room, FirstInit gives it
 * its id, config and players, and each later interface call is passed to the matching room method.
 * A timer advances the room once a second and asks Orleans to deactivate the grain once the room
 * reports it is closed. Most calls run the room method synchronously and return a completed task,
 * so a caller's await ends only after the room has handled the action. PunishInfo is a separate
 * protobuf data class with two numbered fields.
 */
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.MJXueLiu;
using Protocols.Majiang;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MJXueLiu
{
    /// <summary>
    /// 惩罚信息，服务器随机生成，客户端直接使用
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class PunishInfo
    {
        /// <summary>
        /// Protobuf field numbers 1 and 2 identify these values in serialized data. Renumbering
        /// either one stops data written with the old numbers from decoding into the right field.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public double punishGold = 0f;

        [ProtoBuf.ProtoMember(2)]
        public int punishScale = 0;
    }

    public class MJXueLiuRoomGrain : Grain, AdventureGrainInterfaces.IMJXueLiuRoomGrain
    {
        private readonly ILogger logger;

        /// <summary>
        /// Holds all game state for this activation. A new room is built on each activation, so
        /// after a deactivation the same grain id starts with an empty room that has not been
        /// through FirstInit.
        /// </summary>
        private MJXueLiuRoom room;
        public MJXueLiuRoomGrain(
            IGrainActivationContext grainActivationContext,
            AdventureService.IRedisServiceClient redisServiceClient,
            ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<MJXueLiuRoomGrain>();
        }

        public override async Task OnActivateAsync()
        {
            // The room is created before the timer is registered, so no tick ever reaches a null
            // room.
            room = new MJXueLiuRoom(GrainFactory);
            await base.OnActivateAsync();

            // The first tick comes 100 ms after activation and then one comes every second. The
            // state argument is null and is passed through to the handler unused.
            RegisterTimer((o) => { return HanlderTimer(o); }, null, TimeSpan.FromMilliseconds(100.0), TimeSpan.FromSeconds(1.0));
        }
        /// <summary>
        /// Each tick advances the room first and only then checks IsClose. A room that closes
        /// during this tick is therefore caught in the same call. Because the check repeats every
        /// second, the deactivation request is made again on each tick until Orleans actually
        /// deactivates the grain.
        /// </summary>
        Task HanlderTimer(object o)
        {
            room.OnTick();
            if (room.IsClose)
            {
                base.DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Presence changes go straight to the room. The grain itself keeps no per-player state.
        /// </summary>
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }
        /// <summary>
        /// The id and config are assigned before FirstInit is awaited, so the room already has them
        /// during its setup. PostInit runs only after FirstInit's task has completed, and it gets
        /// the same player list. Calls that read config, such as bRoomCard, depend on this having
        /// run first.
        /// </summary>
        async Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, RoomConfig config)
        {
            
            room.roomUuid = roomUuid;
            room.config = config;
            await room.FirstInit(lstPlayerItems);
            room.PostInit(lstPlayerItems);
        }
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.IsRoomFull()
        {
            return Task.FromResult(room.IsRoomFull());
        }

        /// <summary>
        /// The room's own task is returned directly rather than wrapped, so the caller waits on the
        /// room's asynchronous work.
        /// </summary>
        Task<Dictionary<ulong, stRoleItem>> AdventureGrainInterfaces.IMJXueLiuRoomGrain.GetAllRoleInfosAsync()
        {
            return room.GetAllRoleInfosAsync();
        }
        Task<RoomInfo> AdventureGrainInterfaces.IMJXueLiuRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.IsNull()
        {
            return Task.FromResult(room.IsNull());
        }
        /// <summary>
        /// Each state query wraps a synchronous room result in a completed task. The answer
        /// reflects room state at the moment of the call and may no longer hold by the time the
        /// caller acts on it.
        /// </summary>
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleHasHandCard(ulong roleid, uint cardid)
        {
            return Task.FromResult(room.RoleHasHandCard(roleid, cardid));
        }
        /// <summary>
        /// 检查该用户是否在出牌状态
        /// </summary>
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleIsHandingOutState(ulong roleid) 
        {
            return Task.FromResult(room.RoleIsHandingOutState(roleid));
        }

        /// <summary>
        /// 检查该用户是否在换牌状态
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleIsExchangeCardState(ulong roleid)
        {
            return Task.FromResult(room.RoleIsExchangeCardState(roleid));
        }
        Task<bool>  AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleIsDingQueState(ulong roleid)
        {
            return Task.FromResult(room.RoleIsDingQueState(roleid));
        }
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleIsAlreadyBaoTing(ulong roleid)
        {
            return Task.FromResult(room.RoleIsAlreadyBaoTing(roleid));
        }
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleIsAlreadyHu(ulong roleid)
        {
            return Task.FromResult(room.RoleIsAlreadyHu(roleid));
        }
        /// <summary>
        /// 检测是否已经在等待碰杠胡的状态
        /// </summary>
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleIsPengGangHuEatReadyState(ulong roleid)
        {
            return Task.FromResult(room.RoleIsPengGangHuEatReadyState(roleid));
        }

        Task<stRoleOperationItem> AdventureGrainInterfaces.IMJXueLiuRoomGrain.GetRoleReadyItem(ulong roleid)
        {
            return Task.FromResult(room.GetRoleReadyItem(roleid));
        }
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleCanPeng(ulong roleid, EMJCardType cardType)
        {
            return Task.FromResult(room.RoleCanPeng(roleid, cardType));
        }

        /// <summary>
        /// 能碰杠指定花色的牌
        /// </summary>
        Task<List<uint>> AdventureGrainInterfaces.IMJXueLiuRoomGrain.RoleGetPengCards(ulong roleid, EMJCardType cardType)
        {
            return Task.FromResult(room.RoleGetPengCards(roleid, cardType));
        }
    
        /// <summary>
        /// Lifecycle and action calls return only after the room method has run synchronously. Any
        /// state change the room makes is therefore done when the caller's await finishes.
        /// </summary>
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// 出牌
        /// </summary>
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientHandOutCard(ulong roleid, uint cardid)
        {
            // No check happens here. Queries such as RoleHasHandCard and RoleIsHandingOutState are
            // separate calls, and the room decides what to do with the card.
            room.OnClientHandOutCard(roleid, cardid);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards)
        {
            room.OnClientEatCard(roleid, handRoleid, lstEatCards);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards)
        {
            room.OnClientPengCard(roleid, handRoleid, lstPengCards);
            return Task.CompletedTask;
        }
        /// <summary>
        /// 点击胡牌
        /// </summary>
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientHuCard(ulong roleid) 
        {
            // Unlike the other actions, this returns the room's task itself, so the caller waits
            // until the room's asynchronous hu handling finishes.
            return room.OnClientHuCard(roleid);
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientGangCard(ulong roleid, EGangCardType gangType, EMJCardType gangCardType)
        {
            room.OnClientGangCard(roleid, gangType, gangCardType);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientReadyCard(ulong roleid, uint cardid)
        {
            room.OnClientReadyCard(roleid, cardid);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientPass(ulong roleid)
        {
            room.OnClientPass(roleid);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientDismiss(ulong roleid)
        {
            room.OnClientDismiss(roleid);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientDismissAgree(ulong roleid, bool bAgree)
        {
            room.OnClientDismissAgree(roleid, bAgree);
            return Task.CompletedTask;
        }
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            room.OnClientEffect(playerId, itemId, objRoleId);
            return Task.CompletedTask;
        }
        Task<List<uint>> AdventureGrainInterfaces.IMJXueLiuRoomGrain.GetRoleNotSeeCardids(ulong roleid)
        {
            return Task.FromResult(room.GetRoleNotSeeCardids(roleid));
        }
        /// <summary>
        /// Reads the flag straight from the config stored by FirstInit.
        /// </summary>
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.bRoomCard()
        {
            return Task.FromResult(room.config.bRoomCard);
        }
        Task<bool> AdventureGrainInterfaces.IMJXueLiuRoomGrain.IsInCanDismissState()
        {
            return Task.FromResult(room.IsInCanDismissState);
        }
        Task<List<ReadyItem>> AdventureGrainInterfaces.IMJXueLiuRoomGrain.GetMapReadyItem(ulong roleid)
        {
            return Task.FromResult(room.GetMapReadyItem(roleid));
        }
        /// <summary>
        /// With no roles in the room this does nothing. Otherwise it starts FinalSettle and keeps
        /// the task in a local without awaiting it. The method therefore returns before settlement
        /// finishes, and the caller does not observe the outcome.
        /// </summary>
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.CloseRoomByGm()
        {
            if (room.lstRoles.Count <= 0)
                return Task.CompletedTask;
            var task = room.FinalSettle(false);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientExchangeCard(ulong roleid, List<uint> exchangeCards)
        {
            room.OnClientExchangeCard(roleid, exchangeCards);
            return Task.CompletedTask;
        }
        
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.OnClientDingQue(ulong roleid, EMahjongCard queType)
        {
            room.OnClientDingQue(roleid, queType);
            return Task.CompletedTask;
        }
        /// <summary>
        /// The account id is passed to the room unchanged as the player key, alongside the new
        /// collocation flag.
        /// </summary>
        Task AdventureGrainInterfaces.IMJXueLiuRoomGrain.ChangePlayerCollocationState(ulong accountId, bool isCollocation)
        {
            room.OnChangeCollocationState(accountId, isCollocation);
            return Task.CompletedTask;
        }
    }
}
