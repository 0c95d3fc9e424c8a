/*
 * Keeps game-wide operating statistics in one in-memory GrainState: per-day and per-week buckets,
 * all-time totals, per-game start counts and per-game player lists. The state is written to binary
 * under the single Redis key "datacenter" and read back from it on activation. Most calls that
 * change a counter write the whole state back at once through SaveDb. Day and week buckets are
 * created on first use for the current local date or week by GetCurrentDayData and
 * GetCurrentWeekData. The read methods turn the internal records into the st* result types,
 * deriving counts such as new-and-active players and retention percentages from the stored role-id
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Log;
using ProtoBuf;
using Redis;
using ServerLib;
using AdventureService;
using AdventureGrainInterfaces;
using Protocols;
using Protocols.gm;
using Protocols.GameBox;
using Microsoft.Extensions.Logging;

using Utility;

namespace AdventureGrains
{
    /// <summary>
    /// Orleans grain behind IDataCenter. Its data lives in the State field and is stored by hand
    /// through redisDb, not through Orleans grain persistence.
    /// </summary>
    public class DataCenterGrain : Grain, IDataCenter
    {
        /// <summary>
        /// Assigned once in the constructor. Both the load and the save use it with the same key.
        /// </summary>
        private readonly IRedisServiceClient redisDb = null;

        private ILogger logger;

        /// <summary>
        /// Per-game record kept in mapGameDatas under its EGameType. GetGameData creates it,
        /// OnGameStartSuccess increments gameTotalCount, and GetStatisticsData reports that count.
        /// The ProtoMember numbers identify each field in the stored binary, so they must stay
        /// fixed for saved data to load.
        /// </summary>
        [ProtoContract]
        class sGameManageData
        {
            [ProtoMember(1)]
            public long createRoomCount = 0;//开局次数
            [ProtoMember(2)]
            public double backWaterGold = 0;//第三方游戏反水金额
            [ProtoMember(3)]
            public long matchSuccessTotalCount = 0;//匹配成功总次数
            [ProtoMember(4)]
            public long roomCardSuccessTotalCount = 0;//房卡开局成功总次数
            [ProtoMember(5)]
            public EGameType gameType = EGameType.NullCheck;
            [ProtoMember(6)]
            public long gameTotalCount = 0;
        }

        /// <summary>
        /// One bucket per calendar date, stored in mapDayDatas under that date. Tags 9–11 were
        /// given to later fields, so tag order does not follow field order, and existing tags must
        /// not be renumbered.
        /// </summary>
        [ProtoContract]
        class sOneDayData
        {
            /// <summary>
            /// Duplicates the dictionary key. GetEveryDayDatas rewrites it from the key before
            /// reading, so the key is what counts.
            /// </summary>
            [ProtoMember(1)]
            public Date date = Date.MinValue;
            [ProtoMember(2)]
            public int dayMaxRoleOnlineCount = 0;

            //日新增注册在线玩家
            [ProtoMember(9)]
            public HashSet<ulong> setActiveRoleIds = new HashSet<ulong>(); //活跃玩家roleid
            /// <summary>
            /// A set, so registering the same role twice in one day still counts once. Retention in
            /// GetOneRopePerData starts from this set.
            /// </summary>
            [ProtoMember(10)]
            public HashSet<ulong> setRegRoleIds = new HashSet<ulong>(); //注册新玩家setRegRoleIds , 调用Count得到注册人数
            /// <summary>
            /// Changed only by ChangeAllotCurrency, which adds the same amount to the week and
            /// history totals.
            /// </summary>
            [ProtoMember(3)]
            public double dayCanAllotCurrency = 0;//日可分配货币量
            [ProtoMember(4)]
            public double dayAllOutPutRedPacketUSDT = 0;//日总发出红包USDT量
            [ProtoMember(5)]
            public double dayAllWithdrawRedPacketUSDT = 0;//日总提走红包USDT量
            [ProtoMember(6)]
            public long dayAllOutPutRedPacketRMB = 0;//日总发出红包RMB量
            [ProtoMember(7)]
            public long dayAllWithdrawRedPacketRMB = 0;//日总提走红包RMB量
            [ProtoMember(8)]
            public double dayInviteGold = 0;//日邀请赠送金额
            [ProtoMember(11)]
            public List<stGmHandleLog> lstGmLogs = new List<stGmHandleLog>();//日GM操作日志
        }

        /// <summary>
        /// One bucket per Week in mapWeekDatas. It mirrors the daily fields for peak concurrency,
        /// allot currency, invite gold and role sets.
        /// </summary>
        [ProtoContract]
        public class sOneWeekData
        {
            [ProtoMember(1)]
            public Week week = Week.MinValue;

            /// <summary>
            /// Raised, never lowered, by OnRoleOnline.
            /// </summary>
            [ProtoMember(2)]
            public int weekMaxRoleOnlineCount = 0; //周活跃并发峰值

            [ProtoMember(3)]
            public double weekCanAllotCurrency = 0;//周可分配货币量

            [ProtoMember(4)]
            public double weekInviteGold = 0;//周邀请赠送金币

            [ProtoMember(5)]
            public HashSet<ulong> setActiveRoleIds = new HashSet<ulong>();

            //注册新用户
            [ProtoMember(6)]
            public HashSet<ulong> setRegRoleIds = new HashSet<ulong>();
        }

        /// <summary>
        /// All-time totals that are never reset here. The backwater fields are fed by
        /// OnSystemBackWaterGold, and the rest by the Add/Record/Change methods.
        /// </summary>
        [ProtoContract]
        public class sHistoryData
        {
            /// <summary>
            /// Reported as totalOutGold, but it is simply the all-time invite gold.
            /// </summary>
            public double GetTotalOutGold()
            {
                return totalInviteGold;
            }
            /// <summary>
            /// Sums the eight backwater fields. Example: gmDelGold 100 plus robotGold 50, with all
            /// others at 0, gives 150. A new backwater field must be added here to appear in
            /// totalReturnGold.
            /// </summary>
            public double GetTotalReturnGold()
            {
                return gmDelGold + inviteRaceGold + robotGold + diceKingRobotGold + RaceSignGold + dragonTigerFightRobotGold + handardCattlerobotGold + redpacketDeminingRobotGold;
            }

            [ProtoMember(1)]
            public int maxRoleOnlineCount = 0;//历史最高玩家并发峰值
            [ProtoMember(2)]
            public double gmDelGold = 0;//gm减金币回流
            [ProtoMember(3)]
            public double inviteRaceGold = 0; //邀请赛回流
            [ProtoMember(4)]
            public double robotGold = 0;//机器人结算回流
            [ProtoMember(5)]
            public double diceKingRobotGold = 0;//摇摆神手机器人结算回流
            [ProtoMember(6)]
            public double RaceSignGold = 0;//比赛报名费回流
            [ProtoMember(7)]
            public double canAllotCurrency = 0;//可分配货币量
            [ProtoMember(8)]
            public double allOutPutRedPacketUSDT = 0;//总发出红包USDT量
            [ProtoMember(9)]
            public double allWithdrawRedPacketUSDT = 0;//总提走红包USDT量
            [ProtoMember(10)]
            public long allOutPutRedPacketRMB = 0;//总发出红包RMB量
            [ProtoMember(11)]
            public long allWithdrawRedPacketRMB = 0;//总提走红包RMB量
            /// <summary>
            /// A running sum of the gold changes passed to OnRoleAddGold and OnRoleDelGold, not a
            /// recount of balances. currentGold is not used.
            /// </summary>
            [ProtoMember(12)]
            public double totalStayGold = 0; //当前总剩余金币
            [ProtoMember(13)]
            public double totalInviteGold = 0; //总邀请送金
            [ProtoMember(14)]
            public double shopBuyCurrency = 0; //总商店购买金币量
            [ProtoMember(15)]
            public double handardCattlerobotGold = 0;//百人牛牛机器人结算回流
            [ProtoMember(16)]
            public double dragonTigerFightRobotGold = 0;//龙虎斗机器人结算回流
            [ProtoMember(17)]
            public double redpacketDeminingRobotGold = 0;//红包扫雷机器人结算回流
        }


        /// <summary>
        /// The whole persisted aggregate. It is serialized and deserialized as one unit, so every
        /// collection in it is saved on each SaveDb.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public Dictionary<Date, sOneDayData> mapDayDatas = new Dictionary<Date, sOneDayData>();
            [ProtoMember(2)]
            public Dictionary<Week, sOneWeekData> mapWeekDatas = new Dictionary<Week, sOneWeekData>();
            [ProtoMember(3)]
            public sHistoryData historyData = new sHistoryData();

            [ProtoMember(4)]
            public Dictionary<EGameType, sGameManageData> mapGameDatas = new Dictionary<EGameType, sGameManageData>();

            /// <summary>
            /// AddGmResDate changes this without saving. It reaches Redis only when some other call
            /// triggers SaveDb.
            /// </summary>
            [ProtoMember(5)]
            public HashSet<Utility.Date> setGmResDates = new HashSet<Utility.Date>();

            /// <summary>
            /// A List, not a set, so a role added twice for the same game counts twice in
            /// GetGamePlayRoleCountAsync.
            /// </summary>
            [ProtoMember(6)]
            public Dictionary<EGameType, List<ulong>> mapGamePlayRoles = new Dictionary<EGameType, List<ulong>>();

            /// <summary>
            /// All-time active role ids. GetStatisticsData reports its Count as
            /// totalNewAddActiveRoleCount.
            /// </summary>
            [ProtoMember(7)]
            public HashSet<ulong> setTotalActiveRoleIds = new HashSet<ulong>();

            /// <summary>
            /// All-time registered role ids. Its Count is served by GetTotalRegRolesCount and
            /// GetStatisticsData.
            /// </summary>
            [ProtoMember(8)]
            public HashSet<ulong> setTotalRegRoleIds = new HashSet<ulong>();
        }


        /// <summary>
        /// Created empty in the constructor. OnActivateAsync then fills this same object from
        /// stored bytes, so the reference never changes.
        /// </summary>
        private readonly DataCenterGrain.GrainState State;

        /// <summary>
        /// Orleans dependency injection supplies these arguments. Only the Redis client and the
        /// logger factory are kept.
        /// </summary>
        public DataCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<DataCenterGrain>();
            this.State = new DataCenterGrain.GrainState();
        }

        /// <summary>
        /// The base activation runs first, then the stored state is loaded. After that, every game
        /// type gets a record so the statistics list each game even before its first start.
        /// </summary>
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            string dbkey = "datacenter";
            {
                // When nothing is stored under the key, data is null and State stays at its empty
                // defaults.
                var data = await redisDb.Loadbinary(dbkey);
                if (data != null)
                {
                    State.SerializeFromBinary(data);
                }
            }
            // Every EGameType except NullCheck and LegacyCardCenter gets a record. GetGameData
            // adds a record only when none exists, so loaded counts are kept.
            var lstGameTypes = EnumHelp.GetList<EGameType>();
            lstGameTypes.Remove(EGameType.NullCheck);
            lstGameTypes.Remove(EGameType.LegacyCardCenter);
            foreach (var gameType in lstGameTypes)
            {
                GetGameData(gameType);
            }

            // Drops any record stored under NullCheck in loaded data, because NullCheck is the
            // default gameType of sGameManageData.
            State.mapGameDatas.Remove(EGameType.NullCheck);
        }

        /// <summary>
        /// Serializes the entire state, including every day bucket and role-id set, and writes it
        /// under the same key used by OnActivateAsync. The stored blob therefore grows with each
        /// day kept.
        /// </summary>
        public void SaveDb()
        {
            string dbkey = "datacenter";
            byte[] data;
            State.SerializeToBinary(out data);
            redisDb.SaveBinary(dbkey, data);
        }

        /// <summary>
        /// Looks up today from local DateTime.Now. On the first call of a day it creates the bucket
        /// and stores it in the map, so later calls that day get the same object. Read methods that
        /// call this also create today's bucket as a side effect.
        /// </summary>
        private sOneDayData GetCurrentDayData()
        {
            Date today = new Date(DateTime.Now);
            sOneDayData daydata;
            if (State.mapDayDatas.ContainsKey(today))
            {
                daydata = State.mapDayDatas[today];
            }
            else
            {
                daydata = new sOneDayData();
                daydata.date = today;
                State.mapDayDatas[today] = daydata;
            }

            return daydata;
        }

        /// <summary>
        /// A role already in today's set leaves the count unchanged, but the state is still saved.
        /// </summary>
        public Task AddDayRegRoleId(ulong roleid)
        {
            sOneDayData daydata = GetCurrentDayData();
            daydata.setRegRoleIds.Add(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Feeds today's active-role set, which drives both the daily active count and the
        /// retention numerators.
        /// </summary>
        public Task AddDayActiveRoleId(ulong roleid)
        {
            sOneDayData daydata = GetCurrentDayData();
            daydata.setActiveRoleIds.Add(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same lazy create-and-store as GetCurrentDayData, keyed by the Week containing local now.
        /// </summary>
        private sOneWeekData GetCurrentWeekData()
        {
            Week nowWeek = new Week(DateTime.Now);
            sOneWeekData weekdata;
            if (State.mapWeekDatas.ContainsKey(nowWeek))
            {
                weekdata = State.mapWeekDatas[nowWeek];
            }
            else
            {
                weekdata = new sOneWeekData();
                weekdata.week = nowWeek;
                State.mapWeekDatas[nowWeek] = weekdata;
            }
            return weekdata;
        }

        public Task AddWeekRegRoleId(ulong roleid)
        {
            sOneWeekData weekdata = GetCurrentWeekData();
            weekdata.setRegRoleIds.Add(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task AddWeekActiveRoleId(ulong roleid)
        {
            sOneWeekData weekdata = GetCurrentWeekData();
            weekdata.setActiveRoleIds.Add(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Set semantics make repeats harmless; the state is saved on every call anyway.
        /// </summary>
        public Task AddTotalActiveRoleId(ulong roleid)
        {
            State.setTotalActiveRoleIds.Add(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task AddTotalRegRoleId(ulong roleid)
        {
            State.setTotalRegRoleIds.Add(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task<int> GetTotalRegRolesCount()
        {
            return Task.FromResult(State.setTotalRegRoleIds.Count);
        }

        /// <summary>
        /// Does not call SaveDb, so the date is lost if the grain deactivates before another saving
        /// call.
        /// </summary>
        public Task AddGmResDate(Date date)
        {
            State.setGmResDates.Add(date);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hands back the stored set itself rather than a newly built one.
        /// </summary>
        public Task<HashSet<Date>> GetGmResDates()
        {
            return Task.FromResult(State.setGmResDates);
        }

        /// <summary>
        /// The first role for a game creates the list; later roles are appended without any
        /// duplicate check.
        /// </summary>
        public Task AddGamePlayRoles(EGameType gameType, ulong roleid)
        {
            if (State.mapGamePlayRoles.ContainsKey(gameType))
            {
                State.mapGamePlayRoles[gameType].Add(roleid);
            }
            else
            {
                var lst = new List<ulong>();
                lst.Add(roleid);
                State.mapGamePlayRoles.Add(gameType, lst);
            }
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accumulates into the all-time total only; there is no daily or weekly shop figure.
        /// </summary>
        public Task AddShopBuyCurrency(double cost)
        {
            State.historyData.shopBuyCurrency += cost;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs synchronously despite its name. Returns the list length, repeats included, or 0 for
        /// a game that no role has played.
        /// </summary>
        private int GetGamePlayRoleCountAsync(EGameType gameType)
        {
            if (State.mapGamePlayRoles.ContainsKey(gameType))
            {
                return State.mapGamePlayRoles[gameType].Count;
            }
            return 0;
        }

        /// <summary>
        /// The three result objects are put into the tuple first and filled afterwards. This works
        /// because the tuple holds references to the same objects.
        /// </summary>
        public Task<Tuple<stOneDayData,stHistoryData,List<stGameManageData>>> GetStatisticsData()
        {
            stOneDayData dayData = new stOneDayData();
            stHistoryData historyData = new stHistoryData();
            var lstGameManageData = new List<stGameManageData>();

            var tuple = new Tuple<stOneDayData, stHistoryData, List<stGameManageData>>(dayData, historyData, lstGameManageData);

            Date today = new Date(DateTime.Now);
            {
                // Creates today's bucket if it is missing, without saving it.
                sOneDayData daydata = GetCurrentDayData();
                dayData.dayNewAddRoleCount = daydata.setRegRoleIds.Count;//日新增注册用户
                dayData.dayActiveRoleCount = daydata.setActiveRoleIds.Count;//日活跃用户
                dayData.dayMaxRoleOnlineCount = daydata.dayMaxRoleOnlineCount; //日并发峰值
                // New players who were also active today. Example: reg {1,2,3} and active {2,3,4}
                // give 2.
                dayData.dayNewAddActiveRoleCount = daydata.setRegRoleIds.Intersect(daydata.setActiveRoleIds).Count();//日新增注册在线玩家
                dayData.dayInviteGold = daydata.dayInviteGold;//日邀请赠送金额
                dayData.dayCanAllotCurrency = daydata.dayCanAllotCurrency;
                dayData.dayAllOutPutRedPacketUSDT = daydata.dayAllOutPutRedPacketUSDT;
                dayData.dayAllWithdrawRedPacketUSDT = daydata.dayAllWithdrawRedPacketUSDT;
                dayData.dayAllOutPutRedPacketRMB = daydata.dayAllOutPutRedPacketRMB;
                dayData.dayAllWithdrawRedPacketRMB = daydata.dayAllWithdrawRedPacketRMB;

            }

            {
                historyData.totalRegisterRoleCount = State.setTotalRegRoleIds.Count;//总注册用户量
                historyData.totalNewAddActiveRoleCount = State.setTotalActiveRoleIds.Count;//总活跃用户量
                historyData.maxRoleOnlineCount = State.historyData.maxRoleOnlineCount;//历史最高玩家并发峰值
                historyData.totalInviteGold = State.historyData.totalInviteGold;//总邀请赠送金额
                historyData.gmDelGold = State.historyData.gmDelGold;//GM减金币回流总量
                historyData.inviteRaceGold = State.historyData.inviteRaceGold;//邀请赛回流
                historyData.robotGold = State.historyData.robotGold;//机器人结算回流
                historyData.diceKingRobotGold = State.historyData.diceKingRobotGold;//摇摆手机器人结算回流
                historyData.RaceSignGold = State.historyData.RaceSignGold;//比赛报名费回流
                historyData.shopBuyCurrency = State.historyData.shopBuyCurrency;//商店购买货币量
                historyData.totalOutGold = State.historyData.GetTotalOutGold();//总发牌金额
                historyData.totalReturnGold = State.historyData.GetTotalReturnGold();//总回收金额
                historyData.totalRemainGold = State.historyData.totalStayGold;//总剩余金额
                historyData.canAllotCurrency = State.historyData.canAllotCurrency;
                historyData.allOutPutRedPacketUSDT = State.historyData.allOutPutRedPacketUSDT;
                historyData.allWithdrawRedPacketUSDT = State.historyData.allWithdrawRedPacketUSDT;
                historyData.allOutPutRedPacketRMB = State.historyData.allOutPutRedPacketRMB;
                historyData.allWithdrawRedPacketRMB = State.historyData.allWithdrawRedPacketRMB;

                // Only the dragon-tiger robot backwater is copied individually. The hundred-player
                // cattle and red-packet minesweeper robot figures reach the result only through
                // totalReturnGold.
                historyData.dragonTigerRobotGold = State.historyData.dragonTigerFightRobotGold;
            }

            // Rows are merged by game name: an Online type and a SingleMenu type with the same
            // name share one row, filling the online and single columns respectively.
            foreach (var item in State.mapGameDatas)
            {
                var gameName = item.Key.GetGameName();
                var gameNetType = item.Key.GetGameNetType();
                // Looked up by name among the rows built so far. A row is added when no match is
                // found.
                stGameManageData gameData = lstGameManageData.FindFirst(x => x.gameName == gameName);
                if (gameData == null)
                {
                    gameData = new stGameManageData();
                    gameData.gameName = gameName;
                    lstGameManageData.Add(gameData);
                }
                if (gameNetType == EGameNetType.Online)
                {
                    gameData.onlineGameTotalCount = item.Value.gameTotalCount;
                    gameData.onlineRealRoleCount = GetGamePlayRoleCountAsync(item.Value.gameType);
                }
                else if (gameNetType == EGameNetType.SingleMenu)
                {
                    gameData.singleGameTotalCount = item.Value.gameTotalCount;
                    gameData.singleRealRoleCount = GetGamePlayRoleCountAsync(item.Value.gameType);
                }
                else
                {
                    // The row has already been added at this point, so a game with another net
                    // type still appears, with zero counts.
                    LogSys.Warn($"[DataCenter][GetStatisticsData],未找到游戏类型,gameType={item.Key}");
                }
            }
            return Task.FromResult(tuple);
        }

        /// <summary>
        /// Copies one stored day bucket into the result type, deriving the counts from the role-id
        /// sets the same way GetStatisticsData does for today.
        /// </summary>
        private stOneDayData getOneDayData(DataCenterGrain.sOneDayData dayitem)
        {
            stOneDayData info = new stOneDayData();
            var date = dayitem.date;
            info.date = dayitem.date.InnerDateTime;
            info.dayNewAddRoleCount = dayitem.setRegRoleIds.Count;//日新增注册用户
            info.dayActiveRoleCount = dayitem.setActiveRoleIds.Count;//日活跃用户
            info.dayMaxRoleOnlineCount = dayitem.dayMaxRoleOnlineCount; //日并发峰值
            info.dayNewAddActiveRoleCount = dayitem.setRegRoleIds.Intersect(dayitem.setActiveRoleIds).Count();//日新增在线玩家数
            info.dayCanAllotCurrency = dayitem.dayCanAllotCurrency;
            info.dayAllOutPutRedPacketUSDT = dayitem.dayAllOutPutRedPacketUSDT;
            info.dayAllWithdrawRedPacketUSDT = dayitem.dayAllWithdrawRedPacketUSDT;
            info.dayAllOutPutRedPacketRMB = dayitem.dayAllOutPutRedPacketRMB;
            info.dayAllWithdrawRedPacketRMB = dayitem.dayAllWithdrawRedPacketRMB;
            info.dayInviteGold = dayitem.dayInviteGold;

            return info;
        }

        private stOneWeekData getOneWeekData(sOneWeekData weekitem)
        {
            var info = new stOneWeekData();
            var date = weekitem.week;
            info.date = date.InnerDateTime;
            info.weekNewAddRoleCount = weekitem.setRegRoleIds.Count;
            // New-and-active for the week: the roles registered that week that are also in the
            // week's active set.
            info.weekNewAddActiveRoleCount = weekitem.setRegRoleIds.Intersect(weekitem.setActiveRoleIds).Count();
            info.weekActiveRoleCount = weekitem.setActiveRoleIds.Count;
            info.weekMaxRoleOnlineCount = weekitem.weekMaxRoleOnlineCount;
            info.weekInviteGold = weekitem.weekInviteGold;
            // Builds a Chinese label from the year of the week's first date, the week number from
            // WeekRangeOfYear, and the month/day of the first and last dates.
            string dateStr = $"{weekitem.week.FirstDate:yyyy}年第{weekitem.week.FirstDate.WeekRangeOfYear()}周（{weekitem.week.FirstDate:MM/dd}-{weekitem.week.LastDate:MM/dd}）";
            info.dateStr = dateStr;
            info.weekCanAllotCurrency = weekitem.weekCanAllotCurrency;
            return info;
        }

        /// <summary>
        /// First resyncs every bucket's stored date with its dictionary key and saves, so
        /// getOneDayData reports the key. The filter is then applied by IsBetween. Result order
        /// follows dictionary enumeration, not date order.
        /// </summary>
        public Task<List<stOneDayData>> GetEveryDayDatas(Date startDate, Date endDate)
        {
            foreach (var item in State.mapDayDatas)
            {
                item.Value.date = item.Key;
            }
            SaveDb();
            var lst = State.mapDayDatas.Where(item => item.Key.IsBetween(startDate, endDate))
                .Select(item => item.Value)
                .Select(item => getOneDayData(item));
            var tem= Task.FromResult(lst.ToList());
            return tem;
        }

        /// <summary>
        /// Keeps weeks whose key lies within startWeek and endWeek, both ends included, in
        /// dictionary enumeration order.
        /// </summary>
        public Task<List<stOneWeekData>> GetEveryWeekDatas(Week startWeek, Week endWeek)
        {
            var lst = new List<stOneWeekData>();
            var tempList = new List<sOneWeekData>();
            foreach (var item in State.mapWeekDatas)
            {
                if (item.Key >= startWeek && item.Key <= endWeek)
                {
                    tempList.Add(item.Value);
                }
            }
            var ww = tempList.Select(item => getOneWeekData(item));
            lst.AddRange(ww);
            return Task.FromResult(lst);
        }

        /// <summary>
        /// Builds one retention row for a registration date at offsets of 2, 3, 7, 15 and 30 days.
        /// Each offset can come back as -1 when its bucket is missing.
        /// </summary>
        private PersistenceInfo getOneDayPerData(Date date)
        {
            PersistenceInfo info = new PersistenceInfo();
            info.date = date.InnerDateTime;
            info.twoDayPersist = GetOneRopePerData(date, 2);
            info.threeDayPersist = GetOneRopePerData(date, 3);
            info.sevenDayPersist = GetOneRopePerData(date, 7);
            info.fifteenDayPersist = GetOneRopePerData(date, 15);
            info.thirtyDayPersist = GetOneRopePerData(date, 30);
            return info;
        }

        /// <summary>
        /// The decrement makes day N mean "the date N-1 days later", so the 2-day figure compares a
        /// date with the next date. The result is -1 when either bucket is missing. Otherwise it is
        /// the share of that date's registrants who were active on the target date, rounded to four
        /// decimals and scaled to a percent. Example: 8 registered and 3 active gives 0.375, which
        /// becomes 37.5. With zero registrants the intersection is empty, so the result is 0 and no
        /// division happens.
        /// </summary>
        private double GetOneRopePerData(Date date, int day)
        {
            day--;
            if (!State.mapDayDatas.ContainsKey(date))
                return -1;
            if (!State.mapDayDatas.ContainsKey(date.AddDays(day)))
                return -1;
            double per = 0;
            int reg = State.mapDayDatas[date].setRegRoleIds.Count;
            int next = 0;
            Date needDate = date.AddDays(day);
            if (State.mapDayDatas.ContainsKey(needDate))
            {
                next = State.mapDayDatas[needDate].setActiveRoleIds.Intersect(State.mapDayDatas[date].setRegRoleIds).Count();
            }
            if (next != 0)
            {
                per = (double)next/(double)reg;
            }
            per = (double.Parse(per.ToString("f4")))*100;
            return per;
        }

        /// <summary>
        /// Only dates that have a bucket and fall within the range, both ends included, produce a
        /// row. Missing days are skipped, not reported as empty.
        /// </summary>
        public Task<List<PersistenceInfo>> GetEveryPersistenceData(Date startDate, Date endDate)
        {
            List<PersistenceInfo> lst = new List<PersistenceInfo>();

            foreach (var pair in State.mapDayDatas)
            {
                if (pair.Key >= startDate && pair.Key <= endDate)
                {
                    var info = getOneDayPerData(pair.Key);
                    lst.Add(info);
                }
            }
            return Task.FromResult(lst);
        }

        /// <summary>
        /// Reads the current online count from IOnlinePlayersGrain 0 and raises the day, week and
        /// all-time peaks where it is higher. Today's and this week's buckets are fetched before
        /// the await.
        /// </summary>
        public async Task OnRoleOnline()
        {
            sOneDayData item = GetCurrentDayData();
            sOneWeekData weekItem = GetCurrentWeekData();

            IOnlinePlayersGrain grain = GrainFactory.GetGrain<IOnlinePlayersGrain>(0);
            int onlineRoleCount = await grain.GetOnlinePlayerCount();

            if (item.dayMaxRoleOnlineCount < onlineRoleCount)
            {
                item.dayMaxRoleOnlineCount = onlineRoleCount;
            }
            if (weekItem.weekMaxRoleOnlineCount < onlineRoleCount)
            {
                weekItem.weekMaxRoleOnlineCount = onlineRoleCount;
            }
            if (State.historyData.maxRoleOnlineCount < onlineRoleCount)
            {
                State.historyData.maxRoleOnlineCount = onlineRoleCount;
            }
            SaveDb();
        }

        /// <summary>
        /// Invite gold goes into the day, week and all-time invite totals. Every call, invite or
        /// not, adds changeGold to totalStayGold.
        /// </summary>
        public Task OnRoleAddGold(ulong roleid, bool bInvite ,double changeGold,double currentGold)
        {
            if (bInvite)
            {
                sOneDayData item = GetCurrentDayData();
                item.dayInviteGold += changeGold;

                sOneWeekData weekItem = GetCurrentWeekData();
                weekItem.weekInviteGold += changeGold;

                State.historyData.totalInviteGold += changeGold;
            }
            State.historyData.totalStayGold += changeGold;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subtracts from the same running total that OnRoleAddGold adds to, so the pair must be
        /// reported symmetrically to keep it meaningful.
        /// </summary>
        public Task OnRoleDelGold(ulong roleid, double changeGold, double currentGold)
        {
            State.historyData.totalStayGold -= changeGold;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each type is matched by its own if. A type that matches none of them changes nothing but
        /// still saves. The four robot types also forward the gold to IGlobalThingsGrain 0 after
        /// updating the local field. If that call throws, SaveDb is skipped and the local change
        /// stays unsaved until the next saving call.
        /// </summary>
        public async Task OnSystemBackWaterGold(EBackWaterType type, double gold)
        {
            if (type == EBackWaterType.GM)
            {
                State.historyData.gmDelGold += gold;
            }

            if (type == EBackWaterType.邀请赛)
            {
                State.historyData.inviteRaceGold += gold;
            }

            if (type == EBackWaterType.机器人)
            {
                State.historyData.robotGold += gold;
            }

            if (type == EBackWaterType.摇摆神手机器人)
            {
                State.historyData.diceKingRobotGold += gold;
                IGlobalThingsGrain grain = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
                await grain.AddDiceKingCurrentGold(gold);
            }

            if (type == EBackWaterType.比赛报名回流)
            {
                State.historyData.RaceSignGold += gold;
            }
            if (type == EBackWaterType.百人牛牛机器人)
            {
                State.historyData.handardCattlerobotGold += gold;
                IGlobalThingsGrain grain = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
                await grain.AddHundredCattleGold(gold);
            }
            if (type == EBackWaterType.龙虎斗机器人)
            {
                State.historyData.dragonTigerFightRobotGold += gold;
                IGlobalThingsGrain grain = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
                await grain.AddDragonTigerFightGold(gold);
            }
            if (type == EBackWaterType.红包扫雷机器人)
            {
                State.historyData.redpacketDeminingRobotGold += gold;
                IGlobalThingsGrain grain = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
                await grain.AddRedpacketDeminingGold(gold);
            }
            SaveDb();
        }

        /// <summary>
        /// Returns the existing record or creates, stores and returns a new one tagged with its
        /// game type, so callers can always increment the result.
        /// </summary>
        private sGameManageData GetGameData(EGameType gameType)
        {
            if (State.mapGameDatas.ContainsKey(gameType))
            {
                return State.mapGameDatas[gameType];
            }
            else
            {
                sGameManageData ginfo = new sGameManageData();
                State.mapGameDatas[gameType] = ginfo;
                ginfo.gameType = gameType;
                return ginfo;
            }
        }

        /// <summary>
        /// Any game type, including ones skipped at activation, gets a record on its first start.
        /// </summary>
        public Task OnGameStartSuccess(EGameType gameType)
        {
            sGameManageData item = GetGameData(gameType);
            item.gameTotalCount++;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does not save, so the log entry reaches Redis only when a later call runs SaveDb.
        /// </summary>
        public Task AddGmResLogItem(stGmHandleLog item)
        {
            sOneDayData daydata = GetCurrentDayData();
            daydata.lstGmLogs.Add(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns an empty list for a date with no bucket; otherwise it returns that day's stored
        /// log list itself.
        /// </summary>
        public Task<List<stGmHandleLog>> GetGmHandleLogAsync(Date date)
        {
            List<stGmHandleLog> lstLogs = new List<stGmHandleLog>();
            if (State.mapDayDatas.ContainsKey(date))
            {
                lstLogs = State.mapDayDatas[date].lstGmLogs;
            }
            return Task.FromResult(lstLogs);
        }

        /// <summary>
        /// Applies the same signed amount to today, this week and the all-time total, so a negative
        /// value lowers all three.
        /// </summary>
        public Task ChangeAllotCurrency(double gold)
        {
            sOneDayData item = GetCurrentDayData();
            item.dayCanAllotCurrency += gold;

            sOneWeekData weekItem = GetCurrentWeekData();
            weekItem.weekCanAllotCurrency += gold;

            State.historyData.canAllotCurrency += gold;

            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// USDT output is tracked per day and all-time only; weekly buckets have no red-packet
        /// fields.
        /// </summary>
        public Task RecordOutputCurrency(double output)
        {
            sOneDayData item = GetCurrentDayData();
            item.dayAllOutPutRedPacketUSDT += output;
            State.historyData.allOutPutRedPacketUSDT += output;
            SaveDb();
            return Task.CompletedTask;
        }

        public Task RecordWithdrawCurrency(double withdraw)
        {
            sOneDayData item = GetCurrentDayData();
            item.dayAllWithdrawRedPacketUSDT += withdraw;
            State.historyData.allWithdrawRedPacketUSDT += withdraw;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// RMB amounts are whole numbers (long), unlike the double-valued USDT totals.
        /// </summary>
        public Task RecordOutputRedpacketRMB(long output)
        {
            sOneDayData item = GetCurrentDayData();
            item.dayAllOutPutRedPacketRMB += output;
            State.historyData.allOutPutRedPacketRMB += output;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Mirrors RecordOutputRedpacketRMB for withdrawals: the amount is added to today's total
        /// and the all-time total.
        /// </summary>
        public Task RecordWithdrawRedpacketRMB(long withdraw)
        {
            sOneDayData item = GetCurrentDayData();
            item.dayAllWithdrawRedPacketRMB += withdraw;
            State.historyData.allWithdrawRedPacketRMB += withdraw;
            SaveDb();
            return Task.CompletedTask;
        }


    }


}
