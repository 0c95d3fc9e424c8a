/*
 * Runs one group race as an Orleans grain, with its state stored as protobuf binary in Redis under
 * group_race_ plus the race uuid. InitGroupRace sets the id, open time and config, and schedules
 * robots to join at random moments before opening. A one-second timer admits robots that are due,
 * reminds entrants five minutes before opening, and starts the race at open time. Starting enters
 * each entrant into race state, splits the listed real players into teams and asks the center
 * grain to schedule the next race. The timer then polls the teams until all report finished and
 * settles. Settling or an accident close deletes the stored data and sets IsClose, so the next
 * tick deactivates the grain.
 */
using AdventureGrainInterfaces;
using AdventureService;
using Event;
using GameLib;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.GameBox.Race;
using ProtoBuf;
using Redis;
using Microsoft.Extensions.Logging;
using StaticData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols.gm;

namespace Race
{
    public class GroupRaceGrain : Grain, IGroupRace
    {
        #region 数据
        /// <summary>
        /// Persisted snapshot of the race, round-tripped through SerializeToBinary and
        /// SerializeFromBinary. The helpers below compare against the local DateTime.Now, so
        /// openTime is treated as local time.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public uint raceId = 0;
            [ProtoMember(2)]
            public ulong raceUuid = 0;
            [ProtoMember(3)]
            public DateTime openTime = DateTime.MinValue;
            [ProtoMember(4)]
            public GroupRaceRank rank = new GroupRaceRank();
            [ProtoMember(5)]
            public bool bOpen = false;
            [ProtoMember(6)]
            public bool bRemind = false;
            [ProtoMember(7)]
            public GroupRaceConfigItem RaceConfigItem = new GroupRaceConfigItem();
            [ProtoMember(8)]
            public string founderName = "";
            //新增数据
            [ProtoMember(9)]
            public EOutType outType = EOutType.eNull;
            [ProtoMember(10)]
            public List<stRobotItem> lstRobotSignTimes = new List<stRobotItem>();
            [ProtoMember(11)]
            public List<string> lstTeamUuids = new List<string>();
            /// <summary>
            /// Has no ProtoMember, so it is never saved; after a reload it starts false. It is set
            /// only by DelDb and read by the timer to deactivate the grain.
            /// </summary>
            public bool IsClose = false;
      
