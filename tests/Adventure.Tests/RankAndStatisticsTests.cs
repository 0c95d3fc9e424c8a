/*
 * Checks the shared rank, season, statistics, gold pool and game-data grains, all reached under
 * key 0. Values these grains may already hold are handled in one of two ways. Some tests read a
 * baseline first and assert the change. Others first set the state they depend on, as with the
 * profit range or the cleared red packet value. The statistics test deactivates every grain before
 * reading back, so its counts must come from kept state rather than only from a live activation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Protocols;
using Protocols.DiceKing;
using Protocols.gm;
using Utility;
using Xunit;

namespace Adventure.Tests
{
    public class RankAndStatisticsTests : ClusterTestBase
    {
        public RankAndStatisticsTests(ClusterFixture fixture) : base(fixture) { }

        [Fact]
        public async Task RankListIsInOrderAndShowsThePlayersNearOne()
        {
            var rank = Client.GetGrain<IRank>(0);
            // The ids run from 7000001 to 7000020. ChangeMaxScore gives ids[k] the score k + 1, so
            // ids[0] scores 1 and ids[19] scores 20.
            var ids = Enumerable.Range(1, 20).Select(i => 7000000UL + (ulong)i).ToList();
            foreach (var id in ids)
            {
                await rank.ChangeMaxScore(EGameType.ECatPlay, id, id - 7000000);
            }
            // The win times change the scores: ids[0] goes from 1 to 101, and ids[19] from 20 to
            // 19.5. The top three are then ids[0] with 101, ids[19] with 19.5 and ids[18] with 19.
            await rank.AddWinTimes(EGameType.ECatPlay, ids[0], 100);
            await rank.DelWinTimes(EGameType.ECatPlay, ids[19], 0.5);

            var top = await rank.GetRankListAsync(EGameType.ECatPlay, EGameRankType.ERank, 1, 3);
            Assert.Equal(new[] { (ids[0], 101d, 1), (ids[19], 19.5, 2), (ids[18], 19d, 3) }, top.Select(x => (x.roleid, x.score, x.rank)));
            var own = await rank.GetRankInfoByRoleIdAsync(EGameType.ECatPlay, EGameRankType.ERank, ids[9]);
            // ids[9] scores 10. Eleven ids score more: ids[0], plus ids[10] to ids[19] with 11 to
            // 19.5. That puts it at rank 12, given no other ECatPlay scores.
            Assert.Equal((10d, 12), (own.score, own.rank));
            // A role id with no score gets null, not an empty entry.
            Assert.Null(await rank.GetRankInfoByRoleIdAsync(EGameType.ECatPlay, EGameRankType.ERank, 1));

            var near = await rank.GetRaceRankRolesByRankRange(EGameType.ECatPlay, ids[4]);
            // The ranks run 1 for ids[0], 2 for ids[19], then 21 - k for ids[k]. ids[4] is at rank
            // 17, and the expected ids[1] to ids[14] fill ranks 7 through 20. The result is sorted
            // by id because only its members are compared, not their order.
            Assert.Equal(ids.Skip(1).Take(14), near.OrderBy(id => id));

            var pos = await rank.GetRaceRankPosInfoAsync(EGameType.ECatPlay, ids[0]);
            Assert.Equal((ERankPosType.King, 4, 2), (pos.type, pos.position, pos.star));
        }

        [Fact]
        public async Task SeasonRollsOverOnlyOnSunday()
        {
            var rank = Client.GetGrain<IRank>(0);
            var season = await rank.CurrentRaceSeason();
            await rank.OnClockCallback();
            // The season is read before and after the clock callback. It must rise by one exactly
            // when DateTime.Now.DayOfWeekNum() returns 7, and otherwise stay the same.
            await Eventually(async () => await rank.CurrentRaceSeason() == season + (DateTime.Now.DayOfWeekNum() == 7 ? 1 : 0));
        }

        [Fact]
        public async Task StatisticsAreCountedByDayAndWeekAndKept()
        {
            var center = Client.GetGrain<IDataCenter>(0);
            var before = await center.GetStatisticsData();
            // regId is registered for the day and the week and is active for the day. activeId is
            // active for the day and the week. The day should therefore gain one new role, two
            // active roles and one new role that is also active.
            var (regId, activeId) = (8000001UL, 8000002UL);
            await center.AddDayRegRoleId(regId);
            await center.AddWeekRegRoleId(regId);
            await center.AddDayActiveRoleId(regId);
            await center.AddDayActiveRoleId(activeId);
            await center.AddWeekActiveRoleId(activeId);
            // Only the first gold change passes true, and the day's invite gold is expected to
            // rise by that 30 alone. The remaining gold is expected to rise by 45, the balance
            // after 30 in, 20 in and 5 out.
            await center.OnRoleAddGold(regId, true, 30, 30);
            await center.OnRoleAddGold(regId, false, 20, 50);
            await center.OnRoleDelGold(regId, 5, 45);
            await center.OnGameStartSuccess(EGameType.LandlordPk);
            await center.AddShopBuyCurrency(12);
            // The GM log is counted for today before and after one empty log item is added, so the
            // check works whatever today's log already held.
            var logs = (await center.GetGmHandleLogAsync(Date.Today)).Count;
            await center.AddGmResLogItem(new stGmHandleLog());
            Assert.Equal(logs + 1, (await center.GetGmHandleLogAsync(Date.Today)).Count);

            // Every grain is deactivated before the statistics are read back, so the expected
            // counts have to survive reactivation.
            await DeactivateAll();
            var (day, history, games) = await center.GetStatisticsData();
            Assert.Equal((before.Item1.dayNewAddRoleCount + 1, before.Item1.dayActiveRoleCount + 2, before.Item1.dayNewAddActiveRoleCount + 1, before.Item1.dayInviteGold + 30),
                (day.dayNewAddRoleCount, day.dayActiveRoleCount, day.dayNewAddActiveRoleCount, day.dayInviteGold));
            Assert.Equal((before.Item2.totalInviteGold + 30, before.Item2.totalRemainGold + 45, before.Item2.shopBuyCurrency + 12),
                (history.totalInviteGold, history.totalRemainGold, history.shopBuyCurrency));
            Assert.Equal(before.Item3.Single(g => g.gameName == EGameName.Landlord).onlineGameTotalCount + 1,
                games.Single(g => g.gameName == EGameName.Landlord).onlineGameTotalCount);

            var today = Date.Today;
            Assert.Equal(day.dayActiveRoleCount, Assert.Single(await center.GetEveryDayDatas(today, today)).dayActiveRoleCount);
            var week = Assert.Single(await center.GetEveryWeekDatas(new Week(DateTime.Now), new Week(DateTime.Now)));
            // Weekly figures are only checked with >=, because other runs in the same week add to
            // them.
            Assert.True(week.weekNewAddRoleCount >= 1 && week.weekInviteGold >= 30 && week.weekActiveRoleCount >= 1);
        }

        [Fact]
        public async Task GoldPoolsSetTheRobotsAimAndTheCashLimitHolds()
        {
            var things = Client.GetGrain<IGlobalThingsGrain>(0);
            // The profit range is set to 100 to 200. Adding -start + 50 brings the first value of
            // the gold info from its current value to 50. That value is below the range, so the
            // robots are expected to win with high probability.
            await things.SetDiceKingProfitRange(100, 200);
            var (start, _, _) = await things.GetDiceKingGoldInfo();
            await things.AddDiceKingCurrentGold(-start + 50);
            Assert.Equal(EDiceKingRobotExpect.EXPECT_HIGH_PROBABILITY_WIN, await things.GetDiceKingRobotExpect());
            await Client.GetGrain<IDataCenter>(0).OnSystemBackWaterGold(EBackWaterType.摇摆神手机器人, 100);
            // Back water of 100 for that type lifts the value to 150, inside the range: middle
            // probability. Adding 50 more reaches 200, the top of the range, where the expectation
            // turns to high probability of losing.
            Assert.Equal((150d, 100d, 200d), await things.GetDiceKingGoldInfo());
            Assert.Equal(EDiceKingRobotExpect.EXPECT_MIDDLE_PROBABILITY_WIN, await things.GetDiceKingRobotExpect());
            await things.AddDiceKingCurrentGold(50);
            Assert.Equal(EDiceKingRobotExpect.EXPECT_HIGH_PROBABILITY_LOSE, await things.GetDiceKingRobotExpect());

            var before = await things.GetQueShenGoldInfo();
            await things.AddQueShenGold(30);
            await things.AddQueShenGold(-10);
            var after = await things.GetQueShenGoldInfo();
            // A gain of 30 and a loss of 10 move the gold by 20 and the total count by 2. Only the
            // positive change adds to the win count.
            Assert.Equal((before.currentGold + 20, before.winCount + 1, before.totalCount + 2), (after.currentGold, after.winCount, after.totalCount));
            Assert.Equal(10, (await things.GetQueShenDifficultyItems()).Count);
            await things.SetQueShenDifficultyItem(3, 0.4, 0.2);
            var level3 = (await things.GetQueShenDifficultyItems()).Single(item => item.level == 3);
            Assert.Equal((0.4, 0.2), (level3.newCardPercent, level3.huPercent));

            // The day value is cleared first, so earlier runs don't count against the limit of
            // 100. A check for 60 passes while the value is 0, but after adding 60 a check for 50
            // fails, since 110 would exceed 100.
            await things.ClearRedPacketCashDayValue();
            await things.SetRedPacketCashDayLimit(100);
            Assert.True(await things.CheckRedPacketCashDayLimit(60));
            await things.AddRedPacketCashDayValue(60);
            Assert.False(await things.CheckRedPacketCashDayLimit(50));
            Assert.Equal((100L, 60L), await things.GetRedPacketCashDayLimit());
            await things.ClearRedPacketCashDayValue();
            Assert.True(await things.CheckRedPacketCashDayLimit(50));
        }

        [Fact]
        public async Task GameResultsAreCollectedForRobots()
        {
            var grain = Client.GetGrain<IGameDataCollectGrain>(0);
            await grain.AddThreeLandlordData(8, -4, -4, 90);
            await grain.AddMJQueShen(30, -10, 70);
            await grain.AddMJXueLiu(40, -20, 80);
            // Each random read must return the one entry just added. These asserts therefore hold
            // only while each collection holds a single entry.
            Assert.Equal((8, -4, -4, 90), await grain.RandomOneThreeLandlordData());
            Assert.Equal((30, -10, 70), await grain.RandomOneMJQueShenData());
            Assert.Equal((40, -20, 80), await grain.RandomOneMJXueLiuData());
        }
    }
}
