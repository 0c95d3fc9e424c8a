using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.Majiang;
using Protocols.MJXueLiu;
using Utility;

namespace HelpAsset.MJXueLiu
{
    /// <summary>
    /// The rules of Sichuan blood-flow mahjong (血流成河): three suits, no eating; a seat must be void in one suit
    /// (定缺) to win; a win is four melds and a pair, or seven pairs; after a win the hand is fixed and the seat
    /// plays on, winning again with the same waits. Fans double the score up to the cap of 4 fans (16 times).
    /// </summary>
    public static class MJXueLiuHelp
    {
        /// <summary>The cap: 4 fans, 16 times the bottom score (花猪 pays it too).</summary>
        public const int MaxFan = 4;

        /// <summary>
        /// A shape can be worth more than MaxFan. For example, QING_LONG_QI_DUI's 5 fans are cut to
        /// 4 by GetHuFan.
        /// </summary>
        static readonly Dictionary<EHuCardType, int> huTypeFans = new Dictionary<EHuCardType, int>
        {
            { EHuCardType.HU_PING, 0 },
            { EHuCardType.HU_DUI_DUI, 1 },
            { EHuCardType.HU_QING_YI_SE, 2 },
            { EHuCardType.HU_QI_DUI, 2 },
            { EHuCardType.HU_QING_DUI, 3 },
            { EHuCardType.HU_LONG_QI_DUI, 3 },
            { EHuCardType.HU_QING_QI_DUI, 4 },
            { EHuCardType.HU_QING_LONG_QI_DUI, 5 },
        };

        /// <summary>
        /// 天胡 and 地胡 each give MaxFan, so either one alone reaches the cap.
        /// </summary>
        static readonly Dictionary<EHuFanType, int> huFanTypeFans = new Dictionary<EHuFanType, int>
        {
            { EHuFanType.EBT_SELF_TOUCH, 1 },
            { EHuFanType.EBT_GANG_UP_FLOWER, 1 },
            { EHuFanType.EBT_GANG_UP_PAO, 1 },
            { EHuFanType.EBT_ROB_GANG, 1 },
            { EHuFanType.EBT_HAI_DI_LAO, 1 },
            { EHuFanType.EBT_TIAN_HU, MaxFan },
            { EHuFanType.EBT_DI_HU, MaxFan },
        };

        #region 胡牌

        /// <summary>Whether the hand as it is (a drawn card in it) wins.</summary>
        public static bool CanHuCard(stCheckRoleItem role)
        {
            return IsHu(role.handCards, role.showCards, role.queCardType);
        }

        /// <summary>Whether the hand wins with a card of the kind added (another seat's discard).</summary>
        public static bool CanHuThisCard(stCheckRoleItem role, EMJCardType cardType)
        {
            return IsHu(MJCardHelp.WithKind(role.handCards, cardType), role.showCards, role.queCardType);
        }

        /// <summary>
        /// A win: no card of the void suit in the hand, at most two suits with the melds, and the hand four melds
        /// (less the laid ones) and a pair, or seven pairs.
        /// </summary>
        static bool IsHu(IEnumerable<uint> handCards, List<MingCardItem> showCards, EMahjongCard queType)
        {
            var lstHand = handCards.ToList();
            // Each laid meld counts as three cards, even a gang. Two melds therefore leave exactly
            // 8 cards in the hand.
            if (lstHand.Count + showCards.Count * 3 != 14)
            {
                return false;
            }
            var suits = MJCardHelp.GetSuits(lstHand.Concat(showCards.SelectMany(item => item.showCards)));
            // The suit check covers laid melds as well as the hand. An Undefined void is checked
            // only by the two-suit limit.
            if (suits.Count > 2 || (queType != EMahjongCard.Undefined && suits.Contains(queType)))
            {
                return false;
            }
            int[] counts = MJCardHelp.CountKinds(lstHand);
            // Seven pairs can only be made with no laid melds.
            if (showCards.Count == 0 && MJCardHelp.IsSevenPairs(counts))
            {
                return true;
            }
            return MJCardHelp.IsAllMelds(counts, true);
        }

