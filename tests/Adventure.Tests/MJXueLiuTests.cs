using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using HelpAsset.MJXueLiu;
using Protocols;
using Protocols.Majiang;
using Protocols.MJXueLiu;
using Xunit;

namespace Adventure.Tests
{
    public class MJXueLiuTests : ClusterTestBase
    {
        public MJXueLiuTests(ClusterFixture fixture) : base(fixture) { }

        // ---- the rules (MJXueLiuHelp) ----

        /// <summary>Card ids of kinds: wan 1-9, tiao 10-18, tong 19-27; repeated kinds take the next copy.</summary>
        private static HashSet<uint> Cards(params int[] kinds)
        {
            var res = new HashSet<uint>();
            foreach (var kind in kinds)
            {
                uint id = (uint)(kind - 1) * 4 + 1;
                while (res.Contains(id)) id++;
                res.Add(id);
            }
            return res;
        }

        private static stCheckRoleItem Role(EMahjongCard que, params int[] kinds) =>
            new stCheckRoleItem { handCards = Cards(kinds), queCardType = que };

        [Fact]
        public void HuNeedsMeldsAndPairOrSevenPairsAndTheVoidSuitGone()
        {
            // 123 456 789 wan, 111 tiao, pair 55 tiao
            var role = Role(EMahjongCard.Tong, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 10, 10, 14, 14);
            Assert.True(MJXueLiuHelp.CanHuCard(role));
            // the void suit declared is the one held: no win
            Assert.False(MJXueLiuHelp.CanHuCard(Role(EMahjongCard.Tiao, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 10, 10, 14, 14)));
            // three suits: no win even without a declared void
            Assert.False(MJXueLiuHelp.CanHuCard(Role(EMahjongCard.Undefined, 1, 2, 3, 4, 5, 6, 19, 20, 21, 10, 10, 10, 14, 14)));
            // seven pairs
            Assert.True(MJXueLiuHelp.CanHuCard(Role(EMahjongCard.Tong, 1, 1, 3, 3, 5, 5, 7, 7, 9, 9, 11, 11, 13, 13)));
            // a run does not wrap from one suit into the next: 8 9 wan + 1 tiao
            Assert.False(MJXueLiuHelp.CanHuCard(Role(EMahjongCard.Tong, 8, 9, 10, 1, 2, 3, 4, 5, 6, 11, 11, 11, 14, 14)));

            // 123 45 789 wan: waiting on 3 or 6 wan from another seat's discard
            var waiting = Role(EMahjongCard.Tong, 1, 2, 3, 4, 5, 7, 8, 9, 10, 10, 10, 14, 14);
            Assert.True(MJXueLiuHelp.CanHuThisCard(waiting, EMJCardType.ECARD_WAN_THREE));
            Assert.True(MJXueLiuHelp.CanHuThisCard(waiting, EMJCardType.ECARD_WAN_SIX));
            Assert.False(MJXueLiuHelp.CanHuThisCard(waiting, EMJCardType.ECARD_WAN_NINE));
            Assert.Equal(new[] { EMJCardType.ECARD_WAN_THREE, EMJCardType.ECARD_WAN_SIX }, MJXueLiuHelp.GetReadyCardTypes(waiting).OrderBy(k => k));
        }

        [Fact]
        public void ReadyChoicesCountTheUnseenCardsAndSkipAKindHeldFourTimes()
        {
            // 14 cards: handing out the 9 tong (the void suit) leaves the hand waiting on 3 or 6 wan
            var role = Role(EMahjongCard.Tong, 1, 2, 3, 4, 5, 7, 8, 9, 10, 10, 10, 14, 14, 27);
            Assert.True(MJXueLiuHelp.HasReadyKou(role));
            var notSee = Cards(3, 3, 6);
            var infos = MJXueLiuHelp.GetReadyInfos(role, new stCheckRoomItem(), notSee.ToList());
            var info = Assert.Single(infos);
            Assert.Equal(EMJCardType.ECARD_TONG_NINE, HelpAsset.MJCardHelp.GetMJType(info.cardid));
            Assert.Equal(new[] { (EMJCardType.ECARD_WAN_THREE, 2), (EMJCardType.ECARD_WAN_SIX, 1) },
                info.lstItems.Select(item => (item.cardType, item.cardCount)));
            Assert.False(MJXueLiuHelp.HasReadyKou(Role(EMahjongCard.Tong, 1, 3, 5, 7, 9, 11, 13, 15, 17, 10, 12, 14, 16, 18)));

            // 1111 2 3 wan...: a wait on a kind the hand holds all four of cannot come
            var four = Role(EMahjongCard.Tong, 1, 1, 1, 1, 2, 3, 4, 5, 6, 7, 8, 9, 9);
            Assert.DoesNotContain(EMJCardType.ECARD_WAN_ONE, MJXueLiuHelp.GetReadyCardTypes(four));

            // 天听: the banker before its first card out, the others before the banker's second
            Assert.True(MJXueLiuHelp.IsTianReadyCard(0, 0, true));
            Assert.False(MJXueLiuHelp.IsTianReadyCard(0, 1, true));
            Assert.True(MJXueLiuHelp.IsTianReadyCard(0, 1, false));
            Assert.False(MJXueLiuHelp.IsTianReadyCard(1, 0, false));
        }

