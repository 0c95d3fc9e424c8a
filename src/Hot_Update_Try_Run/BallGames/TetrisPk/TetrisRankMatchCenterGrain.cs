/*
 * Matches Tetris ranked-race players against real opponents or robots. HandleMatch asks the shared
 * match grain (key 0) for an opponent in the requested rank range. If none is found, the player is
 * queued there and put into match state. A one-second timer takes the players that grain reports
 * as expired and picks a random ranked role near each one from the rank grain. It then removes the
 * player from the queue and starts a match with that role as a robot. HandleMatchSuccess creates a
 * room grain under a random id, fills it with role items and sends everyone the room and role
 * info.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.Communal;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols;
using Protocols.TetrisOnline;
using ServerLib;
using StaticData;
using Utility;
using ErrorCode = GameLib.ErrorCode;

namespace TetrisPk
{
    public class TetrisRankMatchCenterGrain: Grain,ITetrisRankMatchCenter
    {
        private ILogger logger;
        /// <summary>
        /// 构造
        /// </summary>
        public TetrisRankMatchCenterGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger =loggerFactory.CreateLogger<TetrisRankMatchCenterGrain>();
        }

        /// <summary>
        /// 重写OnActivateAsync
        /// </summary>
        /// <returns></returns>
        public override async Task OnActivateAsync()
        {
            // Base activation completes first; the timer then calls HanlderTimer every second,
            // starting one second after activation.
            await base.OnActivateAsync();
            // 一秒检查
            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }
        /// <summary>
        /// 秒处理
        /// </summary>
        private async Task HanlderTimer(object o)
        {
            // The same match grain (key 0) that HandleMatch queues players in.
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            var lstExpirePlayerIds = await matchCenter.GetExpirePlayerIds(EGameType.Tetris);
            foreach (var playerId in lstExpirePlayerIds)
            {
                var lstPlayerIds=new System.Collections.Generic.List<ulong>();
                lstPlayerIds.Add(playerId);
                var lstRobotPlayerIds=new System.Collections.Generic.List<ulong>();
                // A zero id means no candidate, so the player is skipped and not removed from the
                // queue.
                var robotPlayerId = await GetOneRobotPlayerId(playerId);
                if (robotPlayerId==0)
                {//找不到排位相近的机器人
                    continue;
                }
                lstRobotPlayerIds.Add(robotPlayerId);

                // Removal is started without awaiting, so the match setup begins while the removal
                // is still running.
                var taskRemove = matchCenter.RemovePlayer(playerId);
                HandleMatchSuccess(lstPlayerIds,lstRobotPlayerIds);
            }
        }
        /// <summary>
        /// 机器人Id
        /// </summary>
        /// <param name="selfPlayerId"></param>
        /// <returns></returns>
        private async Task<ulong> GetOneRobotPlayerId(ulong selfPlayerId)
        {
            var grain = GrainFactory.GetGrain<IRank>(0);
            var lstRobotPlayerIds = await grain.GetRaceRankRolesByRankRange(EGameType.Tetris, selfPlayerId);
            // Drops the player's own id so they are never picked as their own opponent.
            lstRobotPlayerIds.Remove(selfPlayerId);            
            if (lstRobotPlayerIds.Count>0)
            {
                return lstRobotPlayerIds.RandomOne();
            }
            return 0;
        }

        /// <summary>
        /// 玩家请求匹配
        /// </summary>
        /// <param name="playerId">请求匹配的玩家</param>
        /// <param name="selfPos"></param>
        /// <param name="minRacePos">寻求获匹配的玩家排位的位置</param>
        /// <param name="maxRacePos"></param>
        /// <returns></returns>
        async Task ITetrisRankMatchCenter.HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos)
        {
            var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
            var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());//排位赛
            // The win ratio is passed to the opponent lookup and, when the player is queued, to
            // the queue entry.
            var winRatio = await playerRankRace.GetWinRatio(EGameType.Tetris);
            
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);

            // Looks up ranked opponents for the range minRacePos to maxRacePos using the win
            // ratio; an empty result means nobody matched.
            var lstPlayerIds = await matchCenter.GetRankRaceRoles(playerId,1,minRacePos, maxRacePos, EGameType.Tetris, winRatio);
            if (lstPlayerIds.Count<1)
            {//通知匹配中
                // With no opponent, the player is queued with its own position and ratio and
                // switched to match state, with neither call awaited. The expiry timer may later
                // pair it with a robot.
                var taskRemove = matchCenter.AddPlayer(playerId,selfPos,EGameType.Tetris, winRatio);
                var taskEnterMatchState = player.EnterMatchState(EGameType.Tetris, EPlayeModle.RankRace, 0);
                return;
            }
            // The requester joins the found players, and this match has no robots.
            lstPlayerIds.Add(playerId);
            var lstRobotPlayerIds=new System.Collections.Generic.List<ulong>();
            HandleMatchSuccess(lstPlayerIds,lstRobotPlayerIds);
        }
        /// <summary>
        /// 匹配成功
        /// </summary>
        /// <param name="lstPlayerIds"></param>
        /// <param name="lstRobotPlayerIds"></param>
        private async void HandleMatchSuccess(System.Collections.Generic.List<ulong> lstPlayerIds,  System.Collections.Generic.List<ulong> lstRobotPlayerIds)
        {
          try
          {
            var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
            // 生成房间id
            var roomId = (ulong) UuidHelp.RandomUuidLong();

            // Collects items for every role: humans first, then robots.
            var lstRoomRoleItem=new System.Collections.Generic.List<stRoomRoleItem>();
            // 非机器人状态玩家信息收集
            foreach (var playerId in lstPlayerIds)
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());//排位赛
                // player设置成匹配成功状态
                var taskDele = player.EnterRoomState(EGameType.Tetris,roomId, EPlayeModle.RankRace);

                stRoomRoleItem playItem0 = await player.GetRoomRoleItem();
                stRoomRoleItem playItem = playItem0;
                // Overwrites raceTotalPosition with the player's current ranked position; robot
                // entries below skip this lookup.
                playItem.raceTotalPosition = await playerRankRace.GetRaceRankPos(EGameType.Tetris);//排位赛的排位
                lstRoomRoleItem.Add(playItem);
            }
            var lstRestRoomRoleItem=new System.Collections.Generic.List<stRoomRoleItem>();
            // 机器人状态玩家信息收集
            foreach (var playerId in lstRobotPlayerIds)
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());

                stRoomRoleItem playItem0 = await player.GetRoomRoleItem();
                stRoomRoleItem playItem = playItem0;
                // Robot entries are marked online and flagged as robots.
                playItem.isOffline = false;
                playItem.isRobot = true;
                lstRoomRoleItem.Add(playItem);
            }

            lstRoomRoleItem.AddRange(lstRestRoomRoleItem);

            lstRoomRoleItem.Random();
            var tetrisPkRoom = GrainFactory.GetGrain<ITetrisPkRoomGrain>(roomId.ToString());
            // FirstInit is awaited before the room info is read, so the notification carries the
            // initialized roles.
            await tetrisPkRoom.FirstInit(roomId, lstRoomRoleItem);
            // 给所有人发送 房间信息
            var nft = new TetrisOnlineMatchSuccessNtf();
            nft.roomInfo = await tetrisPkRoom.GetRoomInfo();
            nft.mapRoleInfos = await tetrisPkRoom.GetAllRoleInfosAsync();

            // Sending is not awaited, so errors raised while sending do not reach the catch below.
            var taskSendRoomMsg = tetrisPkRoom.SendRoomMsg(nft);
          }
          catch (Exception e)
          {
            // Errors from awaited steps are only logged, because this async void method cannot
            // pass them back to its caller.
            logger.LogError(e, "HandleMatchSuccess failed");
          }
        }
    }
}
