/*
 * Pairs players for ranked Gobang through the shared match grain (key 0). HandleMatch looks for an
 * opponent in the player's rank-position range, using the player's win ratio. With none found, it
 * queues the player and puts them into matching state; otherwise it pairs them at once. A
 * one-second timer takes the players whose wait has run out, picks a robot from the rank grain's
 * range and pairs the player with it. HandleMatchSuccess then creates a room with a random id,
 * collects role items, initializes the room grain and broadcasts match success.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;
using Protocols.GobangOnline;

namespace GobangPk
{
    public class GobangRankMatchCenterGrain : Grain, IGobangRankMatchCenter
    {
        ILogger logger;

        public GobangRankMatchCenterGrain(IGrainActivationContext grainActivationContext
                    , IRedisServiceClient redisServiceClient
                    , ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<GobangRankMatchCenterGrain>();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            // First fires one second after activation, then repeats every second while the grain
            // is active.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        async Task HanlderTimer(object o)
        {

            var lstExpirePlayerIds = await GrainFactory.GetGrain<IPkMatchGrain>(0).GetExpirePlayerIds(Protocols.EGameType.GobangPkRank);
            foreach (ulong playerId in lstExpirePlayerIds)
            {
                var lstPlayerIds = new List<ulong>();
                lstPlayerIds.Add(playerId);

                var lstRobotPlayerIds = new List<ulong>();
                ulong robotPlayerId = await GetOneRobotPlayerId(playerId);
                // A zero id means no robot was found. RemovePlayer is skipped, so the player stays
                // queued.
                if (robotPlayerId == 0)
                {
                    continue;
                }
                lstRobotPlayerIds.Add(robotPlayerId);

                var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
                // The removal is started but not awaited before the room is built.
                var task = matchCenter.RemovePlayer(playerId);

                await HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
            }

        }

        // 搜寻一个机器人
        async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            var lstRobotPlayerIds = await GrainFactory.GetGrain<IRank>(0).GetRaceRankRolesByRankRange(EGameType.GobangPkRank, selfPlayerId);
            // The rank range can include the player's own id. Removing it keeps a player from
            // being paired with themself.
            lstRobotPlayerIds.Remove(selfPlayerId);
            if (lstRobotPlayerIds.Count > 0)
            {
                // Zero is returned only when no candidate remains, so it doubles as the "none"
                // marker that the timer checks.
                return lstRobotPlayerIds.RandomOne();
            }
            return 0;
        }

        async Task IGobangRankMatchCenter.HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos)
        {
            var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
            var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());

            // The win ratio goes both into the opponent search and into the queue entry if the
            // player has to wait.
            double winRatio = await playerRankRace.GetWinRatio(EGameType.GobangPkRank);

            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            var lstPlayerIds = await matchCenter.GetRankRaceRoles(playerId, 1, minRacePos, maxRacePos, EGameType.GobangPkRank, winRatio);
            if (lstPlayerIds.Count < 1)
            {
                // Both calls are started without awaiting. The player then waits for a later
                // HandleMatch from another player or for the expiry timer.
                var task1 = matchCenter.AddPlayer(playerId, selfPos, EGameType.GobangPkRank, winRatio);
                var task2 = player.EnterMatchState(Protocols.EGameType.GobangPkRank, EPlayeModle.NoModle, 0);

                return;
            }

            // The caller is appended after the found opponents, so all real players go through the
            // same room setup.
            lstPlayerIds.Add(playerId);

            var lstRobotPlayerIds = new List<ulong>();
            await HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
        }

        async Task HandleMatchSuccess(List<ulong> lstPlayerIds, List<ulong> lstRobotPlayerIds)
        {
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);

            // 生成一个roomId
            ulong roomId = (ulong)UuidHelp.RandomUuidLong();

            var lstRoomRole = new List<stRoomRoleItem>();
            foreach (var roleid in lstPlayerIds)
            {
                var role = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                var roleRank = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());
                // Only real players are moved into room state and given a race rank position.
                // Robot entries get neither.
                var task1 = role.EnterRoomState(Protocols.EGameType.GobangPkRank, roomId, EPlayeModle.NoModle);
                var roleInfo = await role.GetRoomRoleItem();
                roleInfo.raceTotalPosition = await roleRank.GetRaceRankPos(EGameType.GobangPkRank);
                lstRoomRole.Add(roleInfo);
            }

            var lstRoomRoleRobot = new List<stRoomRoleItem>();
            foreach (var roleid in lstRobotPlayerIds)
            {
                var role = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                var roleInfo = await role.GetRoomRoleItem();
                // Robot entries are forced online and flagged as robots before they join the room
                // list.
                roleInfo.isOffline = false;
                roleInfo.isRobot = true;
                lstRoomRole.Add(roleInfo);
            }

            lstRoomRole.AddRange(lstRoomRoleRobot);
            lstRoomRole.Random();

            var roomGarin = GrainFactory.GetGrain<IGobangPkRoomGrain>(roomId.ToString());
            // Awaited so that the room info and role infos read next reflect the newly initialized
            // room.
            await roomGarin.FirstInit(roomId, lstRoomRole);

            // 发送通知状态
            var ntf = new GobangOnlineMatchSuccessNtf();
            ntf.roomInfo = await roomGarin.GetRoomInfo();
            ntf.mapRoleInfos = await roomGarin.GetAllRoleInfosAsync();
            // The notification is sent through the room grain to its members and is not awaited.
            var task = roomGarin.SendRoomMsg(ntf);
        }
    }
}