        [Fact]
        public void HuShapeFansGenAndScoreUpToTheCap()
        {
            var room = new stCheckRoomItem();
            // ping hu on another's discard: 1 time the bottom score
            var ping = Role(EMahjongCard.Tong, 1, 2, 3, 4, 5, 7, 8, 9, 10, 10, 10, 14, 14);
            ping.huCardid = Cards(6).Single();
            ping.outCardCount = 3;
            var info = new HuCardInfo();
            MJXueLiuHelp.GetHuCardInfo(room, ping, info, false);
            Assert.Equal(EHuCardType.HU_PING, info.huCardType);
            Assert.Empty(info.setHuFanTypes);
            Assert.Equal(1, MJXueLiuHelp.GetHuScore(info));
            // the same seat's waits show the fans it would win now (no 地胡 once it has played cards)
            Assert.Equal(new[] { 0, 0 }, MJXueLiuHelp.GetReadyItemsByTingKou(ping, room, MJXueLiuHelp.GetReadyCardTypes(ping).ToList()).Select(item => item.fanCount));

            // self-drawn (自摸 +1) after a gang (杠上花 +1): 4 times
            ping.bSelfTouch = true;
            ping.bGangLaterTouchCard = true;
            MJXueLiuHelp.GetHuCardInfo(room, ping, info, false);
            Assert.Equal(new[] { EHuFanType.EBT_SELF_TOUCH, EHuFanType.EBT_GANG_UP_FLOWER }, info.setHuFanTypes);
            Assert.Equal(4, MJXueLiuHelp.GetHuScore(info));

            // 对对胡 with a laid peng
            var dui = Role(EMahjongCard.Tong, 2, 2, 2, 5, 5, 5, 8, 8, 8, 11);
            dui.showCards.Add(new MingCardItem { mingType = EMingCardType.Peng, cardType = EMJCardType.ECARD_TIAO_THREE, showCards = Cards(12, 12, 12).ToList() });
            dui.huCardid = Cards(11, 11).Max();
            dui.outCardCount = 2;
            MJXueLiuHelp.GetHuCardInfo(room, dui, info, false);
            Assert.Equal(EHuCardType.HU_DUI_DUI, info.huCardType);
            Assert.Equal(0, info.genCount);
            Assert.Equal(2, MJXueLiuHelp.GetHuScore(info));

            // 龙七对 in one suit (清龙七对, 5 fans) is capped at 4 fans: 16 times
            var qingLong = Role(EMahjongCard.Tong, 1, 1, 1, 1, 3, 3, 5, 5, 7, 7, 9, 9, 2);
            qingLong.huCardid = Cards(2, 2).Max();
            qingLong.outCardCount = 5;
            MJXueLiuHelp.GetHuCardInfo(room, qingLong, info, false);
            Assert.Equal(EHuCardType.HU_QING_LONG_QI_DUI, info.huCardType);
            Assert.Equal(0, info.genCount);
            Assert.Equal(16, MJXueLiuHelp.GetHuScore(info));

            // 七对 with two fours: 龙七对 and one gen left
            var longQi = Role(EMahjongCard.Tong, 1, 1, 1, 1, 12, 12, 12, 12, 5, 5, 7, 7, 9);
            longQi.huCardid = Cards(9, 9).Max();
            longQi.outCardCount = 5;
            MJXueLiuHelp.GetHuCardInfo(room, longQi, info, false);
            Assert.Equal(EHuCardType.HU_LONG_QI_DUI, info.huCardType);
            Assert.Equal(1, info.genCount);
            Assert.Equal(16, MJXueLiuHelp.GetHuScore(info));

            // the banker winning on its first draw: 天胡
            var tian = Role(EMahjongCard.Tong, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 10, 10, 14, 14);
            tian.bBanker = true;
            tian.bSelfTouch = true;
            tian.huCardid = tian.handCards.First();
            MJXueLiuHelp.GetHuCardInfo(room, tian, info, false);
            Assert.Contains(EHuFanType.EBT_TIAN_HU, info.setHuFanTypes);
        }

