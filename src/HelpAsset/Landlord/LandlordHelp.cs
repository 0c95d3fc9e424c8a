using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.LandlordOnline;

namespace HelpAsset.Landlord
{
    /// <summary>
    /// 斗地主牌规则. Cards are 1..54: 1-4 are the four 3s, 5-8 the 4s ... 49-52 the 2s, 53 the small king, 54 the big king,
    /// so a card's id orders it as its point does.
    /// </summary>
    public static class LandlordHelp
    {
        /// <summary>The form of the cards, ECFT_Error when they form none.</summary>
        public static ECardFormType GetCardFormType(List<uint> lstCards)
        {
            return new stCardFormInfo().GetCardFormType(lstCards);
        }

        /// <summary>Whether the cards form a form that can be handed out.</summary>
        public static bool CanOutTheCards(List<uint> lstCards)
        {
            return GetCardFormType(lstCards) != ECardFormType.ECFT_Error;
        }

        /// <summary>
        /// Whether lstCards beat lastCards: 王炸 beats everything, a 炸弹 beats every other form and a smaller bomb;
        /// otherwise the same form of as many cards with a higher point.
        /// </summary>
        public static bool IsGreaterCards(List<uint> lstCards, List<uint> lastCards)
        {
            stCardFormInfo self = new stCardFormInfo();
            ECardFormType selfForm = self.GetCardFormType(lstCards);
            if (selfForm == ECardFormType.ECFT_Error)
            {
                return false;
            }

            stCardFormInfo last = new stCardFormInfo();
            ECardFormType lastForm = last.GetCardFormType(lastCards);
            if (lastForm == ECardFormType.ECFT_Error)
            {
                return true;
            }

            if (selfForm == ECardFormType.ECFT_KingBomb)
            {
                return true;
            }

            if (lastForm == ECardFormType.ECFT_KingBomb)
            {
                return false;
            }

            if (selfForm == ECardFormType.ECFT_ColorBomb)
            {
                return lastForm != ECardFormType.ECFT_ColorBomb || self.maxCardType > last.maxCardType;
            }

            if (selfForm != lastForm || lstCards.Count != lastCards.Count || self.cardTypeCount != last.cardTypeCount)
            {
                return false;
            }

            return self.maxCardType > last.maxCardType;
        }

        /// <summary>The cards grouped by point, in point order.</summary>
        public static CardItemMap GetCardItems(List<uint> lstCards)
        {
            CardItemMap map = new CardItemMap();
            foreach (var group in lstCards.GroupBy(card => card.CardNumber()).OrderBy(group => group.Key))
            {
                map.Add(group.Key, new stCardItem { type = group.Key, lstCards = group.OrderBy(card => card).ToList() });
            }

            return map;
        }
    }

    public static class LandlordCardExtension
    {
        /// <summary>The point of a card id.</summary>
        public static ECardNumberType CardNumber(this uint cardId)
        {
            if (cardId == 53) return ECardNumberType.KingS;
            if (cardId == 54) return ECardNumberType.KingB;
            return (ECardNumberType)((int)(cardId - 1) / 4 + (int)ECardNumberType.Three);
        }
    }

    /// <summary>The cards of one point.</summary>
    public class stCardItem
    {
        public ECardNumberType type;
        public List<uint> lstCards = new List<uint>();
    }

    /// <summary>The cards of a hand by point.</summary>
    public class CardItemMap : Dictionary<ECardNumberType, stCardItem>
    {
        public void RemoveAll(Func<KeyValuePair<ECardNumberType, stCardItem>, bool> match)
        {
            foreach (var item in this.Where(match).ToList())
            {
                Remove(item.Key);
            }
        }
    }

    /// <summary>
    /// One card form: its cards, its form, its lowest and highest point (of the main part: the three of a 三带, the
    /// threes of a plane), and cardTypeCount, the number of points of its main part (the length of a straight, the pairs
    /// of a 连对, the threes of a plane, 1 for the others).
    /// </summary>
    public class stCardFormInfo
    {
        public ECardFormType formType = ECardFormType.ECFT_Error;
        public ECardNumberType minCardType;
        public ECardNumberType maxCardType;
        public int cardTypeCount;
        public List<uint> lstCards = new List<uint>();

        public stCardFormInfo()
        {
        }

        public stCardFormInfo(ECardFormType formType, ECardNumberType minCardType, ECardNumberType maxCardType, List<uint> lstCards)
        {
            this.formType = formType;
            this.minCardType = minCardType;
            this.maxCardType = maxCardType;
            this.lstCards = lstCards.ToList();
            cardTypeCount = CountMainPoints(formType, minCardType, maxCardType);
        }

