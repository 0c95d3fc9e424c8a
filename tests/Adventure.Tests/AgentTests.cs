using System;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.gm;
using Utility;
using Xunit;

namespace Adventure.Tests
{
    public class AgentTests : ClusterTestBase
    {
        public AgentTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Player-side grains are keyed by the account id as a string.
        /// </summary>
        private T As<T>(ulong id) where T : Orleans.IGrainWithStringKey => Client.GetGrain<T>(id.ToString());

        /// <summary>New players, each invited by the next: ids[0] is invited by ids[1], ids[1] by ids[2], ...</summary>
        private async Task<ulong[]> InviteChain(int count)
        {
            // The last id gets no inviter.
            var ids = new ulong[count];
            for (int i = 0; i < count; i++) ids[i] = await (await NewPlayer()).GetAccountId();
            for (int i = 0; i + 1 < count; i++) await As<IPlayerInviteGrain>(ids[i]).SetInviteSelfRoleId(ids[i + 1]);
            return ids;
        }

        /// <summary>
        /// The pool amount still free to allot, read from the data center statistics.
        /// </summary>
        private async Task<double> Allot() => (await Client.GetGrain<IDataCenter>(0).GetStatisticsData()).Item2.canAllotCurrency;

        /// <summary>Pays money for a currency event of the player; returns what each id got and what went to the pool.</summary>
        private async Task<(double[], double)> Rebate(ulong roleid, double money, params ulong[] ids)
        {
            // Differences are rounded to 6 places, so floating error cannot break the exact
            // comparisons.
            var before = await Task.WhenAll(ids.Select(id => As<IPlayerAttributeGrain>(id).GetTusd()));
            var allot = await Allot();
            await Client.GetGrain<IHelpGrain>(0).OnRoleCurrencyThreeRebate(roleid, money, ETusdChangeType.TytCTVerifyRebate);
            var after = await Task.WhenAll(ids.Select(id => As<IPlayerAttributeGrain>(id).GetTusd()));
            return (after.Select((tusd, i) => Math.Round(tusd - before[i], 6)).ToArray(), Math.Round(await Allot() - allot, 6));
        }

        [Fact]
        public async Task AgentIsListedAndQualifiedAgentWaitsToGoUpALevel()
        {
            var id = await (await NewPlayer()).GetAccountId();
            var agent = As<IPlayerAgentGrain>(id);
            var center = Client.GetGrain<IAgentCenter>(0);
            await agent.CreateAgent(EAgentLevel.Junior, "13800000000", "Tom Li", "Chengdu");
            await center.AddAgent(id);
            Assert.Contains(id, await center.GetAgentListAsync());
            Assert.True(await As<IPlayerGrain>(id).IsAgent());

            // 19 does not qualify and 20 does; a Junior agent then goes up to Senior.
            Assert.False((await agent.CheckCanUpLevel(19)).Item1);
            var (qualified, level) = await agent.CheckCanUpLevel(20);
            Assert.Equal((true, EAgentLevel.Senior), (qualified, level));
            await center.AddCanUpLevelAgent(id, level);
            Assert.True(await center.ContainsLevelUpAgent(id));
            Assert.Contains(id, await center.GetUpAgentRoleIds());
            Assert.Equal(EAgentLevel.Senior, await center.GetUpAgentLevel(id));

            await center.RemoveCanUpLevelAgent(id);
            Assert.False(await center.ContainsLevelUpAgent(id));
            // Once removed, the level reads as EAL_JuniorAgents.
            Assert.Equal(EAgentLevel.EAL_JuniorAgents, await center.GetUpAgentLevel(id));
        }