        [Fact]
        public void PengGangAndNoEatingWithTheHandFixedAfterAWin()
        {
            var role = Role(EMahjongCard.Tong, 1, 1, 5, 5, 5, 9, 9, 9, 9, 10, 11, 12, 13);
            Assert.True(MJXueLiuHelp.CanPeng(role, EMJCardType.ECARD_WAN_ONE));
            Assert.False(MJXueLiuHelp.CanPeng(role, EMJCardType.ECARD_WAN_TWO));
            Assert.True(MJXueLiuHelp.CanMingGang(role, EMJCardType.ECARD_WAN_FIVE));
            Assert.False(MJXueLiuHelp.CanMingGang(role, EMJCardType.ECARD_WAN_ONE));
            Assert.Equal(new[] { EMJCardType.ECARD_WAN_NINE }, MJXueLiuHelp.GetCanAnGangTypes(role));
            Assert.False(MJXueLiuHelp.CanEat(role, EMJCardType.ECARD_TIAO_FOUR));

            // a peng of 5 tiao and its fourth card in the hand: bu gang
            role.showCards.Add(new MingCardItem { mingType = EMingCardType.Peng, cardType = EMJCardType.ECARD_TIAO_FIVE, showCards = new List<uint> { 53, 54, 55 } });
            role.handCards.Add(56);
            Assert.Equal(new[] { EMJCardType.ECARD_TIAO_FIVE }, MJXueLiuHelp.GetBuGangTypes(role));

            // after a win (111 23 wan, 555 789 33 tiao waits on 1 4 wan and 3 tiao): no peng; a gang only when the
            // waits stay the same; a bu gang only with the card just drawn
            var won = Role(EMahjongCard.Tong, 1, 1, 1, 2, 3, 14, 14, 14, 16, 17, 18, 12, 12);
            won.bHasHu = true;
            Assert.Equal(new[] { EMJCardType.ECARD_WAN_ONE, EMJCardType.ECARD_WAN_FOUR, EMJCardType.ECARD_TIAO_THREE }, MJXueLiuHelp.GetReadyCardTypes(won).OrderBy(k => k));
            Assert.False(MJXueLiuHelp.CanPeng(won, EMJCardType.ECARD_TIAO_THREE));
            Assert.False(MJXueLiuHelp.CanMingGang(won, EMJCardType.ECARD_WAN_ONE));    // would lose the 3 tiao wait
            Assert.True(MJXueLiuHelp.CanMingGang(won, EMJCardType.ECARD_TIAO_FIVE));
            won.showCards.Add(new MingCardItem { mingType = EMingCardType.Peng, cardType = EMJCardType.ECARD_WAN_SEVEN, showCards = new List<uint> { 25, 26, 27 } });
            won.handCards.Add(28);
            won.huCardid = 28;
            Assert.Equal(new[] { EMJCardType.ECARD_WAN_SEVEN }, MJXueLiuHelp.GetBuGangTypes(won));
            won.huCardid = won.handCards.First(id => id != 28);
            Assert.Empty(MJXueLiuHelp.GetBuGangTypes(won));
        }

        // ---- the jobs, through the match center, the room grain, its roles and the player grains ----

        private const uint MatchId = 140101;

        /// <summary>A player in a XueLiu room: what its client was sent, read once each.</summary>
        private class Seat
        {
            public ulong id;
            public Inbox inbox;
            public IMJXueLiuRoomGrain room;
            public int seen;
            public List<string> done = new List<string>();
        }

