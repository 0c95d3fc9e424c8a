/*
 * Tests online star-elimination PK against the cluster and in memory. MatchTwo queues two players
 * at one random rank position, so each test pairs its own two players, then waits until both are
 * told of the same room. The cluster tests follow a room from matching through loading, removals
 * and changes to the timed settlement and the rank update, including a lone player who is given a
 * robot. The in-memory tests check the score table, combo handling and the robot config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.StarlistOnline;
using StarlistPk;
using StaticData;
using Xunit;

namespace Adventure.Tests
{
    public class StarlistPkTests : ClusterTestBase
    {
        public StarlistPkTests(ClusterFixture fixture) : base(fixture) { }

        private async Task<(Side a, Side b, IStarlistPkRoomGrain room)> MatchTwo()
        {
            Side a = await NewSide(), b = await NewSide();
            // The position is drawn from a wide range, so players from other tests are unlikely to
            // match at it.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            var center = Client.GetGrain<IStarlistRankMatchCenter>(0);
            await center.HandleMatch(a.Id, pos, pos - 10, pos + 10);
            // b joins only after a is in match state, so b is paired with a waiting a.
            await Eventually(() => a.Player.IsInMatchState());
            await center.HandleMatch(b.Id, pos, pos - 10, pos + 10);
            var ntf = await a.Inbox.Wait<StarlistOnlineMatchSuccessNtf>();
            // b's notice may not be the first in its inbox, so it is matched by room uuid.
            await b.Inbox.Wait<StarlistOnlineMatchSuccessNtf>(m => m.roomInfo.roomUuid == ntf.roomInfo.roomUuid);
            return (a, b, Client.GetGrain<IStarlistPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()));
        }

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (a, b, room) = await MatchTwo();
            var ntf = a.Inbox.All<StarlistOnlineMatchSuccessNtf>().Single();
            var ids = new[] { a.Id, b.Id }.OrderBy(id => id);
            Assert.Equal(ids, ntf.roomInfo.mapRoles.Keys.OrderBy(id => id));
            Assert.Equal(ids, ntf.mapRoleInfos.Keys.OrderBy(id => id));
            Assert.Equal(10, ntf.roomInfo.config.changeStarProbability);
            await Eventually(async () => await a.Player.IsInRoomState() && await b.Player.IsInRoomState());
            Assert.False(await room.IsNull());
            // No one is playing until they have loaded.
            Assert.False(await room.RoleIsPlaying(a.Id));
        }

        [Fact]
        public async Task RoundIsScoredAndTheHigherScoreWinsAtTheEnd()
        {
            var (a, b, room) = await MatchTwo();
            // nothing is scored before the round starts
            Assert.Equal((0, 0), await room.OnClientRemove(a.Id, new List<StarBlockType>(), 5, false));
            await room.OnClientLoadFinish(a.Id);
            await room.OnClientLoadFinish(b.Id);
            // The round starts only after both players report that they have loaded.
            var start = await a.Inbox.Wait<StarlistOnlineRoundStartNtf>();
            // both get the same 56 stars of the five colours
            var stars = start.roomInfo.mapRoles[a.Id].starLst;
            Assert.Equal(56, stars.Count);
            Assert.Equal(stars, start.roomInfo.mapRoles[b.Id].starLst);
            Assert.All(stars, s => Assert.InRange((int)s, 1, 5));

            // The list passed is the stars left after removing five.
            var left = stars.Skip(5).ToList();
            // Five stars score 75, and the pair is this removal's score and the total.
            Assert.Equal((75, 75), await room.OnClientRemove(a.Id, left, 5, false));
            // The opponent is told of the new total.
            await b.Inbox.Wait<StarlistOnlineRemoveNtf>(n => n.totalScore == 75);
            Assert.Equal((30, 30), await room.OnClientRemove(b.Id, stars.Skip(3).ToList(), 3, false));
            // 53 is the 56 stars less the three b removed, all replaced by red.
            var changed = Enumerable.Repeat(StarBlockType.RED, 53).ToList();
            await room.OnClientChange(b.Id, changed);
            Assert.Equal(changed, (await room.GetRoomInfo()).mapRoles[b.Id].starLst);

            // The round ends on its own timer, and a wins 75 to 30.
            var settle = await a.Inbox.Wait<StarlistOnlineRoundSettleNtf>(seconds: 15);
            Assert.Equal(a.Id, settle.settleInfo.winRoleId);
            Assert.Equal(75, settle.settleInfo.scoreMap[a.Id]);
            Assert.Equal(30, settle.settleInfo.scoreMap[b.Id]);
            Assert.Equal(1, settle.winCount);
            Assert.Equal(0, (await b.Inbox.Wait<StarlistOnlineRoundSettleNtf>()).winCount);
            // The rank score is updated asynchronously, so the test polls until the win shows as
            // 1.
            await Eventually(async () => (await Client.GetGrain<IRank>(0).GetRankInfoByRoleIdAsync(EGameType.StarlistPk, EGameRankType.ERank, a.Id))?.score == 1);
            await Eventually(async () => await a.Player.IsInPlayState() && await b.Player.IsInPlayState());
        }

        [Fact]
        public async Task LonePlayerIsGivenARobotThatPlaysByItself()
        {
            // Putting a player into the robot home lets the center pair the lone player with it.
            var robot = await NewPlayer();
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(new List<ulong> { await robot.GetAccountId() });

            var p = await NewSide();
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            // With the search range narrowed to the position itself, no other player is met here.
            await Client.GetGrain<IStarlistRankMatchCenter>(0).HandleMatch(p.Id, pos, pos, pos);
            var ntf = await p.Inbox.Wait<StarlistOnlineMatchSuccessNtf>(seconds: 15);
            var other = ntf.roomInfo.mapRoles.Keys.Single(id => id != p.Id);
            var room = Client.GetGrain<IStarlistPkRoomGrain>(ntf.roomInfo.roomUuid.ToString());

            // the robot loads by itself, then removes stars; the player removes none and loses
            await room.OnClientLoadFinish(p.Id);
            await p.Inbox.Wait<StarlistOnlineRoundStartNtf>(seconds: 5);
            // The robot's removals must total at least 30, the score for three stars.
            await p.Inbox.Wait<StarlistOnlineRemoveNtf>(n => n.totalScore >= 30, seconds: 12);
            var settle = await p.Inbox.Wait<StarlistOnlineRoundSettleNtf>(seconds: 15);
            Assert.Equal(other, settle.settleInfo.winRoleId);
            Assert.Equal(0, settle.settleInfo.scoreMap[p.Id]);
        }

        [Fact]
        public void ScoreGrowsWithTheStarsAndTheCombo()
        {
            var role = new StarlistOnlineRole(null);
            // The score depends on the star count and the combo: 3 stars give 30 up to combo 7, 60
            // at combo 8, 90 at 15 and 120 at 25.
            Assert.Equal(0, role.GetScore(2, 0));
            Assert.Equal(30, role.GetScore(3, 0));
            Assert.Equal(50, role.GetScore(4, 0));
            Assert.Equal(75, role.GetScore(5, 0));
            Assert.Equal(30, role.GetScore(3, 7));
            Assert.Equal(60, role.GetScore(3, 8));
            Assert.Equal(90, role.GetScore(3, 15));
            Assert.Equal(120, role.GetScore(3, 25));
            // a combo goes on while bCombo is set and starts anew without it
            role.roundInfo.combo = 7;
            // bCombo raises the combo from 7 to 8, which doubles 3 stars to 60; the next removal
            // without it scores the base 30, bringing the total to 90, and resets the combo to 0.
            Assert.Equal((60, 60), role.Remove(new List<StarBlockType>(), 3, true));
            Assert.Equal((30, 90), role.Remove(new List<StarBlockType>(), 3, false));
            Assert.Equal(0, role.roundInfo.combo);
        }

        [Fact]
        public void RobotKeepsWithinItsLevelsCountsAndCombo()
        {
            // Only level 0 is configured: 100 to 200 ms between moves, 3 to 5 stars, a 100 percent
            // combo chance up to 4.
            var config = new RaceRobotStarlistConfig(new[]
            {
                new t_race_robot_starlist { f_level = 0, f_min_interval = 100, f_max_interval = 200, f_min_count = 3, f_max_count = 5, f_combo_percent = 100, f_max_combo = 4 },
            });
            // Repeated 50 times so that random draws outside the ranges would show up.
            for (int i = 0; i < 50; i++)
            {
                Assert.InRange(config.GetCount(0), 3, 5);
                Assert.InRange(config.GetIntervalMilliseconds(0), 100, 200);
            }
            // A combo is allowed below the maximum of 4 but not at 4, and the unknown level 1
            // gives no combo and a count of 0.
            Assert.True(config.GetCombo(0, 3));
            Assert.False(config.GetCombo(0, 4));
            Assert.False(config.GetCombo(1, 0));
            Assert.Equal(0, config.GetCount(1));
            // The loaded static data has a robot config for level 30.
            Assert.NotNull(StaticDataMgr.GetInstance().raceRobotStarlistConfig.GetConfig(30));
        }
    }
}
