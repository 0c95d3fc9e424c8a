using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.Majiang;
using Protocols.MJQueShen;
using Utility;

namespace HelpAsset.MJQueShen
{
    /// <summary>
    /// The rules of two-player QueShen mahjong (二人雀神): three suits, eat (吃) from the seat before, peng, gang;
    /// a win is four melds and a pair, or seven pairs; a seat may declare ready (报听), after which its hand is
    /// fixed. A win is paid its fans (番) added up, doubled for each win the seat let pass (过胡翻倍).
    /// </summary>
    public static class MJQueShenHelp
    {
        static readonly Dictionary<EHuCardType, int> huTypeFans = new Dictionary<EHuCardType, int>
        {
            { EHuCardType.HU_PING, 1 },
            { EHuCardType.HU_PENG_PENG, 6 },
            { EHuCardType.HU_QI_DUI, 24 },
            { EHuCardType.HU_QING_YI_SE, 24 },
            { EHuCardType.HU_QING_PENG_PENG, 30 },
            { EHuCardType.HU_QING_QI_DUI, 48 },
            { EHuCardType.HU_LIAN_QI_DUI, 88 },
        };

        static readonly Dictionary<EHuFanType, int> huFanTypeFans = new Dictionary<EHuFanType, int>
        {
            { EHuFanType.EHF_SELF_TOUCH, 1 },
            { EHuFanType.EHF_MEN_QING, 2 },
            { EHuFanType.EHF_BAO_TING, 2 },
            { EHuFanType.EHF_TIAN_TING, 32 },
            { EHuFanType.EHF_GANG_SHANG_HUA, 8 },
            { EHuFanType.EHF_QIANG_GANG, 8 },
            { EHuFanType.EHF_HAI_DI, 8 },
            { EHuFanType.EHF_TIAN_HU, 88 },
            { EHuFanType.EHF_DI_HU, 88 },
            { EHuFanType.EHF_SI_GUI_YI, 2 },
        };

        public static int GetFanNum(EHuCardType huCardType) => huTypeFans.TryGetValue(huCardType, out int fan) ? fan : 0;

        public static int GetFanNum(EHuFanType huFanType) => huFanTypeFans.TryGetValue(huFanType, out int fan) ? fan : 0;

        #region 胡牌

        /// <summary>Whether the hand as it is (a drawn card in it) wins.</summary>
        public static bool CanHuCard(stCheckRoleItem role) => IsHu(role.handCards, role.showCards);

        /// <summary>Whether the hand wins with a card of the kind added (the other seat's discard).</summary>
        public static bool CanHuThisCard(stCheckRoleItem role, EMJCardType cardType) => IsHu(MJCardHelp.WithKind(role.handCards, cardType), role.showCards);

        /// <summary>A win: the hand four melds (less the laid ones) and a pair, or seven pairs.</summary>
        static bool IsHu(IEnumerable<uint> handCards, List<MingCardItem> showCards)
        {
            var lstHand = handCards.ToList();
            if (lstHand.Count + showCards.Count * 3 != 14)
            {
                return false;
            }
            int[] counts = MJCardHelp.CountKinds(lstHand);
            if (showCards.Count == 0 && MJCardHelp.IsSevenPairs(counts))
            {
                return true;
            }
            return MJCardHelp.IsAllMelds(counts, true);
        }

        /// <summary>The kinds that would win the hand (13 cards less the laid melds), kinds it holds all four of left out.</summary>
        public static HashSet<EMJCardType> GetReadyCardTypes(stCheckRoleItem role) => GetReadyKinds(role.handCards, role.showCards);

        static HashSet<EMJCardType> GetReadyKinds(IEnumerable<uint> handCards, List<MingCardItem> showCards)
        {
            var res = new HashSet<EMJCardType>();
            var lstHand = handCards.ToList();
            int[] counts = MJCardHelp.CountKinds(lstHand);
            for (int kind = 1; kind <= MJCardHelp.KindCount; kind++)
            {
                if (counts[kind] >= 4) continue;
                if (IsHu(MJCardHelp.WithKind(lstHand, (EMJCardType)kind), showCards))
                {
                    res.Add((EMJCardType)kind);
                }
            }
            return res;
        }

