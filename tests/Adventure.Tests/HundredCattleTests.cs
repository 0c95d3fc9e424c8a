/*
 * Tests the hundred-player niuniu room in two ways. Cluster tests put players into rooms, usually
 * the center's room after CenterRoom has supplied robots, and follow each room through the notices
 * collected by Listen inboxes. The settlement test recomputes every expected gold amount from the
 * dealt hands using Multiple and BackWaterPercent. Plain unit tests call HundredCattleHelp, a
 * HundredCattleRoom built without a grain, and BuffHundredCattle directly on hands built with Card
 * and Hand.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using HelpAsset;
using HelpAsset.Hundred;
using HundredCattle;
using Protocols;
using Protocols.HundredCattle;
using Xunit;

namespace Adventure.Tests
{
    public class HundredCattleTests : ClusterTestBase
    {
        public HundredCattleTests(ClusterFixture fixture) : base(fixture) { }

        // hundredCattleConfig in xmlData.xml
        private const double BackWaterPercent = 0.05;

        /// <summary>Enough free robots for the center's room (at most 64 + 16 + 5), made before the center first wakes.</summary>
        private async Task<IHundredCattleRoomGrain> CenterRoom()
        {
            // Ninety robots cover the 85 the center's room can hold. They must be in the robot
            // home before GetOneRoomUuid wakes the center. The room is then polled until its grain
            // reports that it is set up.
            var ids = await Task.WhenAll(Enumerable.Range(0, 90).Select(async _ => await (await NewPlayer("robot")).GetAccountId()));
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(ids.ToList());
            var roomUuid = await Client.GetGrain<IHundredCattleCenter>(0).GetOneRoomUuid();
            var room = Client.GetGrain<IHundredCattleRoomGrain>(roomUuid.ToString());
            await Eventually(async () => !await room.IsNull());
            return room;
        }

        private async Task<(IPlayerGrain player, ulong id)> NewPlayerWithGold(double gold)
        {
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var attribute = Client.GetGrain<IPlayerAttributeGrain>(id.ToString());
            // Adds the difference needed to reach the target exactly. A balance of 30 with a
            // target of 100 adds 70; a balance above the target adds a negative amount.
            await attribute.AddTusd(gold - await attribute.GetTusd(), ETusdChangeType.None);
            return (player, id);
        }

        /// <summary>
        /// The room's gold is this Tusd balance: the settlement test compares its expected winnings
        /// with the value read here.
        /// </summary>
        private Task<double> Gold(ulong id) => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd();

        /// <summary>
        /// Cards run from 1 to 52 with thirteen ranks per suit. Rank 1 of suit 0 is 1, and rank 13
        /// of suit 3 is 3 × 13 + 13 = 52.
        /// </summary>
        private static uint Card(int rank, int suit) => (uint)(suit * 13 + rank);

        /// <summary>
        /// Turns (rank, suit) pairs into card ids in the order given; for example (13, 3) becomes
        /// 52.
        /// </summary>
        private static List<uint> Hand(params (int rank, int suit)[] cards) => cards.Select(c => Card(c.rank, c.suit)).ToList();

        /// <summary>The multiple an area is paid or pays at, by the winning hand's form.</summary>
        private static int Multiple(ECardFormType form) =>
            form >= ECardFormType.GoldFlower || form == ECardFormType.SequenceFlower ? 5
            : form == ECardFormType.SequenceCard ? 4
            : form == ECardFormType.BULLBULL ? 3
            : form == ECardFormType.SilverBull || form == ECardFormType.GoldBull ? 2 : 1;

        [Fact]
        public async Task EnterPutsThePlayerInTheCentersRoomWithRobots()
        {
            var room = await CenterRoom();
            var (player, id) = await NewPlayerWithGold(100);
            // The inbox is opened before AddRole so that no notice sent on entry is missed.
            var inbox = await Listen(player);
            await room.AddRole(await player.GetRoomRoleItem());

            // GetRoomInfo answers for one role, giving its own entry with gold 100 and the room
            // type.
            var info = await room.GetRoomInfo(id);
            Assert.Equal(id, info.selfInfo.roleid);
            Assert.Equal(100, info.selfInfo.gold);
            Assert.Equal(ERoomType.HundredCattle, info.roomType);
            // The center's room holds between 20 and 85 robots, and the banker when the player
            // enters is one of them.
            var robots = await room.RobotLst();
            Assert.InRange(robots.Count, 20, 85);
            Assert.Contains(info.bankerRole.roleid, robots);

            // the room's robots bet, and everyone is told
            var chip = await inbox.Wait<HundredCattleConfirmChipNtf>(ntf => robots.Contains(ntf.roleid), 40);
            // The robots bet on their own: within 40 seconds the player's inbox hears of a robot
            // bet with gold in at least one pool.
            Assert.True(chip.thisBottomGold.poolGoldSum() > 0);
        }

        [Fact]
        public async Task RoundDealsFiveCardsEachAndPaysTheAreasByForm()
        {
            await DeactivateAll(); // no other HundredCattle room moves the game's gold pool meanwhile

            // a room whose only robot is the banker (its own bets are refused), as the center makes one
            var robot = await NewPlayer("robot");
            // The robot item, with 100000 gold, is the only entry in FirstInit's second list. The
            // room makes it the banker, and the test polls BankerId until it does. A random room
            // uuid keeps this room apart from the center's rooms.
            var robotItem = await robot.GetRoomRoleItem();
            robotItem.isRobot = true;
            robotItem.gold = 100000;
            var roomUuid = (ulong)Random.Shared.NextInt64(1, long.MaxValue);
            var room = Client.GetGrain<IHundredCattleRoomGrain>(roomUuid.ToString());
            await room.FirstInit(roomUuid, new List<stRoomRoleItem>(), new List<stRoomRoleItem> { robotItem }, new List<stRoomRoleItem>());
            await Eventually(async () => await room.BankerId() == robotItem.playerId);

            var (rich, richId) = await NewPlayerWithGold(1000);
            var (poor, poorId) = await NewPlayerWithGold(10);
            var richInbox = await Listen(rich);
            var poorInbox = await Listen(poor);
            await room.AddRole(await rich.GetRoomRoleItem());
            await room.AddRole(await poor.GetRoomRoleItem());
            // The game-wide gold pool is read before any bet, so its change after settlement can
            // be checked against the players' combined gross.
            var pool = (await Client.GetGrain<IGlobalThingsGrain>(0).GetHundredCattleGoldInfo()).currentGold;

            // Both players take seats so the seat check and the no-gold kick at the end can be
            // seen.
            await room.OnClientSitDown(richId, ESeatPosition.Seat1);
            await room.OnClientSitDown(poorId, ESeatPosition.Seat2);
            Assert.Equal(poorId, await room.GetSeatHasRoleid(ESeatPosition.Seat2));

            // more than the player's gold is refused; a bet is taken from the gold
            await room.OnClientConfirmChip(richId, 2000, EDiceResultType.DiceSelectTian);
            // A bet of 2000 is over the 1000 balance, so no bet is recorded. The bet of 10 is
            // taken, leaving 990 in hand and 10 in the Tian pool.
            Assert.False(await room.IsRoleBottomChip(richId));
            await room.OnClientConfirmChip(richId, 10, EDiceResultType.DiceSelectTian);
            var chip = await richInbox.Wait<HundredCattleConfirmChipNtf>(ntf => ntf.roleid == richId);
            Assert.Equal(990, chip.selfGold);
            Assert.Equal(10, chip.goldPool.tianPoolGold);
            // the poor player stakes 9 of its 10 gold on all four areas: it can lose at most the 10
            var poorBets = new Dictionary<EDiceResultType, double> { { EDiceResultType.DiceSelectTian, 3 }, { EDiceResultType.DiceSelectDi, 2 }, { EDiceResultType.DiceSelectXuan, 2 }, { EDiceResultType.DiceSelectHuang, 2 } };
            // poorLeft follows the balance after each bet, going 10, 7, 5, 3, 1, so each wait
            // matches the notice for that exact bet.
            double poorLeft = 10;
            foreach (var bet in poorBets)
            {
                await room.OnClientConfirmChip(poorId, bet.Value, bet.Key);
                poorLeft -= bet.Value;
                await poorInbox.Wait<HundredCattleConfirmChipNtf>(ntf => ntf.roleid == poorId && ntf.selfGold == poorLeft);
            }

            // The settlement notice arrives within 45 seconds. Every check below recomputes gold
            // from the hands it reports.
            var settle = await richInbox.Wait<HundredCattleRoundSettleNtf>(ntf => ntf.selfRoleid == richId, 45);
            var deal = settle.diceInfo;
            var hands = new[] { deal.zhuangCardInfo, deal.tianCardInfo, deal.diCardInfo, deal.xuanCardInfo, deal.huangCardInfo };
            // Five hands of five cards give 25 distinct cards, and each hand's form matches the
            // one HundredCattleHelp computes.
            Assert.Equal(25, hands.SelectMany(h => h.handcards).Distinct().Count());
            Assert.All(hands, h => Assert.Equal(HundredCattleHelp.GetFormType(h.handcards), h.formType));
            // If the banker wins, the Tian area loses its stake times the banker's multiple.
            // Otherwise it earns the stake times its own multiple: a banker BULLBULL gives -3, and
            // a Tian SequenceCard gives 4.
            bool bankerWins = HundredCattleHelp.CommonCompareCard(deal.zhuangCardInfo.handcards, deal.tianCardInfo.handcards) == ECompareResult.Win;
            int multiple = bankerWins ? -Multiple(deal.zhuangCardInfo.formType) : Multiple(deal.tianCardInfo.formType);
            Assert.Equal(multiple, deal.poolsWinOrLose[EDiceResultType.DiceSelectTian]);

            // A gross win of 10 × 4 = 40 nets 38 after the 5% cut. A gross loss of -30 is taken in
            // full. Either net amount is added to the starting 1000.
            double gross = 10 * multiple;
            double net = gross > 0 ? gross * (1 - BackWaterPercent) : gross;
            Assert.Equal(net, settle.selfWinGold, 6);
            Assert.Equal(1000 + net, await Gold(richId), 6);
            // The poor player's gross is summed over the four areas and floored at -10, its whole
            // gold. If every area paid -5, then 9 × -5 = -45 would be cut to -10.
            var poorGross = Math.Max(poorBets.Sum(bet => bet.Value * deal.poolsWinOrLose[bet.Key]), -10);
            Assert.Equal(10 + (poorGross > 0 ? poorGross * (1 - BackWaterPercent) : poorGross), await Gold(poorId), 6);
            // The banker's side is the negated gross of both players, cut in the notice only when
            // it is positive. The robot's room gold and the global pool move by the uncut amount;
            // the pool is polled because its update may land later.
            var playersGross = gross + poorGross;
            Assert.Equal(-playersGross > 0 ? -playersGross * (1 - BackWaterPercent) : -playersGross, settle.bankerWinGold, 6);
            Assert.Equal(100000 - playersGross, (await room.GetRoomRoleInfoLst(new List<ulong> { robotItem.playerId })).Single().gold, 6);
            var things = Client.GetGrain<IGlobalThingsGrain>(0);
            await Eventually(async () => Math.Abs((await things.GetHundredCattleGoldInfo()).currentGold - (pool - playersGross)) < 1e-6);

            // too little gold for a seat: stood up at the settlement
            var kick = await poorInbox.Wait<HundredCattleKickSeatNtf>();
            Assert.Equal(HundredCattleKickSeatNtf.outSet.NoGold, kick.outset);
            Assert.Equal(new[] { richId }, await room.HasSeatRoleLst());
        }

        [Fact]
        public async Task PlayerRobsTheBankAndLeavesIt()
        {
            var room = await CenterRoom();
            var (player, id) = await NewPlayerWithGold(1000);
            var inbox = await Listen(player);
            await room.AddRole(await player.GetRoomRoleItem());

            // Robbing with 200 puts the player in the returned rob list at once. The banker change
            // itself comes with a later confirm notice, which the test waits up to 50 seconds for.
            var (robRoles, count) = await room.OnClientRobBanker(id, 200, true);
            Assert.Contains(robRoles, r => r.roleid == id && r.ropGold == 200);
            var confirm = await inbox.Wait<HundredCattleConfirmBankerNtf>(ntf => ntf.roleid == id, 50);
            Assert.Equal(200, confirm.ropGold);
            Assert.Equal(id, await room.BankerId());
            await room.OnClientConfirmChip(id, 10, EDiceResultType.DiceSelectDi); // the banker does not bet
            // The banker's own chip call is refused, so no bet is recorded.
            Assert.False(await room.IsRoleBottomChip(id));

            // Stepping down passes the bank to another role, announced by a confirm notice that
            // names someone else.
            await room.OnClientUnderBanker(id);
            await inbox.Wait<HundredCattleConfirmBankerNtf>(ntf => ntf.roleid != id, 50);
            Assert.NotEqual(id, await room.BankerId());
        }

        [Fact]
        public async Task LeavingPlayersGoAndLeavingRobotsAreReplaced()
        {
            var room = await CenterRoom();
            var (player, id) = await NewPlayerWithGold(100);
            await room.AddRole(await player.GetRoomRoleItem());
            // Once the player has left, its room info has no entry for it.
            await room.OnClientLeaveRoom(id);
            Assert.Null((await room.GetRoomInfo(id)).selfInfo);

            // seated robots pushed off their seats leave the room; the center seats new ones when few are left seated
            var seated = await room.HasSeatRoleLst();
            // Kicking a seated robot takes it out of the robot list as well as off its seat. After
            // every seated robot is kicked, the test polls until the center has seated at least
            // one robot again.
            Assert.NotEmpty(seated);
            await room.KickOneRoleFormSeats(seated[0], id);
            Assert.DoesNotContain(seated[0], await room.RobotLst());
            foreach (var robot in seated.Skip(1))
            {
                await room.KickOneRoleFormSeats(robot, id);
            }
            await Eventually(async () => (await room.HasSeatRoleLst()).Count > 0);
        }

        [Fact]
        public void FiveCardsMakeTheirNiuniuForm()
        {
            // Suits 0 to 3 go by these letters. In the cattle hands, counting faces as ten, three
            // cards make a multiple of ten and the other two give the point. So 3+7+10 = 20 with
            // 5+6 = 11 is Cattle1, 2+8+K = 20 with 4+5 = 9 is Cattle9, and 2+8+J with 3+7 = 10 is
            // BULLBULL.
            const int d = 0, c = 1, h = 2, s = 3;
            Assert.Equal(ECardFormType.CommonCard, HundredCattleHelp.GetFormType(Hand((1, d), (2, c), (4, h), (6, s), (9, d))));
            Assert.Equal(ECardFormType.TenPoint, HundredCattleHelp.GetFormType(Hand((1, d), (2, c), (3, h), (4, s), (10, d))));
            Assert.Equal(ECardFormType.SameColour, HundredCattleHelp.GetFormType(Hand((1, d), (2, h), (4, h), (6, d), (9, d))));
            Assert.Equal(ECardFormType.Cattle1, HundredCattleHelp.GetFormType(Hand((3, d), (7, c), (10, h), (5, s), (6, d))));
            Assert.Equal(ECardFormType.Cattle9, HundredCattleHelp.GetFormType(Hand((2, d), (8, c), (13, h), (4, s), (5, d))));
            Assert.Equal(ECardFormType.Cattle7, HundredCattleHelp.GetFormType(Hand((2, d), (8, c), (12, h), (3, s), (4, d))));
            Assert.Equal(ECardFormType.BULLBULL, HundredCattleHelp.GetFormType(Hand((2, d), (8, c), (11, h), (3, s), (7, d))));
            // The SilverBull and GoldBull hands are made only of tens and faces, and the GoldBull
            // hand has no ten.
            Assert.Equal(ECardFormType.SilverBull, HundredCattleHelp.GetFormType(Hand((10, d), (11, c), (12, h), (13, s), (11, d))));
            Assert.Equal(ECardFormType.GoldBull, HundredCattleHelp.GetFormType(Hand((12, d), (11, c), (12, h), (13, s), (11, d))));
            Assert.Equal(ECardFormType.SequenceCard, HundredCattleHelp.GetFormType(Hand((5, d), (6, c), (7, h), (8, s), (9, d))));
            Assert.Equal(ECardFormType.GoldFlower, HundredCattleHelp.GetFormType(Hand((1, h), (3, h), (7, h), (9, h), (12, h))));
            Assert.Equal(ECardFormType.Gourd, HundredCattleHelp.GetFormType(Hand((7, d), (7, c), (7, h), (9, s), (9, d))));
            Assert.Equal(ECardFormType.SequenceFlower, HundredCattleHelp.GetFormType(Hand((9, s), (10, s), (11, s), (12, s), (13, s))));
            // The FiveSmall ranks add up to 4+4+3+2+1 = 14, and the FiveLittle ranks to 1+1+2+2+4
            // = 10.
            Assert.Equal(ECardFormType.FiveSmall, HundredCattleHelp.GetFormType(Hand((4, d), (4, c), (3, h), (2, s), (1, d))));
            Assert.Equal(ECardFormType.FiveLittle, HundredCattleHelp.GetFormType(Hand((1, d), (1, c), (2, h), (2, s), (4, d))));
            Assert.Equal(ECardFormType.Bomb, HundredCattleHelp.GetFormType(Hand((8, d), (8, c), (8, h), (8, s), (2, d))));
        }

        [Fact]
        public void StrongerFormWinsAndEqualFormsGoByTheHighestCard()
        {
            const int d = 0, c = 1, h = 2, s = 3;
            // For niu5, 3+7+10 = 20 and 2+3 = 5. It loses to the BULLBULL hand whichever side it
            // is passed on.
            var niu5 = Hand((3, d), (7, c), (10, h), (2, s), (3, c));
            var niuniu = Hand((2, d), (8, c), (11, h), (3, s), (7, d));
            Assert.Equal(ECompareResult.Lose, HundredCattleHelp.CommonCompareCard(niu5, niuniu));
            Assert.Equal(ECompareResult.Win, HundredCattleHelp.CommonCompareCard(niuniu, niu5));

            // both niu 5: the king of spades beats the king of hearts
            var kingOfSpades = Hand((13, s), (4, d), (6, c), (2, h), (3, s));
            // Both hands are Cattle5 with a king as the highest card; in this tie, suit 3 beats
            // suit 2.
            var kingOfHearts = Hand((13, h), (4, c), (6, d), (1, h), (4, s));
            Assert.Equal(ECardFormType.Cattle5, HundredCattleHelp.GetFormType(kingOfHearts));
            Assert.Equal(ECompareResult.Win, HundredCattleHelp.CommonCompareCard(kingOfSpades, kingOfHearts));
            Assert.Equal(ECompareResult.Lose, HundredCattleHelp.CommonCompareCard(kingOfHearts, kingOfSpades));

            // bombs go by the rank of the four
            var bombOfTwos = Hand((2, d), (2, c), (2, h), (2, s), (13, d));
            // Four 3s beat four 2s even though the 2s sit beside a king, so rank 2 counts below
            // rank 3 here.
            var bombOfThrees = Hand((3, d), (3, c), (3, h), (3, s), (1, d));
            Assert.Equal(ECompareResult.Lose, HundredCattleHelp.CommonCompareCard(bombOfTwos, bombOfThrees));

            // the room pays an area at the multiple of the winner's form: the banker's niuniu takes 3, an area's bomb gets 5
            var room = new HundredCattleRoom(null);
            var banker = new stCardInfo { handcards = niuniu, formType = ECardFormType.BULLBULL };
            Assert.Equal(ECompareResult.Win, room.WriteSelectOne(banker, new stCardInfo { handcards = niu5, formType = ECardFormType.Cattle5 }, EDiceResultType.DiceSelectTian));
            Assert.Equal(ECompareResult.Lose, room.WriteSelectOne(banker, new stCardInfo { handcards = bombOfThrees, formType = ECardFormType.Bomb }, EDiceResultType.DiceSelectDi));
            Assert.Equal(-3, room.roundInfo.diceSettleInfo.poolsWinOrLose[EDiceResultType.DiceSelectTian]);
            Assert.Equal(5, room.roundInfo.diceSettleInfo.poolsWinOrLose[EDiceResultType.DiceSelectDi]);
        }

        [Fact]
        public void TheDealCanBeSteeredToAForm()
        {
            var buff = new BuffHundredCattle();
            // An empty weight table gives None. A form weighted 0 is not drawn, so Gourd at 10 is
            // chosen over Bomb at 0.
            Assert.Equal(ECardFormType.None, buff.getBufferType(new Dictionary<ECardFormType, uint>()));
            Assert.Equal(ECardFormType.Gourd, buff.getBufferType(new Dictionary<ECardFormType, uint> { { ECardFormType.Bomb, 0 }, { ECardFormType.Gourd, 10 } }));

            foreach (var form in new[] { ECardFormType.BULLBULL, ECardFormType.Cattle3, ECardFormType.CommonCard })
            {
                // For each form, a fresh pool loses exactly the five cards moved into the hand,
                // and the hand has the requested form: 47 cards are left and none is shared with
                // the hand.
                var pool = HundredCattleRoom.RandomCards();
                var hand = new List<uint>();
                buff.RandomBuffCards(form, pool, hand);
                Assert.Equal(form, HundredCattleHelp.GetFormType(hand));
                Assert.Equal(47, pool.Count);
                Assert.Empty(pool.Intersect(hand));
            }
        }
    }
}