        private static int CountMainPoints(ECardFormType formType, ECardNumberType min, ECardNumberType max)
        {
            switch (formType)
            {
                case ECardFormType.ECFT_Straight:
                case ECardFormType.ECFT_StraightPair:
                case ECardFormType.ECFT_Aircraft:
                case ECardFormType.ECFT_AircraftSingle:
                case ECardFormType.ECFT_AircraftDouble:
                    return max - min + 1;
                default:
                    return 1;
            }
        }

        /// <summary>Takes these cards and works out their form anew.</summary>
        public void ResetCards(List<uint> lstCards)
        {
            GetCardFormType(lstCards);
        }

        /// <summary>Takes these cards, works out their form and returns it (ECFT_Error when they form none).</summary>
        public ECardFormType GetCardFormType(List<uint> lstCards)
        {
            this.lstCards = lstCards.ToList();
            Set(ECardFormType.ECFT_Error, 0, 0);
            int count = lstCards.Count;
            if (count == 0 || lstCards.Any(card => card < 1 || card > 54) || lstCards.Distinct().Count() != count)
            {
                return formType;
            }

            CardItemMap items = LandlordHelp.GetCardItems(lstCards);
            List<ECardNumberType> points = items.Keys.ToList();
            ECardNumberType low = points[0];
            ECardNumberType high = points[points.Count - 1];

            if (count == 2 && items.ContainsKey(ECardNumberType.KingS) && items.ContainsKey(ECardNumberType.KingB))
            {
                return Set(ECardFormType.ECFT_KingBomb, ECardNumberType.KingS, ECardNumberType.KingB);
            }

            if (points.Count == 1)
            {
                switch (count)
                {
                    case 1: return Set(ECardFormType.ECFT_Single, low, low);
                    case 2: return Set(ECardFormType.ECFT_TwoForm, low, low);
                    case 3: return Set(ECardFormType.ECFT_Three, low, low);
                    case 4: return Set(ECardFormType.ECFT_ColorBomb, low, low);
                }
            }

            List<int> counts = points.Select(point => items[point].lstCards.Count).ToList();
            if (points.Count == 2)
            {
                ECardNumberType three = points.FirstOrDefault(point => items[point].lstCards.Count == 3);
                if (count == 4 && three != 0)
                {
                    return Set(ECardFormType.ECFT_ThreeSingle, three, three);
                }

                if (count == 5 && three != 0)
                {
                    return Set(ECardFormType.ECFT_ThreeDouble, three, three);
                }
            }

            bool bLinked = high <= ECardNumberType.A && high - low + 1 == points.Count;
            if (bLinked && count >= 5 && counts.All(c => c == 1))
            {
                return Set(ECardFormType.ECFT_Straight, low, high);
            }

            if (bLinked && points.Count >= 3 && counts.All(c => c == 2))
            {
                return Set(ECardFormType.ECFT_StraightPair, low, high);
            }

            return CheckAircraft(items, count);
        }

        /// <summary>飞机: two or more linked threes (up to A), alone, with a single card each or with a pair each.</summary>
        private ECardFormType CheckAircraft(CardItemMap items, int count)
        {
            List<ECardNumberType> threes = items.Keys.Where(point => point <= ECardNumberType.A && items[point].lstCards.Count >= 3).ToList();
            for (int length = threes.Count; length >= 2; length--)
            {
                for (int start = threes.Count - length; start >= 0; start--)
                {
                    ECardNumberType low = threes[start];
                    ECardNumberType high = threes[start + length - 1];
                    if (high - low + 1 != length)
                    {
                        continue;
                    }

                    // the cards left once each linked point gave three
                    List<int> rest = items.Values.Select(item => item.type >= low && item.type <= high ? item.lstCards.Count - 3 : item.lstCards.Count)
                        .Where(c => c > 0).ToList();
                    if (count == 3 * length)
                    {
                        return Set(ECardFormType.ECFT_Aircraft, low, high);
                    }

                    if (count == 4 * length)
                    {
                        return Set(ECardFormType.ECFT_AircraftSingle, low, high);
                    }

                    if (count == 5 * length && rest.All(c => c == 2))
                    {
                        return Set(ECardFormType.ECFT_AircraftDouble, low, high);
                    }
                }
            }

            return formType;
        }

        private ECardFormType Set(ECardFormType form, ECardNumberType min, ECardNumberType max)
        {
            formType = form;
            minCardType = min;
            maxCardType = max;
            cardTypeCount = CountMainPoints(form, min, max);
            return formType;
        }
    }
}
