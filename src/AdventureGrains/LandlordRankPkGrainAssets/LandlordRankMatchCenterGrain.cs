/*
 * Pairs players for ranked Landlord race games and builds their room. HandleMatch asks the match
 * grain with key 0 for one opponent within the given rank range. If none is found, the player
 * joins that grain's pool; otherwise both players go straight to HandleMatchSuccess. A timer
 * started on activation polls the same pool for expired players and pairs each with one robot
 * drawn from the rank grain. HandleMatchSuccess creates a room under a random id from real players
 * and robots, shuffles them, initialises the room and sends the match notice.
 */
using Orleans;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using System;
using System.Threading.Tasks;
using Orleans.Concurrency;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using Protocols.LandlordOnline;
using System.Collections.Generic;
using Protocols;
using Utility;
using GameLib;


namespace LandlordPk
{
    public class LandlordRankMatchCenterGrain : Grain, ILandlordRankMatchCenter
    {
        private ILogger logger;

        public LandlordRankMatchCenterGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<LandlordRankMatchCenterGrain>();
        }


        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            // First tick one second after activation, then every two seconds while the grain stays
            // active.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// 机器人定时匹配：
        /// 有匹配超时的玩家，加入一个随机在线机器人，创建房间
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private async Task HanlderTimer(object o)
        {
            List<ulong> lstExpirePlayerIds = await GrainFactory.GetGrain<IPkMatchGrain>
                (0).GetExpirePlayerIds(EGameType.EGT_LandlordRace);

            foreach (var playerId in lstExpirePlayerIds)
            {
                List<ulong> lstPlayerIds = new List<ulong>();
                lstPlayerIds.Add(playerId);
                List<ulong> lstRobotPlayerIds = new List<ulong>();
                // 0 means no candidate was found; the player is skipped this tick and is not
                // removed from the pool.
                ulong robotPlayerId = await GetOneRobotPlayerId(playerId);
                if (robotPlayerId==0)
                {
                    continue;
                }
                lstRobotPlayerIds.Add(robotPlayerId);
                IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>
                                     (0);
                // Not awaited, so the removal and the room set-up below go ahead without waiting
                // on each other.
                Task taskRemovePlayer = matchCenter.RemovePlayer(playerId);
                // HandleMatchSuccess is async void, so this call returns at its first await and
                // the loop moves on to the next expired player.
                HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
            }
        }

        private async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            // Candidates come from the rank grain for this player's rank range; the player's own
            // id is taken out in case it is listed, and one of the rest is picked at random.
            List<ulong> lstRobotPlayerIds = await GrainFactory.GetGrain<IRank>(0).GetRaceRankRolesByRankRange(EGameType.EGT_LandlordRace, selfPlayerId);
            lstRobotPlayerIds.Remove(selfPlayerId);
            if (lstRobotPlayerIds.Count>0)
            {
                ulong robotPlayerId=ListExtension.RandomOne(lstRobotPlayerIds);
                return robotPlayerId;
            }
            return 0;
        }

        async Task ILandlordRankMatchCenter.HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos)
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
            
            IPlayerRankRaceGrain playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
            double winRatio = await playerRankRace.GetWinRatio(EGameType.EGT_LandlordRace);
            IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // Asks for one opponent, passing the rank range and this player's win ratio.
            List<ulong> lstPlayerIds = await matchCenter.GetRankRaceRoles (playerId,1,
                                              minRacePos, maxRacePos,EGameType.EGT_LandlordRace, winRatio);
                

            // With no opponent, the player is added to the pool and put into match state, and
            // neither call is awaited before returning; the timer may later pair it with a robot.
            if (lstPlayerIds.Count < (1))
            {
                Task taskAdd = matchCenter.AddPlayer(playerId, selfPos, EGameType.EGT_LandlordRace,winRatio);
                Task taskMatchQueue = player.EnterMatchState(EGameType.EGT_LandlordRace, EPlayeModle.EPM_Rank,0);
                return;
            }

            // With an opponent found, both real players start a room with no robots.
            lstPlayerIds.Add(playerId);

            List<ulong> lstRobotPlayerIds = new List<ulong>();
            HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);

            
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or see its errors, so every failure
        /// is caught and logged below.
        /// </summary>
        private async void HandleMatchSuccess(
                                             List<ulong> lstPlayerIds,
                                             List<ulong> lstRobotPlayerIds)
        {
            try
            {
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>
                        (0);

            ulong roomId =(ulong)UuidHelp.RandomUuidLong();

            List<stRoomRoleItem> lstPkRoomRoleItems = new List<stRoomRoleItem>();
            foreach (var item in lstPlayerIds)
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(item.ToString());
                IPlayerRankRaceGrain playerRank = GrainFactory.GetGrain<IPlayerRankRaceGrain>(item.ToString());
                // Not awaited: each player is moved into room state while its role item and race
                // position are fetched.
                Task task1 = player.EnterRoomState(EGameType.EGT_LandlordRace, roomId, EPlayeModle.EPM_General);
                stRoomRoleItem stPkRoomRoleItem =await player.GetRoomRoleItem();
                int selfRacePos = await playerRank.GetRaceRankPos(EGameType.EGT_LandlordRace);
                stPkRoomRoleItem.raceTotalPosition = selfRacePos;
                lstPkRoomRoleItems.Add(stPkRoomRoleItem);
            }

            List<stRoomRoleItem> robotItems = new List<stRoomRoleItem>();
            foreach (var item in lstRobotPlayerIds)
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(item.ToString());
                var roleItem = await player.GetRoomRoleItem();
                // Robot entries are forced online and flagged as robots, whatever their stored
                // state.
                roleItem.isOffline = false;
                roleItem.isRobot = true;
                robotItems.Add(roleItem);
            }
            lstPkRoomRoleItems.AddRange(robotItems);
            // Shuffles the combined list, so seat order does not keep real players ahead of
            // robots.
            ListExtension.Random(lstPkRoomRoleItems);

            RoomConfig stPkRoomConfig = new RoomConfig();
            stPkRoomConfig.eRoomType = ERoomType.Rank;

            var room = GrainFactory.GetGrain<ILandlordPkRoomGrain>(roomId.ToString());
            // The room must be initialised before its info and role infos are read for the notice.
            await room.FirstInit(roomId,  lstPkRoomRoleItems, stPkRoomConfig);


            LandlordMatchSuccessNtf ntfMatchSuccessfully = new LandlordMatchSuccessNtf();
            ntfMatchSuccessfully.roomInfo = await room.GetRoomInfo();
            ntfMatchSuccessfully.mapRoleInfos = await room.GetAllRoleInfosAsync();
            Task taskSend = room.SendRoomMsg(ntfMatchSuccessfully);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "HandleMatchSuccess failed");
            }
        }
    }
}
