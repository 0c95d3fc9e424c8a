/*
 * Pairs players for ranked finger-guessing races through the shared IPkMatchGrain queue at key 0.
 * HandleMatch asks the queue for one opponent within a race-position range and the caller's win
 * ratio. If none is found, the caller is queued and put into match state; otherwise both players
 * go straight into a new room. Each second a timer takes players whose wait has expired, picks a
 * ranked player as a robot opponent, removes the waiting player from the queue and starts a room.
 * HandleMatchSuccess creates the room grain under a random uuid, gathers each role's item,
 * initialises the room and broadcasts the match-success notice.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using DragonTigerFight;
using GameLib;
using Microsoft.Extensions.Logging;
using Protocols;
using Orleans;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace FingerPk
{
    /// <summary>
    /// 猜拳排位匹配中心
    /// </summary>
    public class FingerRankMatchCenterGrain : Grain, IFingerRankMatchCenter
    {
        private Microsoft.Extensions.Logging.ILogger logger;

        public FingerRankMatchCenterGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext,
                                    Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<FingerRankMatchCenterGrain>();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private async Task HanlderTimer(object o)
        {
            IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            List<ulong> lstExpirePlayerIds = await matchCenter.GetExpirePlayerIds(Protocols.EGameType.Finger);
            foreach (ulong playerId in lstExpirePlayerIds)
            {
                List<ulong> lstPlayerIds = new List<ulong>();
                lstPlayerIds.Add(playerId);

                List<ulong> lstRobotPlayerIds = new List<ulong>();
                // A return of 0 means no robot candidate, so the player stays queued and is tried
                // again on the next tick.
                ulong robotPlayerId = await GetOneRobotPlayerId(playerId);
                if (robotPlayerId == 0)
                    continue;
                lstRobotPlayerIds.Add(robotPlayerId);

                IPkMatchGrain matchCenter2 = GrainFactory.GetGrain<IPkMatchGrain>(0);
                // The player is taken out of the queue before the room is built, so the queue no
                // longer holds someone who is already in a room.
                await matchCenter2.RemovePlayer(playerId);
                // HandleMatchSuccess is not awaited, so the loop moves on to the next expired
                // player as soon as that call yields, and any error is logged inside it.
                HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
            }
        }

        private async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            IRank rankGrain = GrainFactory.GetGrain<IRank>(0);
            // Candidates come from the rank grain's race-rank range for this player; the player is
            // removed so no one is matched against themselves.
            List<ulong> lstPlayerIds = await rankGrain.GetRaceRankRolesByRankRange(Protocols.EGameType.Finger, selfPlayerId);
            lstPlayerIds.Remove(selfPlayerId);
            if (lstPlayerIds.Count > 0)
            {
                return lstPlayerIds.RandomOne();
            }
            // 0 is the sentinel the timer checks to skip this player.
            return 0;
        }

        async Task IFingerRankMatchCenter.HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos)
        {
            IPlayerGrain player = this.GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
            IPlayerRankRaceGrain playerRankRace = this.GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
            var winRatio = await playerRankRace.GetWinRatio(Protocols.EGameType.Finger);

            IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // Exactly one opponent is requested, limited to positions minRacePos to maxRacePos and
            // weighted by the caller's win ratio.
            var lstPlayerIds = await matchCenter.GetRankRaceRoles(playerId, 1, minRacePos, maxRacePos, Protocols.EGameType.Finger, winRatio);

            if (lstPlayerIds.Count<1)
            {
                // With no opponent, the player joins the queue under their own position and ratio
                // and enters PVP match state; both calls are started but not awaited.
                Task t1 = matchCenter.AddPlayer(playerId, selfPos, Protocols.EGameType.Finger, winRatio);
                Task t2 = player.EnterMatchState(Protocols.EGameType.Finger, Protocols.EPlayeModle.PVP, 0);
            }
            else
            {
                // The caller is added to the found opponent so that both real players enter the
                // room, with no robots.
                lstPlayerIds.Add(playerId);
                List<ulong> lstRobotPlayerIds = new List<ulong>();
                HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
            }
        }

        private async void HandleMatchSuccess(List<ulong> lstPlayerIds, List<ulong> lstRobotPlayerIds)
        {
            try
            {
            // One random uuid is both the room grain's key, as a string, and the room's own
            // roomUuid.
            ulong roomUuid = (ulong)UuidHelp.RandomUuidLong();

            List<stRoomRoleItem> lstPlayerItems = new List<stRoomRoleItem>();
            foreach (ulong playerId in lstPlayerIds)
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());

                // EnterRoomState is started without awaiting, so it runs while the role item is
                // fetched.
                Task t = player.EnterRoomState(Protocols.EGameType.Finger, roomUuid, Protocols.EPlayeModle.PVP);
                stRoomRoleItem roomRoleItem = await player.GetRoomRoleItem();

                var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
                // The role item's race position is replaced with the player's current finger race
                // rank position.
                roomRoleItem.raceTotalPosition = await playerRankRace.GetRaceRankPos(Protocols.EGameType.Finger);

                lstPlayerItems.Add(roomRoleItem);
            }

            List<stRoomRoleItem> lstRobotPlayerItems = new List<stRoomRoleItem>();
            foreach (ulong playerId in lstRobotPlayerIds)
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                // A null grain ends the method early, so no room is created for this group.
                if (player == null)
                    return;
                stRoomRoleItem roomRoleItem = await player.GetRoomRoleItem();
                // Robots are marked online and flagged as robots so the room treats them apart
                // from real players.
                roomRoleItem.isOffline = false;
                roomRoleItem.isRobot = true;
                lstPlayerItems.Add(roomRoleItem);
            }

            lstPlayerItems.AddRange(lstRobotPlayerItems);
            lstPlayerItems.Random();

            IFingerPkRoomGrain room = this.GrainFactory.GetGrain<IFingerPkRoomGrain>(roomUuid.ToString());
            // Initialisation is awaited first so that the room info and role infos read next
            // describe the filled room.
            await room.MatchFirstInit(roomUuid, lstPlayerItems);

            Protocols.FingerOnline.FingerOnlineMatchSuccessNtf ntf = new Protocols.FingerOnline.FingerOnlineMatchSuccessNtf();
            ntf.roomInfo = await room.GetRoomInfo();
            ntf.mapRoleInfos = await room.GetAllRoleInfosAsync();

            // The notice goes to every role through the room and is not awaited.
            Task t2 = room.SendRoomMsg(ntf);
            }
            catch (Exception ex)
            {
                // HandleMatchSuccess is async void and has no caller to rethrow to, so every error
                // ends here and is logged.
                logger.LogError(ex, "HandleMatchSuccess failed");
            }
        }
    }
}
