/*
 * Integration tests for the online stone-scissors-paper rank game, run against a shared test
 * cluster. Players are matched through the rank match center grain and put into a room grain. Each
 * test then calls the room's client handlers directly and reads the notices that land in each
 * player's inbox. MatchTwo and Load give the order every game test needs: both sides ask the
 * center at one fresh rank position, then both report loading, and only then are hands taken. Nth
 * reads the notice of a given round from an inbox, and Winner recomputes the expected winner when
 * the room picked a hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.FingerOnline;
using Xunit;

namespace Adventure.Tests
{
    public class FingerPkTests : ClusterTestBase
    {
        public FingerPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>Two players ask the rank match center in turn at one rank position no other test uses; the room they are put in.</summary>
        private async Task<(IFingerPkRoomGrain room, Side a, Side b)> MatchTwo()
        {
            Side a = await NewSide(), b = await NewSide();
            // A random position between one million and one billion keeps this pair from meeting
            // players queued by other tests on the same cluster.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            var center = Client.GetGrain<IFingerRankMatchCenter>(0);
            await center.HandleMatch(a.Id, pos, pos, pos);
            // Checked before b asks, so the test knows a is queued and waiting when b's request
            // arrives.
            Assert.True(await a.Player.IsInMatchState());
            await center.HandleMatch(b.Id, pos, pos, pos);
            // Only a's notice is awaited here. The room grain is keyed by the string form of the
            // room uuid it carries.
            var ntf = await a.Inbox.Wait<FingerOnlineMatchSuccessNtf>();
            return (Client.GetGrain<IFingerPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()), a, b);
        }

        /// <summary>
        /// Gives the first need-hand-out notice of round 1, after both sides have loaded and the
        /// round-start notice has arrived.
        /// </summary>
        private static async Task<FingerOnlineNeedHandOutNtf> Load(IFingerPkRoomGrain room, Side a, Side b)
        {
            await room.OnClientLoadFinish(a.Id);
            await room.OnClientLoadFinish(b.Id);
            await a.Inbox.Wait<FingerOnlineRoundStartNtf>();
            return await a.Inbox.Wait<FingerOnlineNeedHandOutNtf>();
        }

        /// <summary>The round-th body of type T the player is sent (rounds follow each other 6 seconds apart).</summary>
        private static async Task<T> Nth<T>(Side side, int round) where T : ProtoBody
        {
            // Waits, up to 15 seconds, until at least round bodies of T are in the inbox, then
            // takes the round-th one (1-based). For example, round 2 waits for a second show-hand
            // notice and returns that one.
            await side.Inbox.Wait<T>(n => side.Inbox.All<T>().Length >= round, seconds: 15);
            return side.Inbox.All<T>()[round - 1];
        }

        // who wins: stone beats scissors, scissors beat paper, paper beats stone
        private static ulong Winner(ulong a, EFingerType handA, ulong b, EFingerType handB)
        {
            // Gives 0 on equal hands, the same winnerId the room sends for a drawn round.
            if (handA == handB) return 0;
            // Example: a shows Paper and b shows Stone, which matches (Paper, Stone), so a's id is
            // returned. With the hands swapped no pattern matches and b wins.
            bool aWins = (handA, handB) is (EFingerType.Stone, EFingerType.Scissors) or (EFingerType.Scissors, EFingerType.Paper) or (EFingerType.Paper, EFingerType.Stone);
            return aWins ? a : b;
        }

        /// <summary>
        /// Reads the player's entry in the FingerPk ERank list of rank grain 0. The tests compare
        /// its score.
        /// </summary>
        private Task<sRankInfo> RankOf(Side side) =>
            Client.GetGrain<IRank>(0).GetRankInfoByRoleIdAsync(EGameType.FingerPk, EGameRankType.ERank, side.Id);

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (room, a, b) = await MatchTwo();
            foreach (var side in new[] { a, b })
            {
                // Both players must get a success notice naming the same two roles, each role
                // still in the Load state, in a match-type room.
                var ntf = await side.Inbox.Wait<FingerOnlineMatchSuccessNtf>();
                Assert.Equal(new[] { a.Id, b.Id }.OrderBy(id => id), ntf.mapRoleInfos.Keys.OrderBy(id => id));
                Assert.All(ntf.roomInfo.mapRoles.Values, role => Assert.Equal(ERoomRoleState.Load, role.roleState));
                Assert.Equal(ERoomType.MatchRoom, ntf.roomInfo.config.eRoomType);
                // The player's move into room state is polled with Eventually rather than read
                // once.
                await Eventually(() => side.Player.IsInRoomState());
            }
            Assert.False(await room.IsNull());
        }

        [Fact]
        public async Task ALonePlayerIsGivenARobotThatPlaysByItself()
        {
            var home = Client.GetGrain<IRobotHomeGrain>(0);
            var robots = new List<ulong>();
            // Two robot accounts are handed to the robot home so the center has a robot to bring.
            for (int i = 0; i < 2; i++) robots.Add(await (await NewPlayer("robot")).GetAccountId());
            await home.AddRobots(robots);

            var me = await NewSide();
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Client.GetGrain<IFingerRankMatchCenter>(0).HandleMatch(me.Id, pos, pos, pos);
            // nobody else waits at this position: after the 5 to 10 seconds' wait the center brings a robot
            var match = await me.Inbox.Wait<FingerOnlineMatchSuccessNtf>(seconds: 15);
            // Single fails the test unless the room holds exactly one role besides mine.
            ulong robotId = match.mapRoleInfos.Keys.Single(id => id != me.Id);
            var room = Client.GetGrain<IFingerPkRoomGrain>(match.roomInfo.roomUuid.ToString());

            // the robot loads by itself, and shows its hand while mine is still open
            await room.OnClientLoadFinish(me.Id);
            await me.Inbox.Wait<FingerOnlineNeedHandOutNtf>(seconds: 5);
            RoomInfo info = null;
            // Polls the room until the robot has shown its hand, keeping the last room info read
            // for the checks that follow.
            await Eventually(async () => (info = await room.GetRoomInfo()).mapRoles[robotId].roleState == ERoomRoleState.HandoutOver);
            // My role is still waiting for a hand, so the robot showed without waiting for me.
            Assert.Equal(ERoomRoleState.Handout, info.mapRoles[me.Id].roleState);
            Assert.NotEqual(EFingerType.ST_NONE, info.mapRoles[robotId].fingerType);

            // Leaving in the middle of the round settles the game for the robot.
            await room.OnClientLeaveRoom(me.Id);
            Assert.Equal(robotId, (await me.Inbox.Wait<FingerOnlineRoundSettleNtf>()).settleInfo.winRoleId);
        }

        [Fact]
        public async Task TwoWonRoundsWinTheGameAndAHandIsTakenOnceInItsRound()
        {
            var (room, a, b) = await MatchTwo();
            // At this point both roles are still loading.
            await room.OnClientHandOut(a.Id, EFingerType.Paper);      // still loading: not taken
            Assert.Equal(EFingerType.ST_NONE, (await room.GetRoomInfo()).mapRoles[a.Id].fingerType);
            var round1 = await Load(room, a, b);
            // The first round gives five seconds to show a hand.
            Assert.Equal(5, round1.remainSecond);
            Assert.True(await room.RoleIsPlaying(a.Id));

            await room.OnClientHandOut(a.Id, EFingerType.Stone);
            // Since the room keeps only the first hand, the show notice below reports Stone for a.
            await room.OnClientHandOut(a.Id, EFingerType.Paper);      // a second hand in the round: not taken
            await room.OnClientHandOut(b.Id, EFingerType.Scissors);
            // Read from b's inbox so that the other side is also seen to be told both hands and
            // the winner.
            var show1 = await Nth<FingerOnlineShowHandNtf>(b, 1);
            Assert.Equal((EFingerType.Stone, EFingerType.Scissors, a.Id), (show1.fingerMap[a.Id], show1.fingerMap[b.Id], show1.winnerId));

            // The round-2 hands are sent only after round 2 asks for them. Paper beats Stone, so a
            // wins no matter which hand arrives first.
            await Nth<FingerOnlineNeedHandOutNtf>(a, 2);
            await room.OnClientHandOut(b.Id, EFingerType.Stone);
            await room.OnClientHandOut(a.Id, EFingerType.Paper);
            Assert.Equal(a.Id, (await Nth<FingerOnlineShowHandNtf>(a, 2)).winnerId);

            // After two wins out of two rounds, both sides are settled with a as winner and no
            // third round is played.
            foreach (var side in new[] { a, b })
            {
                Assert.Equal(a.Id, (await side.Inbox.Wait<FingerOnlineRoundSettleNtf>()).settleInfo.winRoleId);
                await Eventually(() => side.Player.IsInPlayState());
            }
            var rankA = Client.GetGrain<IPlayerRankRaceGrain>(a.Id.ToString());
            // The rank race and the rank list update after the settle notice, so they are polled.
            // b's score and win ratio stay at 0.
            await Eventually(async () => await rankA.GetConsecutiveWinCount(EGameType.FingerPk) == 1);
            await Eventually(async () => (await RankOf(a)).score == 1);
            Assert.Equal(0d, (await RankOf(b)).score);
            Assert.Equal(0d, await Client.GetGrain<IPlayerRankRaceGrain>(b.Id.ToString()).GetWinRatio(EGameType.FingerPk));
        }

        [Fact]
        public async Task AfterMaxRoundRoundsWithoutTwoWinsTheGameEndsAnyway()
        {
            var (room, a, b) = await MatchTwo();
            await Load(room, a, b);
            // Each entry is a's hand, b's hand and the winnerId expected for that round (0 for a
            // draw).
            var hands = new[]
            {
                (EFingerType.Paper, EFingerType.Paper, 0UL),           // a draw counts as a round
                (EFingerType.Paper, EFingerType.Scissors, b.Id),
                (EFingerType.Stone, EFingerType.Scissors, a.Id),
            };
            for (int i = 0; i < hands.Length; i++)
            {
                // Hands for round i+1 are given only once that round has asked a for one.
                await Nth<FingerOnlineNeedHandOutNtf>(a, i + 1);
                await room.OnClientHandOut(a.Id, hands[i].Item1);
                await room.OnClientHandOut(b.Id, hands[i].Item2);
                Assert.Equal(hands[i].Item3, (await Nth<FingerOnlineShowHandNtf>(a, i + 1)).winnerId);
            }
            // three rounds (MaxRound) played at one win each: the room draws the winner
            var settle = await a.Inbox.Wait<FingerOnlineRoundSettleNtf>();
            // The winner is either player. Checking that b got the same id below shows both were
            // told one result.
            Assert.Contains(settle.settleInfo.winRoleId, new[] { a.Id, b.Id });
            Assert.Equal(settle.settleInfo.winRoleId, (await b.Inbox.Wait<FingerOnlineRoundSettleNtf>()).settleInfo.winRoleId);
        }

        [Fact]
        public async Task APlayerWhoShowsNothingInTimeIsGivenAHand()
        {
            var (room, a, b) = await MatchTwo();
            await Load(room, a, b);
            // b shows nothing, so its hand is chosen by the room when the round's time runs out.
            await room.OnClientHandOut(a.Id, EFingerType.Stone);
            var show = await Nth<FingerOnlineShowHandNtf>(a, 1);     // SingleSecond (5) after the round started
            var handB = show.fingerMap[b.Id];
            Assert.NotEqual(EFingerType.ST_NONE, handB);
            // b's hand is not known beforehand, so the expected winner is computed from it, which
            // gives 0 if it also came out Stone.
            Assert.Equal(Winner(a.Id, EFingerType.Stone, b.Id, handB), show.winnerId);

            // After the round is shown, a leaves. b is first told of the leave, then settled as
            // winner.
            await room.OnClientLeaveRoom(a.Id);
            Assert.Equal(a.Id, (await b.Inbox.Wait<FingerOnlineLeaveRoomNtf>()).roleid);
            Assert.Equal(b.Id, (await b.Inbox.Wait<FingerOnlineRoundSettleNtf>()).settleInfo.winRoleId);
        }
    }
}
