/*
 * Drives Chinese chess PK rooms end to end through the test cluster. The rank match center pairs
 * two players, or one player with a robot, and the room grain is then found by the room uuid in
 * the match notification. Each test calls room methods and waits for the notifications in its
 * sides' inboxes. MatchTwo gives a room in the loading state and Start moves it into play.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.ChineseChess;
using Protocols.ChineseChessOnline;
using Xunit;

namespace Adventure.Tests
{
    public class ChineseChessPkTests : ClusterTestBase
    {
        public ChineseChessPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// One shared center grain, key 0, serves every test, which is why each match uses a rank
        /// range of its own.
        /// </summary>
        private IChineseChessRankMatchCenter Center => Client.GetGrain<IChineseChessRankMatchCenter>(0);

        /// <summary>Two players ask the match center in a rank range of their own; both get the match success.</summary>
        private async Task<(IChineseChessPkRoomGrain room, Side a, Side b, ChineseChessOnlineMatchSuccessNtf ntf)> MatchTwo()
        {
            var (a, b) = (await NewSide(), await NewSide());
            // Next's upper bound is exclusive, so the position is 1,000,000 to 999,999,999; both
            // players ask the same one-value range, so they match each other and not players of
            // other tests on the shared center.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Center.HandleMatch(a.Id, pos, pos, pos);
            await Center.HandleMatch(b.Id, pos, pos, pos);
            // Waiting on b too makes sure both players were told before the room is used.
            var ntf = await a.Inbox.Wait<ChineseChessOnlineMatchSuccessNtf>();
            await b.Inbox.Wait<ChineseChessOnlineMatchSuccessNtf>();
            return (Client.GetGrain<IChineseChessPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()), a, b, ntf);
        }

        /// <summary>Both load; the round starts with red to move. Returns (red, black).</summary>
        private async Task<(Side red, Side black)> Start(IChineseChessPkRoomGrain room, Side a, Side b)
        {
            await room.OnClientLoadFinish(a.Id);
            await room.OnClientLoadFinish(b.Id);
            var start = await a.Inbox.Wait<ChineseChessOnlineRoundStartNtf>();
            // Red moves first, so whichever side firstRoleid names is returned as red.
            return start.firstRoleid == a.Id ? (a, b) : (b, a);
        }

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (room, a, b, ntf) = await MatchTwo();
            // Keys are sorted before comparing because dictionary key order is not fixed.
            Assert.Equal(new[] { a.Id, b.Id }.OrderBy(x => x), ntf.mapRoleInfos.Keys.OrderBy(x => x));
            Assert.Equal(new[] { a.Id, b.Id }.OrderBy(x => x), ntf.roomInfo.mapRoles.Keys.OrderBy(x => x));
            Assert.Equal(ERoomState.Loading, ntf.roomInfo.roomState);
            Assert.False(ntf.roomInfo.fightWithRobot);
            Assert.True(await room.IsRoomFull());
            await Eventually(async () => await a.Player.IsInRoomState() && await b.Player.IsInRoomState());
            // Leaving ends the round, as RegretDrawGiveUpAndLeave checks for a leave during
            // loading.
            await room.OnClientLeaveRoom(a.Id);
        }

        [Fact]
        public async Task ALonePlayerIsMatchedWithARobotThatPlaysItsMoves()
        {
            var a = await NewSide();
            await NewPlayer(); // one more player in the rank list to draw a robot from
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Center.HandleMatch(a.Id, pos, pos, pos);
            // Twenty seconds, because a robot is only brought in after the match wait.
            var ntf = await a.Inbox.Wait<ChineseChessOnlineMatchSuccessNtf>(seconds: 20);
            Assert.True(ntf.roomInfo.fightWithRobot);
            var robotId = ntf.roomInfo.mapRoles.Keys.Single(id => id != a.Id);
            var room = Client.GetGrain<IChineseChessPkRoomGrain>(ntf.roomInfo.roomUuid.ToString());

            // the robot loads by itself; the round starts once the player has loaded too
            await a.Inbox.Wait<ChineseChessOnlineOverLoadNtf>(n => n.roleid == robotId);
            await room.OnClientLoadFinish(a.Id);
            var start = await a.Inbox.Wait<ChineseChessOnlineRoundStartNtf>();
            // When the player is red it moves first, with any move value, so the robot's turn
            // comes next.
            if (start.firstRoleid == a.Id)
            {
                await room.OnClientSetChess(a.Id, 0x3344);
            }

            // the robot's turn: its depth is sent along; the move found for it reaches the robot, which plays it
            var need = await a.Inbox.Wait<ChineseChessOnlineNeedSetChessNtf>(n => n.roleid == robotId);
            Assert.True(need.limitDepth > 0);
            Assert.True(await room.IsAISet());
            // The AI's move reaches the room as a room message. The same value must come back as a
            // played move within ten seconds, and the AI flag must then clear.
            await room.SendRoomMsgEx(a.Id, new ChineseChessOnlineAIMoveMethodNtf { mv = 0x5566 });
            await a.Inbox.Wait<ChineseChessOnlineSetChessNtf>(n => n.mv == 0x5566, seconds: 10);
            Assert.False(await room.IsAISet());
            // The turn then returns to the player.
            await a.Inbox.Wait<ChineseChessOnlineNeedSetChessNtf>(n => n.roleid == a.Id && n != need);
            await room.OnClientLeaveRoom(a.Id);
        }

        [Fact]
        public async Task ARoundIsPlayedInTurnAndSettledForTheWinner()
        {
            var (room, a, b, _) = await MatchTwo();
            var (red, black) = await Start(room, a, b);
            var info = await room.GetRoomInfo();
            Assert.Equal(ERoomState.Play, info.roomState);
            Assert.Equal(EChessType.RedChess, info.mapRoles[red.Id].chessType);
            Assert.Equal(EChessType.BlackChesst, info.mapRoles[black.Id].chessType);
            // At the start only red is in the set-chess state.
            Assert.True(await room.RoleIsSetChessState(red.Id));

            await room.OnClientSetChess(red.Id, 101);
            Assert.Equal(101, (await black.Inbox.Wait<ChineseChessOnlineSetChessNtf>()).mv);
            await black.Inbox.Wait<ChineseChessOnlineNeedSetChessNtf>(n => n.roleid == black.Id);
            await room.OnClientSetChess(red.Id, 102); // not red's turn: not played
            await room.OnClientSetChess(black.Id, 201);
            // Move 102 was refused, so the list holds only 101 and 201, in play order.
            Assert.Equal(new[] { 101, 201 }, (await room.GetRoomInfo()).mvLst);
            Assert.True(await room.RoleIsPlaying(black.Id));

            await room.OnClientSettle(red.Id, ESettleType.None); // black has just moved: red's claim of a mate is refused
            Assert.Equal(ERoomState.Play, (await room.GetRoomInfo()).roomState);
            // Red's move 102 is played now, so red's settle claim right after it is accepted and
            // red wins.
            await room.OnClientSetChess(red.Id, 102);
            await room.OnClientSettle(red.Id, ESettleType.None);
            var settle = await black.Inbox.Wait<ChineseChessOnlineRoundSettleNtf>();
            Assert.Equal(red.Id, settle.settleInfo.winRoleId);
            var won = await red.Inbox.Wait<ChineseChessOnlineRoundSettleNtf>();
            // The winner's notification carries winCount 1 and the loser's 0; the rank scores
            // follow with 1 and 0, and red's consecutive win count becomes 1.
            Assert.Equal(1, won.winCount);
            Assert.Equal(0, settle.winCount);
            var rank = Client.GetGrain<IRank>(0);
            await Eventually(async () => (await rank.GetRankInfoByRoleIdAsync(EGameType.ChineseChessPk, EGameRankType.ERank, red.Id)).score == 1);
            Assert.Equal(0, (await rank.GetRankInfoByRoleIdAsync(EGameType.ChineseChessPk, EGameRankType.ERank, black.Id)).score);
            // After the settlement both players leave the room state and return to play.
            await Eventually(async () => await red.Player.IsInPlayState() && await black.Player.IsInPlayState());
            Assert.Equal(1, await Client.GetGrain<IPlayerRankRaceGrain>(red.Id.ToString()).GetConsecutiveWinCount(EGameType.ChineseChessPk));
        }

        [Fact]
        public async Task RegretDrawGiveUpAndLeave()
        {
            // regret takes back the last two moves when agreed; a refused draw goes on, an agreed one ends even
            var (room, a, b, _) = await MatchTwo();
            var (red, black) = await Start(room, a, b);
            await room.OnClientSetChess(red.Id, 1);
            await room.OnClientSetChess(black.Id, 2);
            await room.OnClientSetChess(red.Id, 3);
            // After moves 1, 2, 3 a refused regret keeps all three; an agreed one removes 3 and 2,
            // leaving [1].
            await room.OnClientAgreeRegret(black.Id, false);
            Assert.False((await red.Inbox.Wait<ChineseChessOnlineAgreeRegretNtf>()).bAgree);
            Assert.Equal(3, (await room.GetRoomInfo()).mvLst.Count);
            await room.OnClientAgreeRegret(black.Id, true);
            Assert.Equal(new[] { 1 }, (await room.GetRoomInfo()).mvLst);
            await room.OnClientAgreeDrawn(black.Id, false);
            Assert.False((await red.Inbox.Wait<ChineseChessOnlineAgreeDrawnNtf>()).bAgree);
            Assert.True(await room.IsPlayState());
            // An agreed draw settles with no winner, winRoleId 0.
            await room.OnClientAgreeDrawn(black.Id, true);
            var drawn = await red.Inbox.Wait<ChineseChessOnlineRoundSettleNtf>();
            Assert.Equal((0UL, ESettleType.EqualHand), (drawn.settleInfo.winRoleId, drawn.settleInfo.settleType));

            // giving up hands the win to the other
            (room, a, b, _) = await MatchTwo();
            // Colors are not needed here: whoever gives up, the other wins.
            await Start(room, a, b);
            await room.OnClientAdmitDefeat(a.Id);
            await b.Inbox.Wait<ChineseChessOnlineAdmitDefeatNtf>();
            var gaveUp = await b.Inbox.Wait<ChineseChessOnlineRoundSettleNtf>();
            Assert.Equal((b.Id, ESettleType.AdmitDefeat), (gaveUp.settleInfo.winRoleId, gaveUp.settleInfo.settleType));

            // leaving while loading hands the win to the one who stays
            (room, a, b, _) = await MatchTwo();
            // There is no Start here, so b leaves while both are still loading.
            await room.OnClientLeaveRoom(b.Id);
            Assert.Equal(b.Id, (await a.Inbox.Wait<ChineseChessOnlineLeaveRoomNtf>()).roleid);
            var left = await a.Inbox.Wait<ChineseChessOnlineRoundSettleNtf>();
            Assert.Equal((a.Id, ESettleType.LeaveRoom), (left.settleInfo.winRoleId, left.settleInfo.settleType));
            await Eventually(async () => await a.Player.IsInPlayState() && await b.Player.IsInPlayState());
        }

        [Fact]
        public async Task APlayerWhoDoesNotMoveInTimeLoses()
        {
            var (room, a, b, _) = await MatchTwo();
            var (red, black) = await Start(room, a, b);
            // No one moves; red, who must move first, runs out of time within fifteen seconds and
            // black wins on remaining seconds.
            var settle = await black.Inbox.Wait<ChineseChessOnlineRoundSettleNtf>(seconds: 15);
            Assert.Equal((black.Id, ESettleType.eSTT_OverRemainSecond), (settle.settleInfo.winRoleId, settle.settleInfo.settleType));
        }
    }
}
