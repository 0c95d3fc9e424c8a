/*
 * ThreeLordGoldMatchCenterGrain groups players into three-seat gold match rooms. HandleMatch
 * queues a caller while fewer than two others are waiting, and the third arrival triggers room
 * creation, unless all three are robots. A one-second timer looks for players whose wait has
 * expired and fills their seats with random robots. HandleGoldMatchSuccess then moves every player
 * into room state, shuffles their seats, initializes a ThreeLandlordRoomGrain keyed by a random id
 * and broadcasts the match result. Waiting players and robot counts live in the shared
 * IGoldMatchGrain with key 0, and robots in the IRobotHomeGrain with key 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using StaticData;
using Utility;
using Protocols;
using Protocols.ThreeLandlord;
using Protocols.GameBox;

namespace ThreeLandlord
{
    public class ThreeLordGoldMatchCenterGrain : Grain, IThreeLordGoldMatchCenter
    {
        private ILogger logger = null;
        public ThreeLordGoldMatchCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<ThreeLordGoldMatchCenterGrain>();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The first pass runs one second after activation and then one runs every second.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private async Task HanlderTimer(object o)
        {
            var lstMatchIds = StaticDataMgr.GetInstance().matchConfig.GetMatchIds(1101);
            //lstMatchIds 超过20人则不计算了
            foreach (uint matchId in lstMatchIds.ToList())
            {
                var res = await GrainFactory.GetGrain<IGoldMatchGrain>(0).GetGamingRobotCount(matchId);
                // A match is skipped for this tick when either of the two returned counts reaches
                // 20. If both do, the second Remove simply finds nothing and returns false.
                if (res.Item2 >= 20)
                {
                    lstMatchIds.Remove(matchId);
                }
                if (res.Item1 >= 20)
                {
                    lstMatchIds.Remove(matchId);
                }
            }
            // The result maps each remaining match id to the player ids whose waiting time has
            // expired.
            var lstExpireItems = await GrainFactory.GetGrain<IGoldMatchGrain>(0).GetExpirePlayerIds(lstMatchIds);
            foreach (var item in lstExpireItems)
            {
                if (item.Value.Count == 0)
                {
                    continue;
                }

                var matchConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(item.Key);
                if (matchConfig == null)
                {
                    continue;
                }

                List<ulong> lstPlayerIds = new List<ulong>();
                lstPlayerIds.AddRange(item.Value);

                // Robots fill the seats up to three. For example, one expired player asks for 2
                // robots, and two expired players ask for 1.
                var lstRobots = await GameLib.GoldMatchHelp.RandomGoldMatchRobots(GrainFactory, 3 - lstPlayerIds.Count, matchConfig);

                lstPlayerIds.AddRange(lstRobots);
                // Only an exact total of three starts a room. Any other total logs a warning and
                // starts nothing for that match.
                if (lstPlayerIds.Count == 3)
                {
                    // HandleGoldMatchSuccess is async void, so the loop moves on without waiting
                    // for the room to be built, and failures there are only logged.
                    HandleGoldMatchSuccess(lstPlayerIds, item.Key);
                    continue;
                }
                else
                {
                    logger.LogWarning($"三人斗地主超时机器人失败,lstPlayerIds.Count={lstPlayerIds.Count}");
                    continue;
                }
            }
        }

        /// <summary>
        /// 处理玩家进入比赛
        /// </summary>
        public async Task<List<ulong>> HandleMatch(ulong accountId, uint matchId)
        {
            IPlayerGrain playerGrain = GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());
            var goldMatchGrain = GrainFactory.GetGrain<IGoldMatchGrain>(0);
            // GetRoles is asked for two waiting players of this match, and the caller is not among
            // them yet.
            var lstPlayerIds = await goldMatchGrain.GetRoles(matchId, 2);

            // Fewer than two waiting means the caller becomes the first or second waiter instead
            // of completing a table.
            if (lstPlayerIds.Count < 2)
            {
                //加入玩家状态
                goldMatchGrain.AddPlayer(accountId, matchId);
                playerGrain.EnterMatchState(EGameType.ThreelordGoldMatch, EPlayeModle.OnlinePlay, matchId);

                GoldMatchRoleChangeNtf ntf = new GoldMatchRoleChangeNtf();
                // The count includes the caller. For example, one player already waiting plus the
                // caller gives 2. Only the players already in the list are notified, not the
                // caller.
                ntf.currentRoleCount = lstPlayerIds.Count + 1;
                lstPlayerIds.WhenAll((playerId) =>
                {
                    return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).SendMsgToPlayer(ntf);
                });
            }
            else
            {
                // The caller completes a table of three.
                lstPlayerIds.Add(accountId);
                // When all three ids belong to robots, no room is created. The robots are put back
                // into play state and returned to the robot home.
                bool bRobot = await GrainFactory.GetGrain<IRobotHomeGrain>(0).ContainAll(lstPlayerIds);
                if (bRobot)
                {
                    //处理中途机器人的踢出逻辑
                    lstPlayerIds.WhenAll((playerId) =>
                    {
                        return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).EnterPlayState();
                    });
                    GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobots(lstPlayerIds);
                }
                else
                {
                    HandleGoldMatchSuccess(lstPlayerIds, matchId);
                }
            }

            // In the waiting case this list holds only the players who were already waiting. In
            // the full case it holds all three, caller included.
            return lstPlayerIds;
        }

        /// <summary>
        /// Callers cannot await this method, so the try/catch is the only place its failures
        /// surface. They are logged with the match id and all player ids.
        /// </summary>
        private async void HandleGoldMatchSuccess(List<ulong> lstPlayerIds, uint matchId)
        {
            try
            {
            // The random id is both the room uuid and the key of the room grain created below.
            ulong roomid = (ulong)  UuidHelp.RandomUuidLong();
            List<stRoomRoleItem> lstRoomRoleItems = new List<stRoomRoleItem>();
            foreach (var playerId in lstPlayerIds)
            {
                var playerGrain =
                    GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                // EnterRoomState is not awaited, while GetRoomRoleItem is awaited so each role
                // item is complete before it is added.
                playerGrain.EnterRoomState(EGameType.ThreelordGoldMatch, roomid, EPlayeModle.OnlinePlay);
                var roomRoleItem = await playerGrain.GetRoomRoleItem();
                
                bool bInRobotHome = await GrainFactory.GetGrain<IRobotHomeGrain>(0).Contains(playerId);
                if (bInRobotHome)
                {
                    // Robots from the robot home are always marked online and flagged, so the room
                    // can tell them apart from real players.
                    roomRoleItem.isOffline = false;
                    roomRoleItem.bInRobotHome = true;
                }
                lstRoomRoleItems.Add(roomRoleItem);
            }
            //Random一下，这样前端显示也是随机的
            lstRoomRoleItems.Random();

            var roomConfig = new RoomConfig();
            roomConfig.eRoomType = ERoomType.GoldMatch;
            roomConfig.matchid = matchId;
            var matchConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(matchId);
            // Without a match config, bottomGold keeps its default value and the room is still
            // created.
            if (matchConfig != null)
            {
                roomConfig.bottomGold = matchConfig.f_bottom_score;
            }
            var tlRoomGrain = GrainFactory.GetGrain<IThreeLandlordRoomGrain>(roomid.ToString());
            // FirstInit is awaited first, so the room info and role infos read next reflect the
            // initialized room.
            await tlRoomGrain.FirstInit(roomid, lstRoomRoleItems, roomConfig);

            var ntf = new ThreeLandlordGoldMatchSuccessNtf();
            ntf.roomInfo = await tlRoomGrain.GetRoomInfo();
            ntf.mapRoleInfos = await tlRoomGrain.GetAllRoleInfosAsync();
            // The success notice goes to the whole room through the room grain, and the call is
            // not awaited.
            tlRoomGrain.SendRoomMsg(ntf);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"三人斗地主匹配成功处理异常,matchId={matchId},players={string.Join(",", lstPlayerIds)}");
            }
        }
    }
}