            public int GetPlayerCount()
            {
                return rank.lstRanks.Count;
            }
            /// <summary>
            /// Whole seconds left until openTime, truncated, and 0 once it has passed. Example:
            /// open at 12:00:00 and now 11:58:30.4 gives 89.6 seconds, returned as 89.
            /// </summary>
            public int RemainSecond {
                get {
                    if (openTime > DateTime.Now)
                    {
                        return (int)(openTime - DateTime.Now).TotalSeconds;
                    }
                    return 0;
                }
            }
            /// <summary>
            /// True from five minutes before openTime onward. Example: open at 12:00 means true
            /// from 11:55.
            /// </summary>
            public bool IsReachRemindTime()
            {
                return DateTime.Now.AddMinutes(5)>=openTime;
            }
            public bool IsReachOpenTime()
            {
                return DateTime.Now >= openTime;
            }
        }
        #endregion
        private IRedisServiceClient redisDb;
        /// <summary>
        /// Created empty in the constructor and filled in OnActivateAsync. A fresh race stays at
        /// its defaults, with raceUuid 0, until InitGroupRace runs.
        /// </summary>
        private readonly GrainState State;
        private ILogger logger;
        public GroupRaceGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<GroupRaceGrain>();
            State = new GrainState();
        }
        #region 激活与保存
        /// <summary>
        /// Loads with the grain's string key, but SaveDb writes with raceUuid.ToString(). Saved
        /// data is found again only when the grain key is that decimal uuid. If nothing is stored,
        /// State keeps its defaults. The one-second heartbeat timer is registered after loading.
        /// </summary>
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            string raceUuid = this.GetPrimaryKeyString();
            var dbkey = RedisName.group_race_ + raceUuid;
            var data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
            //心跳函数
            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

        }
  
        /// <summary>
        /// Skips saving while raceUuid is 0, which is before InitGroupRace. The Redis write is
        /// started but not awaited, so a failed save is not seen here.
        /// </summary>
        void SaveDb()
        {
            if (State.raceUuid == 0)
            {
                return;
            }
            string dbkey = RedisName.group_race_ + State.raceUuid.ToString();
            byte[] content;
            State.SerializeToBinary(out content);
            Task t = redisDb.SaveBinary(dbkey, content);
        }
        /// <summary>
        /// Starts the deletion of the race key and of every team grain's data without awaiting
        /// either. It then sets IsClose, so the next timer tick calls DeactivateOnIdle.
        /// </summary>
        void DelDb()
        {
            string dbkey = RedisName.group_race_ + State.raceUuid.ToString();
            Task t = redisDb.KeyDelete(dbkey);
            Task m = State.lstTeamUuids.WhenAll(teamUuid =>
            {
                return GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).DelDb();
            });
            State.IsClose = true;
        }
        #endregion
        /// <summary>
        /// Heartbeat body. lstRobotSignTimes is kept sorted by time, so robots are popped from the
        /// front until the first one that is not yet due. The three checks then run in this order
        /// each tick.
        /// </summary>
        private Task HanlderTimer(object o)
        {
            if (State.IsClose)
            {
                DeactivateOnIdle();
                return Task.CompletedTask;
             }
            ///机器人区分初始化与分批进入
            while (true)
            {
                if (State.lstRobotSignTimes.Count == 0)
                {
                    break;
                }
                var item = State.lstRobotSignTimes[0];
                if (DateTime.Now < item.dateTime)
                {
                    break;
                }
                State.lstRobotSignTimes.RemoveAt(0);
                State.rank.AddPlayer(item.playerid, true);
            }
            CheckRaceFinish();
            CheckRaceNear();
            CheckStartRace();      
            return Task.CompletedTask;
        }

        /// <summary>
        /// CheckRaceFinish is async void and awaits team grains, so a slow poll can still be
        /// running when the next one-second tick arrives. This flag keeps a second poll from
        /// overlapping it.
        /// </summary>
        private bool bCheckingFinish = false;
        /// <summary>
        /// Only runs once the race is open and teams exist. It asks each team IsFinish one after
        /// another and stops at the first unfinished one. RaceSettle runs only when every team has
        /// finished. The finally block clears the guard on the early return as well as on an
        /// exception.
        /// </summary>
        private async void CheckRaceFinish()
        {
            if(!State.bOpen) return ;
            if (State.lstTeamUuids.Count == 0)
            {
                return;
            }
            if (bCheckingFinish) return;
            bCheckingFinish = true;
            try
            {
                foreach(string teamUuid in State.lstTeamUuids)
                {
                    bool bFinish = await GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).IsFinish();
                    if(!bFinish)
                    {
                        return;
                    }
                }
                //结算
                RaceSettle();
            }
            catch (Exception e)
            {
                logger.LogError($"[GroupRaceItem][CheckRaceFinish] {e}");
            }
            finally
            {
                bCheckingFinish = false;
            }
        }
        #region 处理真人提示进入
        /// <summary>
        /// bRemind is set before the notifications go out, so the reminder is sent once per race.
        /// Only players already in rank.lstRanks at that tick get SetRaceNear(true); the calls are
        /// not awaited.
        /// </summary>
        private void CheckRaceNear()
        {
            if(State.bRemind)
            {
                return ;
            }
            if (!State.IsReachRemindTime())
            {
                return;
            }
            State.bRemind = true;
            Task t = State.rank.lstRanks.WhenAll(item =>
            {
                var proxy = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerRaceGrain>(item.playerId.ToString());
                return proxy.SetRaceNear(ERaceType.eGroupRace,State.raceUuid,true);
            });
        }
        #endregion
        #region 处理开服
        /// <summary>
        /// StartRace is async void; it sets bOpen before its first await, so later ticks return
        /// early here. The next race is booked at openTime plus intervalMinute. Example: open at
        /// 12:00 with an interval of 30 gives 12:30.
        /// </summary>
        private void CheckStartRace()
        {
            if(State.bOpen)
            {
                return;
            }
            if(!State.IsReachOpenTime())
            {
                return ;
            }
            StartRace();
            var nextOpenTime = State.openTime.AddMinutes(State.RaceConfigItem.intervalMinute);
            //新的开服
            Task t = GrainFactory.GetGrain<IGroupRaceCenter>(0).AddGroupRace(nextOpenTime, State.raceId);
        }
        #endregion
        public Task<DateTime> GetOpenTime()
        {
            return Task.FromResult(State.openTime);
        }
        /// <summary>
        /// If the config lookup returns null, the default GroupRaceConfigItem is kept. GWOLF4 and
        /// WOLF3 races settle rounds by score (eFrequency); every other game type uses
        /// eGuessNumber. Robots are scheduled before the final save.
        /// </summary>
        public async Task InitGroupRace(ulong raceUuid,DateTime openTime, uint raceId)
        {
            State.raceUuid = raceUuid;
            State.raceId = raceId;
            State.openTime = openTime;
            State.founderName = "系统";
            var item = StaticDataMgr.GetInstance().cupGroupConfig.GetConfig(raceId);
            if (item != null)
            {
                State.RaceConfigItem = item;
            }
            //计算战斗服类型
            if (State.RaceConfigItem.gameType == EGameType.GWOLF4 || 
                State.RaceConfigItem.gameType == EGameType.WOLF3)
            {
                State.outType = EOutType.eFrequency;
            }
            else
            {
                State.outType = EOutType.eGuessNumber;
            }
            //后装机器人
            await InitRobotRoles();
            SaveDb();
        }
        /// <summary>
        /// The robot count comes from RandomHelp.RandomInt with robotMinCount and robotMaxCount-1.
        /// A result of 0, or an empty list from the robot home, leaves the race with no scheduled
        /// robots.
        /// </summary>
        async Task InitRobotRoles()
        {
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            var robotItem = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetGroupRaceRobotCount(State.raceId);
            //随机算人数
            var robotNeedCount = RandomHelp.RandomInt(robotItem.robotMinCount, robotItem.robotMaxCount-1);
            if (robotNeedCount == 0)
            {
                logger.LogWarning($"[GroupRaceItem][InitRobotRoles],分组赛后台未设置机器人数量");
                return;
            }
            var lstRobots =await robotGrain.RandomRobot(robotNeedCount);
            //没有申请到机器人
            if (lstRobots.Count == 0)
            {
                logger.LogWarning($"[GroupRaceItem][InitRobotRoles],分组赛没有可用机器人,申请机器人数量{lstRobots.Count}");
                return;
            }
            logger.LogWarning($"[GroupRaceItem][InitRobotRoles],分组赛申请机器人数量{lstRobots.Count}");
            //机器人随机时间扔进去
            var second = (int)(State.openTime - DateTime.Now).TotalSeconds;
            foreach (var item in lstRobots)
            {
                // Each robot gets a join time of now plus a random offset drawn with 0 and
                // second-1, where second is the time left until opening. Example: opening 600
                // seconds away passes 0 and 599.
                var randomSecond = RandomHelp.RandomInt(0, second-1);
                var robotSignItem = new stRobotItem();
                robotSignItem.playerid = item;
                robotSignItem.dateTime = DateTime.Now.AddSeconds(randomSecond);
                State.lstRobotSignTimes.Add(robotSignItem);
            }
            // Sorting by join time is what lets HanlderTimer stop at the first robot that is not
            // yet due.
            State.lstRobotSignTimes = State.lstRobotSignTimes.OrderBy(item => item.dateTime).ToList();
            SaveDb();
        }
        /// <summary>
        /// Returns null for a race that is already open. It also returns null when the game type
        /// differs (unless bGameAll) or when signCost is not exactly equal to signUpCost (unless
        /// bSignUpAll). Otherwise it returns the same summary as the overload below.
        /// </summary>
        public Task<stRaceItem> GetGroupRaceItem(bool bGameAll,EGameType gameType, bool bSignUpAll, double signUpCost)
        {
            stRaceItem item = null;
            if(State.bOpen)
            {
                return Task.FromResult(item);
            }
            if(!bGameAll)
            {
                if(State.RaceConfigItem.gameType != gameType)
                {
                    return Task.FromResult(item);
                }
            }
            if(!bSignUpAll)
            {
                if(State.RaceConfigItem.signCost != signUpCost)
                {
                    return Task.FromResult(item);
                }
            }
            item = new stRaceItem()
            {
                raceType = ERaceType.eGroupRace,
                raceId = State.raceId,
                raceUuid = State.raceUuid,
                playerCount = State.GetPlayerCount(),
                time = State.openTime,
                remainSecond = State.RemainSecond,
                founderName = State.founderName,
                bOpen = State.bOpen,
                bRemind = State.bRemind,
            };
            return Task.FromResult(item);
        }
        public Task<stRaceItem> GetGroupRaceItem()
        {
            stRaceItem item = new stRaceItem()
            {
                raceType = ERaceType.eGroupRace,
                raceId = State.raceId,
                raceUuid = State.raceUuid,
                playerCount = State.GetPlayerCount(),
                time = State.openTime,
                remainSecond = State.RemainSecond,
                founderName = State.founderName,
                bOpen = State.bOpen,
                bRemind = State.bRemind,
            };
            return Task.FromResult(item);
        }
        /// <summary>
        /// Gathers robots already in the rank and robots still waiting to join, and hands them all
        /// back to the robot home grain without awaiting.
        /// </summary>
        void ReturnRobots()
        {
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            var lstRobot = State.rank.lstRanks.Where(item=>item.bRobot).Select(item=>item.playerId).ToList();
            lstRobot.AddRange(State.lstRobotSignTimes.Select(item=>item.playerid));
            Task t = robotGrain.ReturnRobots(lstRobot);
        }
        /// <summary>
        /// Delegates to GroupRaceRank.AddPlayer and saves; any duplicate handling is left to the
        /// rank.
        /// </summary>
        public Task AddPlayer(ulong playerid, bool bRobot)
        {
            State.rank.AddPlayer(playerid,bRobot);
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes every rank entry with this id, so duplicates go too.
        /// </summary>
        public Task DelPlayer(ulong playerid)
        {
            State.rank.lstRanks.RemoveAll(item => item.playerId == playerid);
            SaveDb();
            return Task.CompletedTask;
        }
        #region 开启比赛
        /// <summary>
        /// Any robots still waiting are added at once, so everyone scheduled takes part. The
        /// sign-up list is cleared before the entrants are processed.
        /// </summary>
        async void StartRace()
        {
            State.bOpen = true;
            //机器人入队
            foreach(var item in State.lstRobotSignTimes)
            {
                State.rank.AddPlayer(item.playerid, true);
            }
            State.lstRobotSignTimes.Clear();
      
            try
            {
                // Every ranked entrant goes through HandleRaceStartPlayer. If any of them throws,
                // the whole race is closed as an accident and no teams are formed.
                await TaskEx.WhenAll(State.rank.lstRanks, HandleRaceStartPlayer);
            }
            catch (Exception e)
            {
                logger.LogError($"[GroupRaceItem][StartRace] {e}");
                Task close = HandleAccidentClose();
                return;
            }
            var raceStart = new EventRaceStart();
            raceStart.raceType = ERaceType.eGroupRace;
            raceStart.raceUuid = State.raceUuid;
            raceStart.raceName = State.RaceConfigItem.raceName;
            raceStart.gameType = State.RaceConfigItem.gameType;
            Task sendEv = GrainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceStart(raceStart);

            // Team building works from rank.allRaceItems, filtered by isRealPlayer for players and
            // by bRobot for robot fillers.
            var lstRealPlayers = State.rank.allRaceItems.Where(item => item.isRealPlayer).ToList();
            var lstRobots = State.rank.allRaceItems.Where(item => item.bRobot).ToList();
              //组队赛
            while (lstRealPlayers.Count>0)
            {
                // Real players are drawn in groups of up to memberCount through RandomAndDel, and
                // each group gets its own team grain with a new Guid key. The loop also ends when
                // a draw returns nothing.
                var lstRandomRealPlayer = lstRealPlayers.RandomAndDel(State.RaceConfigItem.memberCount);
                if (lstRandomRealPlayer.Count == 0)
                {
                    break;
                }
                string uuid = Guid.NewGuid().ToString();
                Task t = GrainFactory.GetGrain<IGroupRaceTeam>(uuid).Init(uuid, State.raceId, State.raceUuid,State.outType,lstRandomRealPlayer.ToList());
                State.lstTeamUuids.Add(uuid);
            }
            //尝试机器人补队
            if (lstRealPlayers.Count !=0)
            {
                // Runs only if real players are left after the loop. The robot top-up is
                // memberCount minus those players. Example: memberCount 4 with 1 player left asks
                // for 3 robots.
                var lstTeamPlayers = new List<stRaceRankItem>();
                lstTeamPlayers.AddRange(lstRealPlayers);
                var count = State.RaceConfigItem.memberCount - lstTeamPlayers.Count;
                var lstRandomRobot = lstRobots.RandomAndDel(count);
                lstTeamPlayers.AddRange(lstRandomRobot);
                string uuid1 = Guid.NewGuid().ToString();
                Task t = GrainFactory.GetGrain<IGroupRaceTeam>(uuid1).Init(uuid1, State.raceId, State.raceUuid,State.outType, lstTeamPlayers.ToList());
                State.lstTeamUuids.Add(uuid1);
            }
            //退出
            Task mm = TaskEx.WhenAll(lstRobots, item => GrainFactory.GetGrain<IPlayerGrain>(item.playerId.ToString()).ExitRaceState());
            //没有队伍直接结算
            if (State.lstTeamUuids.Count == 0)
            {
                // With no team formed, the race settles straight away. Settling calls DelDb, which
                // sets IsClose, so the grain deactivates on the next tick.
                RaceSettle();
                SaveDb();
                return;
            }
            // Team starts are not awaited. Completion is found later by CheckRaceFinish polling
            // IsFinish.
            foreach(var teamUuid in State.lstTeamUuids)
            {
                Task t = GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).StartRace();
            }
            SaveDb();
        }
    
        /// <summary>
        /// Clears the player's near flag, then tries to put the player into group race state. A
        /// refusal removes the race from the player's list, queues a leave message and sets
        /// bKickOut on the rank entry. Success sends GroupRaceBeginNtf.
        /// </summary>
        async Task HandleRaceStartPlayer(stRaceRankItem roleItem)
        {
            var playerRace = GrainFactory.GetGrain<IPlayerRaceGrain>(roleItem.playerId.ToString());
            var playerMsg = GrainFactory.GetGrain<IPlayerMsgGrain>(roleItem.playerId.ToString());
            var player = GrainFactory.GetGrain<IPlayerGrain>(roleItem.playerId.ToString());
            Task t1 = playerRace.SetRaceNear(ERaceType.eGroupRace,State.raceUuid,false);
            var bResult = await player.CheckAndEnterRaceState(ERaceType.eGroupRace, State.raceUuid, State.RaceConfigItem.gameType);
            if (!bResult)
            {
                Task tt = playerRace.RemoveRaceItem(ERaceType.eGroupRace,State.raceUuid);
                var msg = GrainHelp.GetNewMsg(EMsgType.kGroupRaceLeave, false, State.RaceConfigItem.raceName);
                if (msg != null)
                {
                    Task t = playerMsg.AddPersonalMsg(msg);
                }
                roleItem.bKickOut = true;
                return;
            }
            var ntf = new GroupRaceBeginNtf();
            Task tNtf = player.SendMsgToPlayer(ntf);
        }
        #endregion
        /// <summary>
        /// Called when all teams finish, or at start when no team was formed. It removes the race
        /// from the center, reports the settle event, returns the robots and deletes the stored
        /// data.
        /// </summary>
        void RaceSettle()
        {
            Task t = GrainFactory.GetGrain<IGroupRaceCenter>(0).DelRace(State.raceUuid);
            //event 发给统计
            var ev = new EventRaceSettle();
            ev.raceType = ERaceType.eGroupRace;
            ev.raceUuid = State.raceUuid;
            Task sendEv = GrainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceSettle(ev);
            //归还机器人
            ReturnRobots();
            DelDb();
        }
        #region 处理意外关闭
        /// <summary>
        /// Undoes sign-up for every ranked entry in parallel and sums the refunded fees. The sum is
        /// reported as negative gold. Example: three real players and two robots at a cost of 10
        /// give -30.
        /// </summary>
        public async Task HandleAccidentClose()
        {
            Task taskDel= GrainFactory.GetGrain<IGroupRaceCenter>(0).DelRace(State.raceUuid);
            double totalReturnGold = 0;
            var signUpCostArray = await TaskEx.WhenAll<double, stRaceRankItem>(State.rank.lstRanks, HandleAccidentClosePlayer);
            foreach (var money in signUpCostArray)
            {
                totalReturnGold += money;
            }
            var ev = new EventSystemBackWaterGold();
            ev.gold = -totalReturnGold;
            ev.type = EBackWaterType.AccidentClose;
            Task t = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
            //归还机器人
            ReturnRobots();
            DelDb();
            
        }

        /// <summary>
        /// Only real players get signCost back through AddTusd, and a robot entry contributes 0 to
        /// the total. Every entry has the race removed from its list and leaves race state if still
        /// in it.
        /// </summary>
        async Task<double> HandleAccidentClosePlayer(stRaceRankItem rankItem)
        {
            double signUpCost = State.RaceConfigItem.signCost;
            //归还金币
            var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(rankItem.playerId.ToString());
            var player = GrainFactory.GetGrain<IPlayerGrain>(rankItem.playerId.ToString());
            var playerRace = GrainFactory.GetGrain<IPlayerRaceGrain>(rankItem.playerId.ToString());
            if (rankItem.isRealPlayer)
            {
                //归还报名费
                await playerAttribute.AddTusd(signUpCost, ETusdChangeType.GroupRace);
            }
            //删除队伍id
            await playerRace.RemoveRaceItem(ERaceType.eGroupRace, State.raceUuid);
            //退出比赛状态
            if (await player.IsInRaceState())
            {
                await player.ExitRaceState();
            }
            if (rankItem.bRobot)
                return 0;
            return signUpCost;
        }
        #endregion
        public Task<uint> GetRaceId()
        {
            return Task.FromResult(State.raceId);
        }
        /// <summary>
        /// Asks each team in turn whether it holds the player and forwards the result to every team
        /// that does. The scan does not stop at the first match.
        /// </summary>
        async Task HandlePlayerSettle(ulong playerid, bool bWin,bool bye)
        {
            //从队伍里找到自己然后给队伍加变量好了
            foreach (var teamUuid in State.lstTeamUuids)
            {
                var bContain = await GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).ContainPlayerId(playerid);
                if (bContain)
                {
                    await GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).HandlePlayerSettle(playerid,bWin,bye);
                }
            }
            SaveDb();
        }
        async Task HandlePlayerSettleByScore(ulong playerid, bool bWin,int score,bool bye)
        {
            //从队伍里找到自己然后给队伍加变量好了
            foreach (var teamUuid in State.lstTeamUuids)
            {
                var bContain = await GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).ContainPlayerId(playerid);
                if (bContain)
                {
                    await GrainFactory.GetGrain<IGroupRaceTeam>(teamUuid).HandlePlayerSettleByScore(playerid,bWin,score, bye);
                }
            }
            SaveDb();
        }
        /// <summary>
        /// Events for other race types are ignored, and so is a race whose outType is still eNull.
        /// </summary>
        public Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev)
        {
            if(ev.raceType !=ERaceType.eGroupRace)
            {
                return Task.CompletedTask;
            }
            // In guess-number mode, the losers' settlements are started before the winners'. The
            // returned tasks are not awaited, so only the order in which they start is fixed.
            if (State.outType== EOutType.eGuessNumber )
            {
                //先处理失败，因为失败默认同结算
                foreach(var item in ev.playerInfoLst)
                {
                    if(!item.bWin)
                    {
                        Task t = HandlePlayerSettle(item.playerid,item.bWin,false);
                    }
                }
                //处理胜利
                foreach (var item in ev.playerInfoLst)
                {
                    if (item.bWin)
                    {
                        Task t = HandlePlayerSettle(item.playerid, item.bWin, false);
                    }
                }
            }
            else if (State.outType == EOutType.eFrequency)
            {
                // In frequency mode, each player's round score is forwarded with their win flag.
                foreach (var item in ev.playerInfoLst)
                {
                  
                    Task t = HandlePlayerSettleByScore(item.playerid, item.bWin, item.score,false);
                }
            }
            return Task.CompletedTask;
        }
    }
}