        /// <summary>One player with gold asks for a match; after the wait three robots fill the room.</summary>
        private async Task<(Seat seat, MJXueLiuGoldMatchSuccessNtf ntf, List<ulong> robots)> Match()
        {
            var player = await NewPlayer();
            var seat = new Seat { id = await player.GetAccountId(), inbox = await Listen(player) };
            await Client.GetGrain<IPlayerAttributeGrain>(seat.id.ToString()).AddTusd(1000, ETusdChangeType.None);
            var robots = new List<ulong>();
            for (int i = 0; i < 3; i++) robots.Add(await (await NewPlayer()).GetAccountId());
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(robots);

            await Client.GetGrain<IMJXueLiuGoldMatchCenter>(0).HandleMatch(seat.id, MatchId);
            var ntf = await seat.inbox.Wait<MJXueLiuGoldMatchSuccessNtf>(seconds: 15);
            seat.room = Client.GetGrain<IMJXueLiuRoomGrain>(ntf.roomInfo.roomUuid.ToString());
            return (seat, ntf, robots);
        }

        /// <summary>Loads, gives the three recommended cards and picks the recommended void suit; every seat exchanges three cards
        /// and then picks its void suit.</summary>
        private async Task<MJXueLiuDingQueCompletedNtf> ExchangeAndDingQue(Seat seat)
        {
            await seat.room.OnClientLoadFinish(seat.id);
            var need = await seat.inbox.Wait<MJXueLiuNeedExchangeCardsNtf>(seconds: 15);
            Assert.True(await seat.room.RoleIsExchangeCardState(seat.id));
            await seat.room.OnClientExchangeCard(seat.id, need.recommendCardList);
            var exchanged = await seat.inbox.Wait<MJXueLiuExchangeCardsCompletedNtf>(seconds: 10);
            Assert.Equal(need.recommendCardList, exchanged.outExchangeCards[seat.id]);
            Assert.Equal(4, exchanged.getExchangeCards.Count);
            Assert.All(exchanged.getExchangeCards.Values, cards => Assert.Equal(3, cards.Count));
            Assert.DoesNotContain(need.recommendCardList, card => exchanged.newHandCard[seat.id].Contains(card));

            var dingQue = await seat.inbox.Wait<MJXueLiuNeedDingQueNtf>(seconds: 10);
            Assert.True(await seat.room.RoleIsDingQueState(seat.id));
            await seat.room.OnClientDingQue(seat.id, dingQue.queType);
            var completed = await seat.inbox.Wait<MJXueLiuDingQueCompletedNtf>(seconds: 10);
            Assert.Equal(dingQue.queType, completed.playerQueTypeDic[seat.id]);
            Assert.Equal(4, completed.playerQueTypeDic.Count);
            Assert.All(completed.playerQueTypeDic.Values, que => Assert.NotEqual(EMahjongCard.Undefined, que));
            return completed;
        }