        /// <summary>Whether the seat, not yet declared ready, can hand out a card of its hand and be ready (报听).</summary>
        public static bool HasReadyKou(stCheckRoleItem role)
        {
            if (role.AlreadyBaoTing)
            {
                return false;
            }
            return MJCardHelp.DistinctKindCards(role.handCards).Any(cardid => GetReadyKinds(role.handCards.Where(card => card != cardid), role.showCards).Count > 0);
        }

        /// <summary>For each card whose handing out leaves the hand ready: the kinds that then win and how many of each the seat cannot see.</summary>
        public static List<ReadyInfo> GetReadyInfos(stCheckRoleItem role, List<uint> lstNotSeeCardids)
        {
            var res = new List<ReadyInfo>();
            foreach (var cardid in MJCardHelp.DistinctKindCards(role.handCards))
            {
                var rest = role.handCards.Where(card => card != cardid).ToList();
                var kinds = GetReadyKinds(rest, role.showCards);
                if (kinds.Count == 0) continue;
                var info = new ReadyInfo();
                info.cardid = cardid;
                foreach (var kind in kinds.OrderBy(k => k))
                {
                    var item = new ReadyItem();
                    item.cardType = kind;
                    item.cardCount = lstNotSeeCardids.Count(card => MJCardHelp.GetMJType(card) == kind);
                    var check = new stCheckRoleItem();
                    check.handCards.AddRange(rest);
                    check.showCards.AddRange(role.showCards);
                    check.AlreadyBaoTing = true;
                    check.huCardid = MJCardHelp.FreeCardOfKind(rest, kind);
                    var huInfo = new HuCardInfo();
                    GetHuCardInfo(new stCheckRoomItem(), check, huInfo);
                    item.fanCount = GetFanNum(huInfo.huCardType) + huInfo.setHuFanTypes.Sum(fanType => GetFanNum(fanType));
                    info.lstItems.Add(item);
                }
                res.Add(info);
            }
            return res;
        }

        /// <summary>Whether the ready is declared in the first go-round (天听): the banker before its first card out, the other before the banker's second.</summary>
        public static bool IsTianReadyCard(int bankerShowCardCount, int bankerOutCardCount, bool bBanker)
        {
            if (bankerShowCardCount > 0)
            {
                return false;
            }
            return bBanker ? bankerOutCardCount == 0 : bankerOutCardCount <= 1;
        }

