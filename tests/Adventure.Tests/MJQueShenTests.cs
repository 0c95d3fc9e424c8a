/*
 * Checks the que shen mahjong rules in MJQueShenHelp on hands built from card kinds, then plays
 * whole gold match games through the match center, the room grain, a robot and the player grains.
 * Cards turns kind numbers into card ids and Role wraps them as a hand for the rule checks. For
 * the games, Match seats one player against a robot and PlayUntil reads the seat's inbox in order,
 * answering each hand-out request and claim offer the room sends to that seat until a wanted
 * message comes. A Seat keeps its read position between PlayUntil calls, so a later call starts
 * after the messages an earlier one already handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using HelpAsset;
using HelpAsset.MJQueShen;
using Protocols;
using Protocols.Majiang;
using Protocols.MJQueShen;
using Xunit;

namespace Adventure.Tests
{
    public class MJQueShenTests : ClusterTestBase
    {
        public MJQueShenTests(ClusterFixture fixture) : base(fixture) { }

        // ---- the rules (MJQueShenHelp) ----

        /// <summary>Card ids of kinds: wan 1-9, tiao 10-18, tong 19-27; repeated kinds take the next copy.</summary>
        private static HashSet<uint> Cards(params int[] kinds)
        {
            // The first copy of kind k gets id (k - 1) * 4 + 1, and each repeat takes the next
            // free id: 18, 18, 18 gives 69, 70 and 71. A fifth copy of one kind would land on the
            // next kind's first id.
            var res = new HashSet<uint>();
            foreach (var kind in kinds)
            {
                uint id = (uint)(kind - 1) * 4 + 1;
                while (res.Contains(id)) id++;
                res.Add(id);
            }
            return res;
        }

        private static stCheckRoleItem Role(params int[] kinds) => new stCheckRoleItem { handCards = Cards(kinds) };

        /// <summary>
        /// Sums the fans of the hand's shape and of each extra fan type, the total the tests
        /// compare with expected sums.
        /// </summary>
        private static int Fans(HuCardInfo info) => MJQueShenHelp.GetFanNum(info.huCardType) + info.setHuFanTypes.Sum(MJQueShenHelp.GetFanNum);

        [Fact]
        public void HuWithLaidMeldsOrSevenPairsAndReadyOnlyBeforeDeclaring()
        {
            // an eaten 123 tong laid, 456 789 wan, 999 tiao, pair 5 tong: three suits are allowed here
            var role = Role(4, 5, 6, 7, 8, 9, 18, 18, 18, 23, 23);
            // The laid run is built from its own ids (kinds 19 to 21), which are not in the hand.
            role.showCards.Add(new MingCardItem { mingType = EMingCardType.Eat, cardType = EMJCardType.ECARD_TONG_ONE, showCards = Cards(19, 20, 21).ToList() });
            Assert.True(MJQueShenHelp.CanHuCard(role));
            Assert.True(MJQueShenHelp.CanHuCard(Role(1, 1, 3, 3, 5, 5, 7, 7, 10, 10, 19, 19, 27, 27)));
            // The same seven pairs with 27 swapped for 26 leaves two unpaired tong cards, so no
            // hu.
            Assert.False(MJQueShenHelp.CanHuCard(Role(1, 1, 3, 3, 5, 5, 7, 7, 10, 10, 19, 19, 27, 26)));

            // 13 cards waiting on 3 or 6 wan
            var waiting = Role(1, 2, 3, 4, 5, 7, 8, 9, 10, 10, 10, 23, 23);
            Assert.True(MJQueShenHelp.CanHuThisCard(waiting, EMJCardType.ECARD_WAN_SIX));
            Assert.False(MJQueShenHelp.CanHuThisCard(waiting, EMJCardType.ECARD_WAN_SEVEN));

            // with a 14th card, handing out the 9 tong leaves it ready; once declared, no more ready choice
            var drawn = Role(1, 2, 3, 4, 5, 7, 8, 9, 10, 10, 10, 23, 23, 27);
            Assert.True(MJQueShenHelp.HasReadyKou(drawn));
            // Of the candidate cards 3, 6 and 6, the test expects a single way to hand out (the 9
            // tong) with two entries counting 1 and 2 cards; the second 6 is a second copy of the
            // same kind.
            var info = Assert.Single(MJQueShenHelp.GetReadyInfos(drawn, Cards(3, 6, 6).ToList()));
            Assert.Equal(EMJCardType.ECARD_TONG_NINE, MJCardHelp.GetMJType(info.cardid));
            Assert.Equal(new[] { 1, 2 }, info.lstItems.Select(item => item.cardCount));
            drawn.AlreadyBaoTing = true;
            Assert.False(MJQueShenHelp.HasReadyKou(drawn));
        }

        [Fact]
        public void EatTakesARunOfOneSuitAndNothingOnceReady()
        {
            // The hand holds 3, 4, 6 and 7 tiao, 8 and 9 wan and 1 wan.
            var role = Role(12, 13, 15, 16, 8, 9, 1);
            // 5 tiao: 34, 46, 67
            var runs = MJQueShenHelp.GetCanEatCards(role, EMJCardType.ECARD_TIAO_FIVE);
            Assert.Equal(3, runs.Count);
            Assert.All(runs, run => Assert.Equal(2, run.Count));
            Assert.Contains(runs, run => run.Select(MJCardHelp.GetMJType).SequenceEqual(new[] { EMJCardType.ECARD_TIAO_THREE, EMJCardType.ECARD_TIAO_FOUR }));
            // 1 tiao: 8 9 wan are another suit
            Assert.False(MJQueShenHelp.CanEat(role, EMJCardType.ECARD_TIAO_ONE));
            // 7 wan: 89
            Assert.Single(MJQueShenHelp.GetCanEatCards(role, EMJCardType.ECARD_WAN_SEVEN));

            // Id 2 is a second 1 wan, so with id 1 the hand holds a pair for peng.
            role.handCards.Add(2);
            Assert.True(MJQueShenHelp.CanPeng(role, EMJCardType.ECARD_WAN_ONE));
            role.AlreadyBaoTing = true;
            Assert.False(MJQueShenHelp.CanEat(role, EMJCardType.ECARD_TIAO_FIVE));
            Assert.False(MJQueShenHelp.CanPeng(role, EMJCardType.ECARD_WAN_ONE));
        }

        [Fact]
        public void FansAddUpFromTheShapeAndTheWayTheHandWon()
        {
            var room = new stCheckRoomItem();
            var info = new HuCardInfo();

            // 平和 on a discard with no laid meld: 门前清; declared ready: 报听
            var ping = Role(1, 2, 3, 4, 5, 7, 8, 9, 10, 10, 10, 23, 23);
            // Cards(6) is id 21, a 6 wan not in the hand, taken as the discard that wins.
            ping.huCardid = Cards(6).Single();
            ping.outCardCount = 4;
            ping.AlreadyBaoTing = true;
            MJQueShenHelp.GetHuCardInfo(room, ping, info);
            Assert.Equal(EHuCardType.HU_PING, info.huCardType);
            Assert.Equal(new[] { EHuFanType.EHF_MEN_QING, EHuFanType.EHF_BAO_TING }, info.setHuFanTypes);
            // Expected total of five fans for this shape plus its two fan types.
            Assert.Equal(1 + 2 + 2, Fans(info));
            // declared in the first go-round: 天听 instead
            ping.bTianReady = true;
            // The same info object is filled again; the asserts below show the earlier fan set
            // does not carry over into the new result.
            MJQueShenHelp.GetHuCardInfo(room, ping, info);
            Assert.Contains(EHuFanType.EHF_TIAN_TING, info.setHuFanTypes);
            Assert.DoesNotContain(EHuFanType.EHF_BAO_TING, info.setHuFanTypes);

            // 清一色碰碰和 self-drawn after a gang (杠上开花), with a laid peng
            var qingPeng = Role(1, 1, 1, 4, 4, 4, 7, 7, 7, 9, 9);
            qingPeng.showCards.Add(new MingCardItem { mingType = EMingCardType.Peng, cardType = EMJCardType.ECARD_WAN_TWO, showCards = Cards(2, 2, 2).ToList() });
            qingPeng.bSelfTouch = true;
            qingPeng.bGangLaterTouchCard = true;
            qingPeng.outCardCount = 3;
            // The highest id is the second 9 wan (34), already in the hand, as a self-drawn
            // winning card is.
            qingPeng.huCardid = qingPeng.handCards.Max();
            MJQueShenHelp.GetHuCardInfo(room, qingPeng, info);
            Assert.Equal(EHuCardType.HU_QING_PENG_PENG, info.huCardType);
            Assert.Equal(30 + 1 + 8, Fans(info));

            // seven pairs 1 to 7 wan in a row: 连七对; with a gap: 清七对
            var lian = Role(1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7);
            // Cards(7, 7) gives 25 and 26; Max takes 26, a second 7 wan that the hand, holding
            // only 25, does not yet have.
            lian.huCardid = Cards(7, 7).Max();
            lian.outCardCount = 2;
            MJQueShenHelp.GetHuCardInfo(room, lian, info);
            Assert.Equal(EHuCardType.HU_LIAN_QI_DUI, info.huCardType);
            var qingQi = Role(1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 9);
            // Likewise 34, the second 9 wan, pairs the 9 wan the hand holds.
            qingQi.huCardid = Cards(9, 9).Max();
            qingQi.outCardCount = 2;
            MJQueShenHelp.GetHuCardInfo(room, qingQi, info);
            Assert.Equal(EHuCardType.HU_QING_QI_DUI, info.huCardType);

            // the banker winning on its first draw: 天胡
            var tian = Role(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 10, 10, 23, 23);
            tian.bBanker = true;
            tian.bSelfTouch = true;
            tian.huCardid = tian.handCards.First();
            MJQueShenHelp.GetHuCardInfo(room, tian, info);
            Assert.Contains(EHuFanType.EHF_TIAN_HU, info.setHuFanTypes);
        }

        // ---- the jobs, through the match center, the room grain, its roles and the player grains ----

        private const uint MatchId = 901;

        /// <summary>
        /// One human seat's state across PlayUntil calls: its inbox, room, read position in the
        /// inbox, the actions it took, and the last card it handed out.
        /// </summary>
        private class Seat
        {
            public ulong id;
            public Inbox inbox;
            public IMJQueShenRoomGrain room;
            /// <summary>
            /// Index of the next inbox message PlayUntil has not yet looked at.
            /// </summary>
            public int seen;
            /// <summary>
            /// Actions taken ("out", "pass", "hu", "gang", "peng", "eat", "ready"), read by the
            /// tests and shown in the timeout message.
            /// </summary>
            public List<string> done = new List<string>();
            /// <summary>False: the seat passes every offer and hands its cards out in the order of their ids, round and round,
            /// so none stays in its hand for good.</summary>
            public bool claims = true;
            public uint lastOut;
        }

        private async Task<Seat> NewSeat()
        {
            var player = await NewPlayer();
            var seat = new Seat { id = await player.GetAccountId(), inbox = await Listen(player) };
            // Each seat gets 1000 of tusd before it matches; the gold test compares these
            // balances.
            await Client.GetGrain<IPlayerAttributeGrain>(seat.id.ToString()).AddTusd(1000, ETusdChangeType.None);
            return seat;
        }

        /// <summary>One player asks for a match; after the wait a robot takes the other seat.</summary>
        private async Task<(Seat seat, MJQueShenGoldMatchSuccessNtf ntf)> Match()
        {
            var seat = await NewSeat();
            // A fresh player's account is added to the robot home so the match center has a robot
            // to seat.
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(new List<ulong> { await (await NewPlayer()).GetAccountId() });
            await Client.GetGrain<IMJQueShenGoldMatchCenter>(0).HandleMatch(seat.id, MatchId);
            var ntf = await seat.inbox.Wait<MJQueShenGoldMatchSuccessNtf>(seconds: 15);
            seat.room = Client.GetGrain<IMJQueShenRoomGrain>(ntf.roomInfo.roomUuid.ToString());
            // Only the human seat reports load finish here.
            await seat.room.OnClientLoadFinish(seat.id);
            return (seat, ntf);
        }

        /// <summary>Plays the seat (declares ready, takes hu, gang, peng and eat) until a message of type T matches.</summary>
        private async Task<T> PlayUntil<T>(Seat seat, Func<T, bool> match, int seconds) where T : ProtoBody
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < deadline)
            {
                // A snapshot of the messages so far; new ones are picked up on the next pass,
                // after the 100 ms delay.
                var messages = seat.inbox.Messages.ToArray();
                for (; seat.seen < messages.Length; seat.seen++)
                {
                    var body = messages[seat.seen].protoBody;
                    // seen is bumped by hand because returning skips the loop's own increment;
                    // without it the next call would see this message again.
                    if (body is T found && match(found)) { seat.seen++; return found; }
                    // A request is answered only when it names this seat and the room still has
                    // the seat in its handing-out state, so requests already answered are skipped.
                    if (body is MJQueShenNeedHandCardNtf needHand && needHand.cardRoleId == seat.id && await seat.room.RoleIsHandingOutState(seat.id))
                    {
                        var me = (await seat.room.GetRoomInfo()).mapRoles[seat.id];
                        // Hands out the card just drawn if it is still held, otherwise the highest
                        // id.
                        var card = me.handCards.Contains(me.lastNewCardId) ? me.lastNewCardId : me.handCards.Max();
                        // false sorts before true, so ids above lastOut come first, then
                        // ascending: with a hand of 3, 10, 40 and lastOut 10 it hands out 40; with
                        // lastOut 40 all ids are at or below, so it wraps to 3.
                        if (!seat.claims) card = seat.lastOut = me.handCards.OrderBy(c => c <= seat.lastOut).ThenBy(c => c).First();
                        await seat.room.OnClientHandOutCard(seat.id, card);
                        Assert.False(await seat.room.RoleHasHandCard(seat.id, card));
                        seat.done.Add("out");
                    }
                    // Offers are taken in the order hu, gang, peng, eat, ready, else pass, and
                    // only while the room still has the seat in its claim state.
                    if (body is MJQueShenPengHuCardNtf offer && offer.roleId == seat.id && await seat.room.RoleIsPengGangHuEatReadyState(seat.id))
                    {
                        var ready = offer.readyInfo;
                        if (!seat.claims) { await seat.room.OnClientPass(seat.id); seat.done.Add("pass"); }
                        else if (ready.bHuPai) { await seat.room.OnClientHuCard(seat.id); seat.done.Add("hu"); }
                        else if (ready.bGang) { await seat.room.OnClientGangCard(seat.id, ready.setGangCards[0].gangType, ready.setGangCards[0].cardType); seat.done.Add("gang"); }
                        else if (ready.bPeng)
                        {
                            var kind = MJCardHelp.GetMJType(ready.cardid);
                            Assert.True(await seat.room.RoleCanPeng(seat.id, kind));
                            // The cards to lay for the peng are asked from the room rather than
                            // picked from the hand here.
                            await seat.room.OnClientPengCard(seat.id, ready.cardRoleId, await seat.room.RoleGetPengCards(seat.id, kind));
                            seat.done.Add("peng");
                        }
                        else if (ready.bEat) { await seat.room.OnClientEatCard(seat.id, ready.cardRoleId, ready.lstEatCards[0].lstCard); seat.done.Add("eat"); }
                        else if (ready.bReadyCard)
                        {
                            Assert.True(await seat.room.RoleIsHandingOutState(seat.id));
                            await seat.room.OnClientReadyCard(seat.id, ready.lstReadyCards[0].cardid);
                            Assert.True(await seat.room.RoleIsAlreadyBaoTing(seat.id));
                            seat.done.Add("ready");
                        }
                        else { await seat.room.OnClientPass(seat.id); seat.done.Add("pass"); }
                    }
                }
                await Task.Delay(100);
            }
            // The timeout message lists what the seat did, to show how far the game got.
            throw new TimeoutException($"no {typeof(T).Name} arrived; the seat did: {string.Join(",", seat.done)}");
        }

        [Fact]
        public async Task GoldMatchSeatsThePlayerWithARobotAfterTheWait()
        {
            var (seat, ntf) = await Match();
            Assert.Equal(2, ntf.mapRoleInfos.Count);
            Assert.True(ntf.roomInfo.config.bGoldMatch);
            Assert.Equal(MatchId, ntf.roomInfo.config.matchid);
            var robot = ntf.mapRoleInfos.Keys.Single(key => key != seat.id);
            Assert.True(await Client.GetGrain<IRobotHomeGrain>(0).Contains(robot));
            // The two seats sit West and East; both lists are sorted so seat order does not
            // matter.
            Assert.Equal(new[] { EMajongDirection.West, EMajongDirection.East }.OrderBy(d => d), ntf.roomInfo.mapRoles.Values.Select(role => role.direction).OrderBy(d => d));
        }

        [Fact]
        public async Task SeatsDrawAndHandOutInTurnTakeClaimsAndTheRobotPlaysThroughTheAI()
        {
            var (seat, ntf) = await Match();
            var robot = ntf.mapRoleInfos.Keys.Single(key => key != seat.id);
            var start = await seat.inbox.Wait<MJQueShenRoundStartNtf>();
            // 14 cards for one seat and 13 for the other.
            Assert.Equal(14 + 13, start.roomInfo.mapRoles.Values.Sum(role => role.handCards.Count));
            // With only the 27 dealt cards gone, the count starts from 108.
            Assert.Equal(108 - 27, start.roomInfo.remainCardCount);

            // hand out, take what is offered (eat, peng, gang), until the robot handed out twice and a claim was taken
            int robotOut = 0;
            await PlayUntil<ProtoBody>(seat, body =>
            {
                if (body is MJQueShenHandOutCardNtf handOut && handOut.cardRoleId == robot) robotOut++;
                // Counts the robot's hand-outs as messages pass and stops once there are two of
                // them, the seat has handed out, and it took at least one claim.
                return robotOut >= 2 && seat.done.Contains("out") && seat.done.Intersect(new[] { "eat", "peng", "gang", "hu" }).Any();
            }, 90);
            var me = (await seat.room.GetRoomInfo()).mapRoles[seat.id];
            // Only eat, peng and gang lay cards; a hu alone does not fill showCards.
            if (seat.done.Contains("eat") || seat.done.Contains("peng") || seat.done.Contains("gang"))
            {
                Assert.NotEmpty(me.showCards);
            }
        }

        [Fact]
        public async Task TheRobotWinsByTheFansAndTheSettlementMovesGold()
        {
            // the robot draws good cards and, once ready, its winning card (the GM's robot settings); the player passes every
            // offer, so the robot is the one that wins. Whether it declares ready (报听) first hangs on the cards it sees.
            var global = Client.GetGrain<IGlobalThingsGrain>(0);
            // The robot settings are on the shared global grain, so the finally block sets them
            // back to 0 for the other tests on the cluster.
            await global.SetQueShenRobotPercent(100, 100);
            try
            {
                var (seat, ntf) = await Match();
                // The player never claims, so every offer and win is left to the robot.
                seat.claims = false;
                var ids = ntf.mapRoleInfos.Keys.ToList();
                // Task.WhenAll keeps the order of ids, so balances are found later by ids.IndexOf.
                var goldBefore = await Task.WhenAll(ids.Select(id => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd()));
                var robot = ids.Single(id => id != seat.id);

                // Up to 240 seconds for the robot's hu, the seat handing out in the meantime.
                var hu = await PlayUntil<MJQueShenHuCardNtf>(seat, _ => true, 240);
                Assert.Equal(robot, hu.huRoleId);
                var settle = await PlayUntil<MJQueShenRoundSettleNtf>(seat, _ => true, 10);
                var winner = settle.settleInfo.roundSettleInfo.lstSettleRoles.Single(role => role.roleid == robot);
                // Last settle item of the robot that carries a hu card info.
                var huItem = settle.settleInfo.roundSettleInfo.lstSettleItems.Last(item => item.roleid == robot && item.huCardInfo != null);
                Assert.True(winner.totalFan > 0);
                Assert.Equal(0, winner.totalFan % Fans(huItem.huCardInfo));   // the fans, doubled for each win let pass
                Assert.True(winner.score > 0);
                // Scores sum to zero, compared to 6 decimal places.
                Assert.Equal(0, settle.settleInfo.roundSettleInfo.lstSettleRoles.Sum(role => role.score), 6);
                // a ready declared was told to the player and counts among the fans
                if (seat.inbox.All<MJQueShenReadyCardNtf>().Any(ready => ready.readyRoleId == robot))
                {
                    Assert.Contains(huItem.huCardInfo.setHuFanTypes, fan => fan == EHuFanType.EHF_BAO_TING || fan == EHuFanType.EHF_TIAN_TING);
                }

                // the loser paid the winner: no gold made or lost
                await Eventually(async () =>
                {
                    var goldNow = await Task.WhenAll(ids.Select(id => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd()));
                    // The total gold stays the same within 1e-6, and the robot's balance has
                    // grown.
                    return Math.Abs(goldNow.Sum() - goldBefore.Sum()) < 1e-6 && goldNow[ids.IndexOf(robot)] > goldBefore[ids.IndexOf(robot)];
                });
            }
            finally
            {
                await global.SetQueShenRobotPercent(0, 0);
            }
        }

        [Fact]
        public async Task ADismissAskedAndAgreedIsToldToTheOtherSeatAndRecorded()
        {
            var first = await NewSeat();
            var second = await NewSeat();
            var center = Client.GetGrain<IMJQueShenGoldMatchCenter>(0);
            // Both seats are human here, so no robot is added.
            await center.HandleMatch(first.id, MatchId);
            await center.HandleMatch(second.id, MatchId);
            var ntf = await second.inbox.Wait<MJQueShenGoldMatchSuccessNtf>(seconds: 15);
            Assert.Equal(new[] { first.id, second.id }.OrderBy(id => id), ntf.mapRoleInfos.Keys.OrderBy(id => id));
            var room = Client.GetGrain<IMJQueShenRoomGrain>(ntf.roomInfo.roomUuid.ToString());

            await room.OnClientDismiss(first.id);
            var asked = await second.inbox.Wait<MJQueShenDismissGameNtf>();
            Assert.Equal(first.id, asked.roleid);
            // A range rather than one value allows for the seconds that pass before the notice is
            // read.
            Assert.InRange(asked.remainSecond, 170, 180);
            await room.OnClientDismissAgree(second.id, true);
            var agreed = await first.inbox.Wait<MJQueShenDismissAgreeNtf>();
            Assert.True(agreed.bAgree);
            Assert.Equal(second.id, agreed.roleid);
            var dismiss = (await room.GetRoomInfo()).dismissInfo;
            Assert.True(dismiss.bStart);
            Assert.Equal(first.id, dismiss.firstRoleId);
            Assert.Equal(new[] { first.id, second.id }.OrderBy(id => id), dismiss.setAgreeRoles.OrderBy(id => id));
            // Once the dismissal has started, the room no longer reports a state that takes a new
            // dismiss.
            Assert.False(await room.IsInCanDismissState());
        }
    }
}
