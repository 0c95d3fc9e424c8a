/*
 * Tests the Dice King game on two levels. Through the cluster, the center grain (key 0) hands out
 * a room that it fills with robots from the robot home, and the room grain takes seats, bets,
 * banker robs and leaves. Directly, a DiceKingRoom object is checked for its dice rules and the
 * banker's betting limit. A player's gold is the tusd of IPlayerAttributeGrain, which
 * NewPlayerWithGold sets exactly and Gold reads. The asserted amounts hold only while the
 * constants match the game's config.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using DiceKing;
using Orleans;
using Protocols;
using Protocols.DiceKing;
using Xunit;

namespace Adventure.Tests
{
    public class DiceKingTests : ClusterTestBase
    {
        public DiceKingTests(ClusterFixture fixture) : base(fixture) { }

        // diceKingConfig in xmlData.xml
        private const double SitDownMinGold = 50, BankMinGold = 100, BackWaterPercent = 0.05;
        /// <summary>
        /// The number of triples that 1000 rolls hold after InitAllKillMaskList, as the dice test
        /// checks.
        /// </summary>
        private const int AllKillRatio = 28;

        /// <summary>Enough free robots in the robot home for the center's room (at most 16 + 8 + 5), and to replace those that leave.</summary>
        private async Task AddRobots(int count = 32)
        {
            // Makes the robot players concurrently and collects their account ids for the robot
            // home.
            var ids = await Task.WhenAll(Enumerable.Range(0, count).Select(async _ => await (await NewPlayer("robot")).GetAccountId()));
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(ids.ToList());
        }

        private async Task<(IPlayerGrain player, ulong id)> NewPlayerWithGold(double gold)
        {
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var attribute = Client.GetGrain<IPlayerAttributeGrain>(id.ToString());
            // Adds the difference, which may be negative: a player starting at 30 and asking for
            // 100 gets 70, and one starting above the target has gold taken away.
            await attribute.AddTusd(gold - await attribute.GetTusd(), ETusdChangeType.None); // a new player has some gold already
            return (player, id);
        }

        private Task<double> Gold(ulong id) => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd();

        private async Task<IDiceKingRoomGrain> CenterRoom()
        {
            // Robots come first, since the center fills its room from the robot home; the room is
            // then polled until it is no longer null.
            await AddRobots();
            var roomUuid = await Client.GetGrain<IDiceKingCenter>(0).GetOneRoomUuid();
            var room = Client.GetGrain<IDiceKingRoomGrain>(roomUuid.ToString());
            await Eventually(async () => !await room.IsNull());
            return room;
        }

        [Fact]
        public async Task EnterPutsThePlayerInACenterRoomWithBettingRobots()
        {
            var room = await CenterRoom();
            Assert.Equal(room.GetPrimaryKeyString(), (await Client.GetGrain<IDiceKingCenter>(0).GetOneRoomUuid()).ToString()); // found again
            var (player, id) = await NewPlayerWithGold(100);
            var inbox = await Listen(player);
            await room.AddRole(await player.GetRoomRoleItem());

            var info = await room.GetRoomInfo(id);
            Assert.Equal(id, info.selfInfo.roleid);
            Assert.Equal(100, info.selfInfo.gold);
            Assert.Equal(ERoomType.DiceKingRoom, info.roomType);
            Assert.NotEqual(ERoomPlayState.None, info.roomPlayState);
            Assert.Equal(BankMinGold, info.roomConfig.bankMinGold);
            var robots = await room.RobotLst();
            Assert.InRange(robots.Count, 8, 100); // the center's robots, as many as came and went
            // The banker is one of these robots.
            Assert.Contains(info.bankerRole.roleid, robots);

            // the robot grains get the round start and bet through the room, which tells everyone
            var chip = await inbox.Wait<DiceKingConfirmChipNtf>(ntf => robots.Contains(ntf.roleid), 30);
            Assert.True(chip.thisBottomGold.bigPoolGold + chip.thisBottomGold.smallPoolGold > 0);

            await DeactivateAll(); // the center keeps its rooms
            Assert.Equal(room.GetPrimaryKeyString(), (await Client.GetGrain<IDiceKingCenter>(0).GetOneRoomUuid()).ToString());
        }

        [Fact]
        public async Task RoundTakesBetsThrowsTheDiceAndPaysByTheResult()
        {
            await DeactivateAll(); // no other DiceKing room moves the game's gold pool meanwhile

            // a room whose only robot is the banker (its own bets are refused), as the center makes one
            var robot = await NewPlayer("robot");
            var robotItem = await robot.GetRoomRoleItem();
            // The banker's gold checked below starts from this 500.
            robotItem.isRobot = true;
            robotItem.gold = 500;
            // A random nonzero uuid keeps this room apart from the center's rooms and from other
            // runs.
            var roomUuid = (ulong)Random.Shared.NextInt64(1, long.MaxValue);
            var room = Client.GetGrain<IDiceKingRoomGrain>(roomUuid.ToString());
            // The robot goes in the second list and becomes the banker, as the next line checks.
            await room.FirstInit(roomUuid, new List<stRoomRoleItem>(), new List<stRoomRoleItem> { robotItem }, new List<stRoomRoleItem>());
            Assert.Equal(robotItem.playerId, await room.BankerId());

            var (rich, richId) = await NewPlayerWithGold(1000);
            var (poor, poorId) = await NewPlayerWithGold(20);
            var richInbox = await Listen(rich);
            var poorInbox = await Listen(poor);
            await room.AddRole(await rich.GetRoomRoleItem());
            await room.AddRole(await poor.GetRoomRoleItem());
            // The pool is read before the round so it can be compared after the settlement.
            var pool = (await Client.GetGrain<IGlobalThingsGrain>(0).GetDiceKingGoldInfo()).currentGold;

            // both sit; the poor one is stood up by the system at the settlement
            await room.OnClientSitDown(richId, ESeatPosition.SeatOne);
            // The poor player has 20, below SitDownMinGold 50, yet is seated; the kick at the end
            // follows from that.
            await room.OnClientSitDown(poorId, ESeatPosition.SeatTwo);
            // HasSeat reports false for seat one now that the rich player holds it.
            Assert.False(await room.HasSeat(ESeatPosition.SeatOne));
            Assert.Equal(poorId, await room.GetSeatHasRoleid(ESeatPosition.SeatTwo));

            // more than the player's gold is refused; a bet is taken from the gold
            await room.OnClientConfirmChip(richId, 2000, EDiceResultType.BigDice);
            // A bet of 2000 against 1000 gold is refused and no bet is recorded.
            Assert.False(await room.IsRoleBottomChip(richId));
            await room.OnClientConfirmChip(richId, 10, EDiceResultType.BigDice);
            var chip = await richInbox.Wait<DiceKingConfirmChipNtf>(ntf => ntf.roleid == richId);
            // The 10 leaves the gold at once, 1000 - 10 = 990, and the big pool holds 10.
            Assert.Equal(990, chip.selfGold);
            Assert.Equal(10, chip.goldPool.bigPoolGold);
            Assert.Equal(990, await Gold(richId));

            var settle = await richInbox.Wait<DiceKingRoundSettleNtf>(ntf => ntf.selfRoleid == richId, 40);
            var dice = settle.diceInfo;
            Assert.Equal(new DiceKingRoom().GetDiceResultType(dice.diceOne, dice.diceTwo, dice.diceThree), dice.diceResult);
            bool won = dice.diceResult == EDiceResultType.BigDice;
            // Any result other than big, an all-kill triple included, loses the bet.
            double gross = won ? 10 : -10;
            // A win nets 10 less 5% back water, which is 9.5, and the gold becomes 990 + 20 - 0.5
            // = 1009.5 (the stake back plus the win). A loss is -10 and the gold stays at 990.
            Assert.Equal(won ? 10 * (1 - BackWaterPercent) : -10, settle.selfWinGold, 6);
            Assert.Equal(won ? 990 + 20 - 10 * BackWaterPercent : 990, await Gold(richId), 6);
            // The banker's reported win mirrors this at -10 or 9.5, but its gold moves by the
            // gross amount: 490 when the player wins, 510 when the player loses.
            Assert.Equal(won ? -10 : 10 * (1 - BackWaterPercent), settle.bankerWinGold, 6);
            var banker = (await room.GetRoomRoleInfoLst(new List<ulong> { robotItem.playerId })).Single();
            Assert.Equal(500 - gross, banker.gold, 6);
            Assert.Equal(settle.selfWinGold, settle.mapRoles[ESeatPosition.SeatOne].changeGold, 6);

            // the robot banker's gold flows into the game's gold pool
            var things = Client.GetGrain<IGlobalThingsGrain>(0);
            // The pool moves by the same gross amount, down 10 on a player win and up 10 on a
            // loss; it is polled because the change arrives later.
            await Eventually(async () => Math.Abs((await things.GetDiceKingGoldInfo()).currentGold - (pool - gross)) < 1e-6);

            var kick = await poorInbox.Wait<DiceKingKickSeatNtf>();
            // The system stands the poor player up, leaving only the rich one seated.
            Assert.Equal(DiceKingKickSeatNtf.outSet.System, kick.outset);
            Assert.Equal(new[] { richId }, await room.HasSeatRoleLst());
        }

        [Fact]
        public async Task PlayerRobsTheBankAndLeavesIt()
        {
            var room = await CenterRoom();
            var (player, id) = await NewPlayerWithGold(1000);
            var (low, lowId) = await NewPlayerWithGold(1000);
            var inbox = await Listen(player);
            await room.AddRole(await player.GetRoomRoleItem());
            await room.AddRole(await low.GetRoomRoleItem());

            // a rob below BankMinGold is not taken; the other player is banker from the next round on
            await room.OnClientRobBanker(lowId, BankMinGold / 2, true);
            // The rob returns the robbing roles and their count, 2, with this player's 200 listed.
            var (robRoles, count) = await room.OnClientRobBanker(id, 2 * BankMinGold, true);
            Assert.Equal(2, count);
            Assert.Contains(robRoles, r => r.roleid == id && r.ropGold == 2 * BankMinGold);

            // Forty-five seconds for a following round to confirm the player as banker with the
            // 200 it robbed.
            var confirm = await inbox.Wait<DiceKingConfirmBankerNtf>(ntf => ntf.roleid == id, 45);
            Assert.Equal(2 * BankMinGold, confirm.ropGold);
            Assert.Equal(id, await room.BankerId());
            await room.OnClientConfirmChip(id, 10, EDiceResultType.SmallDice); // the banker does not bet
            Assert.False(await room.IsRoleBottomChip(id));

            // Stepping down hands the bank to a robot, neither this player nor the low robber.
            await room.OnClientUnderBanker(id);
            await inbox.Wait<DiceKingConfirmBankerNtf>(ntf => ntf.roleid != id, 45);
            var banker = await room.BankerId();
            Assert.NotEqual(id, banker);
            Assert.NotEqual(lowId, banker);
            Assert.Contains(banker, await room.RobotLst());
        }

        [Fact]
        public async Task LeavingPlayersGoAndLeavingRobotsAreReplaced()
        {
            var room = await CenterRoom();
            var (player, id) = await NewPlayerWithGold(100);
            await room.AddRole(await player.GetRoomRoleItem());
            // Leaving removes the player: it has no self info and is not among the unseated roles.
            await room.OnClientLeaveRoom(id);
            Assert.Null((await room.GetRoomInfo(id)).selfInfo);
            Assert.DoesNotContain(id, await room.NoSeatRoleLst());

            // seated robots pushed off their seats leave the room; the center seats new ones when few are left seated
            await Eventually(async () => (await room.HasSeatRoleLst()).Count > 0);
            var seated = await room.HasSeatRoleLst();
            // A kicked robot drops out of the robot list as well.
            await room.KickOneRoleFormSeats(seated[0], id);
            Assert.DoesNotContain(seated[0], await room.RobotLst());
            foreach (var robot in seated.Skip(1))
            {
                await room.KickOneRoleFormSeats(robot, id);
            }
            // Once every seat is emptied, seated robots come back, so the count is polled until it
            // is above zero.
            await Eventually(async () => (await room.HasSeatRoleLst()).Count > 0);
        }

        [Fact]
        public void DiceMakeSmallBigOrATripleThatKillsAll()
        {
            var room = new DiceKingRoom();
            // Sums decide the other results: 1+1+2 = 4 and 4+4+2 = 10 are small, while 5+4+2 = 11
            // and 6+6+5 = 17 are big, so the boundary lies between 10 and 11.
            Assert.Equal(EDiceResultType.AllKill, room.GetDiceResultType(1, 1, 1));
            Assert.Equal(EDiceResultType.AllKill, room.GetDiceResultType(6, 6, 6));
            Assert.Equal(EDiceResultType.SmallDice, room.GetDiceResultType(1, 1, 2));
            Assert.Equal(EDiceResultType.SmallDice, room.GetDiceResultType(4, 4, 2));
            Assert.Equal(EDiceResultType.BigDice, room.GetDiceResultType(5, 4, 2));
            Assert.Equal(EDiceResultType.BigDice, room.GetDiceResultType(6, 6, 5));

            // a thousand rounds hold exactly AllKillRatio triples; the others never show one, and show every face
            room.InitAllKillMaskList();
            var faces = new HashSet<uint>();
            int triples = 0;
            for (int i = 0; i < 1000; i++)
            {
                room.RandomDice();
                var d = room.roundInfo.diceSettleInfo;
                bool triple = d.diceOne == d.diceTwo && d.diceTwo == d.diceThree;
                triples += triple ? 1 : 0;
                // The faces of all three dice are collected to check that each of the six appears.
                faces.UnionWith(new[] { d.diceOne, d.diceTwo, d.diceThree });
            }
            Assert.Equal(AllKillRatio, triples);
            Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6 }, faces.OrderBy(f => f));
        }

        [Fact]
        public void BetsStopWhereTheBankerCouldNotPayTheDifference()
        {
            var room = new DiceKingRoom();
            Assert.False(room.BankGoldEnough(EDiceResultType.BigDice, 1)); // no banker
            var banker = room.AddRole(7, "banker", "", 500, ERoleSex.Man, true, 0);
            // The limit uses the banker's robbed gold of 100, not its 500 gold.
            banker.ropGold = 100;
            room.roundInfo.bankerId = 7;
            room.roundInfo.AddGoldPool(EDiceResultType.BigDice, 80);
            // The limit keeps the gap between the sides within 100. Big already holds 80 against
            // 0, so 20 more on big makes the gap 100 and 21 makes it 101. Small can take 180,
            // since 180 - 80 = 100.
            Assert.True(room.BankGoldEnough(EDiceResultType.BigDice, 20));
            Assert.False(room.BankGoldEnough(EDiceResultType.BigDice, 21));
            Assert.True(room.BankGoldEnough(EDiceResultType.SmallDice, 180));
            Assert.False(room.BankGoldEnough(EDiceResultType.SmallDice, 181));
        }
    }
}