        /// <summary>The shape and the extra fans of the winning hand with the card role.huCardid; the info is filled anew.</summary>
        public static void GetHuCardInfo(stCheckRoomItem room, stCheckRoleItem role, HuCardInfo huInfo)
        {
            huInfo.huCardType = EHuCardType.HU_NULL;
            huInfo.setHuFanTypes.Clear();
            var lstHand = role.handCards.ToList();
            if (role.huCardid != 0 && !lstHand.Contains(role.huCardid))
            {
                lstHand.Add(role.huCardid);
            }
            int[] counts = MJCardHelp.CountKinds(lstHand);
            bool bQing = MJCardHelp.GetSuits(lstHand.Concat(role.showCards.SelectMany(item => item.showCards))).Count == 1;

            if (role.showCards.Count == 0 && MJCardHelp.IsSevenPairs(counts))
            {
                if (bQing && IsSevenInARow(counts))
                    huInfo.huCardType = EHuCardType.HU_LIAN_QI_DUI;
                else
                    huInfo.huCardType = bQing ? EHuCardType.HU_QING_QI_DUI : EHuCardType.HU_QI_DUI;
            }
            else if (IsPengPeng(counts, role.showCards))
            {
                huInfo.huCardType = bQing ? EHuCardType.HU_QING_PENG_PENG : EHuCardType.HU_PENG_PENG;
            }
            else
            {
                huInfo.huCardType = bQing ? EHuCardType.HU_QING_YI_SE : EHuCardType.HU_PING;
            }

            bool bMenQing = role.showCards.All(item => item.mingType == EMingCardType.AnGang);
            if (role.bSelfTouch) huInfo.setHuFanTypes.Add(EHuFanType.EHF_SELF_TOUCH);
            else if (bMenQing) huInfo.setHuFanTypes.Add(EHuFanType.EHF_MEN_QING);
            if (role.AlreadyBaoTing) huInfo.setHuFanTypes.Add(role.bTianReady ? EHuFanType.EHF_TIAN_TING : EHuFanType.EHF_BAO_TING);
            if (role.bGangLaterTouchCard) huInfo.setHuFanTypes.Add(EHuFanType.EHF_GANG_SHANG_HUA);
            if (role.bRobGangHu) huInfo.setHuFanTypes.Add(EHuFanType.EHF_QIANG_GANG);
            if (role.bSelfTouch && room.config.bGoldMatch && room.poolCardCount == 0) huInfo.setHuFanTypes.Add(EHuFanType.EHF_HAI_DI);
            if (role.showCards.Count == 0 && role.outCardCount == 0)
            {
                // 天胡：庄家起手自摸；地胡：闲家第一次摸牌或庄家第一张牌就胡
                if (role.bBanker && role.bSelfTouch) huInfo.setHuFanTypes.Add(EHuFanType.EHF_TIAN_HU);
                else if (!role.bBanker && role.touchCardCount <= 1) huInfo.setHuFanTypes.Add(EHuFanType.EHF_DI_HU);
            }
            if (huInfo.huCardType != EHuCardType.HU_QI_DUI && huInfo.huCardType != EHuCardType.HU_QING_QI_DUI &&
                huInfo.huCardType != EHuCardType.HU_LIAN_QI_DUI && counts.Any(count => count == 4))
            {
                huInfo.setHuFanTypes.Add(EHuFanType.EHF_SI_GUI_YI);
            }
        }

        static bool IsSevenInARow(int[] counts)
        {
            var kinds = Enumerable.Range(1, MJCardHelp.KindCount).Where(kind => counts[kind] > 0).ToList();
            return kinds.Count == 7 && kinds.Last() - kinds.First() == 6 && kinds.All(kind => counts[kind] == 2);
        }

        /// <summary>碰碰和: no run among the melds, the hand three-alikes and one pair.</summary>
        static bool IsPengPeng(int[] counts, List<MingCardItem> showCards)
        {
            if (showCards.Any(item => item.mingType == EMingCardType.Eat))
            {
                return false;
            }
            int pairs = 0;
            for (int kind = 1; kind <= MJCardHelp.KindCount; kind++)
            {
                if (counts[kind] == 0 || counts[kind] == 3) continue;
                if (counts[kind] == 2) pairs++;
                else return false;
            }
            return pairs == 1;
        }

        #endregion

        #region 吃碰杠

        /// <summary>Peng: two of the kind in the hand, the seat not declared ready.</summary>
        public static bool CanPeng(stCheckRoleItem role, EMJCardType cardType)
        {
            return !role.AlreadyBaoTing && MJCardHelp.CountOfKind(role.handCards, cardType) >= 2;
        }

        /// <summary>Gang on a discard: three of the kind in the hand; once ready only if the waits stay the same.</summary>
        public static bool CanMingGang(stCheckRoleItem role, EMJCardType cardType)
        {
            if (MJCardHelp.CountOfKind(role.handCards, cardType) != 3)
            {
                return false;
            }
            return !role.AlreadyBaoTing || KeepsWaits(role, cardType, GetReadyKinds(role.handCards, role.showCards));
        }

        /// <summary>Eat: two cards of the hand make a run with the discard; not once ready.</summary>
        public static bool CanEat(stCheckRoleItem role, EMJCardType cardType)
        {
            return GetCanEatCards(role, cardType).Count > 0;
        }

