/*
 * Integration tests for the shared matching grains: the robot pool that lends and takes back robot
 * accounts, the ranked PK pool, the gold match pool, and the coin value grain. Each test reaches a
 * grain through the cluster client with key 0, so every test run and every other test uses the
 * same instance. To avoid clashing with that shared state, the tests make fresh players, pick
 * random positions or match ids, and put changed state back in finally blocks. DeactivateAll comes
 * before a read when the value must have survived a reload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Protocols;
using Xunit;

namespace Adventure.Tests
{
    public class MatchTests : ClusterTestBase
    {
        public MatchTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Creates a fresh player grain and gives back its account id; robots and players alike are
        /// plain account ids here.
        /// </summary>
        private async Task<ulong> NewPlayerId() => await (await NewPlayer()).GetAccountId();

        [Fact]
        public async Task RobotsAreLentOutOnceAndReturned()
        {
            var home = Client.GetGrain<IRobotHomeGrain>(0);
            var robotA = await NewPlayerId();
            var robotB = await NewPlayerId();
            var player = await NewPlayerId();
            await home.AddRobots(new List<ulong> { robotA, robotB });
            Assert.True(await home.IsHasRobots());
            Assert.True(await home.ContainAll(new List<ulong> { robotA, robotB }));
            Assert.False(await home.Contains(player));
            Assert.False(await home.ContainAll(new List<ulong> { robotA, player }));

            // lend out every free robot (earlier runs' robots too): each comes once, ours among them
            var lent = new List<ulong>();
            try
            {
                // RandomOneRobot returns 0 once no robot is free, which ends the loop; the
                // Distinct check proves no id was handed out twice.
                for (ulong id; (id = await home.RandomOneRobot()) != 0;) lent.Add(id);
                Assert.Equal(lent.Count, lent.Distinct().Count());
                Assert.Contains(robotA, lent);
                Assert.Contains(robotB, lent);
                // rooms left by earlier tests may return their robots meanwhile, never ours
                var more = await home.RandomRobot(1);
                lent.AddRange(more);
                Assert.DoesNotContain(robotA, more);
                Assert.DoesNotContain(robotB, more);

                // Deactivating between lending and returning shows the lent-out state outlives the
                // activation: only robotA comes back, and robotB stays out.
                await DeactivateAll();
                await home.ReturnRobot(robotA);
                var back = new List<ulong>();
                for (ulong id; (id = await home.RandomOneRobot()) != 0;) back.Add(id);
                lent.AddRange(back);
                Assert.Contains(robotA, back);
                Assert.DoesNotContain(robotB, back);
            }
            finally
            {
                // Returning every id gathered, including robots other tests may own, leaves the
                // shared pool full whether or not an assertion failed.
                await home.ReturnRobots(lent);
            }
        }

        [Fact]
        public async Task PkPoolMatchesInTheRankRangeAndExpiresWaiters()
        {
            var pool = Client.GetGrain<IPkMatchGrain>(0);
            // A random position far from small values makes entries left in the shared pool by
            // other runs unlikely to fall within the ranges queried below.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            ulong waiter = await NewPlayerId(), seeker = await NewPlayerId(), late = await NewPlayerId();

            await pool.AddPlayer(waiter, pos, EGameType.LandlordPk, 0.5);
            // The waiter sits exactly at pos, so the range pos+1..pos+100 misses it, the same
            // range under another game type misses it, and pos-100..pos finds it; once the seeker
            // has taken it, late finds nothing.
            Assert.Empty(await pool.GetRankRaceRoles(seeker, 1, pos + 1, pos + 100, EGameType.LandlordPk, 0.5));
            Assert.Empty(await pool.GetRankRaceRoles(seeker, 1, pos - 100, pos, EGameType.FingerPk, 0.5));
            Assert.Equal(new[] { waiter }, await pool.GetRankRaceRoles(seeker, 1, pos - 100, pos, EGameType.LandlordPk, 0.5));
            Assert.Empty(await pool.GetRankRaceRoles(late, 1, pos - 100, pos, EGameType.LandlordPk, 0.5));

            // a waiter expires after 5 to 11 seconds, and is gone once removed
            var watch = Stopwatch.StartNew();
            await pool.AddPlayer(late, pos, EGameType.LandlordPk, 0.5);
            // Polls every 200 ms and gives up after 13 s, so the InRange check below fails instead
            // of hanging.
            while (!(await pool.GetExpirePlayerIds(EGameType.LandlordPk)).Contains(late) && watch.Elapsed.TotalSeconds < 13)
            {
                await Task.Delay(200);
            }
            Assert.InRange(watch.Elapsed.TotalSeconds, 4.9, 12);
            await pool.RemovePlayer(late);
            Assert.DoesNotContain(late, await pool.GetExpirePlayerIds(EGameType.LandlordPk));
            Assert.Empty(await pool.GetRankRaceRoles(seeker, 1, pos, pos, EGameType.LandlordPk, 0.5));
        }

        [Fact]
        public async Task GoldPoolWaitsPlaysAndRemovesPlayers()
        {
            var pool = Client.GetGrain<IGoldMatchGrain>(0);
            // A random match id keeps this pool's entries apart from any other test's.
            uint match = (uint)Random.Shared.Next(1_000_000, int.MaxValue);
            var ids = new List<uint> { match };
            ulong a = await NewPlayerId(), b = await NewPlayerId(), robot = await NewPlayerId();

            await pool.AddPlayer(a, match);
            await pool.AddPlayer(b, match);
            // Asking for three while two wait gives both, asking for two gives the same pair
            // again, and asking for one gives nothing.
            Assert.Equal(new[] { a, b }, await pool.GetRoles(match, 3));
            Assert.Equal(2, (await pool.GetGamingCount(ids))[match]);
            Assert.Equal(new[] { a, b }, await pool.GetRoles(match, 2));
            Assert.Empty(await pool.GetRoles(match, 1));

            await pool.AddGamingPlayer(a, match, false);
            await pool.AddGamingPlayer(robot, match, true);
            // One ordinary player and one robot in play give the pair (1, 1); removing both brings
            // it to (0, 0).
            Assert.Equal((1, 1), await pool.GetGamingRobotCount(match));
            Assert.Equal(2, (await pool.GetGamingCount(ids))[match]);
            await pool.DelGamingPlayer(a);
            await pool.DelGamingPlayers(new List<ulong> { robot });
            Assert.Equal((0, 0), await pool.GetGamingRobotCount(match));

            await pool.AddPlayer(a, match);
            await pool.AddPlayer(b, match);
            // Removing a waiter returns the players still waiting in its match.
            Assert.Equal(new[] { b }, await pool.RemovePlayer(a));
            var expired = new List<ulong>();
            // Ids are gathered across polls so that any reported in an earlier call still count
            // toward the check.
            await Eventually(async () => { expired.AddRange((await pool.GetExpirePlayerIds(ids))[match]); return expired.Count > 0; });
            Assert.Equal(new[] { b }, expired);
            Assert.Equal(0, (await pool.GetGamingCount(ids))[match]);
        }

        [Fact]
        public async Task CoinValueIsKeptToCentsAndPricedInCents()
        {
            var coin = Client.GetGrain<ICoinDataGrain>(0);
            var before = await coin.GetTusdValue();
            try
            {
                // After a reload, 1.149 reads back as 1.15 and the price as 115, so the stored
                // value is rounded to cents; the finally block puts back the shared value.
                await coin.ChangeTusdValue(1.149);
                await DeactivateAll();
                Assert.Equal(1.15, await coin.GetTusdValue());
                Assert.Equal(115L, await coin.GetTusdRMBPrice());
            }
            finally
            {
                await coin.ChangeTusdValue(before);
            }
        }
    }
}
