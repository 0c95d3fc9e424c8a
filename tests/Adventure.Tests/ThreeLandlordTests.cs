/*
 * Runs the three-player landlord card game from start to end on a test cluster, and tests its card
 * rules on their own. Two helpers serve the cluster tests. SeatThree gives three new players gold,
 * sends each one's match request and returns a Table holding the room grain named by the
 * match-success notice. LoadAll then reports every seat loaded and returns the seat asked to call
 * first. The tests drive the room through grain calls and wait on per-player inboxes for its
 * notices. The last four tests build hands from face strings with Card and Cards and call the rule
 * helpers and RoomRoundInfo directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using HelpAsset.ThreeLandlord;
using Protocols;
using Protocols.ThreeLandlord;
using ThreeLandlord;
using Xunit;

namespace Adventure.Tests
{
    public class ThreeLandlordTests : ClusterTestBase
    {
        public ThreeLandlordTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Every match request in these tests uses this id, and GoldMatchSeatsThreePlayersAtOneRoom
        /// checks that the room's config carries it back.
        /// </summary>
        private const uint MatchId = 110101; // 三人斗地主 gold match, bottom score 1

        /// <summary>
        /// Per-test state built by SeatThree. ids keeps account ids in creation order, so ids[0] is
        /// the first player made. inboxes maps each id to the listener opened for that player.
        /// </summary>
        private class Table
        {
            /// <summary>
            /// Set only after the match-success notice arrives, from the room uuid inside it.
            /// </summary>
            public IThreeLandlordRoomGrain room;
            public List<ulong> ids = new List<ulong>();
            public Dictionary<ulong, Inbox> inboxes = new Dictionary<ulong, Inbox>();
        }

        /// <summary>Three fresh players with 100 gold each ask the match center for the match and are seated at one room.</summary>
        private async Task<Table> SeatThree()
        {
            var table = new Table();
            for (int i = 0; i < 3; i++)
            {
                var player = await NewPlayer();
                var id = await player.GetAccountId();
                // Each player gets 100 gold before matching. The spring test later reads the same
                // balance back with GetTusd to check the settlement.
                await Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).AddTusd(100, ETusdChangeType.None);
                table.ids.Add(id);
                // The listener is opened before any match request is sent.
                table.inboxes[id] = await Listen(player);
            }
            // All three requests go to the one center keyed 0, so the test expects them to be
            // grouped into a single room.
            var center = Client.GetGrain<IThreeLordGoldMatchCenter>(0);
            foreach (var id in table.ids)
            {
                await center.HandleMatch(id, MatchId);
            }
            var success = await table.inboxes[table.ids[0]].Wait<ThreeLandlordGoldMatchSuccessNtf>();
            // The room grain is addressed by the uuid string from the notice, not by any id the
            // test picks.
            table.room = Client.GetGrain<IThreeLandlordRoomGrain>(success.roomInfo.roomUuid.ToString());
            return table;
        }

        /// <summary>All load; the room deals and asks its first seat to call: gives that seat's id.</summary>
        private static async Task<ulong> LoadAll(Table table)
        {
            foreach (var id in table.ids)
            {
                // Loads are reported one at a time. Dealing and the first call request are
                // expected only once all three have reported.
                await table.room.OnClientLoadFinish(id);
            }
            // The returned seat is whichever one the room asks to call, which need not be ids[0].
            // It is read from ids[0]'s inbox, so the call request is expected to reach every seat.
            return (await table.inboxes[table.ids[0]].Wait<ThreeLandlordNeedCallLandlordNtf>()).roleId;
        }

        /// <summary>
        /// Each call reads a fresh room snapshot, so the hand reflects bottom cards added or cards
        /// played since the last read.
        /// </summary>
        private static async Task<List<uint>> HandOf(Table table, ulong id) => (await table.room.GetRoomInfo()).mapRoles[id].handCards;

        [Fact]
        public async Task GoldMatchSeatsThreePlayersAtOneRoom()
        {
            var table = await SeatThree();
            // Every seat's notice must list the same three ids in both maps, compared sorted so
            // order does not matter. It must also carry the match's config with bottom gold 1.
            foreach (var id in table.ids)
            {
                var ntf = await table.inboxes[id].Wait<ThreeLandlordGoldMatchSuccessNtf>();
                Assert.Equal(table.ids.OrderBy(x => x), ntf.roomInfo.mapRoles.Keys.OrderBy(x => x));
                Assert.Equal(table.ids.OrderBy(x => x), ntf.mapRoleInfos.Keys.OrderBy(x => x));
                Assert.Equal(MatchId, ntf.roomInfo.config.matchid);
                Assert.Equal(1, ntf.roomInfo.config.bottomGold);
            }
            // Sorting the seat directions and comparing them with first, second and third shows
            // that each seat is taken exactly once.
            var seats = (await table.room.GetRoomInfo()).mapRoles.Values.Select(role => role.direction).OrderBy(d => d);
            Assert.Equal(new[] { ESeatPosition.first, ESeatPosition.second, ESeatPosition.third }, seats);
            await table.room.CloseRoomByGm();
        }

        [Fact]
        public async Task CallRobGiveTheLandlordTheBottomCardsThenDouble()
        {
            var table = await SeatThree();
            var first = await LoadAll(table);
            var info = await table.room.GetRoomInfo();
            // 17 cards each plus 3 bottom cards makes 54, the whole deck as Card numbers it,
            // jokers included.
            Assert.All(info.mapRoles.Values, role => Assert.Equal(17, role.handCards.Count));
            Assert.Equal(3, info.bottomCards.Count);
            Assert.True(await table.room.IsInCallLandlordState(first));

            var seat = info.mapRoles[first].direction;
            // The next two seats are found by walking NextPostion from the first caller's seat, so
            // turn order follows seats, not the order of ids.
            var second = info.mapRoles.Values.Single(r => r.direction == seat.NextPostion()).roleid;
            var third = info.mapRoles.Values.Single(r => r.direction == seat.NextPostion().NextPostion()).roleid;
            var inbox = table.inboxes[first];

            // A call of one forces the next bid to at least two. Here the second seat declines and
            // the third robs with two, so the third seat becomes landlord at bottom score 2.
            await table.room.OnClientCallLandlord(first, true, EScoreType.one);
            Assert.Equal(EScoreType.two, (await inbox.Wait<ThreeLandlordNeedRobLandlordNtf>(n => n.roleId == second)).minScore);
            await table.room.OnClientRobLandlord(second, false, EScoreType.zero);
            await inbox.Wait<ThreeLandlordNeedRobLandlordNtf>(n => n.roleId == third);
            await table.room.OnClientRobLandlord(third, true, EScoreType.two);

            var result = await inbox.Wait<ThreeLandlordRobLandlordResultNtf>();
            Assert.Equal(third, result.lordRoleId);
            Assert.Equal(2, result.bottomScore);
            // After the rob the landlord's hand grows from 17 to 20 and holds every bottom card.
            var lordHand = await HandOf(table, third);
            Assert.Equal(20, lordHand.Count);
            Assert.Subset(lordHand.ToHashSet(), info.bottomCards.ToHashSet());

            // 加倍: the landlord doubles, the farmers do not; then the landlord must lead
            foreach (var id in table.ids)
            {
                // Every seat, landlord and farmers alike, must get the double prompt and be in the
                // double state before anyone answers.
                await table.inboxes[id].Wait<ThreeLandlordShowDoubleScalesNtf>();
                Assert.True(await table.room.IsInDoubleState(id));
            }
            await table.room.OnClientDoubleScales(third, true);
            await table.room.OnClientDoubleScales(first, false);
            await table.room.OnClientDoubleScales(second, false);
            // A single notice carries all three double answers.
            Assert.Equal(3, (await inbox.Wait<ThreeLandlordDoubleScalesNtf>()).info.Count);
            // bMust is set because the landlord opens the play and may not pass.
            Assert.True((await inbox.Wait<ThreeLandlordNeedHandOutCardNtf>(n => n.roleid == third)).bMust);
            var roles = (await table.room.GetRoomInfo()).mapRoles;
            Assert.Equal(2 * 2 * (1 + 1), roles[third].totalScales); // rob score 2, landlord x2, farmers 1 + 1
            // A farmer's total is the rob score 2, times the landlord's 2, times its own 1, so 4.
            Assert.Equal(2 * 2 * 1, roles[first].totalScales);
            await table.room.CloseRoomByGm();
        }

        [Fact]
        public async Task LandlordPlaysOutASpringAndTheGoldIsSettled()
        {
            var table = await SeatThree();
            var lord = await LoadAll(table);
            await table.room.OnClientCallLandlord(lord, true, EScoreType.three); // 3 分 settles the landlord at once
            // No one doubles, so the settlement below rests only on the score of 3 and the spring.
            foreach (var id in table.ids)
            {
                await table.inboxes[id].Wait<ThreeLandlordShowDoubleScalesNtf>();
                await table.room.OnClientDoubleScales(id, false);
            }
            // Waiting for the landlord's lead request ensures doubling has ended before any card
            // is played.
            await table.inboxes[lord].Wait<ThreeLandlordNeedHandOutCardNtf>(n => n.roleid == lord);
            var farmers = table.ids.Where(id => id != lord).ToList();
            Task<double> Gold(ulong id) => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd();
            var gold = new Dictionary<ulong, double>();
            // Balances are taken just before play, so the later checks measure only what the
            // settlement changes.
            foreach (var id in table.ids) gold[id] = await Gold(id);
            // Sorting descending makes the landlord lead its highest card and then play singles
            // from high to low.
            var hand = (await HandOf(table, lord)).OrderByDescending(c => c).ToList();

            // refused: a card not in the hand, cards of no form, and a play that does not beat the last
            var notMine = Enumerable.Range(1, 54).Select(c => (uint)c).First(c => !hand.Contains(c));
            Assert.False(await table.room.CheckCardsValid(lord, true, new List<uint> { notMine }));
            // hand.Last() is the lowest card. Pairing it with a card of another face gives two
            // unlike singles, which have no form, as "3 4" shows in WhichPlayBeatsWhich.
            var noForm = new List<uint> { hand.Last(), hand.First(c => c.CardNumber() != hand.Last().CardNumber()) };
            Assert.False(await table.room.CheckCardsValid(lord, true, noForm));

            var next = (await table.room.GetRoomInfo()).mapRoles[lord].direction.NextPostion();
            // order lists the two farmers in turn order after the landlord, taken from seat
            // directions.
            var order = new List<ulong>();
            var roles = (await table.room.GetRoomInfo()).mapRoles.Values;
            order.Add(roles.Single(r => r.direction == next).roleid);
            order.Add(roles.Single(r => r.direction == next.NextPostion()).roleid);
            // Each round of the loop, the landlord plays one single and both farmers pass, so the
            // turn returns to the landlord. All 20 cards go out with no farmer card played, which
            // ends the round as a spring.
            for (int i = 0; i < hand.Count; i++)
            {
                var card = new List<uint> { hand[i] };
                Assert.True(await table.room.CheckCardsValid(lord, true, card));
                await table.room.OnClientHandOutCards(lord, true, card);
                // After the last card the round settles, so no passes follow.
                if (i == hand.Count - 1)
                    break;
                if (i == 0)
                {
                    // the landlord led its highest card: no single of a farmer beats it
                    var low = (await HandOf(table, order[0])).Min();
                    Assert.False(await table.room.CheckCardsValid(order[0], true, new List<uint> { low }));
                }
                foreach (var farmer in order)
                {
                    // A pass is checked with false and an empty list, the same arguments then sent
                    // to OnClientHandOutCards.
                    Assert.True(await table.room.CheckCardsValid(farmer, false, new List<uint>()));
                    await table.room.OnClientHandOutCards(farmer, false, new List<uint>());
                }
            }

            var settle = await table.inboxes[farmers[0]].Wait<ThreeLandlordRoundSettleNtf>();
            Assert.Equal(lord, settle.settleInfo.winRoleId);
            Assert.True(settle.settleInfo.bSpring);
            var byId = settle.settleInfo.lstSettleRoles.ToDictionary(r => r.roleid);
            Assert.Equal(12, byId[lord].changeGT); // spring x2, 3 分, farmers 1 + 1
            // Each farmer loses half of the landlord's gain, and 6 + 6 = 12, so the gold changes
            // balance out.
            Assert.Equal(-6, byId[farmers[0]].changeGT);
            Assert.Equal(-6, byId[farmers[1]].changeGT);
            // Gold is checked with Eventually, which allows the balance to change after the settle
            // notice has arrived.
            await Eventually(async () => await Gold(lord) == gold[lord] + 12);
            await Eventually(async () => await Gold(farmers[0]) == gold[farmers[0]] - 6);
            // After settling the room is expected to clear itself, with no GM close.
            await Eventually(async () => await table.room.IsNull());
        }

        [Fact]
        public async Task RobotsFillTheTableAndLeadByTheAI()
        {
            // Two ordinary new players are added as robots, so a single real player's match can be
            // filled to three.
            var robots = new List<ulong> { await (await NewPlayer()).GetAccountId(), await (await NewPlayer()).GetAccountId() };
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(robots);
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var inbox = await Listen(player);
            await Client.GetGrain<IThreeLordGoldMatchCenter>(0).HandleMatch(id, MatchId);

            var success = await inbox.Wait<ThreeLandlordGoldMatchSuccessNtf>();
            Assert.Equal(3, success.roomInfo.mapRoles.Count);
            var room = Client.GetGrain<IThreeLandlordRoomGrain>(success.roomInfo.roomUuid.ToString());
            // Only the human reports loading; the robots are not told to.
            await room.OnClientLoadFinish(id);

            // the player declines the landlord and passes; the robots call, rob, double and lead on their own
            int seen = 0;
            ThreeLandlordHandOutCardNtf robotPlay = null;
            // A 90-second deadline bounds the polling. If no robot play arrives in time,
            // Assert.NotNull below fails.
            var until = DateTime.Now.AddSeconds(90);
            while (robotPlay == null && DateTime.Now < until)
            {
                // seen counts the messages already handled, so each snapshot resumes where the
                // last one stopped and no notice is answered twice.
                var messages = inbox.Messages.ToArray();
                for (; seen < messages.Length; seen++)
                {
                    switch (messages[seen].protoBody)
                    {
                        case ThreeLandlordNeedCallLandlordNtf call when call.roleId == id:
                            await room.OnClientCallLandlord(id, false, EScoreType.zero);
                            break;
                        case ThreeLandlordNeedRobLandlordNtf rob when rob.roleId == id:
                            await room.OnClientRobLandlord(id, false, EScoreType.zero);
                            break;
                        // Double prompts are answered without a role filter, because only this
                        // player's inbox is read.
                        case ThreeLandlordShowDoubleScalesNtf _:
                            await room.OnClientDoubleScales(id, false);
                            break;
                        case ThreeLandlordNeedHandOutCardNtf need when need.roleid == id:
                            // When bMust is set the player has to play, so it sends the room's
                            // tipCards. Otherwise it passes with an empty list.
                            await room.OnClientHandOutCards(id, need.bMust, need.bMust ? need.tipCards : new List<uint>());
                            break;
                        // Only a real play by another seat ends the wait; a robot's pass, where
                        // bHandOut is false, does not.
                        case ThreeLandlordHandOutCardNtf play when play.roleid != id && play.bHandOut:
                            robotPlay = play;
                            break;
                    }
                }
                await Task.Delay(100);
            }
            Assert.NotNull(robotPlay);
            // The robot's cards must themselves form a playable form.
            Assert.True(ThreeLandlordHelp.CanOutTheCards(robotPlay.lstCards));
            await room.CloseRoomByGm();
        }

        [Fact]
        public async Task DismissEndsTheRoomOnlyWhenAllAgree()
        {
            var table = await SeatThree();
            await LoadAll(table);
            ulong a = table.ids[0], b = table.ids[1], c = table.ids[2];
            Assert.True(await table.room.IsInCanDismissState(a));

            // The value returned by the dismiss request must fall between 50 and 60.
            Assert.InRange(await table.room.OnClientDismissGame(a), 50, 60);
            await table.inboxes[b].Wait<ThreeLandlordDismissGameNtf>(n => n.roleid == a);
            await table.room.OnClientDismissAgree(b, true);
            // One refusal fails the vote: b agrees and c refuses, and the room stays open.
            await table.room.OnClientDismissAgree(c, false);
            Assert.False((await table.inboxes[a].Wait<ThreeLandlordDismissGameSuccessNtf>()).bSuccess);
            Assert.False(await table.room.IsNull());

            // A new request from another player starts a fresh vote. With a and c agreeing as
            // well, all three agree and the room ends.
            await table.room.OnClientDismissGame(b);
            await table.room.OnClientDismissAgree(a, true);
            await table.room.OnClientDismissAgree(c, true);
            var done = await table.inboxes[a].Wait<ThreeLandlordDismissGameSuccessNtf>(n => n.bSuccess);
            // A dismissed game still yields a settlement row for each of the three seats.
            Assert.Equal(3, done.settleInfo.lstSettleRoles.Count);
            await Eventually(async () => await table.room.IsNull());
        }

        // the card rules

        private static uint Card(string face, int suit = 0)
        {
            // The jokers take the two numbers above the 52 suited cards.
            if (face == "SJ") return 53;
            if (face == "BJ") return 54;
            var faces = new[] { "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K", "A", "2" };
            // Each face owns four numbers in a row starting at 1: face index times 4, plus 1, plus
            // suit 0 to 3. So "3" is 1, "10" is 7 * 4 + 1 = 29, and "2" of suit 3 is 12 * 4 + 1 +
            // 3 = 52.
            return (uint)(Array.IndexOf(faces, face) * 4 + 1 + suit);
        }

        /// <summary>Cards from "3 3 3 4": each repeat of a face takes the next suit.</summary>
        private static List<uint> Cards(string faces)
        {
            var used = new Dictionary<string, int>();
            return faces.Split(' ').Select(face =>
            {
                // A face gets suit 0 the first time and the next suit on each repeat, so "9 9 9 9"
                // gives four different nines. Jokers ignore the suit.
                used[face] = used.TryGetValue(face, out var n) ? n + 1 : 0;
                return Card(face, used[face]);
            }).ToList();
        }

        [Fact]
        public void CardFormsOfPlays()
        {
            // CardNumber maps a card to its face whatever its suit, so "2" of suit 3 is still Two.
            Assert.Equal(ECardNumberType.Three, Card("3").CardNumber());
            Assert.Equal(ECardNumberType.Two, Card("2", 3).CardNumber());
            Assert.Equal(ECardNumberType.BigJoker, Card("BJ").CardNumber());

            // Each key is a play and its value the form GetCardFormType must return. Short rows
            // (four singles, two pairs), threes on faces that are not consecutive, and a kicker
            // pair that is not a pair are all invalid.
            var forms = new Dictionary<string, ECardFormType>
            {
                ["K"] = ECardFormType.Single,
                ["2 2"] = ECardFormType.Pair,
                ["SJ BJ"] = ECardFormType.KingBomb,
                ["SJ 2"] = ECardFormType.invalid,
                ["9 9 9"] = ECardFormType.Three,
                ["9 9 9 9"] = ECardFormType.Bomb,
                ["9 9 9 3"] = ECardFormType.ThreeOne,
                ["9 9 9 3 3"] = ECardFormType.ThreeTwo,
                ["9 9 9 3 4"] = ECardFormType.invalid,
                ["3 4 5 6 7"] = ECardFormType.Straight,
                ["10 J Q K A"] = ECardFormType.Straight,
                ["J Q K A 2"] = ECardFormType.invalid,
                ["3 4 5 6"] = ECardFormType.invalid,
                ["5 5 6 6 7 7"] = ECardFormType.PairStraight,
                ["5 5 6 6"] = ECardFormType.invalid,
                ["5 5 5 6 6 6"] = ECardFormType.Aircraft,
                ["5 5 5 7 7 7"] = ECardFormType.invalid,
                ["5 5 5 6 6 6 3 9"] = ECardFormType.AircraftWing1,
                ["5 5 5 6 6 6 3 3 9 9"] = ECardFormType.AircraftWing2,
                ["8 8 8 8 3 4"] = ECardFormType.FourTwo,
                ["8 8 8 8 3 3 4 4"] = ECardFormType.FourFour,
                ["3 3 3 4 4 4 5 5 5 K K K"] = ECardFormType.AircraftWing1,
                ["K K K A A A 2 2 2 3 3 3"] = ECardFormType.invalid,                // the 2 is never in a row
            };
            foreach (var form in forms)
            {
                // The key is passed as the assertion message, so a failure names the play.
                Assert.True(form.Value == ThreeLandlordHelp.GetCardFormType(Cards(form.Key)), form.Key);
            }
            // For an aircraft the form info records the lowest and highest face of the threes and
            // how many threes there are: here Five, Six and 2.
            var plane = new stCardFormInfo(Cards("5 5 5 6 6 6 3 9"));
            Assert.Equal((ECardNumberType.Five, ECardNumberType.Six, 2), (plane.minCardType, plane.maxCardType, plane.cardTypeCount));
        }

        [Fact]
        public void WhichPlayBeatsWhich()
        {
            // Beats asks whether play a is greater than play b.
            bool Beats(string a, string b) => ThreeLandlordHelp.IsGreaterCards(Cards(a), Cards(b));
            Assert.True(Beats("4", "3"));
            Assert.False(Beats("3", "3"));
            Assert.False(Beats("4 4", "3"));                         // another form
            Assert.True(Beats("4 5 6 7 8", "3 4 5 6 7"));
            Assert.False(Beats("4 5 6 7 8 9", "3 4 5 6 7"));         // another length
            Assert.True(Beats("4 4 4 3", "3 3 3 K"));                // the three decides, not the kicker
            // A bomb beats a play of another form; two bombs compare by face, and the king bomb
            // beats every bomb.
            Assert.True(Beats("3 3 3 3", "A A A 2 2"));              // a bomb beats any other form
            Assert.False(Beats("3 3 3 3", "4 4 4 4"));
            Assert.True(Beats("SJ BJ", "2 2 2 2"));
            Assert.False(Beats("2 2 2 2", "SJ BJ"));
            Assert.False(Beats("3 4", "3"));                         // no form
            // Four of a kind with two singles is a valid play, while an empty list is not.
            Assert.True(ThreeLandlordHelp.CanOutTheCards(Cards("6 6 6 6 9 10")));
            Assert.False(ThreeLandlordHelp.CanOutTheCards(new List<uint>()));
        }

        [Fact]
        public void LowestGreaterPlayIsFoundInTheHand()
        {
            // Find returns the play HasGreaterCards finds through the ref list, or null when
            // nothing in the hand beats last.
            List<uint> Find(string hand, string last)
            {
                var found = new List<uint>();
                return ThreeLandlordHelp.HasGreaterCards(Cards(hand), Cards(last), ref found) ? found : null;
            }
            // Among 7 and 9, the lower card that beats 5 is chosen.
            Assert.Equal(Cards("7"), Find("3 7 9", "5"));
            Assert.Equal(Cards("9 9 9 3"), Find("3 9 9 9 K K", "8 8 8 4"));                  // the lowest kicker
            // The lowest straight above 4 to 8 is taken, leaving the 10 out.
            Assert.Equal(Cards("5 6 7 8 9"), Find("5 6 7 8 9 10", "4 5 6 7 8"));
            Assert.Equal(Cards("4 4 4 4"), Find("3 4 4 4 4", "2"));                          // nothing higher: the bomb
            Assert.Equal(Cards("SJ BJ"), Find("SJ BJ 3", "A A A A"));
            // No single in the hand tops an A and there is no bomb, so nothing is found.
            Assert.Null(Find("3 4 5 K", "A"));
            // Nothing can beat the king bomb, not even a bomb of 2s.
            Assert.Null(Find("2 2 2 2", "SJ BJ"));
        }

        [Fact]
        public void CallAndRobDecideTheLandlord()
        {
            // lord is passed by ref and is read back once the result is done.
            ulong lord = 0;
            var round = new RoomRoundInfo();
            // After one call of one, bidding goes on (next) and the bottom score is already one.
            round.AddRobRole(1, true, EScoreType.one);
            Assert.Equal(ERobLordResult.next, round.RobLordResultClassis(ref lord));
            Assert.Equal(EScoreType.one, round.GetBottomScore());
            round.AddRobRole(2, true, EScoreType.three);                                    // 3 分 wins at once
            Assert.Equal(ERobLordResult.done, round.RobLordResultClassis(ref lord));
            // The seat that bid three becomes the lord, with rob score 3.
            Assert.Equal((2UL, 3), (lord, round.robScore));

            // Clear resets the round so the same object can run a new bidding.
            round.Clear();
            round.AddRobRole(1, true, EScoreType.one);
            round.AddRobRole(2, true, EScoreType.two);
            // Seat 3 declining after bids of one and two ends the bidding.
            round.AddRobRole(3, false, EScoreType.zero);
            Assert.Equal(ERobLordResult.done, round.RobLordResultClassis(ref lord));
            Assert.Equal((2UL, 2), (lord, round.robScore));                                  // the last robber

            round.Clear();
            // When all three decline, the result is restart and no landlord is set.
            for (ulong i = 1; i <= 3; i++) round.AddRobRole(i, false, EScoreType.zero);
            Assert.Equal(ERobLordResult.restart, round.RobLordResultClassis(ref lord));
        }
    }
}
