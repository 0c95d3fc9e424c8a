/*
 * Integration tests for the two-player online bird race, plus unit checks of the obstacle table
 * and the rank-race position. The game tests match a pair through the FlyBird rank match center,
 * start the room once both have loaded, and drive it through the room grain's client handlers:
 * jumping, asking for obstacles, being hit, standing on stones and leaving. Each test checks the
 * notices relayed to the other player's inbox, the settlement, and the rank values written
 * afterwards. The robot test first registers a robot account with the robot home, so a lone player
 * gets an opponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.FlyBirdOnline;
using StaticData;
using Xunit;

namespace Adventure.Tests
{
    public class FlyBirdPkTests : ClusterTestBase
    {
        public FlyBirdPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>Two players ask the center in turn at one fresh rank position; returns their room once both are told.</summary>
        private async Task<(Side a, Side b, IFlyBirdPkRoomGrain room)> MatchTwo()
        {
            Side a = await NewSide(), b = await NewSide();
            // A random position between one million and one billion keeps this pair apart from
            // players queued by other tests. Both requests pass identical arguments.
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            var center = Client.GetGrain<IFlyBirdRankMatchCenter>(0);
            await center.HandleMatch(a.Id, pos, pos - 10, pos + 10);
            // a must be waiting in match state before b asks, otherwise b could be queued first or
            // alone.
            await Eventually(() => a.Player.IsInMatchState());
            await center.HandleMatch(b.Id, pos, pos - 10, pos + 10);
            var ntf = await a.Inbox.Wait<FlyBirdOnlineMatchSuccessNtf>();
            // b's wait is filtered by a's room uuid, so only a notice for the same room satisfies
            // it.
            await b.Inbox.Wait<FlyBirdOnlineMatchSuccessNtf>(m => m.roomInfo.roomUuid == ntf.roomInfo.roomUuid);
            return (a, b, Client.GetGrain<IFlyBirdPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()));
        }

        /// <summary>
        /// Both clients must report loading. Only then does the round-start notice come and the
        /// room enter play state.
        /// </summary>
        private static async Task Start(Side a, Side b, IFlyBirdPkRoomGrain room)
        {
            await room.OnClientLoadFinish(a.Id);
            await room.OnClientLoadFinish(b.Id);
            await a.Inbox.Wait<FlyBirdOnlineRoundStartNtf>();
            Assert.True(await room.IsPlayState());
        }

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (a, b, room) = await MatchTwo();
            // Single also checks that a was told of the match exactly once.
            var ntf = a.Inbox.All<FlyBirdOnlineMatchSuccessNtf>().Single();
            var ids = new[] { a.Id, b.Id }.OrderBy(id => id);
            Assert.Equal(ids, ntf.roomInfo.mapRoles.Keys.OrderBy(id => id));
            Assert.Equal(ids, ntf.mapRoleInfos.Keys.OrderBy(id => id));
            // One seat on each side: ordering the two seat values must give Left then Right.
            Assert.Equal(new[] { ESeatPosition.Left, ESeatPosition.Right }, ntf.roomInfo.mapRoles.Values.Select(r => r.direction).OrderBy(d => d));
            await Eventually(async () => await a.Player.IsInRoomState() && await b.Player.IsInRoomState());
            // The room does not enter play state before both clients load.
            Assert.False(await room.IsPlayState());
        }

        [Fact]
        public async Task RoundIsPlayedToTheGoalAndSettled()
        {
            var (a, b, room) = await MatchTwo();
            // standing before the round starts is not counted
            await room.OnClientStandStone(a.Id, 1, EStoneType.Normal, -87);
            await Start(a, b, room);
            // a stood on a stone before the start, and b has received no on-stone notice for it.
            Assert.Empty(b.Inbox.All<FlyBirdOnlineOnStoneNtf>());

            // Each action of one player is checked by waiting for the matching notice in the other
            // player's inbox.
            await room.OnClientJumpStart(a.Id);
            await b.Inbox.Wait<FlyBirdOnlineJumpNtf>(n => n.roleid == a.Id);
            await room.OnClientGetObstacle(a.Id);
            // The obstacle handed out can be a stone or a fire ball, so either notice for a is
            // accepted.
            await b.Inbox.Wait<ProtoBody>(n => n is FlyBirdOnlineGetStoneNtf s && s.roleid == a.Id || n is FlyBirdOnlineGetFireNtf f && f.roleid == a.Id);
            await room.OnClientHitByFire(a.Id, 7, 0, ESeatPosition.Left);
            await b.Inbox.Wait<FlyBirdOnlinebHitByFireNtf>(n => n.roleid == a.Id && n.obstacleId == 7);
            await room.OnClientHitByStone(b.Id, 8, EStoneType.Jump, 0);
            await a.Inbox.Wait<FlyBirdOnlinebHitByStoneNtf>(n => n.roleid == b.Id && n.stoneType == EStoneType.Jump);

            // a stands on 25 stones: each is told to b with its count, the 25th is the last (End) one, then a wins
            for (uint i = 1; i <= 24; i++)
            {
                // Standing on stones 1 to 24 one after another. Only the notice for the 24th is
                // awaited below.
                await room.OnClientStandStone(a.Id, i, EStoneType.Normal, -87);
            }
            await b.Inbox.Wait<FlyBirdOnlineOnStoneNtf>(n => n.roleid == a.Id && n.currentStone == 24);
            // The End stone has to be handed to a before a stands on stone 25 with type End.
            await a.Inbox.Wait<FlyBirdOnlineGetStoneNtf>(n => n.roleid == a.Id && n.stoneType == EStoneType.End);
            await room.OnClientStandStone(a.Id, 25, EStoneType.End, -87);

            var settleA = await a.Inbox.Wait<FlyBirdOnlineRoundSettleNtf>();
            var settleB = await b.Inbox.Wait<FlyBirdOnlineRoundSettleNtf>();
            Assert.Equal(a.Id, settleA.settleInfo.winRoleId);
            Assert.Equal(a.Id, settleB.settleInfo.winRoleId);
            // Each side's notice carries its own win count: 1 for the winner a and 0 for b.
            Assert.Equal(1, settleA.winCount);
            Assert.Equal(0, settleB.winCount);
            var rank = Client.GetGrain<IRank>(0);
            // The null-conditional keeps the poll going while a's rank entry is still missing. b's
            // entry is read once and must show 0.
            await Eventually(async () => (await rank.GetRankInfoByRoleIdAsync(EGameType.FlyBirdPk, EGameRankType.ERank, a.Id))?.score == 1);
            Assert.Equal(0, (await rank.GetRankInfoByRoleIdAsync(EGameType.FlyBirdPk, EGameRankType.ERank, b.Id)).score);
            await Eventually(async () => await a.Player.IsInPlayState() && await b.Player.IsInPlayState());
        }

        [Fact]
        public async Task LeavingGivesTheGameToTheOther()
        {
            var (a, b, room) = await MatchTwo();
            await Start(a, b, room);
            // a leaves mid-game. b is told of the leave, and both sides are then settled with b as
            // winner.
            await room.OnClientLeaveRoom(a.Id);
            await b.Inbox.Wait<FlyBirdOnlineLeaveRoomNtf>(n => n.roleid == a.Id);
            var settle = await b.Inbox.Wait<FlyBirdOnlineRoundSettleNtf>();
            Assert.Equal(b.Id, settle.settleInfo.winRoleId);
            Assert.Equal(b.Id, (await a.Inbox.Wait<FlyBirdOnlineRoundSettleNtf>()).settleInfo.winRoleId);
            // Read once, without Eventually: the settle notices above are already in.
            Assert.Equal(1, await Client.GetGrain<IPlayerRankRaceGrain>(b.Id.ToString()).GetConsecutiveWinCount(EGameType.FlyBirdPk));
        }

        [Fact]
        public async Task LonePlayerIsGivenARobotThatPlaysByItself()
        {
            // a robot is a player: it stands in the rank lists from its creation on
            var robot = await NewPlayer();
            // Only this one robot is registered here.
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(new List<ulong> { await robot.GetAccountId() });

            var p = await NewSide();
            int pos = Random.Shared.Next(1_000_000, 1_000_000_000);
            await Client.GetGrain<IFlyBirdRankMatchCenter>(0).HandleMatch(p.Id, pos, pos, pos);
            // The robot arrives only after the center's wait, so the match notice is given up to
            // 15 seconds.
            var ntf = await p.Inbox.Wait<FlyBirdOnlineMatchSuccessNtf>(seconds: 15);
            var other = ntf.roomInfo.mapRoles.Keys.Single(id => id != p.Id);
            var room = Client.GetGrain<IFlyBirdPkRoomGrain>(ntf.roomInfo.roomUuid.ToString());

            // the robot loads by itself; then it asks for obstacles, jumps and stands on the stones
            await room.OnClientLoadFinish(p.Id);
            await p.Inbox.Wait<FlyBirdOnlineRoundStartNtf>(seconds: 5);
            // The robot's first jump is given 20 seconds, and its first standing on a stone 30
            // seconds.
            await p.Inbox.Wait<FlyBirdOnlineJumpNtf>(n => n.roleid == other, seconds: 20);
            await p.Inbox.Wait<FlyBirdOnlineOnStoneNtf>(n => n.roleid == other, seconds: 30);
            // Leaving ends the game, so the room does not go on playing against the robot.
            await room.OnClientLeaveRoom(p.Id);
        }

        [Fact]
        public void ObstaclesAreDrawnByTheirOnlineWeight()
        {
            // Weights 0, 3 and 1 give ids 2 and 3 chances of three in four and one in four. Id 1
            // has no chance.
            var rows = new[]
            {
                new t_obs_product { f_id = 1, f_type = 1, f_speed = 400, f_online_weight = 0 },
                new t_obs_product { f_id = 2, f_type = 2, f_speed = 400, f_online_weight = 3 },
                new t_obs_product { f_id = 3, f_type = 3, f_speed = 400, f_online_weight = 1 },
            };
            // A new table object per draw, 4000 draws. Id 2 is expected about 3000 times, so 2700
            // to 3300 allows for chance.
            var draws = Enumerable.Range(0, 4000).Select(_ => new ObsProductData(rows).RandomObsIdOnline()).ToList();
            Assert.DoesNotContain(1u, draws);
            Assert.InRange(draws.Count(id => id == 2), 2700, 3300);
            Assert.Equal(4000, draws.Count(id => id == 2 || id == 3));
            // With only the weight-0 row, the draw gives 0.
            Assert.Equal(0u, new ObsProductData(rows.Take(1)).RandomObsIdOnline());
            // the shipped table draws stones, fire balls and spring stones
            var data = StaticDataMgr.GetInstance().obsProductData;
            // 300 draws from the table in StaticDataMgr, mapped to their type, must yield each of
            // types 1, 2 and 3 at least once.
            var types = Enumerable.Range(0, 300).Select(_ => data.GetConfig(data.RandomObsIdOnline()).f_type).Distinct().OrderBy(t => t);
            Assert.Equal(new uint[] { 1, 2, 3 }, types);
        }

        [Fact]
        public async Task RaceRankPositionCountsPositionsOverTheRankTypes()
        {
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var rankRace = Client.GetGrain<IPlayerRankRaceGrain>(id.ToString());
            // Before any score the position is 0. Max scores 1, 4 and 16 are then expected to give
            // positions 1, 2 and 6.
            Assert.Equal(0, await rankRace.GetRaceRankPos(EGameType.FlyBirdPk));
            var rank = Client.GetGrain<IRank>(0);
            await rank.ChangeMaxScore(EGameType.FlyBirdPk, id, 1);
            Assert.Equal(1, await rankRace.GetRaceRankPos(EGameType.FlyBirdPk));
            await rank.ChangeMaxScore(EGameType.FlyBirdPk, id, 4);
            Assert.Equal(2, await rankRace.GetRaceRankPos(EGameType.FlyBirdPk));
            await rank.ChangeMaxScore(EGameType.FlyBirdPk, id, 16);
            Assert.Equal(6, await rankRace.GetRaceRankPos(EGameType.FlyBirdPk));
        }
    }
}
