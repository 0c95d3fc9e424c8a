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
    }
}