        /// <summary>The pairs of hand cards that make a run of one suit with a card of the kind.</summary>
        public static List<List<uint>> GetCanEatCards(stCheckRoleItem role, EMJCardType cardType)
        {
            var res = new List<List<uint>>();
            if (role.AlreadyBaoTing || cardType == EMJCardType.NoCard)
            {
                return res;
            }
            int point = MJCardHelp.GetPoint(cardType);
            foreach (var (a, b) in new[] { (-2, -1), (-1, 1), (1, 2) })
            {
                if (point + a < 1 || point + b > 9) continue;
                uint first = FirstCardOfKind(role.handCards, (EMJCardType)((int)cardType + a));
                uint second = FirstCardOfKind(role.handCards, (EMJCardType)((int)cardType + b));
                if (first != 0 && second != 0)
                {
                    res.Add(new List<uint> { first, second });
                }
            }
            return res;
        }

        public static bool CanAnGang(stCheckRoleItem role) => GetCanAnGangTypes(role).Count > 0;

        /// <summary>The kinds held four times; once ready only those whose gang keeps the waits.</summary>
        public static HashSet<EMJCardType> GetCanAnGangTypes(stCheckRoleItem role)
        {
            var res = new HashSet<EMJCardType>();
            int[] counts = MJCardHelp.CountKinds(role.handCards);
            for (int kind = 1; kind <= MJCardHelp.KindCount; kind++)
            {
                if (counts[kind] != 4) continue;
                if (role.AlreadyBaoTing && !KeepsWaits(role, (EMJCardType)kind, new HashSet<EMJCardType>(role.lstReadyTypes))) continue;
                res.Add((EMJCardType)kind);
            }
            return res;
        }

        public static bool CanBuGang(stCheckRoleItem role) => GetBuGangTypes(role).Count > 0;

        /// <summary>The kinds of the seat's pengs whose fourth card it holds; once ready only the card just drawn.</summary>
        public static HashSet<EMJCardType> GetBuGangTypes(stCheckRoleItem role)
        {
            var res = new HashSet<EMJCardType>();
            foreach (var item in role.showCards)
            {
                if (item.mingType != EMingCardType.Peng) continue;
                if (MJCardHelp.CountOfKind(role.handCards, item.cardType) == 0) continue;
                if (role.AlreadyBaoTing && MJCardHelp.GetMJType(role.huCardid) != item.cardType) continue;
                res.Add(item.cardType);
            }
            return res;
        }

        static bool KeepsWaits(stCheckRoleItem role, EMJCardType cardType, HashSet<EMJCardType> before)
        {
            var rest = role.handCards.Where(card => MJCardHelp.GetMJType(card) != cardType).ToList();
            var melds = role.showCards.ToList();
            melds.Add(new MingCardItem { mingType = EMingCardType.AnGang, cardType = cardType });
            var after = GetReadyKinds(rest, melds);
            return before.Count > 0 && after.SetEquals(before);
        }

        #endregion

        /// <summary>A card of the wall that does not help the hand: no card of its kind or near it (two points either way) in the hand.</summary>
        public static uint GetNoGoodCard(List<uint> handCards, List<MingCardItem> showCards, List<uint> poolRemainCards)
        {
            int[] counts = MJCardHelp.CountKinds(handCards);
            foreach (var cardid in poolRemainCards)
            {
                var kind = MJCardHelp.GetMJType(cardid);
                if (kind == EMJCardType.NoCard) continue;
                int point = MJCardHelp.GetPoint(kind);
                bool bNear = false;
                for (int d = -2; d <= 2 && !bNear; d++)
                {
                    if (point + d < 1 || point + d > 9) continue;
                    bNear = counts[(int)kind + d] > 0;
                }
                if (!bNear)
                {
                    return cardid;
                }
            }
            return 0;
        }

        static uint FirstCardOfKind(IEnumerable<uint> cards, EMJCardType cardType) =>
            cards.Where(card => MJCardHelp.GetMJType(card) == cardType).DefaultIfEmpty(0u).Min();

    }
}
