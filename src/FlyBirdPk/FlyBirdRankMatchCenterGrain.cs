/*
 * Pairs players for ranked fly-bird PK matches and starts a room for each pairing. HandleMatch
 * asks the shared match grain (key 0) for one ranked opponent within a position range; if none is
 * found the caller is queued and put in match state, otherwise both players go to
 * HandleMatchSuccess. Once a second the timer takes players whose wait has expired and, when the
 * rank grain offers another role, removes them from the queue and starts a match against that role
 * played as a robot. HandleMatchSuccess gathers each participant's room data, creates a room grain
 * under a random uuid, initializes it and sends the match-success notice.
 */
using AdventureGrainInterfaces;
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.FlyBirdOnline;
using Utility;

namespace FlyBirdPk
{
    public class FlyBirdRankMatchCenterGrain : Grain, IFlyBirdRankMatchCenter
    {
        ILogger logger;

        public FlyBirdRankMatchCenterGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<FlyBirdRankMatchCenterGrain>();
        }


        /******************************************/
        // base function
        /******************************************/
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // Polls the match grain every second, the first time one second after activation.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }
        private async Task HanlderTimer(object o)
        {
            // Each expired player is matched alone against one robot; a player with no robot
            // candidate is skipped and, as RemovePlayer is not called for them, stays queued as
            // far as this method is concerned.
            var lstExpirePlayerIds = await GrainFactory.GetGrain<IPkMatchGrain>(0).GetExpirePlayerIds(EGameType.FlyBirdPk);
            foreach (var playerId in lstExpirePlayerIds)
            {
                var lstPlayerIds = new List<ulong>();
                lstPlayerIds.Add(playerId);
                var lstRobotPlayerIds = new List<ulong>();
                var robotPlayerId = await GetOneRobotPlayerId(playerId);
                // 0 is the "no candidate" value from GetOneRobotPlayerId; since ids are ulong this
                // test only matches 0.
                if (robotPlayerId <= 0)
                    continue;
                lstRobotPlayerIds.Add(robotPlayerId);
                var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
                // Neither the removal nor HandleMatchSuccess is awaited, so the loop moves to the
                // next expired player at once.
                var task = matchCenter.RemovePlayer(playerId);
                HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);


            }
        }

        private async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            // Candidates come from the rank grain's race rank range for this player, and the
            // player's own id is removed; e.g. {5, 9} for player 5 leaves {9} and returns 9, while
            // {5} leaves nothing and returns 0.
            var robotPlayerIds = await GrainFactory.GetGrain<IRank>(0).GetRaceRankRolesByRankRange(EGameType.FlyBirdPk, selfPlayerId);
            robotPlayerIds.Remove(selfPlayerId);
            if (robotPlayerIds.Count > 0)
                return robotPlayerIds.RandomOne();
            return 0;
        }

        async Task IFlyBirdRankMatchCenter.HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos)
        {
            var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(playerId.ToString());
            var playerRankRace = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerRankRaceGrain>(playerId.ToString());
            var winRatio = await playerRankRace.GetWinRatio(EGameType.FlyBirdPk);
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // Asks for one waiting role with a race position between minRacePos and maxRacePos,
            // passing the caller's win ratio.
            var lstPlayerIds = await matchCenter.GetRankRaceRoles(playerId, 1, minRacePos, maxRacePos, EGameType.FlyBirdPk, winRatio);
            // Nobody suitable: the caller joins the queue at selfPos and enters match state,
            // neither call awaited; the timer can later pair them with a robot once their wait
            // expires.
            if (lstPlayerIds.Count < 1)
            {
                var task2 = matchCenter.AddPlayer(playerId, selfPos, EGameType.FlyBirdPk, winRatio);
                var task3 = player.EnterMatchState(EGameType.FlyBirdPk, EPlayeModle.Regular, 0);
                return;
            }
            // The caller is appended after the found opponent, and both enter as real players with
            // no robots.
            lstPlayerIds.Add(playerId);
            var lstRobotPlayerIds = new List<ulong>();
            HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions; the whole body sits in a
        /// try that logs any failure with both id lists.
        /// </summary>
        async void HandleMatchSuccess(List<ulong> lstPlayerIds, List<ulong> lstRobotPlayerIds)
        {
            try
            {
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // One random uuid names both the players' room state and the room grain key, so they
            // refer to the same room.
            var roomUuid = (ulong)UuidHelp.RandomUuidLong();

            var lstRoomRoleItems = new List<stRoomRoleItem>();
            //now player grain
            foreach (var iter in lstPlayerIds)
            {
                var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(iter.ToString());
                var playerRankRace = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerRankRaceGrain>(iter.ToString());
                // Entering room state is not awaited; room data and rank position are awaited one
                // player at a time.
                var task1 = player.EnterRoomState(EGameType.FlyBirdPk, roomUuid, EPlayeModle.Regular);
                var roomRoleItem = await player.GetRoomRoleItem();

                var pos = await playerRankRace.GetRaceRankPos(EGameType.FlyBirdPk);
                // Real players carry their current race rank position into the room; robot items
                // are not given one.
                roomRoleItem.raceTotalPosition = pos;
                lstRoomRoleItems.Add(roomRoleItem);
            }
            var lstRobotRoomRoleItems = new List<stRoomRoleItem>();
            foreach (var iter in lstRobotPlayerIds)
            {
                var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(iter.ToString());
                if (player == null)
                    return;
                var roomRoleItem = await player.GetRoomRoleItem();
                // Robot roles are flagged as robots and as not offline before joining the real
                // players' items.
                roomRoleItem.isOffline = false;
                roomRoleItem.isRobot = true;
                lstRoomRoleItems.Add(roomRoleItem);
            }

            lstRoomRoleItems.AddRange(lstRobotRoomRoleItems);
            // The combined list goes through Random() before the room receives it.
            lstRoomRoleItems.Random();




            //start room
            var config = new RoomConfig();
            config.eRoomType = ERoomType.Type_Rank;
            config.totalStone = 25;
            var roomGrain = GrainFactory.GetGrain<IFlyBirdPkRoomGrain>(roomUuid.ToString());
            // Awaited so that the room info and role infos read next come from the initialized
            // room.
            await roomGrain.FirstInit(roomUuid, config, lstRoomRoleItems);

            //notify client matched success
            var msg = new FlyBirdOnlineMatchSuccessNtf();
            var roomInfo = await roomGrain.GetRoomInfo();
            msg.roomInfo = roomInfo;
            var mapRoleInfo = await  roomGrain.GetAllRoleInfosAsync();
            msg.mapRoleInfos = mapRoleInfo;
            // The notice, carrying room info and every role's info, is handed to the room to send;
            // the send is not awaited.
            var task = roomGrain.SendRoomMsg(msg);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "HandleMatchSuccess failed, players: {0}, robots: {1}", string.Join(",", lstPlayerIds), string.Join(",", lstRobotPlayerIds));
            }
        }
    }
}
