/*
 * Tests online Tetris PK against the cluster and in memory. OnlinePlayer creates a player and
 * starts listening to its notifications, and RoomOf finds a player's room grain through the room
 * uuid stored for that player. MatchTwo puts a in match state and then pairs b with it at the same
 * random position; the cluster tests go on through loading, relayed moves, garbage lines, speed
 * changes, game over, settlement and ranking, as well as a robot opponent driven by the AI. The
 * in-memory tests cover garbage-line counting and speed, a BlockHall board and the AI's choice of
 * placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.Communal;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.Tetris;
using Protocols.TetrisOnline;
using TetrisPk;
using Xunit;

namespace Adventure.Tests
{
    public class TetrisPkTests : ClusterTestBase
    {
        public TetrisPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// The center is a single grain under key 0.
        /// </summary>
        private ITetrisRankMatchCenter Center => Client.GetGrain<ITetrisRankMatchCenter>(0);

        private async Task<(ulong id, IPlayerGrain grain, Inbox inbox)> OnlinePlayer()
        {
            var player = await NewPlayer();
            return (await player.GetAccountId(), player, await Listen(player));
        }

        /// <summary>
        /// The room grain's key is the room uuid stored in the player's room grain.
        /// </summary>
        private async Task<ITetrisPkRoomGrain> RoomOf(ulong playerId) =>
            Client.GetGrain<ITetrisPkRoomGrain>((await Client.GetGrain<IPlayerRoomGrain>(playerId.ToString()).GetRoomUuid()).ToString());

        /// <summary>Two players ask the center in the same rank range: the second is paired with the first.</summary>
        private async Task<((ulong id, IPlayerGrain grain, Inbox inbox) a, (ulong id, IPlayerGrain grain, Inbox inbox) b)> MatchTwo()
        {
            var a = await OnlinePlayer();
            var b = await OnlinePlayer();
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Center.HandleMatch(a.id, pos, pos, pos);
            // a must already be waiting when b asks, so b is paired with a.
            Assert.True(await a.grain.IsInMatchState());
            await Center.HandleMatch(b.id, pos, pos, pos);
            return (a, b);
        }

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (a, b) = await MatchTwo();
            foreach (var p in new[] { a, b })
            {
                var ntf = await p.inbox.Wait<TetrisOnlineMatchSuccessNtf>();
                Assert.Equal(new[] { a.id, b.id }.OrderBy(x => x), ntf.mapRoleInfos.Keys.OrderBy(x => x));
                Assert.Equal(new[] { a.id, b.id }.OrderBy(x => x), ntf.roomInfo.mapRoles.Keys.OrderBy(x => x));
                // One seat is Left and the other is Right.
                Assert.Equal(new[] { ESeatPosition.Left, ESeatPosition.Right }, ntf.roomInfo.mapRoles.Values.Select(r => r.direction).OrderBy(x => x));
                Assert.Equal(ERoomState.Load, ntf.roomInfo.roomState);
                Assert.Equal(await Client.GetGrain<IPlayerRoomGrain>(p.id.ToString()).GetRoomUuid(), ntf.roomInfo.roomUuid);
                Assert.True(await p.grain.IsInRoomState());
            }
            Assert.Equal(await RoomOf(a.id), await RoomOf(b.id));
        }

        [Fact]
        public async Task RoundIsPlayedToItsEndAndSettled()
        {
            var (a, b) = await MatchTwo();
            await a.inbox.Wait<TetrisOnlineMatchSuccessNtf>();
            var room = await RoomOf(a.id);
            await room.OnClientLoadFinish(a.id);
            // The round does not start until both players have loaded, and b is told once a has.
            Assert.False(await room.IsInPlayState());
            await b.inbox.Wait<TetrisOnlineOverLoadNtf>(n => n.roleid == a.id);
            await room.OnClientLoadFinish(b.id);
            Assert.True(await room.IsInPlayState());

            // both get the same four first block groups (ids of their own)
            var startA = await a.inbox.Wait<TetrisOnlineRoundStartNtf>();
            var startB = await b.inbox.Wait<TetrisOnlineRoundStartNtf>();
            Assert.Equal(4, startA.blockGroupLst.Count);
            Assert.Equal(startA.blockGroupLst.Select(g => g.type), startB.blockGroupLst.Select(g => g.type));
            // Both players get the same types in the same order, but no id is shared between the
            // two lists.
            Assert.Empty(startA.blockGroupLst.Select(g => g.id).Intersect(startB.blockGroupLst.Select(g => g.id)));

            var first = startA.blockGroupLst[0];
            await room.OnClientFirstBlock(a.id, first);
            await room.OnClientMoveBlock(a.id, first.id, EMoveDirection.Left);
            await room.OnClientRotateBlock(a.id, first.id, 1);
            // The put gives position 4 and the next group, and every action is relayed to b.
            await room.OnClientPutBlock(a.id, first.id, 4, 1, startA.blockGroupLst[1]);
            Assert.Equal(first.type, (await b.inbox.Wait<TetrisOnlineGetFirstBlockNtf>()).firstBlockGroup.type);
            Assert.Equal(EMoveDirection.Left, (await b.inbox.Wait<TetrisOnlineMoveBlockNtf>()).moveDirection);
            Assert.Equal(1, (await b.inbox.Wait<TetrisOnlineRotateBlockNtf>()).rotateDirection);
            var put = await b.inbox.Wait<TetrisOnlinePutBlockGroupNtf>();
            Assert.Equal((first.id, 4), (put.blockid, put.blockPostion));
            // a's own reply brings a new, real block group.
            var next = (await a.inbox.Wait<TetrisOnlinePutBlockGroupRsp>()).blockGroupInfo;
            Assert.NotEqual(EBlockGroupType.EBGT_None, next.type);

            // four lines right after a put: 3 garbage lines for the lines, 1 for the combo
            Assert.Equal(1, await room.OnClientRemoveLine(a.id, new List<int> { 0, 1, 2, 3 }, false));
            var removed = await b.inbox.Wait<TetrisOnlineRemoveLineNtf>();
            Assert.Equal(4, removed.garbageLineLst.Count);
            Assert.All(removed.garbageLineLst, x => Assert.InRange(x, 0, 9));
            // Only the opponent receives the garbage lines.
            Assert.Empty(a.inbox.All<TetrisOnlineRemoveLineNtf>());

            // 20 lines in all raise the speed for both
            for (int i = 0; i < 4; i++)
            {
                // With no put in between, these removals return 0, where the first, right after a
                // put, returned 1.
                Assert.Equal(0, await room.OnClientRemoveLine(a.id, new List<int> { 0, 1, 2, 3 }, false));
            }
            // The 4 + 16 = 20 lines raise the speed to 2 for both players and for the room.
            Assert.Equal(2, (await a.inbox.Wait<TetrisOnlineSpeedChangeNtf>()).speed);
            Assert.Equal(2, (await b.inbox.Wait<TetrisOnlineSpeedChangeNtf>()).speed);
            Assert.Equal(2, (await room.GetRoomInfo()).speed);

            // b tops out: a wins
            await room.OnClientGameOver(b.id);
            await a.inbox.Wait<TetrisOnlineGameOverNtf>();
            foreach (var p in new[] { a, b })
            {
                var settle = await p.inbox.Wait<TetrisOnlineRoundSettleNtf>();
                Assert.Equal(a.id, settle.settleInfo.winRoleId);
                // Only the winner's win count is 1.
                Assert.Equal(p.id == a.id ? 1 : 0, settle.winCount);
                await Eventually(async () => await p.grain.IsInPlayState());
            }
            var rankRace = Client.GetGrain<IPlayerRankRaceGrain>(a.id.ToString());
            // After a single win, a has one consecutive win and a win ratio of 1.0, while b's
            // ratio is 0.
            Assert.Equal(1, await rankRace.GetConsecutiveWinCount(EGameType.TetrisPk));
            Assert.Equal(1.0, await rankRace.GetWinRatio(EGameType.TetrisPk));
            Assert.Equal(0.0, await Client.GetGrain<IPlayerRankRaceGrain>(b.id.ToString()).GetWinRatio(EGameType.TetrisPk));
            var rank = Client.GetGrain<IRank>(0);
            Assert.Equal(1, (await rank.GetRankInfoByRoleIdAsync(EGameType.TetrisPk, EGameRankType.ERank, a.id)).score);
            Assert.Equal(0, (await rank.GetRankInfoByRoleIdAsync(EGameType.TetrisPk, EGameRankType.ERank, b.id)).score);
        }

        [Fact]
        public async Task LoneWaiterMeetsARobotThatPlaysByTheAI()
        {
            var a = await OnlinePlayer();
            // -7 lies outside the positive range the other tests use, so no other player pairs
            // with it and the center fills the room with a robot within 15 seconds.
            await Center.HandleMatch(a.id, -7, -7, -7);
            var matched = await a.inbox.Wait<TetrisOnlineMatchSuccessNtf>(seconds: 15);
            Assert.Equal(2, matched.roomInfo.mapRoles.Count);
            ulong robot = matched.roomInfo.mapRoles.Keys.Single(id => id != a.id);
            Assert.True(await a.grain.IsInRoomState());

            // the robot loads by itself; the round starts once a has loaded too
            var room = await RoomOf(a.id);
            // The robot reports its own loading; the round waits only for a.
            await a.inbox.Wait<TetrisOnlineOverLoadNtf>(n => n.roleid == robot, seconds: 5);
            await room.OnClientLoadFinish(a.id);
            var first = (await a.inbox.Wait<TetrisOnlineRoundStartNtf>()).blockGroupLst[0];

            // its first block group lands where the AI puts it on an empty board (one column short on a miss)
            Assert.Equal(first.type, (await a.inbox.Wait<TetrisOnlineGetFirstBlockNtf>()).firstBlockGroup.type);
            var put = await a.inbox.Wait<TetrisOnlinePutBlockGroupNtf>(seconds: 10);
            // The AI is asked for the best placement of the same type on an empty 10 by 23 grid.
            var best = new TetrisAI_Analyse().GetBestPut((int)first.type, new int[10, 23]);
            Assert.Equal(best.rotateTimes, put.rotateDirection);
            // The position is cx or one column toward column 5: cx 8 allows 8 or 7, cx 2 allows 2
            // or 3, and cx 5 allows only 5.
            Assert.Contains(put.blockPostion, new[] { best.cx, best.cx - Math.Sign(best.cx - 5) });
            // and it goes on with the next ones
            await a.inbox.Wait<TetrisOnlinePutBlockGroupNtf>(n => n.blockid != put.blockid, seconds: 10);

            // When the player leaves, the robot wins.
            await room.OnClientLeaveRoom(a.id);
            Assert.Equal(robot, (await a.inbox.Wait<TetrisOnlineRoundSettleNtf>()).settleInfo.winRoleId);
        }
        [Fact]
        public void GarbageLinesComeFromLinesCombosAndAllClearsAndTwentyLinesRaiseTheSpeed()
        {
            // A room object built without a grain, for testing the counts alone.
            var room = new TetrisOnlineRoom(null);
            room.AddRole(1, "a", true);
            room.AddRole(2, "b", true);
            var role = room.GetRole(1);
            // Sets how many puts came since the last removal, then asks for the garbage count.
            int Remove(int lines, bool allClear = false, int putsBefore = 0)
            {
                role.roundInfo.putCountFromLastRemove = putsBefore;
                return role.GetGarbageLineCount(lines, allClear);
            }
            // lines: 1 gives none, 2 to 4 give one less
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { Remove(1), Remove(2), Remove(3), Remove(4) });
            // a removal right after one put is a combo that grows; two puts break it
            Assert.Equal(new[] { 2, 3, 1 }, new[] { Remove(2, putsBefore: 1), Remove(2, putsBefore: 1), Remove(2, putsBefore: 2) });
            // An all clear of a single line gives 4.
            Assert.Equal(4, Remove(1, allClear: true));
            // The lines so far are 1+2+3+4+2+2+2+1 = 17, so the speed is still 1.
            Assert.Equal(1, room.roundInfo.speed);
            // 17 + 3 = 20 lines reach the next speed.
            Remove(3);  // 20 lines
            Assert.Equal(2, room.roundInfo.speed);
            room.roundInfo.speed = StaticData.StaticDataMgr.GetInstance().xmlData.tetrisConfig.OnlineMaxSpeed;
            Assert.Equal(0, Remove(40));
            // At the configured maximum speed, a further 40 lines leave the speed at 16.
            Assert.Equal(16, room.roundInfo.speed);
        }

        [Fact]
        public void BoardRemovesFullLinesTakesGarbageAndTopsOut()
        {
            var hall = new BlockHall();
            // Two garbage lines with column 9 left open, as the clear below shows.
            hall.CreateTrashLine(9);
            hall.CreateTrashLine(9);
            hall.CreateBlockGroup(EBlockGroupType.EBGT_I, 1);
            Assert.True(hall.OnPressSpin());
            while (hall.OnPressRight()) { }
            Assert.Equal(9, hall.CurrGroup.centerBlock.X);
            // turning back at the wall shifts it two columns left
            Assert.True(hall.OnPressSpin());
            Assert.Equal((7, 0), (hall.CurrGroup.centerBlock.X, hall.CurrGroup.CurrRotateLevel));
            Assert.True(hall.OnPressSpin());
            while (hall.OnPressRight()) { }
            // Dropping it upright into column 9 fills rows 0 and 1, which are removed, and its two
            // upper cells fall to rows 0 and 1; column 0 is left empty.
            Assert.True(hall.OnPressStraight());
            Assert.Equal(new List<int> { 0, 1 }, hall.CheckRemoveLine());
            Assert.NotNull(hall.BlocksGrid[9, 0]);
            Assert.NotNull(hall.BlocksGrid[9, 1]);
            Assert.Null(hall.BlocksGrid[9, 2]);
            Assert.Null(hall.BlocksGrid[0, 0]);
            Assert.False(hall.CheckAllClear());
            // Eighteen more garbage lines on top of the two fallen cells do not top out the board;
            // one more does.
            for (int i = 0; i < 18; i++) hall.CreateTrashLine(i % 10);
            Assert.False(hall.CheckGameOver());
            hall.CreateTrashLine(0);
            Assert.True(hall.CheckGameOver());
        }

        [Fact]
        public void AIDropsAnUprightIIntoTheWellThatClearsFourLines()
        {
            // Columns 1 to 9 are full in rows 0 to 3, which leaves a well four deep in column 0.
            var grid = new int[10, 23];
            for (int x = 1; x < 10; x++)
                for (int y = 0; y < 4; y++) grid[x, y] = 1;
            var best = new TetrisAI_Analyse().GetBestPut((int)EBlockGroupType.EBGT_I, grid);
            // The upright I (one rotation) goes into column 0, with its centre at row 2.
            Assert.Equal((0, 1, 2), (best.cx, best.rotateTimes, best.cy));
        }
    }
}

