/*
 * Keeps one server-wide set of tunable game settings and running tallies. These include a gold
 * pool per game with min/max bounds that picks a robot win expectation, robot percentages and
 * win/round counters, per-level difficulty rows, robot and role counts per race or match, a daily
 * red packet cash limit, and per-match player buff lines. All of it lives in one
 * GlobalThingsGrainState object, read from Redis under RedisName.global_things when the grain
 * activates. Each mutating method changes its fields and then calls SaveDb, which serializes the
 * whole object back under that key. Some list getters seed their list on first use when it is
 * empty, then save, so later setters have rows to update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using AdventureGrainInterfaces;
using AdventureService;
using ServerLib;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using Redis;
using Protocols.DiceKing;
using Protocols.HundredCattle;
using Protocols.DragonTigerFight;
using Protocols.gm;
using GameLib;
using StaticData;

namespace AdventureGrains
{
    /// <summary>
    /// 参数配置
    /// </summary>
    public class GlobalThingsGrain : Grain, IGlobalThingsGrain
    {
        /// <summary>
        /// Redis client that both loads and stores the single binary blob holding all of this
        /// grain's settings.
        /// </summary>
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;
        /// <summary>
        /// The only in-memory copy of every setting, created empty here so each field holds its
        /// default until OnActivateAsync replaces it with the stored blob.
        /// </summary>
        private readonly GlobalThingsGrainState State;
        public GlobalThingsGrain(IGrainActivationContext grainActivationContext,
          IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<GlobalThingsGrain>();
            State = new GlobalThingsGrainState();
        }

        /// <summary>
        /// Restores the saved state before any interface call is served; the base activation runs
        /// first.
        /// </summary>
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            var dbkey = Redis.RedisName.global_things;
            var data = await redisDb.Loadbinary(dbkey);
            // A null result means nothing has been stored under this key yet, so defaults stay in
            // effect and nothing is written until the first mutating call.
            if (null != data)
                State.SerializeFromBinary(data);
        }

        /// <summary>
        /// Serializes the entire state, not just the changed fields, so every setter rewrites all
        /// settings under the one Redis key.
        /// </summary>
        public void SaveDb()
        {
            var dbkey = RedisName.global_things;
            byte[] bytes;
            // The out parameter receives the full serialized state that is then written under
            // global_things.
            State.SerializeToBinary(out bytes);
            redisDb.SaveBinary(dbkey, bytes);
        }

        Task IGlobalThingsGrain.SetDefaultBigV(ulong playerId)
        {
            State.defaultBigVPlayerId = playerId;
            SaveDb();
            return Task.CompletedTask;
        }
        Task<ulong> IGlobalThingsGrain.DefaultBigV()
        {
            return Task.FromResult<ulong>(State.defaultBigVPlayerId);
        }
        /// <summary>
        /// Each of these game getters returns the pool's current gold followed by the lower and
        /// upper bounds used by the matching robot expectation method.
        /// </summary>
        Task<(double currentGold, double minGold, double maxGold)> IGlobalThingsGrain.GetDiceKingGoldInfo()
        {
            return Task.FromResult((State.diceKingCurrentGold, State.diceKingMinGold, State.diceKingMaxGold));
        }

        Task<(double currentGold, double minGold, double maxGold)> IGlobalThingsGrain.GetHundredCattleGoldInfo()
        {
            return  Task.FromResult((State.hundredCattleCurrentGold, State.hundredCattleMinGold, State.hundredCattleMaxGold));
        }
        Task<(double currentGold, double minGold, double maxGold)> IGlobalThingsGrain.GetDragonTigerFightGoldInfo()
        {
            return Task.FromResult((State.dragonTigerFightCurrentGold, State.dragonTigerFightMinGold, State.dragonTigerFightMaxGold));
        }
        Task<(double currentGold, double minGold, double maxGold)> IGlobalThingsGrain.GetRedpacketDeminingGoldInfo()
        {
            return Task.FromResult((State.redpacketDeminingCurrentGold, State.redpacketDeminingMinGold, State.redpacketDeminingMaxGold));
        }
        /// <summary>
        /// changeGold, winCount and totalCount count only rounds recorded since the last
        /// SetQueShenRobotPercent call, because that call sets all three to zero.
        /// </summary>
        Task<(double currentGold, double minGold, double maxGold, double robotNewCardPercent, double robotHuPercent, int winCount, int totalCount, double changeGold)> IGlobalThingsGrain.GetQueShenGoldInfo()
        {
            var changeGold = State.queShenInfo.changeGold;
            return Task.FromResult((State.queShenInfo.currentGold, State.queShenInfo.minGold, State.queShenInfo.maxGold, State.queShenInfo.robotNewCardPercent, State.queShenInfo.robotHuPercent, State.queShenInfo.winCount, State.queShenInfo.totalCount, changeGold));
        }

        Task<(double currentGold, double minGold, double maxGold, double robotNewCardPercent, double robotHuPercent, int winCount, int totalCount, double changeGold)> IGlobalThingsGrain.GetXueLiuGoldInfo()
        {
            var changeGold = State.xueLiuInfo.changeGold;
            return Task.FromResult((State.xueLiuInfo.currentGold, State.xueLiuInfo.minGold, State.xueLiuInfo.maxGold, State.xueLiuInfo.robotNewCardPercent, State.xueLiuInfo.robotHuPercent, State.xueLiuInfo.winCount, State.xueLiuInfo.totalCount, changeGold));
        }
      
        /// <summary>
        /// Same shape as the QueShen tuple, but with a single changeCardPercent in place of the two
        /// robot percentages.
        /// </summary>
        Task<(double currentGold, double minGold, double maxGold, double changeCardPercent, int winCount, int totalCount, double changeGold)> IGlobalThingsGrain.GetThreeLandlordGoldInfo()
        {
            return Task.FromResult((State.threeLandlord.currentGold, State.threeLandlord.minGold, State.threeLandlord.maxGold, State.threeLandlord.changeCardPercent, State.threeLandlord.winCount, State.threeLandlord.totalCount, State.threeLandlord.changeGold));
        }

        /// <summary>
        /// Stores the bounds as given with no ordering check; if min exceeds max,
        /// GetDiceKingRobotExpect never reaches its middle band.
        /// </summary>
        Task IGlobalThingsGrain.SetDiceKingProfitRange(double minGold, double maxGold)
        {
            State.diceKingMinGold = minGold;
            State.diceKingMaxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.SetDragonTigerFightProfitRange(double minGold, double maxGold)
        {
            State.dragonTigerFightMinGold = minGold;
            State.dragonTigerFightMaxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }

        Task IGlobalThingsGrain.SetRedpacketDeminingProfitRange(double minGold, double maxGold)
        {
            State.redpacketDeminingMinGold = minGold;
            State.redpacketDeminingMaxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.SetHundredCattleProfitRange(double minGold, double maxGold)
        {
            State.hundredCattleMinGold = minGold;
            State.hundredCattleMaxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }

        Task IGlobalThingsGrain.SetQueShenProfitRange(double minGold, double maxGold)
        {
            State.queShenInfo.minGold = minGold;
            State.queShenInfo.maxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Besides storing the two percentages, this zeroes the win, round and change tallies, so
        /// they describe only rounds added afterwards through AddQueShenGold.
        /// </summary>
        Task IGlobalThingsGrain.SetQueShenRobotPercent(double newCardPercent, double huPercent)
        {
            State.queShenInfo.robotNewCardPercent = newCardPercent;
            State.queShenInfo.robotHuPercent = huPercent;
            State.queShenInfo.winCount = 0;
            State.queShenInfo.totalCount = 0;
            State.queShenInfo.changeGold = 0;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.SetXueLiuProfitRange(double minGold, double maxGold)
        {
            State.xueLiuInfo.minGold = minGold;
            State.xueLiuInfo.maxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Zeroes the XueLiu tallies in the same way; afterwards they grow through AddXueLiuGold
        /// and AddXueLiuGameCount.
        /// </summary>
        Task IGlobalThingsGrain.SetXueLiuRobotPercent(double newCardPercent, double huPercent)
        {
            State.xueLiuInfo.robotNewCardPercent = newCardPercent;
            State.xueLiuInfo.robotHuPercent = huPercent;
            State.xueLiuInfo.winCount = 0;
            State.xueLiuInfo.totalCount = 0;
            State.xueLiuInfo.changeGold = 0;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Zeroes the landlord tallies alongside the new percent, matching the QueShen and XueLiu
        /// percent setters.
        /// </summary>
        Task IGlobalThingsGrain.SetThreeLandlordRobotPercent(double changeCardPercent)
        {
            State.threeLandlord.changeCardPercent = changeCardPercent;
            State.threeLandlord.winCount = 0;
            State.threeLandlord.totalCount = 0;
            State.threeLandlord.changeGold = 0;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.SetThreeLandlordProfitRange(double minGold, double maxGold)
        {
            State.threeLandlord.minGold = minGold;
            State.threeLandlord.maxGold = maxGold;
            SaveDb();
            return Task.CompletedTask;
        }
      
        /// <summary>
        /// Positive amounts raise the pool and negative amounts lower it; unlike the QueShen and
        /// landlord adders, no round is counted here.
        /// </summary>
        Task IGlobalThingsGrain.AddDiceKingCurrentGold(double gold)
        {
            State.diceKingCurrentGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// One call counts as one round, and only a strictly positive amount counts as a win.
        /// Example: calls with 50, -20 and 0 raise currentGold and changeGold by 30, totalCount by
        /// 3 and winCount by 1.
        /// </summary>
        Task IGlobalThingsGrain.AddQueShenGold(double gold)
        {
            State.queShenInfo.currentGold += gold;
            State.queShenInfo.totalCount++;
            if (gold > 0)
                State.queShenInfo.winCount++;
            State.queShenInfo.changeGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Updates only the gold totals; rounds and wins for XueLiu are counted separately by
        /// AddXueLiuGameCount, so both must be called to keep the tallies in step.
        /// </summary>
        Task IGlobalThingsGrain.AddXueLiuGold(double gold)
        {
            State.xueLiuInfo.currentGold += gold;
            State.xueLiuInfo.changeGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Counts one round and uses the sign of gold only to decide a win; currentGold and
        /// changeGold are left unchanged.
        /// </summary>
        Task IGlobalThingsGrain.AddXueLiuGameCount(double gold)
        {
            State.xueLiuInfo.totalCount++;
            if (gold > 0)
                State.xueLiuInfo.winCount++;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Combines both XueLiu steps in one call: gold totals, the round count and a win when gold
        /// is above zero.
        /// </summary>
        Task IGlobalThingsGrain.AddThreeLandlordGold(double gold)
        {
            State.threeLandlord.currentGold += gold;
            State.threeLandlord.totalCount++;
            if (gold > 0)
                State.threeLandlord.winCount++;
            State.threeLandlord.changeGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }

        Task IGlobalThingsGrain.AddHundredCattleGold(double gold)
        {
            State.hundredCattleCurrentGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.AddDragonTigerFightGold(double gold)
        {
            State.dragonTigerFightCurrentGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.AddRedpacketDeminingGold(double gold)
        {
            State.redpacketDeminingCurrentGold += gold;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Places the pool in one of three bands. Example with min 1000 and max 5000: current 800
        /// gives HIGH_PROBABILITY_WIN, 1000 or 3000 gives MIDDLE, 5000 or more gives
        /// HIGH_PROBABILITY_LOSE, so each bound belongs to the band above it.
        /// </summary>
        Task<EDiceKingRobotExpect> IGlobalThingsGrain.GetDiceKingRobotExpect()
        {
            // This starting value is overwritten by every branch below.
            EDiceKingRobotExpect expect = EDiceKingRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            if (State.diceKingCurrentGold < State.diceKingMinGold)
            {
                expect = EDiceKingRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            }
            else if (State.diceKingCurrentGold < State.diceKingMaxGold)
            {
                expect = EDiceKingRobotExpect.EXPECT_MIDDLE_PROBABILITY_WIN;
            }
            else
            {
                expect = EDiceKingRobotExpect.EXPECT_HIGH_PROBABILITY_LOSE;
            }
            return Task.FromResult(expect);
        }
        /// <summary>
        /// Uses the same strict less-than banding as the DiceKing method, applied to the
        /// HundredCattle pool and bounds.
        /// </summary>
        Task<EHundredCattleRobotExpect> IGlobalThingsGrain.GetHundredCattleRobotExpect()
        {
            EHundredCattleRobotExpect expect = EHundredCattleRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            if (State.hundredCattleCurrentGold < State.hundredCattleMinGold)
            {
                expect = EHundredCattleRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            }
            else if (State.hundredCattleCurrentGold < State.hundredCattleMaxGold)
            {
                expect = EHundredCattleRobotExpect.EXPECT_MIDDLE_PROBABILITY_WIN;
            }
            else
            {
                expect = EHundredCattleRobotExpect.EXPECT_HIGH_PROBABILITY_LOSE;
            }
            return Task.FromResult(expect);
        }
        Task<EDragonTigerFightRobotExpect> IGlobalThingsGrain.GetDragonTigerRobotExpect()
        {
            EDragonTigerFightRobotExpect expect = EDragonTigerFightRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            // Writes the current pool and both bounds at warning level on every call, before the
            // band is chosen.
            Log.LogSys.Warn($"龙虎斗当前金币:{State.dragonTigerFightCurrentGold}" +
                $"龙虎斗最小金币:{State.dragonTigerFightMinGold}" +
                $"龙虎斗最大金币:{State.dragonTigerFightMaxGold}");
            if (State.dragonTigerFightCurrentGold < State.dragonTigerFightMinGold)
            {
                expect = EDragonTigerFightRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            }
            else if (State.dragonTigerFightCurrentGold < State.dragonTigerFightMaxGold)
            {
                expect = EDragonTigerFightRobotExpect.EXPECT_MIDDLE_PROBABILITY_WIN;
            }
            else
            {
                expect = EDragonTigerFightRobotExpect.EXPECT_HIGH_PROBABILITY_LOSE;
            }
            return Task.FromResult(expect);
        }
        /// <summary>
        /// Same banding again, applied to the red packet demining pool and its bounds.
        /// </summary>
        Task<ERedpacketDeminingRobotExpect> IGlobalThingsGrain.GetRedpacketDeminingRobotExpect()
        {
            ERedpacketDeminingRobotExpect expect = ERedpacketDeminingRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            if (State.redpacketDeminingCurrentGold < State.redpacketDeminingMinGold)
            {
                expect = ERedpacketDeminingRobotExpect.EXPECT_HIGH_PROBABILITY_WIN;
            }
            else if (State.redpacketDeminingCurrentGold < State.redpacketDeminingMaxGold)
            {
                expect = ERedpacketDeminingRobotExpect.EXPECT_MIDDLE_PROBABILITY_WIN;
            }
            else
            {
                expect = ERedpacketDeminingRobotExpect.EXPECT_HIGH_PROBABILITY_LOSE;
            }
            return Task.FromResult(expect);
        }

        /// <summary>
        /// Updates the row for raceId in place, or appends a new one. Find returns the first match,
        /// so if a list given to SetGroupRaceRobotItems held duplicates, only the first is changed.
        /// </summary>
        Task IGlobalThingsGrain.SetGroupRaceRobotCount(uint raceId, int robotMinCount, int robotMaxCount, int robotDifficulty)
        {
            var item = State.lstGroupRaceItems.Find(x => x.raceId == raceId);
            if (item != null)
            {
                item.robotMinCount = robotMinCount;
                item.robotMaxCount = robotMaxCount;
                item.robotDifficulty = robotDifficulty;
            }
            else
            {
                item = new stGroupRaceRobotItem();
                item.raceId = raceId;
                item.robotMinCount = robotMinCount;
                item.robotMaxCount = robotMaxCount;
                item.robotDifficulty = robotDifficulty;
                State.lstGroupRaceItems.Add(item);
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Updates the row for matchId in place, or appends a new one; the full state is saved
        /// either way.
        /// </summary>
        Task IGlobalThingsGrain.SetGoldMatchRoleCount(uint matchId, int roleCount)
        {
            var item = State.lstGoldMatchItems.Find(x => x.matchId == matchId);
            if (item != null)
            {
                item.roleCount = roleCount;
            }
            else
            {
                item = new stGoldMatchRoleItem();
                item.matchId = matchId;
                item.roleCount = roleCount;
                State.lstGoldMatchItems.Add(item);
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Returns the list object held in State, not a new list built for the caller.
        /// </summary>
        Task<List<stGroupRaceRobotItem>> IGlobalThingsGrain.GetGroupRaceRobotItems()
        {
            return Task.FromResult(State.lstGroupRaceItems);
        }
        /// <summary>
        /// Replaces the whole list, so any race missing from lstItems loses its robot settings once
        /// this is saved.
        /// </summary>
        Task IGlobalThingsGrain.SetGroupRaceRobotItems(List<stGroupRaceRobotItem> lstItems)
        {
            State.lstGroupRaceItems = lstItems;
            SaveDb();
            return Task.CompletedTask;
        }

        Task<List<stGoldMatchRoleItem>> IGlobalThingsGrain.GetGoldMatchRoleItems()
        {
            return Task.FromResult(State.lstGoldMatchItems);
        }
        /// <summary>
        /// An unknown matchId yields 0, the same value as a match explicitly set to zero roles.
        /// </summary>
        Task<int> IGlobalThingsGrain.GetGoldMatchRoleCount(uint matchId)
        {
            var item = State.lstGoldMatchItems.Find(x => x.matchId == matchId);
            if (item == null)
            {
                return Task.FromResult(0);
            }
            return Task.FromResult(item.roleCount);
        }
        Task IGlobalThingsGrain.SetGoldMatchRoleItems(List<stGoldMatchRoleItem> lstItems)
        {
            State.lstGoldMatchItems = lstItems;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// An unknown raceId yields (0, 0, 0), so callers cannot tell it apart from a race set to
        /// all zeros.
        /// </summary>
        Task<(int robotMinCount, int robotMaxCount, int robotDifficulty)> IGlobalThingsGrain.GetGroupRaceRobotCount(uint raceId)
        {
            var item = State.lstGroupRaceItems.Find(x => x.raceId == raceId);
            if (item == null)
            {
                return Task.FromResult((0, 0, 0));
            }
            return Task.FromResult((item.robotMinCount, item.robotMaxCount, item.robotDifficulty));
        }
        /// <summary>
        /// Only updates an existing level and never adds one; an unknown level changes nothing,
        /// though the state is still saved. Rows exist only after GetQueShenDifficultyItems has
        /// seeded them.
        /// </summary>
        Task IGlobalThingsGrain.SetQueShenDifficultyItem(uint level, double newPercent, double huPercent)
        {
            var item = State.queShenDifficultyItems.Find(x => x.level == level);
            if (item != null)
            {
                item.newCardPercent = newPercent;
                item.huPercent = huPercent;
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Same update-only rule for XueLiu levels, which are seeded by GetXueLiuDifficultyItems.
        /// </summary>
        Task IGlobalThingsGrain.SetXueLiuDifficultyItem(uint level, double newPercent, double huPercent)
        {
            var item = State.xueLiuDifficultyItems.Find(x => x.level == level);
            if (item != null)
            {
                item.newCardPercent = newPercent;
                item.huPercent = huPercent;
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Same update-only rule; landlord levels are seeded by GetThreeLandlordDifficultyItems.
        /// </summary>
        Task IGlobalThingsGrain.SetThreeLandlordDifficultyItem(uint level, double changeCardPercent)
        {
            var item = State.threeLandlordDifficultyItems.Find(x => x.level == level);
            if (item != null)
            {
                item.changeCardPercent = changeCardPercent;
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// On first use with an empty list, seeds ten rows for levels 1 to 10 with every other
        /// field at its default, then saves. After that the list is returned as stored, even if it
        /// holds fewer rows.
        /// </summary>
        Task<List<stQueShenRobotDifficultyItem>> IGlobalThingsGrain.GetQueShenDifficultyItems()
        {
            if (State.queShenDifficultyItems.Count == 0)
            {
                for (uint i = 1; i <= 10; ++i)
                {
                    stQueShenRobotDifficultyItem item = new stQueShenRobotDifficultyItem();
                    item.level = i;
                    State.queShenDifficultyItems.Add(item);
                }
                SaveDb();
            }
            return Task.FromResult(State.queShenDifficultyItems);
        }
        /// <summary>
        /// Seeds XueLiu levels 1 to 10 the same way when the list is empty.
        /// </summary>
        Task<List<stXueLiuRobotDifficultyItem>> IGlobalThingsGrain.GetXueLiuDifficultyItems()
        {
            if (State.xueLiuDifficultyItems.Count == 0)
            {
                for (uint i = 1; i <= 10; ++i)
                {
                    stXueLiuRobotDifficultyItem item = new stXueLiuRobotDifficultyItem();
                    item.level = i;
                    State.xueLiuDifficultyItems.Add(item);
                }
                SaveDb();
            }
            return Task.FromResult(State.xueLiuDifficultyItems);
        }

        /// <summary>
        /// Seeds landlord levels 1 to 10 the same way when the list is empty.
        /// </summary>
        Task<List<stThreeLandlordRobotDifficultyItem>> IGlobalThingsGrain.GetThreeLandlordDifficultyItems()
        {
            if (State.threeLandlordDifficultyItems.Count == 0)
            {
                for (uint i = 1; i <= 10; ++i)
                {
                    stThreeLandlordRobotDifficultyItem item = new stThreeLandlordRobotDifficultyItem();
                    item.level = i;
                    State.threeLandlordDifficultyItems.Add(item);
                }
                SaveDb();
            }
            return Task.FromResult(State.threeLandlordDifficultyItems);
        }

        /// <summary>
        /// 三张牌在线下局胜率
        /// </summary>
        /// <param name="value">100%胜率，15%失败率;(0-1)</param>
        /// <returns></returns>
        Task IGlobalThingsGrain.SetThreeLordNextWinPercent(double value)
        {
            // Stored without range checks, so values outside 0 to 1 are kept as given.
            State.threeLordNextWinPercent = value;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// 三张牌在线下局胜率
        /// </summary>
        /// <returns></returns>
        Task<double> IGlobalThingsGrain.GetThreeLordNextWinPercent()
        {
            return Task.FromResult(State.threeLordNextWinPercent);
        }

        /// <summary>
        /// 提现冻结每日额度
        /// </summary>
        Task IGlobalThingsGrain.SetRedPacketCashDayLimit(long value)
        {
            State.RedPacketCashDayLimit = value;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// 检查提现冻结每日额度
        /// </summary>
        Task<bool> IGlobalThingsGrain.CheckRedPacketCashDayLimit(long value)
        {
            // True when the amount already recorded plus the request stays within the limit.
            // Example with limit 10000 and 9500 used: a request of 500 passes, 501 fails. The
            // check reserves nothing; the amount counts only after AddRedPacketCashDayValue.
            return Task.FromResult(State.RedPacketCashDayValue + value <= State.RedPacketCashDayLimit);
        }

        Task IGlobalThingsGrain.AddRedPacketCashDayValue(long value)
        {
            // Adds to the running total with no limit check of its own, so the total can pass the
            // limit if CheckRedPacketCashDayLimit was skipped.
            State.RedPacketCashDayValue += value;
            SaveDb();
            return Task.CompletedTask;
        }
        Task IGlobalThingsGrain.ClearRedPacketCashDayValue()
        {
            // The grain never resets the daily tally by itself; the total returns to zero only
            // through this call.
            State.RedPacketCashDayValue = 0;
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// 返回提现冻结每日额度/已经分配额度
        /// </summary>
        Task<(long, long)> IGlobalThingsGrain.GetRedPacketCashDayLimit()
        {
            // The pair is ordered as the limit first, then the amount recorded so far.
            return Task.FromResult((State.RedPacketCashDayLimit, State.RedPacketCashDayValue));
        }
        /// <summary>
        /// Only updates a row that already exists for matchId; rows come from the two
        /// GetXueLiuPlayerBuffOperantInfo overloads, so a set before either getter has run changes
        /// nothing, though the state is still saved.
        /// </summary>
        Task IGlobalThingsGrain.SetXueLiuPlayerBuffOperantInfo(uint matchId, double winBuffLine, double loseBuffLine, double disabledWinBuffLine, double disabledLoseBuffLine)
        {
            var item = State.xueliuPlayerBuffOperantList.Find(x => x.matchId == matchId);
            if (item != null)
            {
                item.winBuffLine = winBuffLine;
                item.loseBuffLine = loseBuffLine;
                item.disabledWinBuffLine = disabledWinBuffLine;
                item.disabledLoseBuffLine = disabledLoseBuffLine;
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// When the list is empty, builds one row per match id that matchConfig.GetMatchIds returns
        /// for 1401u, and saves.
        /// </summary>
        Task<List<stXueLiuPlayerBuffOperantInfo>> IGlobalThingsGrain.GetXueLiuPlayerBuffOperantInfo()
        {
            if (State.xueliuPlayerBuffOperantList.Count == 0)
            {
                var matchConfig = StaticDataMgr.GetInstance().matchConfig;
                if (matchConfig != null)
                {
                    var lstMatchIds = matchConfig.GetMatchIds(1401u);
                    foreach (var item in lstMatchIds)
                    {
                        stXueLiuPlayerBuffOperantInfo info = new stXueLiuPlayerBuffOperantInfo();
                        info.matchId = item;
                        // roomScale is copied from f_bottom_score only when the config has an
                        // entry for that id; otherwise it keeps its default.
                        if (matchConfig.mapItems.ContainsKey(item))
                            info.roomScale = matchConfig.mapItems[item].f_bottom_score;
                        State.xueliuPlayerBuffOperantList.Add(info);
                    }
                }
                // Saves even when matchConfig was null and nothing was added; the list then stays
                // empty, so the next call tries seeding again.
                SaveDb();
            }
            return Task.FromResult(State.xueliuPlayerBuffOperantList);
        }
        /// <summary>
        /// Returns the stored row for matchId or creates one, filling roomScale from config when
        /// available, stores it and saves. A later SetXueLiuPlayerBuffOperantInfo for that match
        /// then finds a row to update.
        /// </summary>
        Task<stXueLiuPlayerBuffOperantInfo> IGlobalThingsGrain.GetXueLiuPlayerBuffOperantInfo(uint matchId)
        {
            var item = State.xueliuPlayerBuffOperantList.Find(x => x.matchId == matchId);
            if (item != null)
                return Task.FromResult(item);

            stXueLiuPlayerBuffOperantInfo info = new stXueLiuPlayerBuffOperantInfo();
            info.matchId = matchId;
            var matchConfig = StaticDataMgr.GetInstance().matchConfig;
            if (matchConfig != null)
            {
                if (matchConfig.mapItems.ContainsKey(matchId))
                    info.roomScale = matchConfig.mapItems[matchId].f_bottom_score;
            }
            State.xueliuPlayerBuffOperantList.Add(info);
            SaveDb();
            return Task.FromResult(info);
        }

        /// <summary>
        /// Update-only like the XueLiu version; rows come from the GetQueShenPlayerBuffOperantInfo
        /// overloads.
        /// </summary>
        Task IGlobalThingsGrain.SetQueShenPlayerBuffOperantInfo(uint matchId, double winBuffLine, double loseBuffLine, double disabledWinBuffLine, double disabledLoseBuffLine)
        {
            var item = State.queshenPlayerBuffOperantList.Find(x => x.matchId == matchId);
            if (item != null)
            {
                item.winBuffLine = winBuffLine;
                item.loseBuffLine = loseBuffLine;
                item.disabledWinBuffLine = disabledWinBuffLine;
                item.disabledLoseBuffLine = disabledLoseBuffLine;
            }
            SaveDb();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Seeds from the match ids that GetMatchIds returns for 1001u, following the same steps as
        /// the XueLiu seeding above.
        /// </summary>
        Task<List<stQueShenPlayerBuffOperantInfo>> IGlobalThingsGrain.GetQueShenPlayerBuffOperantInfo()
        {
            if (State.queshenPlayerBuffOperantList.Count == 0)
            {
                var matchConfig = StaticDataMgr.GetInstance().matchConfig;
                if (matchConfig!= null)
                {
                    var lstMatchIds = matchConfig.GetMatchIds(1001u);
                    foreach (var item in lstMatchIds)
                    {
                        stQueShenPlayerBuffOperantInfo info = new stQueShenPlayerBuffOperantInfo();
                        info.matchId = item;
                        if (matchConfig.mapItems.ContainsKey(item))
                            info.roomScale = matchConfig.mapItems[item].f_bottom_score;
                        State.queshenPlayerBuffOperantList.Add(info);
                    }
                }
                SaveDb();
            }
            return Task.FromResult(State.queshenPlayerBuffOperantList);
        }
        /// <summary>
        /// Find-or-create for one QueShen match, matching the XueLiu overload: a missing row is
        /// built, appended and saved before it is returned.
        /// </summary>
        Task<stQueShenPlayerBuffOperantInfo> IGlobalThingsGrain.GetQueShenPlayerBuffOperantInfo(uint matchId)
        {
            var item = State.queshenPlayerBuffOperantList.Find(x => x.matchId == matchId);
            if (item != null)
                return Task.FromResult(item);

            stQueShenPlayerBuffOperantInfo info = new stQueShenPlayerBuffOperantInfo();
            info.matchId = matchId;
            var matchConfig = StaticDataMgr.GetInstance().matchConfig;
            if (matchConfig != null)
            {
                if (matchConfig.mapItems.ContainsKey(matchId))
                    info.roomScale = matchConfig.mapItems[matchId].f_bottom_score;
            }
            State.queshenPlayerBuffOperantList.Add(info);
            SaveDb();
            return Task.FromResult(info);
        }
    }
}