        /// <summary>Plays the seat (hands out its void suit first, takes hu, gang and peng) until a message of type T matches.</summary>
        private async Task<T> PlayUntil<T>(Seat seat, Func<T, bool> match, int seconds) where T : ProtoBody
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < deadline)
            {
                var messages = seat.inbox.Messages.ToArray();
                for (; seat.seen < messages.Length; seat.seen++)
                {
                    var body = messages[seat.seen].protoBody;
                    if (body is T found && match(found)) { seat.seen++; return found; }
                    if (seat.done.Contains("hu")) continue;     // a seat that has won is played by the room's timers
                    if (body is MJXueLiuNeedHandCardNtf needHand && needHand.cardRoleId == seat.id && await seat.room.RoleIsHandingOutState(seat.id))
                    {
                        var me = (await seat.room.GetRoomInfo()).mapRoles[seat.id];
                        var card = me.handCards.OrderByDescending(c => HelpAsset.MJCardHelp.GetEMahjongCard(HelpAsset.MJCardHelp.GetMJType(c)) == me.queCardType).First();
                        await seat.room.OnClientHandOutCard(seat.id, card);
                        Assert.False(await seat.room.RoleHasHandCard(seat.id, card));
                        seat.done.Add("out");
                    }
                    if (body is MJXueLiuPengHuCardNtf offer && offer.roleId == seat.id && await seat.room.RoleIsPengGangHuEatReadyState(seat.id))
                    {
                        var ready = offer.readyInfo;
                        if (ready.bHuPai) { await seat.room.OnClientHuCard(seat.id); seat.done.Add("hu"); }
                        else if (ready.bGang) { await seat.room.OnClientGangCard(seat.id, ready.setGangCards[0].gangType, ready.setGangCards[0].cardType); seat.done.Add("gang"); }
                        else if (ready.bPeng)
                        {
                            var kind = HelpAsset.MJCardHelp.GetMJType(ready.cardid);
                            Assert.True(await seat.room.RoleCanPeng(seat.id, kind));
                            await seat.room.OnClientPengCard(seat.id, ready.cardRoleId, await seat.room.RoleGetPengCards(seat.id, kind));
                            seat.done.Add("peng");
                        }
                        else { await seat.room.OnClientPass(seat.id); seat.done.Add("pass"); }
                    }
                }
                await Task.Delay(100);
            }
            throw new TimeoutException($"no {typeof(T).Name} arrived");
        }

        [Fact]
        public async Task GoldMatchSeatsThePlayerWithRobotsAfterTheWait()
        {
            var (seat, ntf, robots) = await Match();
            Assert.Equal(4, ntf.mapRoleInfos.Count);
            Assert.Contains(seat.id, ntf.mapRoleInfos.Keys);
            Assert.Equal(MatchId, ntf.roomInfo.config.matchid);
            Assert.True(ntf.roomInfo.config.bGoldMatch);
            Assert.Equal(4, ntf.roomInfo.mapRoles.Values.Select(role => role.direction).Distinct().Count());
            var home = Client.GetGrain<IRobotHomeGrain>(0);
            foreach (var other in ntf.mapRoleInfos.Keys.Where(key => key != seat.id))
            {
                Assert.True(await home.Contains(other));
            }
        }

        [Fact]
        public async Task SeatsPlayInTurnThroughTheAIAndAHuIsScoredMovesGoldAndPlayGoesOn()
        {
            // the robots draw good cards and, once ready, their winning card (the GM's robot settings)
            var global = Client.GetGrain<IGlobalThingsGrain>(0);
            await global.SetXueLiuRobotPercent(100, 100);
            try
            {
                var (seat, ntf, _) = await Match();
                var ids = ntf.mapRoleInfos.Keys.ToList();
                var robots = ids.Where(id => id != seat.id).ToList();
                var goldBefore = await Task.WhenAll(ids.Select(id => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd()));
                await ExchangeAndDingQue(seat);

                var hu = await PlayUntil<MJXueLiuHuCardNtf>(seat, _ => true, 300);
                var change = await PlayUntil<MJXueLiuPlayerScoreChangeNtf>(seat, c => c.playerSocreChangeDic.Values.Any(item => item.changeType == EPlayerScoreChangeType.PSC_HU), 10);
                var huRole = hu.huRoleId[0];
                var item = change.playerSocreChangeDic[huRole];
                var huInfo = new HuCardInfo { huCardType = item.huType, setHuFanTypes = item.fanTypeList, genCount = item.genCount };
                Assert.Equal(MJXueLiuHelp.GetHuScore(huInfo), item.scale);
                Assert.True(item.changeScore > 0);
                Assert.Equal(0, change.playerSocreChangeDic.Values.Sum(one => one.changeScore), 6);
                Assert.True(await seat.room.RoleIsAlreadyHu(huRole));
                var bodies = seat.inbox.Messages.Select(msg => msg.protoBody).ToList(); // the hu is scored before the next card is drawn
                var drawAt = bodies.FindIndex(bodies.IndexOf(hu), body => body is MJXueLiuGetNewCardNtf);
                Assert.True(drawAt < 0 || drawAt > bodies.IndexOf(change));

                // each seat's gold moved by the score changes it was told of (the gangs' too), so none was made or lost
                await Eventually(async () =>
                {
                    var goldNow = await Task.WhenAll(ids.Select(id => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd()));
                    var changes = seat.inbox.All<MJXueLiuPlayerScoreChangeNtf>().SelectMany(one => one.playerSocreChangeDic).ToList();
                    return ids.Select((id, i) => goldNow[i] - goldBefore[i] - changes.Where(one => one.Key == id).Sum(one => one.Value.changeScore)).All(diff => Math.Abs(diff) < 1e-6);
                });

                // blood flow: the winner stays and the next card is drawn; the seats draw and hand out in turn, the robots through the AI
                await PlayUntil<MJXueLiuGetNewCardNtf>(seat, _ => true, 15);
                await PlayUntil<ProtoBody>(seat, _ => robots.All(robot => seat.inbox.All<MJXueLiuHandOutCardNtf>().Any(out1 => out1.cardRoleId == robot))
                    && seat.done.Intersect(new[] { "out", "hu" }).Any(), 60);
                Assert.True((await seat.room.GetRoomInfo()).remainCardCount < 108 - 53);
            }
            finally
            {
                await global.SetXueLiuRobotPercent(0, 0);
            }
        }
    }
}
