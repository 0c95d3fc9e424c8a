/*
 * Runs the star-list rank-match flow: a one-second timer pairs each player whose wait has expired
 * with a robot, and HandleMatch either finds one human opponent or queues the caller. Both paths
 * use the match grain with key 0 and end in HandleMatchSuccess. HandleMatchSuccess puts every
 * human into room state and gathers the role items. It then initialises an IStarlistPkRoomGrain
 * keyed by a fresh room uuid and sends the match-success notice through that room. The room is
 * initialised before its info is read, so the notice carries the state it was given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.StarlistOnline;
using Utility;

namespace StarlistPk
{
    public class StarlistRankMatchCenterGrain : Grain, IStarlistRankMatchCenter
    {
        ILogger logger;
        public StarlistRankMatchCenterGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<StarlistRankMatchCenterGrain>();
        }
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The first tick comes one second after activation, and ticks repeat every second
            // while the grain is active.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        async Task HanlderTimer(object o)
        {
            {
                // This is the same match grain (key 0) that HandleMatch uses to add players to the
                // queue.
                List<ulong> lstExpirePlayerIds = await GrainFactory.GetGrain<IPkMatchGrain>(0).GetExpirePlayerIds(EGameType.GfStarlistRankMatch);
                foreach (var playerId in lstExpirePlayerIds)
                {
                    List<ulong> lstPlayerIds = new List<ulong>();
                    lstPlayerIds.Add(playerId);
                    List<ulong> lstRobotPlayerIds = new List<ulong>();
                    ulong robotPlayerId = await GetOneRobotPlayerId(playerId);
                    // A player with no robot candidate is skipped and is not removed from the
                    // match grain by this method.
                    if (robotPlayerId == 0)
                    {
                        continue;
                    }
                    lstRobotPlayerIds.Add(robotPlayerId);

                    IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
                    // RemovePlayer is not awaited, so the room setup below goes ahead without
                    // waiting for the player to leave the queue.
                    Task t1 = matchCenter.RemovePlayer(playerId);

                    // One human plus one robot: the human list holds only this player and the
                    // robot list holds only the chosen robot.
                    await HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
                }
            }

        }

        async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            // The rank list can include the caller, so one occurrence of selfPlayerId is removed.
            // For example, [5, 9, 12] for player 9 becomes [5, 12], and RandomOne then picks from
            // those two.
            List<ulong> lst = await GrainFactory.GetGrain<IRank>(0).GetRaceRankRolesByRankRange(EGameType.GfStarlistRankMatch, selfPlayerId);
            lst.Remove(selfPlayerId); 
            if (lst.Count > 0)
            {
                return lst.RandomOne();
            }
            // Zero is the value HanlderTimer checks for to skip this player.
            return 0;
        }
        async Task IStarlistRankMatchCenter.HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos)
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
            IPlayerRankRaceGrain playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
            double winRatio = await playerRankRace.GetWinRatio(EGameType.GfStarlistRankMatch);
            IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // Asks for one opponent whose race position lies between minRacePos and maxRacePos,
            // passing the caller's win ratio along.
            List<ulong> lstPlayerIds = await matchCenter.GetRankRaceRoles(playerId, 1, minRacePos, maxRacePos, EGameType.GfStarlistRankMatch, winRatio);

            // Neither call below is awaited, so the caller returns as soon as both are issued.
            if (lstPlayerIds.Count < 1)
            {
                //进入匹配队列状态 
                Task t1 = matchCenter.AddPlayer(playerId, selfPos, EGameType.GfStarlistRankMatch, winRatio);
                Task t2 = player.EnterMatchState(EGameType.GfStarlistRankMatch, EPlayeModle.Normal, 0);
                return;
            }

            // The caller is appended to the opponent list so both humans go through the same room
            // setup. The robot list stays empty in this case.
            lstPlayerIds.Add(playerId);
            List<ulong> lstRobotPlayerIds = new List<ulong>();
            await HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
        }

        async Task HandleMatchSuccess(List<ulong> lstPlayerIds, List<ulong> lstRobotPlayerIds)
        {
            IPkMatchGrain matchCenter = this.GrainFactory.GetGrain<IPkMatchGrain>(0);
            // The same value is the room id passed to MatchFirstInit and, as a string, the room
            // grain's key.
            ulong roomUuid =(ulong) Utility.UuidHelp.RandomUuidLong();
            List<stRoomRoleItem> lstPlayersItems = new List<stRoomRoleItem>();
            foreach (var playerId in lstPlayerIds)
            {
                IPlayerGrain player = this.GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                IPlayerRankRaceGrain playerRankRace = this.GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
                // EnterRoomState is not awaited; the room role item is fetched while that call may
                // still be running.
                Task t1 = player.EnterRoomState(EGameType.GfStarlistRankMatch, roomUuid, EPlayeModle.Normal);
                stRoomRoleItem roomRoleItem = await player.GetRoomRoleItem();
                // Only humans get their race rank position filled in here; robots keep whatever
                // GetRoomRoleItem returned.
                roomRoleItem.raceTotalPosition = await playerRankRace.GetRaceRankPos(EGameType.GfStarlistRankMatch);
                lstPlayersItems.Add(roomRoleItem);
            }
            List<stRoomRoleItem> lstRobotPlayerItems = new List<stRoomRoleItem>();
            foreach (var playerId in lstRobotPlayerIds)
            {
                IPlayerGrain player = this.GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                stRoomRoleItem roomRoleItem = await player.GetRoomRoleItem();
                roomRoleItem.isOffline = false;// 机器人就按照在线策略 
                roomRoleItem.isRobot = true;
                // Robot items go straight into the same list as the humans, after every human
                // item.
                lstPlayersItems.Add(roomRoleItem);
            }

            lstPlayersItems.AddRange(lstRobotPlayerItems); 
            // The combined list is reordered by Random before the room receives it.
            lstPlayersItems.Random(); 

            //创建房间
            IStarlistPkRoomGrain roomGrain = this.GrainFactory.GetGrain<IStarlistPkRoomGrain>(roomUuid.ToString());
            // Awaited so that GetRoomInfo and GetAllRoleInfosAsync below read the initialised
            // room.
            await roomGrain.MatchFirstInit(roomUuid, lstPlayersItems);

            //通知匹配成功  
            StarlistOnlineMatchSuccessNtf msg = new StarlistOnlineMatchSuccessNtf();
            msg.roomInfo = await roomGrain.GetRoomInfo();
            msg.mapRoleInfos = await roomGrain.GetAllRoleInfosAsync();
            // The send is not awaited; this method finishes once the notice is queued.
            Task t2 = roomGrain.SendRoomMsg(msg);
        } 
    }
}
