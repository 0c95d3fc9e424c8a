using System;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Protocols;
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
            var ids = Enumerable.Range(1, 20).Select(i => 7000000UL + (ulong)i).ToList();
            foreach (var id in ids)
            {
                await rank.ChangeMaxScore(EGameType.ECatPlay, id, id - 7000000);
            }
            await rank.AddWinTimes(EGameType.ECatPlay, ids[0], 100);
            await rank.DelWinTimes(EGameType.ECatPlay, ids[19], 0.5);

            var top = await rank.GetRankListAsync(EGameType.ECatPlay, EGameRankType.ERank, 1, 3);
            Assert.Equal(new[] { (ids[0], 101d, 1), (ids[19], 19.5, 2), (ids[18], 19d, 3) }, top.Select(x => (x.roleid, x.score, x.rank)));
            var own = await rank.GetRankInfoByRoleIdAsync(EGameType.ECatPlay, EGameRankType.ERank, ids[9]);
            Assert.Equal((10d, 12), (own.score, own.rank));
            Assert.Null(await rank.GetRankInfoByRoleIdAsync(EGameType.ECatPlay, EGameRankType.ERank, 1));

            var near = await rank.GetRaceRankRolesByRankRange(EGameType.ECatPlay, ids[4]);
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
            await Eventually(async () => await rank.CurrentRaceSeason() == season + (DateTime.Now.DayOfWeekNum() == 7 ? 1 : 0));
        }

        [Fact]
        public async Task StatisticsAreCountedByDayAndWeekAndKept()
        {
            var center = Client.GetGrain<IDataCenter>(0);
            var before = await center.GetStatisticsData();
            var (regId, activeId) = (8000001UL, 8000002UL);
            await center.AddDayRegRoleId(regId);
            await center.AddWeekRegRoleId(regId);
            await center.AddDayActiveRoleId(regId);
            await center.AddDayActiveRoleId(activeId);
            await center.AddWeekActiveRoleId(activeId);
            await center.OnRoleAddGold(regId, true, 30, 30);
            await center.OnRoleAddGold(regId, false, 20, 50);
            await center.OnRoleDelGold(regId, 5, 45);
            await center.OnGameStartSuccess(EGameType.LandlordPk);
            await center.AddShopBuyCurrency(12);
            var logs = (await center.GetGmHandleLogAsync(Date.Today)).Count;
            await center.AddGmResLogItem(new stGmHandleLog());
            Assert.Equal(logs + 1, (await center.GetGmHandleLogAsync(Date.Today)).Count);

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
            Assert.True(week.weekNewAddRoleCount >= 1 && week.weekInviteGold >= 30 && week.weekActiveRoleCount >= 1);
        }

        [Fact]
        public async Task GameResultsAreCollectedForRobots()
        {
            var grain = Client.GetGrain<IGameDataCollectGrain>(0);
            await grain.AddThreeLandlordData(8, -4, -4, 90);
            await grain.AddMJQueShen(30, -10, 70);
            await grain.AddMJXueLiu(40, -20, 80);
            Assert.Equal((8, -4, -4, 90), await grain.RandomOneThreeLandlordData());
            Assert.Equal((30, -10, 70), await grain.RandomOneMJQueShenData());
            Assert.Equal((40, -20, 80), await grain.RandomOneMJXueLiuData());
        }
    }
}
