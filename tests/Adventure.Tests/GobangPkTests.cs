/*
 * Integration and unit tests for online five-in-a-row. The game tests match two players through
 * the Gobang rank match center and start the room once both have loaded. The player the room names
 * to move first plays black. Moves go through Move, which does what the gateway does: it tries to
 * set the stone in the room and reports it only when set. They then cover winning, taking stones
 * back, draws, giving up, leaving, a robot opponent, and the rank values written at settlement.
 * The unit tests feed hand-built boards to GobangHelp's line counting, win positions, draw check
 * and board round trip, and to GobangAI's choice of move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Gobang;
using HelpAsset.GobangHelp;
using Protocols;
using Protocols.Gobang;
using Protocols.GobangOnline;
using Xunit;

namespace Adventure.Tests
{
    public class GobangPkTests : ClusterTestBase
    {
        public GobangPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>Two players ask the rank match center in turn at one rank position no other test uses; the room they are put in.</summary>
        private async Task<(IGobangPkRoomGrain room, Side a, Side b)> MatchTwo()
        {
            Side a = await NewSide(), b = await NewSide();
            // A random position between one million and one billion keeps this pair from meeting
            // players queued by other tests.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            var center = Client.GetGrain<IGobangRankMatchCenter>(0);
            await center.HandleMatch(a.Id, pos, pos, pos);
            // Checked before b asks, so a is known to be queued when b's request makes the pair.
            Assert.True(await a.Player.IsInMatchState());
            await center.HandleMatch(b.Id, pos, pos, pos);
            var ntf = await a.Inbox.Wait<GobangOnlineMatchSuccessNtf>();
            return (Client.GetGrain<IGobangPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()), a, b);
        }

        /// <summary>Both clients have loaded: the game starts; the black side (on the move) first.</summary>
        private static async Task<(Side black, Side white)> Start(IGobangPkRoomGrain room, Side a, Side b)
        {
            await room.OnClientLoadFinish(a.Id);
            await room.OnClientLoadFinish(b.Id);
            var start = await a.Inbox.Wait<GobangOnlineRoundStartNtf>();
            // The role named first to move is taken as black, and the other as white.
            return start.firstRoleid == a.Id ? (a, b) : (b, a);
        }

        /// <summary>A move as the gateway makes it: set the stone, then report it (with its win) to the room.</summary>
        private static async Task<(bool set, bool win, uint chessid)> Move(IGobangPkRoomGrain room, Side side, int x, int y)
        {
            // The tuple holds whether the stone was set, whether it made five, and the stone's
            // number in the game. The stones are counted 1, 2, 3 across both colours.
            var result = await room.RoleSetChess(side.Id, x, y);
            // Only a set stone is reported to the room. A refused move leaves the room untouched.
            if (result.Item1)
            {
                await room.OnClientRoleSetChess(side.Id, new stChessPosition { x = x, y = y }, result.Item2, result.Item3);
            }
            return result;
        }

        private Task<sRankInfo> RankOf(Side side) =>
            Client.GetGrain<IRank>(0).GetRankInfoByRoleIdAsync(EGameType.GobangPk, EGameRankType.ERank, side.Id);

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (room, a, b) = await MatchTwo();
            foreach (var side in new[] { a, b })
            {
                var ntf = await side.Inbox.Wait<GobangOnlineMatchSuccessNtf>();
                Assert.Equal(new[] { a.Id, b.Id }.OrderBy(id => id), ntf.mapRoleInfos.Keys.OrderBy(id => id));
                Assert.Equal(new[] { a.Id, b.Id }.OrderBy(id => id), ntf.roomInfo.mapRoles.Keys.OrderBy(id => id));
                // Both clients are told of a room that is still in Load state.
                Assert.Equal(ERoomState.Load, ntf.roomInfo.roomState);
                await Eventually(() => side.Player.IsInRoomState());
            }
            // The room is full with two roles, but not playing until both load.
            Assert.True(await room.IsRoomFull());
            Assert.False(await room.IsPlayState());
        }

        [Fact]
        public async Task ALonePlayerIsGivenARobotThatPlaysByItself()
        {
            var home = Client.GetGrain<IRobotHomeGrain>(0);
            var robots = new List<ulong>();
            // Two robot accounts are handed to the robot home so the center has one to bring.
            for (int i = 0; i < 2; i++) robots.Add(await (await NewPlayer("robot")).GetAccountId());
            await home.AddRobots(robots);

            var me = await NewSide();
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Client.GetGrain<IGobangRankMatchCenter>(0).HandleMatch(me.Id, pos, pos, pos);
            // nobody else waits at this position: after the 5 to 10 seconds' wait the center brings a robot
            var match = await me.Inbox.Wait<GobangOnlineMatchSuccessNtf>(seconds: 15);
            ulong robotId = match.mapRoleInfos.Keys.Single(id => id != me.Id);
            var room = Client.GetGrain<IGobangPkRoomGrain>(match.roomInfo.roomUuid.ToString());

            // the robot loads and plays its moves by itself
            await room.OnClientLoadFinish(me.Id);
            var start = await me.Inbox.Wait<GobangOnlineRoundStartNtf>(seconds: 5);
            if (start.firstRoleid == me.Id)
            {
                Assert.True((await Move(room, me, 7, 7)).set);
            }
            var robotMove = await me.Inbox.Wait<GobangOnlineSetChessNtf>(seconds: 10);
            Assert.Equal(start.firstRoleid == me.Id ? 2u : 1u, robotMove.chessid);
            // After the robot's move, it is my move and not the robot's.
            Assert.True(await room.RoleIsSetChessState(me.Id));
            Assert.False(await room.RoleIsSetChessState(robotId));

            // Giving up settles the game with the robot as winner.
            await room.OnClientAdmitDefeat(me.Id);
            var settle = await me.Inbox.Wait<GobangOnlineRoundSettleNtf>();
            Assert.Equal(robotId, settle.settleInfo.winRoleId);
        }

        [Fact]
        public async Task FiveInARowWinsAndIsSettled()
        {
            var (room, a, b) = await MatchTwo();
            var (black, white) = await Start(room, a, b);
            Assert.True(await room.IsPlayState());
            Assert.True(await room.RoleIsSetChessState(black.Id));
            // Only the role on the move is in set-chess state.
            Assert.False(await room.RoleIsSetChessState(white.Id));    // not white's move: the gateway refuses it

            Assert.Equal((true, false, 1u), await Move(room, black, 7, 7));
            var need = await white.Inbox.Wait<GobangOnlineNeedSetChessNtf>(n => n.roleid == white.Id);
            // The move clock reads 600 seconds for the whole round and 19 or 20 for the single
            // move, as time has passed since the notice was sent.
            Assert.Equal(600, need.remainRoundSecond);
            Assert.InRange(need.remainSecond, 19, 20);
            var set = await white.Inbox.Wait<GobangOnlineSetChessNtf>();
            Assert.Equal((7, 7, 1u), (set.position.x, set.position.y, set.chessid));
            // (7,7) already holds black's stone, so the move is refused and white stays on the
            // move.
            Assert.False((await Move(room, white, 7, 7)).set);          // a taken point
            Assert.True(await room.RoleIsSetChessState(white.Id));

            // White plays (0,0), (0,1) and (0,2), and black plays (8,8), (9,9) and (10,10). None
            // of these makes five.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal((true, false), Pick(await Move(room, white, 0, i)));
                Assert.Equal((true, false), Pick(await Move(room, black, 8 + i, 8 + i)));
            }
            // White's (0,3) is stone 8. Black's (11,11) is stone 9 and makes five.
            Assert.Equal((true, false), Pick(await Move(room, white, 0, 3)));
            Assert.Equal((true, true, 9u), await Move(room, black, 11, 11));  // (7,7) to (11,11): five on the diagonal

            foreach (var side in new[] { black, white })
            {
                var settle = await side.Inbox.Wait<GobangOnlineRoundSettleNtf>();
                Assert.Equal(black.Id, settle.settleInfo.winRoleId);
                // The winning positions come back in order of x, from 7 to 11.
                Assert.Equal(Enumerable.Range(7, 5), settle.settleInfo.winPostionLst.Select(p => p.x));
                await Eventually(() => side.Player.IsInPlayState());
            }
            var blackRank = Client.GetGrain<IPlayerRankRaceGrain>(black.Id.ToString());
            await Eventually(async () => await blackRank.GetConsecutiveWinCount(EGameType.GobangPk) == 1);
            // One game won out of one played gives black a win ratio of 1.
            Assert.Equal(1d, await blackRank.GetWinRatio(EGameType.GobangPk));
            await Eventually(async () => (await RankOf(black)).score == 1);
            Assert.Equal(0d, (await RankOf(white)).score);
            Assert.Equal(0, await Client.GetGrain<IPlayerRankRaceGrain>(white.Id.ToString()).GetConsecutiveWinCount(EGameType.GobangPk));
        }

        /// <summary>
        /// Keeps only whether the stone was set and whether it won, for moves whose stone number is
        /// not checked.
        /// </summary>
        private static (bool, bool) Pick((bool set, bool win, uint chessid) result) => (result.set, result.win);

        [Fact]
        public async Task RegretTakesStonesBackOnlyWhenAgreedAndAnAgreedDrawEndsTheGame()
        {
            var (room, a, b) = await MatchTwo();
            var (black, white) = await Start(room, a, b);
            await Move(room, black, 7, 7);

            // black asks to take back his stone while white is on the move: white agrees, one stone comes off, black moves again
            await room.SendRoomMsgEx(black.Id, new GobangOnlineRegretNtf());
            await white.Inbox.Wait<GobangOnlineRegretNtf>();
            // The stones to take back are asked from white's side. With white on the move, only
            // black's last stone (7,7) is listed.
            var taken = await room.GetTargetRoleRegretChess(white.Id);
            Assert.Equal(new[] { (7, 7) }, taken.Select(p => (p.x, p.y)));
            await room.OnClientAgreeRegret(white.Id, true, taken);
            Assert.True((await black.Inbox.Wait<GobangOnlineAgreeRegretNtf>()).bAgree);
            // After white agrees, black is on the move again and the freed point can be played
            // once more.
            Assert.True(await room.RoleIsSetChessState(black.Id));
            Assert.True((await Move(room, black, 7, 7)).set);         // the point is free again

            // now black is on the move again: taking back costs both last stones
            await Move(room, white, 8, 8);
            // With black on the move, both last stones, black's (7,7) and white's (8,8), are
            // listed.
            var both = await room.GetTargetRoleRegretChess(white.Id);
            Assert.Equal(new[] { (7, 7), (8, 8) }, both.Select(p => (p.x, p.y)));
            await room.OnClientAgreeRegret(white.Id, true, both);
            // Once both stones are off, black moves again, and afterwards it is white's move.
            Assert.True((await Move(room, black, 8, 8)).set);

            // a refused request changes nothing: still white's move
            await room.OnClientAgreeRegret(white.Id, false, new List<stChessPosition>());
            await black.Inbox.Wait<GobangOnlineAgreeRegretNtf>(n => !n.bAgree);
            Assert.True(await room.RoleIsSetChessState(white.Id));

            // a draw refused goes on, agreed ends the game with no winner
            await room.SendRoomMsgEx(black.Id, new GobangOnlineDrawnNtf());
            await white.Inbox.Wait<GobangOnlineDrawnNtf>();
            // A refused draw leaves the room in play state.
            await room.OnClientAgreeDrawn(white.Id, false);
            Assert.False((await black.Inbox.Wait<GobangOnlineAgreeDrawnNtf>()).bAgree);
            Assert.True(await room.IsPlayState());
            // An agreed draw settles both sides with winner 0, and the rank score stays 0.
            await room.OnClientAgreeDrawn(white.Id, true);
            foreach (var side in new[] { black, white })
            {
                Assert.Equal(0UL, (await side.Inbox.Wait<GobangOnlineRoundSettleNtf>()).settleInfo.winRoleId);
                await Eventually(() => side.Player.IsInPlayState());
            }
            Assert.Equal(0d, (await RankOf(black)).score);
        }

        [Fact]
        public async Task GivingUpOrLeavingMidGameLetsTheOtherWin()
        {
            var (room, a, b) = await MatchTwo();
            await Start(room, a, b);
            // Giving up tells b, and a's settle notice names b. b's rank score then reaches 1.
            await room.OnClientAdmitDefeat(a.Id);
            await b.Inbox.Wait<GobangOnlineAdmitDefeatNtf>();
            Assert.Equal(b.Id, (await a.Inbox.Wait<GobangOnlineRoundSettleNtf>()).settleInfo.winRoleId);
            await Eventually(async () => (await RankOf(b)).score == 1);

            // A second pair in its own room checks leaving. The one who stays wins, and the leaver
            // returns to play state.
            var (room2, c, d) = await MatchTwo();
            await Start(room2, c, d);
            await room2.OnClientLeaveRoom(c.Id);
            Assert.Equal(c.Id, (await d.Inbox.Wait<GobangOnlineLeaveRoomNtf>()).roleid);
            Assert.Equal(d.Id, (await d.Inbox.Wait<GobangOnlineRoundSettleNtf>()).settleInfo.winRoleId);
            await Eventually(() => c.Player.IsInPlayState());
        }

        /// <summary>
        /// A Size by Size board. Points not listed keep the enum's default value, and the listed
        /// stones are placed at their x and y.
        /// </summary>
        private static EChessType[,] Board(params (int x, int y, EChessType type)[] stones)
        {
            var types = new EChessType[GobangHelp.Size, GobangHelp.Size];
            foreach (var (x, y, type) in stones) types[x, y] = type;
            return types;
        }

        [Fact]
        public void FiveInARowIsCountedOnEveryLineThroughThePoint()
        {
            const EChessType B = EChessType.black, W = EChessType.white;
            // four black on the anti-diagonal (4,10)..(7,7): the point (8,6) makes five, asked before the stone is set
            var types = Board((4, 10, B), (5, 9, B), (6, 8, B), (7, 7, B), (9, 5, W));
            // The count includes the point asked about: (4,10) to (7,7) plus (8,6) gives 5, even
            // though no stone is set at (8,6).
            Assert.Equal(5, GobangHelp.CheckLink(8, 6, B, types));
            // White at (8,6) pairs only with its own (9,5) on that line, which gives 2.
            Assert.Equal(2, GobangHelp.CheckLink(8, 6, W, types));   // with white's (9,5)
            // (3,11) is at the other end of the same four, so it also makes five.
            Assert.Equal(5, GobangHelp.CheckLink(3, 11, B, types));
            // a gap or a stone of the other colour breaks the row
            types = Board((0, 0, B), (0, 1, B), (0, 3, B), (0, 4, B), (0, 5, W));
            // The empty (0,2) cuts the row. From (0,1) only (0,0) and (0,1) count, which gives 2.
            Assert.Equal(2, GobangHelp.CheckLink(0, 1, B, types));
            // Filling (0,2) joins (0,0) through (0,4) for five. The white stone at (0,5) ends the
            // row.
            Assert.Equal(5, GobangHelp.CheckLink(0, 2, B, types));
            Assert.Equal(0, GobangHelp.CheckLink(15, 2, B, types));

            GobangHelp.SetTypes(0, 2, B, types);
            // Asked from (0,4), the five black stones are returned as y 0 to 4.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, GobangHelp.GetWinPosition(0, 4, types, B).Select(p => p.y));
            // White's lone (0,5) makes no five, so no positions are returned.
            Assert.Empty(GobangHelp.GetWinPosition(0, 5, types, W));

            Assert.False(GobangHelp.CheckDraw(types));
            var full = new EChessType[GobangHelp.Size, GobangHelp.Size];
            // Index i fills row i / Size and column i % Size, alternating black and white, so
            // every point is taken.
            for (int i = 0; i < full.Length; i++) full[i / GobangHelp.Size, i % GobangHelp.Size] = i % 2 == 0 ? B : W;
            Assert.True(GobangHelp.CheckDraw(full));
            // Packing the full board with SetChessTypes and unpacking it with GetChessTypes gives
            // the same board back.
            Assert.Equal(full, GobangHelp.GetChessTypes(GobangHelp.SetChessTypes(full)));
        }

        [Fact]
        public void RobotWinsWhenItCanElseBlocksAndErrsOnlyNearTheStones()
        {
            const EChessType B = EChessType.black, W = EChessType.white;
            // On an empty board white opens at the centre point (7,7).
            Assert.Equal((7, 7), Pos(GobangAI.GetPosition(Board(), W, 0)));

            // white to move: its own four on row x=2 wins before blocking black's four on row x=10
            var types = Board((2, 3, W), (2, 4, W), (2, 5, W), (2, 6, W), (2, 7, B),
                              (10, 3, B), (10, 4, B), (10, 5, B), (10, 6, B));
            // White's four on row 2 is closed at (2,7) by black, so the winning point is (2,2). It
            // is chosen over blocking black at (10,2) or (10,7).
            Assert.Equal((2, 2), Pos(GobangAI.GetPosition(types, W, 0)));
            // without a four of its own it blocks black's open three before it grows to an open four
            types = Board((10, 4, B), (10, 5, B), (10, 6, B), (3, 3, W));
            var block = Pos(GobangAI.GetPosition(types, W, 0));
            // Black's three at (10,4) to (10,6) is blocked at one end or the other.
            Assert.Contains(block, new[] { (10, 3), (10, 7) });

            // a move in error is still a free point next to the stones
            for (int i = 0; i < 20; i++)
            {
                // With the last argument 1, each of 20 moves must still land on a free point
                // within two rows and two columns of some stone on the board.
                var (x, y) = Pos(GobangAI.GetPosition(types, W, 1));
                Assert.Equal(EChessType.none, types[x, y]);
                Assert.Contains(new[] { (10, 4), (10, 5), (10, 6), (3, 3) }, s => Math.Abs(s.Item1 - x) <= 2 && Math.Abs(s.Item2 - y) <= 2);
            }
        }

        private static (int, int) Pos(stChessPosition pos) => (pos.x, pos.y);
    }
}
