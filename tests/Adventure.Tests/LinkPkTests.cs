/*
 * Drives the link pk mode through the match center and room grains on the test cluster and checks
 * what each side's inbox receives. MatchTwo puts two fresh sides on one random rank value so that
 * they pair with each other. Start reports load finish for both sides and returns the room state
 * sent at round start. The tests then remove pairs by cell index and check finishPair counts,
 * board cells, settlement, rank score and the player states afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.LinkOnline;
using Xunit;

namespace Adventure.Tests
{
    public class LinkPkTests : ClusterTestBase
    {
        public LinkPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Every test uses the match center with key 0, so matches from all tests go through one
        /// grain.
        /// </summary>
        private ILinkPkRankMatchCenter Center => Client.GetGrain<ILinkPkRankMatchCenter>(0);

        /// <summary>Two players ask the match center in a rank range of their own; both get the match success.</summary>
        private async Task<(ILinkPkRoomGrain room, Side a, Side b, LinkOnlineMatchSuccessNtf ntf)> MatchTwo()
        {
            var (a, b) = (await NewSide(), await NewSide());
            // A random value from 1,000,000 up to 1,000,000,000 makes it unlikely that two tests
            // running at once ask in the same range; both sides pass it as all three rank
            // arguments.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Center.HandleMatch(a.Id, pos, pos, pos);
            await Center.HandleMatch(b.Id, pos, pos, pos);
            var ntf = await a.Inbox.Wait<LinkOnlineMatchSuccessNtf>();
            await b.Inbox.Wait<LinkOnlineMatchSuccessNtf>();
            // The room grain is keyed by the string form of the room uuid from the notification,
            // so the test reaches the same room the sides were put in.
            return (Client.GetGrain<ILinkPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()), a, b, ntf);
        }

        private static async Task<RoomInfo> Start(ILinkPkRoomGrain room, Side a, Side b)
        {
            await room.OnClientLoadFinish(a.Id);
            await room.OnClientLoadFinish(b.Id);
            // The room info returned here is the copy from a's round start notice.
            return (await a.Inbox.Wait<LinkOnlineRoundStartNtf>()).roomInfo;
        }

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (room, a, b, ntf) = await MatchTwo();
            // Both key sets are sorted before comparing, since the dictionary order is not fixed.
            Assert.Equal(new[] { a.Id, b.Id }.OrderBy(x => x), ntf.mapRoleInfos.Keys.OrderBy(x => x));
            Assert.Equal(new[] { a.Id, b.Id }.OrderBy(x => x), ntf.roomInfo.mapRoles.Keys.OrderBy(x => x));
            Assert.All(ntf.roomInfo.mapRoles.Values, role => Assert.Equal(ERoomRoleState.Load, role.roleState));
            Assert.False(ntf.roomInfo.config.bRace);
            await Eventually(async () => await a.Player.IsInRoomState() && await b.Player.IsInRoomState());
            await room.OnClientLeaveRoom(a.Id);
        }

        [Fact]
        public async Task ALonePlayerIsMatchedWithARobotThatRemovesPairsByItself()
        {
            var a = await NewSide();
            await NewPlayer(); // one more player in the rank list to draw a robot from
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Center.HandleMatch(a.Id, pos, pos, pos);
            // This wait is longer than the one in MatchTwo, which uses the default.
            var ntf = await a.Inbox.Wait<LinkOnlineMatchSuccessNtf>(seconds: 20);
            // Single fails the test unless the room holds exactly one role besides the player.
            var robotId = ntf.roomInfo.mapRoles.Keys.Single(id => id != a.Id);
            var room = Client.GetGrain<ILinkPkRoomGrain>(ntf.roomInfo.roomUuid.ToString());

            // The robot's load is reported before the player's, and only then does the player
            // finish loading and the round start.
            await a.Inbox.Wait<LinkOnlineOverLoadNtf>(n => n.roleid == robotId);
            await room.OnClientLoadFinish(a.Id);
            await a.Inbox.Wait<LinkOnlineRoundStartNtf>();
            // The robot clears pairs on its own; this waits for its second pair, after which its
            // first two cells read as None.
            await a.Inbox.Wait<LinkOnlineRemoveNtf>(n => n.finishPair == 2);
            var robotBoard = (await room.GetRoomInfo()).mapRoles[robotId].fruitTypeList;
            Assert.Equal(new[] { FruitType.None, FruitType.None }, robotBoard.Take(2));

            // leaving hands the robot the win
            await room.OnClientLeaveRoom(a.Id);
            Assert.Equal(robotId, (await a.Inbox.Wait<LinkOnlineRoundSettleNtf>()).settleInfo.winRoleId);
            // After settlement the player grain goes back to its play state, checked by polling.
            await Eventually(async () => await a.Player.IsInPlayState());
        }

        [Fact]
        public async Task ARoundIsWonByClearingTheBoard()
        {
            var (room, a, b, _) = await MatchTwo();
            var info = await Start(room, a, b);
            var board = info.mapRoles[a.Id].fruitTypeList;
            // Both roles start on the same board.
            Assert.Equal(board, info.mapRoles[b.Id].fruitTypeList);
            // 56 cells where each fruit occurs an even number of times, so the board can be
            // cleared in 28 pairs.
            Assert.Equal(56, board.Count);
            Assert.All(board.GroupBy(f => f), g => Assert.True(g.Count() % 2 == 0));
            Assert.True(await room.RoleIsPlaying(a.Id));

            await room.OnClientRemove(a.Id, new List<int> { 0, 1 });
            Assert.Equal(1, (await b.Inbox.Wait<LinkOnlineRemoveNtf>()).finishPair);
            await room.OnClientRemove(a.Id, new List<int> { 0, 2 });  // cell 0 is gone: refused
            await room.OnClientRemove(a.Id, new List<int> { 56, 57 }); // off the board: refused
            await room.OnClientRemove(b.Id, new List<int> { 0, 1 });   // each role has a board of its own
            var now = await room.GetRoomInfo();
            // Both counts still being 1 shows the two refused removes changed nothing, and b's
            // remove counted only on b's board.
            Assert.Equal((1, 1), (now.mapRoles[a.Id].finishPair, now.mapRoles[b.Id].finishPair));
            Assert.Equal(FruitType.None, now.mapRoles[a.Id].fruitTypeList[0]);
            Assert.Equal(board[2], now.mapRoles[a.Id].fruitTypeList[2]);

            // Removes (2,3), (4,5) up to (54,55): 27 more pairs, so a reaches 28 and the board is
            // empty, which ends the round.
            for (int i = 2; i < 56; i += 2)
            {
                await room.OnClientRemove(a.Id, new List<int> { i, i + 1 });
            }
            var lost = await b.Inbox.Wait<LinkOnlineRoundSettleNtf>();
            Assert.Equal(a.Id, lost.settleInfo.winRoleId);
            Assert.Equal(1, (await a.Inbox.Wait<LinkOnlineRoundSettleNtf>()).winCount);
            Assert.Equal(0, lost.winCount);
            var rank = Client.GetGrain<IRank>(0);
            // One win gives a rank score of 1; the rank is polled, since it is not yet updated
            // when the settle notice arrives.
            await Eventually(async () => (await rank.GetRankInfoByRoleIdAsync(EGameType.LinkPk, EGameRankType.ERank, a.Id)).score == 1);
            await Eventually(async () => await a.Player.IsInPlayState() && await b.Player.IsInPlayState());
        }

        [Fact]
        public async Task WhenTheTimeIsUpTheOneWithMorePairsWins()
        {
            var (room, a, b, _) = await MatchTwo();
            await Start(room, a, b);
            await room.OnClientRemove(b.Id, new List<int> { 0, 1 });
            await room.OnClientRemove(b.Id, new List<int> { 2, 3 });
            await room.OnClientRemove(a.Id, new List<int> { 0, 1 });
            // No more removes follow, so the round ends when its time runs out; b has 2 pairs
            // against a's 1, and the wait allows 15 seconds.
            var settle = await a.Inbox.Wait<LinkOnlineRoundSettleNtf>(seconds: 15);
            Assert.Equal(b.Id, settle.settleInfo.winRoleId);
            Assert.Equal(b.Id, (await b.Inbox.Wait<LinkOnlineRoundSettleNtf>()).settleInfo.winRoleId);
        }
    }
}
