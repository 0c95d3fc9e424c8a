/*
 * Matches players into four-seat gold-mode rooms of this mahjong variant and opens the rooms.
 * HandleMatch puts a caller in the shared waiting queue (IGoldMatchGrain key 0) until three others
 * are waiting, then starts a table with them. A one-second timer fills tables for queued players
 * who have waited too long, topping each up with robots. Both paths go through
 * HandleGoldMatchSuccess, which moves every player into room state, builds the room grain and
 * notifies the table; on failure it sets the players back to play state.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.MJXueLiu;
using StaticData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace MJXueLiu
{
    public class MJXueLiuGoldMatchCenter : Orleans.Grain, IMJXueLiuGoldMatchCenter
    {
        private ILogger logger;
        public MJXueLiuGoldMatchCenter(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<MJXueLiuGoldMatchCenter>();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The first tick comes one second after activation, then one every second.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private async Task HanlderTimer(object o)
        {
            List<uint> lstMatchIds = StaticDataMgr.GetInstance().matchConfig.GetMatchIds(1401u);
            // The loop walks a copy, because matches are removed from lstMatchIds inside it. A
            // match at 20 or more robots or ordinary players is left out of this tick's timeout
            // filling; removing an id a second time does nothing.
            foreach (var matchId in lstMatchIds.ToList())
            {
                (int commonCount, int robotCount) = await this.GrainFactory
                    .GetGrain<IGoldMatchGrain>(0)
                    .GetGamingRobotCount(matchId);
                if(robotCount >= 20)
                {
                    lstMatchIds.Remove(matchId);
                }
                if(commonCount >= 20)
                {
                    lstMatchIds.Remove(matchId);
                }
            }
            // The result maps each remaining match id to the waiting players whose wait has
            // expired.
            Dictionary<uint, List<ulong>> lstExpireItems = await this.GrainFactory.GetGrain<IGoldMatchGrain>(0).GetExpirePlayerIds(lstMatchIds);
            foreach (var item in lstExpireItems)
            {
                //等待队列中还没有玩家
                if(item.Value.Count == 0)
                {
                    continue;
                }
                t_match matchConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(item.Key);
                if(matchConfig==null)
                {
                    continue;
                }
                List<ulong> lstPlayerIds = new List<ulong>();
                lstPlayerIds.AddRange(item.Value);
                //获取机器人
                List<ulong> lstRobots = await GameLib.GoldMatchHelp.RandomGoldMatchRobots(this.GrainFactory, 4 - lstPlayerIds.Count, matchConfig);
                lstPlayerIds.AddRange(lstRobots);
                // A table opens only with exactly four ids; if fewer robots come back, say two,
                // the count is 3 and only a warning is logged.
                if (lstPlayerIds.Count == 4)
                {
                    // The call is not awaited, so the loop moves on once the room setup first
                    // awaits.
                    HandleGoldMatchSuccess(lstPlayerIds, item.Key);
                }
                else
                {
                    logger.LogWarning($"血流超时机器人失败,lstPlayerIds.Count={lstPlayerIds.Count}");
                }                
            }
        }

        async Task<List<ulong>> IMJXueLiuGoldMatchCenter.HandleMatch(ulong accountId, uint matchId)
        {
            IPlayerGrain palyerGrain = this.GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());
            IGoldMatchGrain goldMatchGrain = this.GrainFactory.GetGrain<IGoldMatchGrain>(0);
            // At most three waiting players are read. With fewer than three, the caller joins the
            // queue and the returned list holds only the others.
            List<ulong> lstCachePlayerId = await goldMatchGrain.GetRoles(matchId, 3);
            if (lstCachePlayerId.Count < 3)
            {              
                await goldMatchGrain.AddPlayer(accountId, matchId);
                await palyerGrain.EnterMatchState(Protocols.EGameType.Egt_2_MJXueLiu, EPlayeModle.Epm_1_Gold, matchId);
            }
            else
            {
                //开始对局
                lstCachePlayerId.Add(accountId);
                // With three waiting, the caller is appended to make four. If every one of the
                // four is in the robot home, no room opens: all go back to play state and the
                // robots are handed back.
                bool isWaitRobot = await this.GrainFactory.GetGrain<IRobotHomeGrain>(0).ContainAll(lstCachePlayerId);
                if (isWaitRobot)
                {
                    await lstCachePlayerId.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).EnterPlayState());
                    await this.GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobots(lstCachePlayerId);
                }
                else
                {
                    // The room setup runs without being awaited, so the four ids are returned
                    // before the room is ready.
                    HandleGoldMatchSuccess(lstCachePlayerId, matchId);
                }
            }
            return lstCachePlayerId;
        }

        public async void HandleGoldMatchSuccess(List<ulong> lstPlayerIds, uint matchid)
        {
            try
            {
            // Each table gets a fresh random id, which also keys its room grain.
            ulong roomId = (ulong)UuidHelp.RandomUuidLong();
            List<stRoomRoleItem> lstTableRoleItems = new List<stRoomRoleItem>();
            foreach (ulong id in lstPlayerIds)
            {
                var grain = this.GrainFactory.GetGrain<IPlayerGrain>(id.ToString());
                if (grain == null)
                {
                    return;
                }
                await grain.EnterRoomState(EGameType.Egt_2_MJXueLiu, roomId, EPlayeModle.Epm_1_Gold);
                var item = await grain.GetRoomRoleItem();
                // Robots are marked online and flagged as robot-home members in their seat data.
                if (await GrainFactory.GetGrain<IRobotHomeGrain>(0).Contains(id))
                {
                    item.isOffline = false;
                    item.bInRobotHome = true;
                }
                lstTableRoleItems.Add(item);
            }
            
            //随机座位
            t_match matchConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(matchid);
            if (null == matchConfig)
            {
                return;
            }
            lstTableRoleItems.Random();
            RoomConfig config = new RoomConfig();
            config.eRoomType = ERoomType.Ert_3_GoldMatch;
            config.matchid = matchid;
            config.bottomGold = matchConfig.f_bottom_score;
            var roomGrain = this.GrainFactory.GetGrain<IMJXueLiuRoomGrain>(roomId.ToString());
            //第一个进入游戏的玩家，初始化房间信息
            await roomGrain.FirstInit(roomId, lstTableRoleItems, config);
            //通知前端进行游戏
            MJXueLiuGoldMatchSuccessNtf notify = new MJXueLiuGoldMatchSuccessNtf();
            notify.roomInfo = await roomGrain.GetRoomInfo();
            notify.mapRoleInfos = await roomGrain.GetAllRoleInfosAsync();
            await roomGrain.SendRoomMsg(notify);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"血流金币场开局失败,matchid={matchid}");
                foreach (ulong id in lstPlayerIds)
                {
                    try
                    {
                        await GrainFactory.GetGrain<IPlayerGrain>(id.ToString()).EnterPlayState();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, $"血流金币场开局失败恢复玩家状态失败,playerId={id}");
                    }
                }
            }
        }
    }
}
