/*
 * Tests the two-player landlord PK room end to end. Players are matched by the rank match center
 * or the gold match center, or placed by the race record, and each test follows the room through
 * the notices collected in its seats' inboxes. Start drives the load step that begins a round;
 * after it, tests play cards, pass, leave, or let the timer play. The last two tests call
 * LandlordHelp directly on cards built with C, Cards and Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;
using HelpAsset.Landlord;
using Protocols;
using Protocols.LandlordOnline;
using Xunit;

namespace Adventure.Tests
{
    public class LandlordPkTests : ClusterTestBase, IAsyncLifetime
    {
        public LandlordPkTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Nothing is set up here. IAsyncLifetime is implemented for DisposeAsync, which xUnit runs
        /// after each test on that test's own class instance.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>Stops the rank match center's timer, which would pair other tests' expired LandlordPk waiters with robots.</summary>
        public Task DisposeAsync() => DeactivateAll();

        /// <summary>
        /// A matched player. The inbox is opened when the seat is made, before any match, so the
        /// match notice cannot be missed.
        /// </summary>
        private class Seat
        {
            public IPlayerGrain player;
            public ulong id;
            public Inbox inbox;
        }

        private async Task<Seat> NewSeat()
        {
            var player = await NewPlayer();
            return new Seat { player = player, id = await player.GetAccountId(), inbox = await Listen(player) };
        }

        /// <summary>Two players ask the rank match center in turn; both get the match success naming the room.</summary>
        private async Task<(Seat, Seat, ILandlordPkRoomGrain)> MatchTwo()
        {
            var center = Client.GetGrain<ILandlordRankMatchCenter>(0);
            // A random negative value in its own band keeps these two players apart from other
            // tests' waiters. b's second and third arguments sit 10 below and 10 above a's value,
            // so each of the two fits the other.
            int pos = -Random.Shared.Next(1_000_000, 1_000_000_000);
            Seat a = await NewSeat(), b = await NewSeat();
            await center.HandleMatch(a.id, pos, pos, pos);
            await center.HandleMatch(b.id, pos, pos - 10, pos + 10);
            // a's notice names the room, and b waits for a notice with the same room uuid, so both
            // are known to be in one room.
            var ntf = await a.inbox.Wait<LandlordMatchSuccessNtf>();
            await b.inbox.Wait<LandlordMatchSuccessNtf>(n => n.roomInfo.roomUuid == ntf.roomInfo.roomUuid);
            return (a, b, Client.GetGrain<ILandlordPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()));
        }

        /// <summary>Both clients say they have loaded; the round starts with 17 cards each and the lord to play.</summary>
        private static async Task<RoomInfo> Start(ILandlordPkRoomGrain room, params Seat[] seats)
        {
            // Each seat reports that it has loaded. The round-start notice is read from the first
            // seat, and every role then holds 17 cards.
            foreach (var seat in seats)
            {
                await room.OnClientLoadFinish(seat.id);
            }
            var start = await seats[0].inbox.Wait<LandlordRoundStartNtf>();
            Assert.All(start.roomInfo.mapRoles.Values, role => Assert.Equal(17, role.handCards.Count));
            return start.roomInfo;
        }

        [Fact]
        public async Task TwoPlayersAreMatchedIntoOneRoom()
        {
            var (a, b, room) = await MatchTwo();
            // The maps' keys come back in no set order, so both id sets are compared after
            // sorting.
            var ntf = a.inbox.All<LandlordMatchSuccessNtf>().Single();
            Assert.Equal(new[] { a.id, b.id }.OrderBy(id => id), ntf.mapRoleInfos.Keys.OrderBy(id => id));
            Assert.Equal(new[] { a.id, b.id }.OrderBy(id => id), ntf.roomInfo.mapRoles.Keys.OrderBy(id => id));
            Assert.Equal(ERoomType.Rank, ntf.roomInfo.config.eRoomType);
            // Matching puts both players into the room state and fills the room with two.
            Assert.True(await a.player.IsInRoomState());
            Assert.True(await b.player.IsInRoomState());
            Assert.True(await room.IsRoomFull());
        }

        [Fact]
        public async Task ALonePlayerIsMatchedWithARobotThatPlaysByItself()
        {
            var robot = await NewPlayer();
            var robotId = await robot.GetAccountId();
            // The 1000 win times are taken back in the finally block, so the rank board is
            // restored even if an assertion fails.
            await Client.GetGrain<IRank>(0).AddWinTimes(EGameType.LandlordPk, robotId, 1000);
            var a = await NewSeat();
            try
            {
                // A lone player at int.MinValue is paired with a robot, and the notice arrives
                // within 20 seconds.
                await Client.GetGrain<ILandlordRankMatchCenter>(0).HandleMatch(a.id, int.MinValue, int.MinValue, int.MinValue);
                var ntf = await a.inbox.Wait<LandlordMatchSuccessNtf>(seconds: 20);
                var other = ntf.roomInfo.mapRoles.Keys.Single(id => id != a.id);
                var room = Client.GetGrain<ILandlordPkRoomGrain>(ntf.roomInfo.roomUuid.ToString());

                // the robot loads by itself: the round starts once this client has loaded
                await Start(room, a);
                // If a is the lord it leads its lowest card. Either way the other role must then
                // hand out cards on its own, which a's inbox shows.
                var info = await room.GetRoomInfo();
                if (info.lordRoleId == a.id)
                {
                    await room.OnClientHandOutCard(a.id, new List<uint> { info.mapRoles[a.id].handCards.Min() }, true);
                }
                await a.inbox.Wait<LandlordHandOutCardNtf>(n => n.roleid == other);
                await room.OnClientLeaveRoom(a.id);
            }
            finally
            {
                await Client.GetGrain<IRank>(0).DelWinTimes(EGameType.LandlordPk, robotId, 1000);
            }
        }

        [Fact]
        public async Task ARoundIsPlayedToItsEndAndSettled()
        {
            var (a, b, room) = await MatchTwo();
            var info = await Start(room, a, b);
            var lord = info.lordRoleId == a.id ? a : b;
            var farmer = lord == a ? b : a;
            // The lord's hand is sorted high to low, so each later card is lower than the one
            // before it.
            var lordCards = info.mapRoles[lord.id].handCards.OrderByDescending(card => card).ToList();
            var farmerLow = info.mapRoles[farmer.id].handCards.Min();
            // At the start only the lord is in the hand-out state.
            Assert.True(await room.RoleIsHandOutCardState(lord.id));
            Assert.False(await room.RoleIsHandOutCardState(farmer.id));

            // the lord leads his highest card; a lower one or a card not in the hand is refused
            await room.OnClientHandOutCard(lord.id, new List<uint> { lordCards[0] }, true);
            // The farmer sees the lead. It does not hold the lord's second card, so that card is
            // refused, while its own lowest card is in its hand.
            await farmer.inbox.Wait<LandlordHandOutCardNtf>(n => n.roleid == lord.id && n.lstCards.Single() == lordCards[0]);
            Assert.False(await room.RoleHasHandCard(farmer.id, new List<uint> { lordCards[1] }));
            Assert.True(await room.RoleHasHandCard(farmer.id, new List<uint> { farmerLow }));
            // The farmer's lowest card is checked only when its point is not above the lead, since
            // only then must it be refused.
            if (farmerLow.CardNumber() <= lordCards[0].CardNumber())
            {
                Assert.False(await room.RoleCanHandCard(farmer.id, new List<uint> { farmerLow }));
            }

            // the farmer passes each time, the lead comes back and the lord runs out of cards
            foreach (var card in lordCards.Skip(1))
            {
                // Each pass by the farmer returns the lead to the lord, who may then play any
                // single card, even one lower than before. After 17 cards the lord's hand is empty
                // and the round settles.
                await room.OnClientHandOutCard(farmer.id, new List<uint>(), false);
                Assert.True(await room.RoleCanHandCard(lord.id, new List<uint> { card }));
                await room.OnClientHandOutCard(lord.id, new List<uint> { card }, true);
            }

            var lordSettle = await lord.inbox.Wait<LandlordRoundSettleNtf>();
            var farmerSettle = await farmer.inbox.Wait<LandlordRoundSettleNtf>();
            // Both settle notices name the lord as winner. The win count and the consecutive-win
            // count reach 1 for the lord only. The rank score and the return to play state are
            // polled because they follow the settlement later.
            Assert.Equal(lord.id, lordSettle.settleInfo.winRoleId);
            Assert.Equal(lord.id, farmerSettle.settleInfo.winRoleId);
            Assert.Equal(1, lordSettle.winCount);
            Assert.Equal(0, farmerSettle.winCount);
            Assert.Equal(1, await Client.GetGrain<IPlayerRankRaceGrain>(lord.id.ToString()).GetConsecutiveWinCount(EGameType.LandlordPk));
            await Eventually(async () => (await Client.GetGrain<IRank>(0).GetRankInfoByRoleIdAsync(EGameType.LandlordPk, EGameRankType.ERank, lord.id))?.score == 1);
            await Eventually(async () => await lord.player.IsInPlayState() && await farmer.player.IsInPlayState());
        }

        [Fact]
        public async Task APlayerWhoDoesNotPlayInTimeIsPlayedFor()
        {
            var (a, b, room) = await MatchTwo();
            var info = await Start(room, a, b);
            var lord = info.lordRoleId == a.id ? a : b;
            var farmer = lord == a ? b : a;

            // FirstRemainSecond of landlordConfig pass: the room hands out the lord's cards for him
            var played = await lord.inbox.Wait<LandlordTimerHandOutCardNtf>(seconds: 10);
            // Nobody plays. Within 10 seconds the room hands out cards for the lord with a valid
            // form and sends them to the farmer as an ordinary hand-out. Those cards leave the
            // lord's hand and the turn passes to the farmer.
            Assert.True(played.bHandOut);
            Assert.NotEqual(ECardFormType.ECFT_Error, played.cardForm);
            await farmer.inbox.Wait<LandlordHandOutCardNtf>(n => n.roleid == lord.id && n.lstCards.SequenceEqual(played.lstCards));
            Assert.False(await room.RoleHasHandCard(lord.id, played.lstCards));
            Assert.True(await room.RoleIsHandOutCardState(farmer.id));
            await room.OnClientLeaveRoom(a.id);
        }

        [Fact]
        public async Task TheGoldMatchPairsPlayersAndTakesTheRoomFee()
        {
            var center = Client.GetGrain<ILordGoldMatchCenter>(0);
            Seat a = await NewSeat(), b = await NewSeat();
            // The first player waits with an empty list. The second completes the pair and gets
            // both ids back in arrival order.
            Assert.Equal(new List<ulong>(), await center.HandleMatch(a.id, 40101));
            Assert.Equal(new List<ulong> { a.id, b.id }, await center.HandleMatch(b.id, 40101));

            var ntf = await a.inbox.Wait<LandlordGoldMatchSuccessNtf>();
            await b.inbox.Wait<LandlordGoldMatchSuccessNtf>(n => n.roomInfo.roomUuid == ntf.roomInfo.roomUuid);
            // Match 40101 opens a MatchPvp room with a base stake of 1.
            Assert.Equal(ERoomType.MatchPvp, ntf.roomInfo.config.eRoomType);
            Assert.Equal(40101u, ntf.roomInfo.config.matchid);
            Assert.Equal(1, ntf.roomInfo.config.bottomGold); // f_bottom_score

            // at the round's start each pays the fee: f_backwater percent of the base stake
            var room = Client.GetGrain<ILandlordPkRoomGrain>(ntf.roomInfo.roomUuid.ToString());
            // Balances are read before Start because the fee is taken when the round begins. Five
            // percent of the base stake of 1 is 0.05 from each player, and the balances are polled
            // until they match within a tight tolerance.
            var purses = new[] { a, b }.Select(seat => Client.GetGrain<IPlayerAttributeGrain>(seat.id.ToString())).ToList();
            var before = await Task.WhenAll(purses.Select(purse => purse.GetTusd()));
            await Start(room, a, b);
            for (int i = 0; i < purses.Count; i++)
            {
                var purse = purses[i];
                var expected = before[i] - 0.05;
                await Eventually(async () => Math.Abs(await purse.GetTusd() - expected) < 1e-9);
            }
            await room.OnClientLeaveRoom(a.id);
        }

        [Fact]
        public async Task ARaceRoundsSettlementReachesItsRace()
        {
            Seat a = await NewSeat(), b = await NewSeat();
            // The room uuid is the race uuid plus 1, both random, so neither collides with other
            // tests. The race record is told of the race and of this round before the room is set
            // up with both players.
            ulong raceUuid = (ulong)Random.Shared.NextInt64(1, long.MaxValue), roomUuid = raceUuid + 1;
            var record = Client.GetGrain<IRaceRecord>(0);
            await record.HandleEventRaceStart(new EventRaceStart { raceType = ERaceType.InviteRace, raceUuid = raceUuid, gameType = EGameType.LandlordPk });
            await record.HandleEventRaceRoundStart(new EventRaceRoundStart { raceType = ERaceType.InviteRace, raceUuid = raceUuid, roomUuid = roomUuid, playeridLst = { a.id, b.id } });
            var room = Client.GetGrain<ILandlordPkRoomGrain>(roomUuid.ToString());
            await room.RaceFirstInit(roomUuid, new List<stRoomRoleItem> { await a.player.GetRoomRoleItem(), await b.player.GetRoomRoleItem() }, ERaceType.InviteRace, raceUuid);

            // a leaves: the round settles and the race record hears of it
            await room.OnClientLeaveRoom(a.id);
            // a's leaving settles the round, and the record's room map empties once the settlement
            // reaches it.
            await Eventually(async () => (await record.GetRaceItem(ERaceType.InviteRace, raceUuid)).roomMap.Count == 0);
            // Settling the race closes it in the shared race record.
            await record.HandleEventRaceSettle(new EventRaceSettle { raceType = ERaceType.InviteRace, raceUuid = raceUuid });
        }

        [Fact]
        public async Task ALoneGoldMatchPlayerGetsARobotThatGoesBackHomeAfterTheRound()
        {
            var home = Client.GetGrain<IRobotHomeGrain>(0);
            // One fresh robot joins the home. With a alone in match 40101, the center pairs a with
            // a robot from the home within 15 seconds.
            await home.AddRobots(new List<ulong> { await (await NewPlayer()).GetAccountId() });
            var a = await NewSeat();
            await Client.GetGrain<ILordGoldMatchCenter>(0).HandleMatch(a.id, 40101);
            var ntf = await a.inbox.Wait<LandlordGoldMatchSuccessNtf>(seconds: 15);
            var robot = ntf.roomInfo.mapRoles.Keys.Single(id => id != a.id);
            // The robot in the room is still listed by the home.
            Assert.True(await home.Contains(robot));

            // leaving settles the round; the robot is free again: lending out every free robot lends it too
            await Client.GetGrain<ILandlordPkRoomGrain>(ntf.roomInfo.roomUuid.ToString()).OnClientLeaveRoom(a.id);
            // After a leaves, the test borrows every free robot until RandomOneRobot returns 0 and
            // hands them all back, leaving the home as it was. It retries until this room's robot
            // is among the borrowed ones.
            await Eventually(async () =>
            {
                var lent = new List<ulong>();
                for (ulong id; (id = await home.RandomOneRobot()) != 0;) lent.Add(id);
                await home.ReturnRobots(lent);
                return lent.Contains(robot);
            });
        }

        // Cards: 1-4 are the 3s ... 49-52 the 2s, 53 and 54 the kings.
        private static uint C(int point, int suit = 0) => (uint)((point - 3) * 4 + suit + 1);
        /// <summary>
        /// Cards wraps card ids given directly, such as 53 and 54 for the kings.
        /// </summary>
        private static List<uint> Cards(params uint[] cards) => cards.ToList();
        /// <summary>
        /// Run lists each point from the first to the last, with suits 0 up to each minus 1. Run(5,
        /// 6, 3) is three 5s and three 6s, ids 9 to 11 and 13 to 15.
        /// </summary>
        private static List<uint> Run(int from, int to, int each)
        {
            var cards = new List<uint>();
            for (int point = from; point <= to; point++)
                for (int suit = 0; suit < each; suit++) cards.Add(C(point, suit));
            return cards;
        }

        [Fact]
        public void CardFormsAreRecognised()
        {
            // C(3) is 1 and C(15, 3) is 12 × 4 + 3 + 1 = 52, so point 15 is the 2s; id 54 is the
            // big king.
            Assert.Equal(ECardNumberType.Three, C(3).CardNumber());
            Assert.Equal(ECardNumberType.Two, C(15, 3).CardNumber());
            Assert.Equal(ECardNumberType.KingB, 54u.CardNumber());

            Assert.Equal(ECardFormType.ECFT_Single, LandlordHelp.GetCardFormType(Cards(53)));
            Assert.Equal(ECardFormType.ECFT_TwoForm, LandlordHelp.GetCardFormType(Cards(C(9), C(9, 2))));
            Assert.Equal(ECardFormType.ECFT_Three, LandlordHelp.GetCardFormType(Run(15, 15, 3)));
            Assert.Equal(ECardFormType.ECFT_ColorBomb, LandlordHelp.GetCardFormType(Run(7, 7, 4)));
            Assert.Equal(ECardFormType.ECFT_KingBomb, LandlordHelp.GetCardFormType(Cards(54, 53)));
            // Three 8s with a single 4, and three 8s with a pair of 12s. Run(10, 14, 1) is five
            // single cards in a row, and Run(3, 5, 2) is three pairs in a row.
            Assert.Equal(ECardFormType.ECFT_ThreeSingle, LandlordHelp.GetCardFormType(Run(8, 8, 3).Append(C(4)).ToList()));
            Assert.Equal(ECardFormType.ECFT_ThreeDouble, LandlordHelp.GetCardFormType(Run(8, 8, 3).Concat(Run(12, 12, 2)).ToList()));
            Assert.Equal(ECardFormType.ECFT_Straight, LandlordHelp.GetCardFormType(Run(10, 14, 1)));
            Assert.Equal(ECardFormType.ECFT_StraightPair, LandlordHelp.GetCardFormType(Run(3, 5, 2)));
            Assert.Equal(ECardFormType.ECFT_Aircraft, LandlordHelp.GetCardFormType(Run(5, 6, 3)));
            // A plane of three triples carries three singles (a 3, a 10 and a king), and a plane
            // of two triples carries two pairs.
            Assert.Equal(ECardFormType.ECFT_AircraftSingle, LandlordHelp.GetCardFormType(Run(5, 7, 3).Concat(Cards(C(3), C(10), 53)).ToList()));
            Assert.Equal(ECardFormType.ECFT_AircraftDouble, LandlordHelp.GetCardFormType(Run(5, 6, 3).Concat(Run(9, 9, 2)).Concat(Run(12, 12, 2)).ToList()));

            // no 2 or king in a run, runs are linked and long enough, a four does not carry two, no card twice
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(11, 15, 1)));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(3, 6, 1)));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(3, 4, 2)));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(3, 4, 1).Concat(Run(6, 8, 1)).ToList()));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(14, 15, 3)));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(5, 5, 3).Concat(Run(7, 7, 3)).ToList()));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(5, 6, 3).Concat(Cards(C(9), C(10), C(12), C(13))).ToList()));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Run(7, 7, 4).Concat(Cards(C(3), C(4))).ToList()));
            // Two copies of C(9) are the same card twice, and an empty list has no form.
            // CanOutTheCards rejects a 3 with a 5 and accepts a pair of 3s.
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Cards(C(9), C(9))));
            Assert.Equal(ECardFormType.ECFT_Error, LandlordHelp.GetCardFormType(Cards()));
            Assert.False(LandlordHelp.CanOutTheCards(Cards(C(3), C(5))));
            Assert.True(LandlordHelp.CanOutTheCards(Cards(C(3), C(3, 1))));
        }

        [Fact]
        public void GreaterCardsBeatTheLastOnes()
        {
            // same form, as many cards, a higher point
            Assert.True(LandlordHelp.IsGreaterCards(Cards(C(15)), Cards(C(14, 3))));
            // The big king beats the small king. Equal points, two 9s of different suits, do not
            // beat each other, and a lower point does not beat a higher one.
            Assert.True(LandlordHelp.IsGreaterCards(Cards(54), Cards(53)));
            Assert.False(LandlordHelp.IsGreaterCards(Cards(C(9)), Cards(C(9, 1))));
            Assert.False(LandlordHelp.IsGreaterCards(Cards(C(8)), Cards(C(9))));
            // Straights must match in length: 4–8 beats 3–7, but six cards cannot answer five.
            Assert.True(LandlordHelp.IsGreaterCards(Run(4, 8, 1), Run(3, 7, 1)));
            Assert.False(LandlordHelp.IsGreaterCards(Run(4, 9, 1), Run(3, 7, 1)));
            // Between triples with a single, the triple decides, so three 9s with a 3 beat three
            // 8s with a point-14 card. A triple with a pair cannot answer a triple with a single,
            // and a pair cannot answer a single.
            Assert.True(LandlordHelp.IsGreaterCards(Run(9, 9, 3).Append(C(3)).ToList(), Run(8, 8, 3).Append(C(14)).ToList()));
            Assert.False(LandlordHelp.IsGreaterCards(Run(9, 9, 3).Concat(Run(4, 4, 2)).ToList(), Run(8, 8, 3).Append(C(14)).ToList()));
            Assert.False(LandlordHelp.IsGreaterCards(Cards(C(9), C(9, 1)), Cards(C(8))));

            // a bomb beats any other form and a lower bomb; the king bomb beats all, nothing beats it
            Assert.True(LandlordHelp.IsGreaterCards(Run(3, 3, 4), Run(3, 7, 2)));
            // Four 3s beat the run of pairs 3–7, and four 4s beat four 3s but not the other way
            // round. Two 2s do not beat a bomb. The two kings beat four 2s, and four 2s do not
            // beat the two kings.
            Assert.True(LandlordHelp.IsGreaterCards(Run(4, 4, 4), Run(3, 3, 4)));
            Assert.False(LandlordHelp.IsGreaterCards(Run(3, 3, 4), Run(4, 4, 4)));
            Assert.False(LandlordHelp.IsGreaterCards(Cards(C(15), C(15, 1)), Run(3, 3, 4)));
            Assert.True(LandlordHelp.IsGreaterCards(Cards(53, 54), Run(15, 15, 4)));
            Assert.False(LandlordHelp.IsGreaterCards(Run(15, 15, 4), Cards(53, 54)));

            // cards that form nothing beat nothing
            Assert.False(LandlordHelp.IsGreaterCards(Cards(C(10), C(12)), Cards(C(3))));
        }
    }
}
