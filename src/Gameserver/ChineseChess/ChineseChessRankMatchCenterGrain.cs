/*
 * Pairs players for ranked Chinese chess matches, either with another queued player or, after a
 * wait, with a robot. HandleMatch asks the shared match grain (key 0) for an opponent within a
 * rank-position range, passing the caller's win ratio. If one comes back, both go straight to
 * HandleMatchSuccess; otherwise the caller is queued and put into match state. A one-second timer
 * polls the match grain for players whose wait has expired and gives each one an opponent id from
 * the rank grain, flagged as a robot. HandleMatchSuccess builds the room, initializes the room
 * grain and sends the match-success notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLib;
using Orleans;
using Orleans.Runtime;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.ChineseChessOnline;
using Utility;
using Microsoft.Extensions.Logging;


namespace ChineseChessPk
{
    /// <summary>
    /// 象棋竞技匹配
    /// </summary>
    public class ChineseChessRankMatchCenterGrain : Grain, IChineseChessRankMatchCenter
    {
        ILogger logger;

        public ChineseChessRankMatchCenterGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<ChineseChessRankMatchCenterGrain>();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The first tick comes one second after activation, then one every second while the
            // grain stays active.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1),  TimeSpan.FromSeconds(1));//测试
        }

        private async Task HanlderTimer(object o)
        {
            // Asks the match grain for the ranked-chess players whose wait has expired; each one
            // is paired with a robot opponent below.
            List<ulong> lstExpirePlayerIds = await GrainFactory.GetGrain<IPkMatchGrain>(0).GetExpirePlayerIds(EGameType.GameType_ChineseChessRankMatch);
            foreach (ulong playerId in lstExpirePlayerIds)
            {
                List<ulong> lstPlayerIds = new List<ulong>();
                lstPlayerIds.Add(playerId);
                List<ulong> lstRobotPlayerIds = new List<ulong>();
                //先随机一个机器人
                ulong robotPlayerId = await GetOneRobotPlayerId(playerId);
                // A player with no candidate opponent is skipped and stays queued, so the next
                // tick tries again.
                if (robotPlayerId == 0)
                {
                    continue;
                }
                lstRobotPlayerIds.Add(robotPlayerId);
                IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
                // Removal from the queue is not awaited; room setup continues without waiting for
                // it.
                _ = matchCenter.RemovePlayer(playerId);
                HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
            }
        }

        /// <summary>
        /// 获取一个随机机器人ID，返回0则表示无法匹配
        /// </summary>
        private async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            // The candidate list may include the player's own id, which is removed so a player is
            // never matched against themselves; 0 is returned as the "no match" signal.
            var allrobots = await GrainFactory.GetGrain<IRank>(0).GetRaceRankRolesByRankRange(EGameType.GameType_ChineseChessRankMatch, selfPlayerId);
            allrobots.Remove(selfPlayerId);
            if (allrobots.Count > 0)
            {
                return allrobots.RandomOne();
            }
            return 0;
        }

        async Task IChineseChessRankMatchCenter.HandleMatch(ulong playerId, int selfPos,int minRacePos,int maxRacePos)
        {
            var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
            var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
            double winRatio = await playerRankRace.GetWinRatio(EGameType.GameType_ChineseChessRankMatch);
            IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // A non-empty result means an opponent was found, so the caller is appended and a room
            // is built with no robots.
            List<ulong> lstPlayerIds = await matchCenter.GetRankRaceRoles(playerId, 1, minRacePos, maxRacePos, EGameType.GameType_ChineseChessRankMatch, winRatio);
            if (lstPlayerIds.Count >= 1)
            {
                lstPlayerIds.Add(playerId);
                List<ulong> lstRobotPlayerIds = new List<ulong>();
                HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
            }
            else
            {
                // Neither call is awaited; the player is queued with its position and win ratio so
                // that later HandleMatch calls and the timer can find it.
                _ = matchCenter.AddPlayer(playerId,selfPos, EGameType.GameType_ChineseChessRankMatch ,winRatio);
                _ = player.EnterMatchState(EGameType.GameType_ChineseChessRankMatch,EPlayeModle.Normal);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; the catch below is
        /// the only place failures are recorded.
        /// </summary>
        private async void HandleMatchSuccess(List<ulong> lstPlayerIds, List<ulong> lstRobotPlayerIds)
        {
            try
            {
            IPkMatchGrain matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // The random id serves as the room id inside the room data and as the key of the room
            // grain.
            ulong roomid = (ulong)UuidHelp.RandomUuidLong();
            List<stRoomRoleItem> m_lstPlayer = new List<stRoomRoleItem>();

            foreach (ulong playerId in lstPlayerIds)
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());
                // Room state is set without awaiting, and then the player's room entry is fetched.
                _ = player.EnterRoomState(EGameType.GameType_ChineseChessRankMatch, roomid , EPlayeModle.Normal);

                stRoomRoleItem item = await player.GetRoomRoleItem();
                // Each human entry is given that player's ranked-race position before it joins the
                // list.
                item.raceTotalPosition = await playerRankRace.GetRaceRankPos(EGameType.GameType_ChineseChessRankMatch);
                m_lstPlayer.Add(item);
            }
            foreach (ulong robotid in lstRobotPlayerIds)
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(robotid.ToString());
                if (player != null)
                {
                    var roomItem = await player.GetRoomRoleItem();
                    // Robot entries are marked online and flagged as robots; they get no rank
                    // position.
                    roomItem.isOffline = false;
                    roomItem.isRobot = true;
                    m_lstPlayer.Add(roomItem);
                }
                else
                {
                    return;
                }
            }
            // The entry order is randomized before the room is initialized, so the order in which
            // players were collected does not fix their places.
            m_lstPlayer.Random();
            var pkRoomGrain = GrainFactory.GetGrain<IChineseChessPkRoomGrain>(roomid.ToString());

            // The room must be initialized first, because the room info and role infos read next
            // come from it.
            await pkRoomGrain.FirstInit(roomid, m_lstPlayer);
            ChineseChessOnlineMatchSuccessNtf body = new ChineseChessOnlineMatchSuccessNtf();
            body.roomInfo = await pkRoomGrain.GetRoomInfo();
            body.mapRoleInfos = await pkRoomGrain.GetAllRoleInfosAsync();
            // The send is not awaited, so a failed send does not reach the catch below.
            var SendRoomMsgResult = pkRoomGrain.SendRoomMsg(body);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "HandleMatchSuccess failed");
            }
        }
    }
}