        [Fact]
        public async Task ThreeLevelsOfInvitersArePaidTheirPercentAndRebatesAreRecorded()
        {
            // c is invited by b, b by a, a by d
            var ids = await InviteChain(4);
            var (c, b, a, d) = (ids[0], ids[1], ids[2], ids[3]);
            Assert.Equal(new[] { b, a, d }, await As<IPlayerGrain>(c).GetInviteUpPlayers());
            await As<IPlayerAgentGrain>(b).CreateAgent(EAgentLevel.Senior, "", "", "");
            await As<IPlayerAgentGrain>(a).CreateAgent(EAgentLevel.Junior, "", "", "");
            await As<IPlayerAgentGrain>(d).CreateAgent(EAgentLevel.THREE, "", "", "");
            await As<IPlayerAgentGrain>(d).StopPower();

            // directly 15% of a senior agent, interval 5% of a junior one, d's three-level 5% is stopped: kept from the pool too
            var (paid, allot) = await Rebate(c, 100, b, a, d);
            Assert.Equal(new[] { 15d, 5d, 0d }, paid);
            // 75 = 100 - 15 - 5 - 5: the stopped share is neither paid out nor allotted.
            Assert.Equal(75d, allot);

            var records = Client.GetGrain<IAgentRebateRecord>(0);
            var today = new DateRange { StartDate = Date.Today, EndDate = Date.Today };
            // Counts are taken first, so records from other tests in the same run do not matter.
            var (total, inDays) = (await records.GetAgentRebateCount(), await records.GetAgentRebateCount(today));
            var items = new[] { "R1", "R2" }.Select(p => new stAgentRebateEventItem { uuid = ClusterFixture.Unique(p), dateTime = DateTime.Now }).ToArray();
            foreach (var item in items) await records.HandleEventAgentRebate(item);
            var uuids = items.Select(item => item.uuid).ToList();
            Assert.Equal((total + 2, inDays + 2), (await records.GetAgentRebateCount(), await records.GetAgentRebateCount(today)));
            // Pages count from 1; the page starting after the old total holds only the two new
            // records, in the order added.
            Assert.Equal(uuids, await records.GetAgentRebateTotalList(new PageRange(total + 1, total + 5)));
            Assert.Equal(uuids, await records.GetAgentRebateTotalList(today, new PageRange(inDays + 1, inDays + 5)));
            Assert.Equal(items[1].dateTime, (await records.GetAgentRebateAsync(uuids[1])).dateTime);
        }

        // Faults in the rules the rebate rests on

        [Fact]
        public async Task TeamLevelsTopUpToTheirPercentAndThePoolGetsOnlyTheRest()
        {
            // c is invited by the vice master v1, v1 by the vice master v2, v2 by the master m, m by the junior agent j
            var ids = await InviteChain(5);
            var levels = new[] { EAgentLevel.FOUR, EAgentLevel.FOUR, EAgentLevel.FIVE, EAgentLevel.Junior };
            for (int i = 0; i < levels.Length; i++) await As<IPlayerAgentGrain>(ids[i + 1]).CreateAgent(levels[i], "", "", "");

            // v1 takes the team 40%, v2 nothing more, m tops up to the team 50%, j above the master nothing; the pool 100 - 50
            var (paid, allot) = await Rebate(ids[0], 100, ids.Skip(1).ToArray());
            // v1 takes the team's 40; m adds 10 to reach 50, and 100 - 50 = 50 goes to the pool.
            Assert.Equal(new[] { 40d, 0d, 10d, 0d }, paid);
            Assert.Equal(50d, allot);
        }

        [Fact]
        public async Task InviteChainThatComesBackEndsBeforeThePlayerComesAgain()
        {
            var ids = await InviteChain(3);
            // Closes the loop: ids[2] is now invited by ids[0].
            await As<IPlayerInviteGrain>(ids[2]).SetInviteSelfRoleId(ids[0]);
            // Each chain stops before it would reach its own player again.
            Assert.Equal(new[] { ids[1], ids[2] }, await As<IPlayerGrain>(ids[0]).GetInviteUpPlayers());
            Assert.Equal(new[] { ids[2], ids[0] }, await As<IPlayerGrain>(ids[1]).GetInviteUpPlayers());
        }
    }
}