        /// <summary>The kinds that would win the hand (13 cards less the laid melds), kinds it holds all four of left out.</summary>
        public static HashSet<EMJCardType> GetReadyCardTypes(stCheckRoleItem role)
        {
            return GetReadyKinds(role.handCards, role.showCards, role.queCardType);
        }

        static HashSet<EMJCardType> GetReadyKinds(IEnumerable<uint> handCards, List<MingCardItem> showCards, EMahjongCard queType)
        {
            var res = new HashSet<EMJCardType>();
            var lstHand = handCards.ToList();
            int[] counts = MJCardHelp.CountKinds(lstHand);
            // counts is indexed by kind value, starting from 1.
            for (int kind = 1; kind <= MJCardHelp.KindCount; kind++)
            {
                // If the hand holds all four of a kind, no card of it is left to win with, so it
                // is never a wait.
                if (counts[kind] >= 4) continue;
                // One card of the kind is added to the 13-less-melds hand, making the 14 that IsHu
                // needs.
                if (IsHu(MJCardHelp.WithKind(lstHand, (EMJCardType)kind), showCards, queType))
                {
                    res.Add((EMJCardType)kind);
                }
            }
            return res;
        }

        /// <summary>Whether some card of the hand (a card to hand out in it) leaves it ready.</summary>
        public static bool HasReadyKou(stCheckRoleItem role)
        {
            foreach (var cardid in MJCardHelp.DistinctKindCards(role.handCards))
            {
                // Cards are compared by id, so only that card leaves the hand and the others of
                // its kind stay.
                var rest = role.handCards.Where(card => card != cardid);
                if (GetReadyKinds(rest, role.showCards, role.queCardType).Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>For each card whose handing out leaves the hand ready: the kinds that then win and how many of each the seat cannot see.</summary>
        public static List<ReadyInfo> GetReadyInfos(stCheckRoleItem role, stCheckRoomItem room, List<uint> lstNotSeeCardids)
        {
            var res = new List<ReadyInfo>();
            foreach (var cardid in MJCardHelp.DistinctKindCards(role.handCards))
            {
                var rest = role.handCards.Where(card => card != cardid).ToList();
                var kinds = GetReadyKinds(rest, role.showCards, role.queCardType);
                if (kinds.Count == 0) continue;
                var info = new ReadyInfo();
                info.cardid = cardid;
                // Waits are sorted by kind value so the list always comes out in the same order.
                foreach (var kind in kinds.OrderBy(k => k))
                {
                    var item = new ReadyItem();
                    item.cardType = kind;
                    // This can be 0 when every card of the wait is already visible.
                    item.cardCount = GetReadyItemCardCount(kind, lstNotSeeCardids);
                    item.fanCount = GetReadyFan(rest, role, room, kind);
                    info.lstItems.Add(item);
                }
                res.Add(info);
            }
            return res;
        }

        /// <summary>The winning kinds (the ting kou) with the fans each would win.</summary>
        public static List<ReadyItem> GetReadyItemsByTingKou(stCheckRoleItem role, stCheckRoomItem room, List<EMJCardType> lstReadyCardTypes)
        {
            var res = new List<ReadyItem>();
            foreach (var kind in lstReadyCardTypes)
            {
                var item = new ReadyItem();
                item.cardType = kind;
                // The whole hand is used with no card taken out, unlike GetReadyInfos.
                item.fanCount = GetReadyFan(role.handCards.ToList(), role, room, kind);
                res.Add(item);
            }
            return res;
        }

        /// <summary>How many cards of the kind are among the cards the seat cannot see.</summary>
        public static int GetReadyItemCardCount(EMJCardType cardType, List<uint> lstNotSeeCardids)
        {
            return lstNotSeeCardids.Count(cardid => MJCardHelp.GetMJType(cardid) == cardType);
        }

        /// <summary>
        /// Fans are scored on a copy so the seat's own state is left alone. Self-touch, gang and
        /// last-card flags are not copied, so those fans are left out. 地胡 can still count.
        /// </summary>
        static int GetReadyFan(List<uint> handCards, stCheckRoleItem role, stCheckRoomItem room, EMJCardType kind)
        {
            var check = new stCheckRoleItem();
            check.handCards.AddRange(handCards);
            check.showCards.AddRange(role.showCards);
            check.queCardType = role.queCardType;
            check.outCardCount = role.outCardCount;
            check.bBanker = role.bBanker;
            check.bHasHu = role.bHasHu;
            check.touchCardCount = role.touchCardCount;
            // GetHuCardInfo adds huCardid to the hand when the hand lacks it.
            check.huCardid = MJCardHelp.FreeCardOfKind(handCards, kind);
            var huInfo = new HuCardInfo();
            GetHuCardInfo(room, check, huInfo, false);
            return GetHuFan(huInfo);
        }

        /// <summary>Whether the seat declaring ready does it in the first go-round (天听): the banker before its first card out, the others before the banker's second.</summary>
        public static bool IsTianReadyCard(int bankerShowCardCount, int bankerOutCardCount, bool bBanker)
        {
            // Any laid meld means the first go-round is over.
            if (bankerShowCardCount > 0)
            {
                return false;
            }
            // If the banker has 0 cards out, both sides qualify. If the banker has 1 out, only the
            // others do. At 2 or more, no one does.
            return bBanker ? bankerOutCardCount == 0 : bankerOutCardCount <= 1;
        }

        /// <summary>
        /// The shape, the fans and the gen (根: four of a kind) of the winning hand with the card role.huCardid.
        /// When bAppend is false the info is filled anew.
        /// </summary>
        public static void GetHuCardInfo(stCheckRoomItem room, stCheckRoleItem role, HuCardInfo huInfo, bool bAppend)
        {
            // With bAppend true, only the fan types already set are kept. Shape and gen are set
            // below either way.
            if (!bAppend)
            {
                huInfo.huCardType = EHuCardType.HU_NULL;
                huInfo.setHuFanTypes.Clear();
                huInfo.genCount = 0;
            }
            var lstHand = role.handCards.ToList();
            // 0 means there is no winning card. A card already in the hand, such as a self-drawn
            // one, is not added twice.
            if (role.huCardid != 0 && !lstHand.Contains(role.huCardid))
            {
                lstHand.Add(role.huCardid);
            }
            int[] counts = MJCardHelp.CountKinds(lstHand);
            var lstShowCardids = role.showCards.SelectMany(item => item.showCards).ToList();
            // 清一色 is judged over both the hand and the melds.
            bool bQing = MJCardHelp.GetSuits(lstHand.Concat(lstShowCardids)).Count == 1;

            // 根：四张一样的（杠，碰了再有一张，或手上四张）
            int[] allCounts = MJCardHelp.CountKinds(lstHand.Concat(lstShowCardids));
            // A gen can come from a peng plus its fourth card in the hand.
            int genCount = allCounts.Count(count => count == 4);

            if (role.showCards.Count == 0 && MJCardHelp.IsSevenPairs(counts))
            {
                bool bLong = counts.Any(count => count == 4);
                if (bLong)
                {
                    // The four of a kind in 龙七对 is part of the shape, so it does not count again
                    // as a gen. For example, 龙七对 with one four of a kind scores 3 fans and 0 gen.
                    genCount--;
                    huInfo.huCardType = bQing ? EHuCardType.HU_QING_LONG_QI_DUI : EHuCardType.HU_LONG_QI_DUI;
                }
                else
                {
                    huInfo.huCardType = bQing ? EHuCardType.HU_QING_QI_DUI : EHuCardType.HU_QI_DUI;
                }
            }
            else if (IsDuiDui(counts, role.showCards))
            {
                huInfo.huCardType = bQing ? EHuCardType.HU_QING_DUI : EHuCardType.HU_DUI_DUI;
            }
            else
            {
                huInfo.huCardType = bQing ? EHuCardType.HU_QING_YI_SE : EHuCardType.HU_PING;
            }
            huInfo.genCount = genCount;

            if (role.bSelfTouch) AddFanType(huInfo, EHuFanType.EBT_SELF_TOUCH);
            if (role.bGangLaterTouchCard) AddFanType(huInfo, EHuFanType.EBT_GANG_UP_FLOWER);
            if (role.bGangShangPao) AddFanType(huInfo, EHuFanType.EBT_GANG_UP_PAO);
            if (role.bRobGangHu) AddFanType(huInfo, EHuFanType.EBT_ROB_GANG);
            if (role.bHaiDiLao) AddFanType(huInfo, EHuFanType.EBT_HAI_DI_LAO);
            // First-draw wins apply only with no melds, no card handed out and no earlier win.
            if (role.showCards.Count == 0 && role.outCardCount == 0 && !role.bHasHu)
            {
                // 天胡：庄家起手自摸；地胡：闲家第一次摸牌或庄家第一张牌就胡
                if (role.bBanker && role.bSelfTouch)
                {
                    AddFanType(huInfo, EHuFanType.EBT_TIAN_HU);
                }
                else if (!role.bBanker && role.touchCardCount <= 1)
                {
                    AddFanType(huInfo, EHuFanType.EBT_DI_HU);
                }
            }
        }

        static void AddFanType(HuCardInfo huInfo, EHuFanType fanType)
        {
            // A set, so a fan type set twice still scores once.
            if (!huInfo.setHuFanTypes.Contains(fanType))
            {
                huInfo.setHuFanTypes.Add(fanType);
            }
        }

        /// <summary>对对胡: every meld three (or four) alike, and one pair.</summary>
        static bool IsDuiDui(int[] counts, List<MingCardItem> showCards)
        {
            // XueLiu never eats, since CanEat is always false. The check still rules out eat
            // melds.
            if (showCards.Any(item => item.mingType == EMingCardType.Eat))
            {
                return false;
            }
            int pairs = 0;
            for (int kind = 1; kind <= MJCardHelp.KindCount; kind++)
            {
                // Only the hand is counted. Four alike in the hand fails, while laid pengs and
                // gangs count as melds.
                if (counts[kind] == 0 || counts[kind] == 3) continue;
                if (counts[kind] == 2) pairs++;
                else return false;
            }
            return pairs == 1;
        }

        /// <summary>The fans of a win: its shape, its extra fans and one a gen, capped at MaxFan.</summary>
        public static int GetHuFan(HuCardInfo huInfo)
        {
            // For example, 清对 (3) plus self touch (1) plus one gen (1) makes 5, which is cut to 4.
            int fan = 0;
            if (huTypeFans.TryGetValue(huInfo.huCardType, out int typeFan))
            {
                fan += typeFan;
            }
            foreach (var fanType in huInfo.setHuFanTypes)
            {
                if (huFanTypeFans.TryGetValue(fanType, out int extra))
                {
                    fan += extra;
                }
            }
            fan += huInfo.genCount;
            return Math.Min(fan, MaxFan);
        }

        /// <summary>The times of the bottom score a win is paid: 2 to the power of its fans.</summary>
        public static int GetHuScore(HuCardInfo huInfo)
        {
            if (huInfo.huCardType == EHuCardType.HU_NULL)
            {
                return 0;
            }
            // 0 fans pays 1 time the bottom score and 4 fans pays 16. A hand that is no win pays
            // 0.
            return 1 << GetHuFan(huInfo);
        }

        #endregion

        #region 碰杠吃

        /// <summary>Peng: two of the kind in the hand, and the hand not fixed by a win.</summary>
        public static bool CanPeng(stCheckRoleItem role, EMJCardType cardType)
        {
            // A win fixes the hand, so no peng is allowed afterwards.
            if (role.bHasHu)
            {
                return false;
            }
            return MJCardHelp.CountOfKind(role.handCards, cardType) >= 2;
        }

        /// <summary>Gang on a discard: three of the kind in the hand; after a win only if the waits stay the same.</summary>
        public static bool CanMingGang(stCheckRoleItem role, EMJCardType cardType)
        {
            if (MJCardHelp.CountOfKind(role.handCards, cardType) != 3)
            {
                return false;
            }
            if (!role.bHasHu)
            {
                return true;
            }
            // These are the waits before the gang, taken from the 13-card hand that holds the
            // three.
            var before = GetReadyKinds(role.handCards, role.showCards, role.queCardType);
            return KeepsWaits(role, cardType, before);
        }

        /// <summary>血流成河 has no eating (吃): only peng, gang and hu claim a discard.</summary>
        public static bool CanEat(stCheckRoleItem role, EMJCardType cardType)
        {
            return false;
        }

        public static bool CanAnGang(stCheckRoleItem role)
        {
            return GetCanAnGangTypes(role).Count > 0;
        }

        /// <summary>The kinds held four times; after a win only those whose gang keeps the waits the seat had.</summary>
        public static HashSet<EMJCardType> GetCanAnGangTypes(stCheckRoleItem role)
        {
            var res = new HashSet<EMJCardType>();
            int[] counts = MJCardHelp.CountKinds(role.handCards);
            for (int kind = 1; kind <= MJCardHelp.KindCount; kind++)
            {
                if (counts[kind] != 4) continue;
                // After a win, the check uses the waits stored on the seat, not ones worked out
                // again here.
                if (role.bHasHu && !KeepsWaits(role, (EMJCardType)kind, new HashSet<EMJCardType>(role.lstReadyTypes)))
                {
                    continue;
                }
                res.Add((EMJCardType)kind);
            }
            return res;
        }

        public static bool CanBuGang(stCheckRoleItem role)
        {
            return GetBuGangTypes(role).Count > 0;
        }

        /// <summary>The kinds of the seat's pengs whose fourth card it holds; after a win only the card just drawn.</summary>
        public static HashSet<EMJCardType> GetBuGangTypes(stCheckRoleItem role)
        {
            var res = new HashSet<EMJCardType>();
            foreach (var item in role.showCards)
            {
                if (item.mingType != EMingCardType.Peng) continue;
                if (MJCardHelp.CountOfKind(role.handCards, item.cardType) == 0) continue;
                // After a win, only the card just drawn (huCardid) can complete a peng into a
                // gang.
                if (role.bHasHu && MJCardHelp.GetMJType(role.huCardid) != item.cardType) continue;
                res.Add(item.cardType);
            }
            return res;
        }

        static bool KeepsWaits(stCheckRoleItem role, EMJCardType cardType, HashSet<EMJCardType> before)
        {
            // Every card of the kind leaves the hand and a meld of three takes its place. This
            // keeps IsHu's count right: a hand of 13 less 3 per meld stays at 13.
            var rest = role.handCards.Where(card => MJCardHelp.GetMJType(card) != cardType).ToList();
            var melds = role.showCards.ToList();
            var gang = new MingCardItem();
            gang.mingType = EMingCardType.AnGang;
            gang.cardType = cardType;
            melds.Add(gang);
            var after = GetReadyKinds(rest, melds, role.queCardType);
            // Empty waits never count as kept, so a seat with no waits cannot gang after a win.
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
                    int p = point + d;
                    // Points outside 1 to 9 are skipped. kind + d assumes the kinds of a suit are
                    // numbered one after another by point.
                    if (p < 1 || p > 9) continue;
                    bNear = counts[(int)kind + d] > 0;
                }
                if (!bNear)
                {
                    return cardid;
                }
            }
            // Gives 0 when every wall card is near the hand or has no kind.
            return 0;
        }

    }
}
