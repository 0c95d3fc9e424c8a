using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.ThreeLandlord;

namespace HelpAsset.ThreeLandlord
{
    /// <summary>The cards of one number in a hand.</summary>
    public class stCardItem
    {
        public ECardNumberType cardNumber;
        public List<uint> lstCards = new List<uint>();
    }

    /// <summary>A group of cards and the form it makes.</summary>
    public class stCardFormInfo
    {
        public List<uint> lstCards = new List<uint>();
        public ECardFormType formType = ECardFormType.invalid;
        /// <summary>The number that decides which play is greater: the top of the main part.</summary>
        public ECardNumberType maxCardType = ECardNumberType.invalid;
        /// <summary>The bottom number of the main part.</summary>
        public ECardNumberType minCardType = ECardNumberType.invalid;
        /// <summary>How many numbers the main part spans (the length of a straight, the threes of an aircraft ...).</summary>
        public int cardTypeCount;

        public stCardFormInfo()
        {
        }

        public stCardFormInfo(List<uint> lstCards)
        {
            ResetCards(lstCards);
        }

        public void ResetCards(List<uint> lstCards)
        {
            this.lstCards = lstCards.ToList();
            var form = ThreeLandlordHelp.AnalyzeForm(this.lstCards);
            formType = form.formType;
            minCardType = form.minCardType;
            maxCardType = form.maxCardType;
            cardTypeCount = form.cardTypeCount;
        }

        /// <summary>牌力值: the worth of the group, from the AI value table.</summary>
        public double Score()
        {
            return StaticData.StaticDataMgr.GetInstance().landlordAiValueConfig.GetValue(formType, minCardType, maxCardType);
        }
    }

    /// <summary>The landlord card rules: card numbers, the form of a play, and which play beats which.</summary>
    public static class ThreeLandlordHelp
    {
        /// <summary>The number of a card id: ids 1 to 52 are four of each number from the 3 up to the 2, 53 and 54 the jokers.</summary>
        public static ECardNumberType CardNumber(this uint cardId)
        {
            if (cardId >= 1 && cardId <= 52)
                return (ECardNumberType)((cardId - 1) / 4 + 1);
            if (cardId == (uint)ECardId.SmallJoker)
                return ECardNumberType.SmallJoker;
            if (cardId == (uint)ECardId.BigJoker)
                return ECardNumberType.BigJoker;
            return ECardNumberType.invalid;
        }

        /// <summary>The cards grouped by number.</summary>
        public static Dictionary<ECardNumberType, stCardItem> GetCardItems(List<uint> lstCards)
        {
            var result = new Dictionary<ECardNumberType, stCardItem>();
            foreach (var card in lstCards)
            {
                var number = card.CardNumber();
                if (!result.TryGetValue(number, out var item))
                {
                    item = new stCardItem { cardNumber = number };
                    result.Add(number, item);
                }
                item.lstCards.Add(card);
            }
            return result;
        }

        public static ECardFormType GetCardFormType(List<uint> lstCards)
        {
            return AnalyzeForm(lstCards).formType;
        }

        /// <summary>The form of the cards and the numbers that rank it; invalid when they make no form.</summary>
        public static stCardFormInfo AnalyzeForm(List<uint> lstCards)
        {
            var counts = new Dictionary<ECardNumberType, int>();
            foreach (var card in lstCards)
            {
                var number = card.CardNumber();
                if (number == ECardNumberType.invalid)
                    return new stCardFormInfo();
                counts[number] = counts.TryGetValue(number, out var c) ? c + 1 : 1;
            }
            return AnalyzeCounts(counts);
        }

        /// <summary>The form made by the given count of each number.</summary>
        public static stCardFormInfo AnalyzeCounts(Dictionary<ECardNumberType, int> counts)
        {
            var info = new stCardFormInfo();
            var numbers = counts.Where(kv => kv.Value > 0).Select(kv => kv.Key).OrderBy(n => n).ToList();
            int total = counts.Values.Where(v => v > 0).Sum();
            if (total == 0)
                return info;

            void Set(ECardFormType type, ECardNumberType min, ECardNumberType max, int typeCount)
            {
                info.formType = type;
                info.minCardType = min;
                info.maxCardType = max;
                info.cardTypeCount = typeCount;
            }

            // 王炸
            if (total == 2 && counts.GetValueOrDefault(ECardNumberType.SmallJoker) == 1 && counts.GetValueOrDefault(ECardNumberType.BigJoker) == 1)
            {
                Set(ECardFormType.KingBomb, ECardNumberType.SmallJoker, ECardNumberType.BigJoker, 2);
                return info;
            }
            // one number only: single, pair, three, bomb
            if (numbers.Count == 1)
            {
                var number = numbers[0];
                switch (total)
                {
                    case 1: Set(ECardFormType.Single, number, number, 1); break;
                    case 2: Set(ECardFormType.Pair, number, number, 1); break;
                    case 3: Set(ECardFormType.Three, number, number, 1); break;
                    case 4: Set(ECardFormType.Bomb, number, number, 1); break;
                }
                return info;
            }
            // 顺子, 连对, 飞机: every number the same count, in a row, no 2 nor joker
            int same = counts[numbers[0]];
            if (numbers.All(n => counts[n] == same) && IsRow(numbers))
            {
                if (same == 1 && numbers.Count >= 5)
                {
                    Set(ECardFormType.Straight, numbers[0], numbers[numbers.Count - 1], numbers.Count);
                    return info;
                }
                if (same == 2 && numbers.Count >= 3)
                {
                    Set(ECardFormType.PairStraight, numbers[0], numbers[numbers.Count - 1], numbers.Count);
                    return info;
                }
                if (same == 3 && numbers.Count >= 2)
                {
                    Set(ECardFormType.Aircraft, numbers[0], numbers[numbers.Count - 1], numbers.Count);
                    return info;
                }
            }
            // 三带一, 三带一对
            if (total == 4 || total == 5)
            {
                var three = numbers.Where(n => counts[n] == 3).ToList();
                if (three.Count == 1)
                {
                    if (total == 4)
                    {
                        Set(ECardFormType.ThreeOne, three[0], three[0], 1);
                        return info;
                    }
                    var other = numbers.First(n => n != three[0]);
                    if (counts[other] == 2)
                    {
                        Set(ECardFormType.ThreeTwo, three[0], three[0], 1);
                        return info;
                    }
                }
                return info;
            }
            // 四带二, 四带两对
            var four = numbers.Where(n => counts[n] == 4).ToList();
            if (four.Count >= 1)
            {
                var main = four[four.Count - 1];
                if (total == 6)
                {
                    Set(ECardFormType.FourTwo, main, main, 1);
                    return info;
                }
                if (total == 8 && numbers.Where(n => n != main).All(n => counts[n] == 2 || counts[n] == 4))
                {
                    Set(ECardFormType.FourFour, main, main, 1);
                    return info;
                }
            }
            // 飞机带单张: k threes in a row and k other cards
            if (total % 4 == 0 && FindAircraftBody(counts, total / 4, out var minWing1))
            {
                Set(ECardFormType.AircraftWing1, minWing1, minWing1 + total / 4 - 1, total / 4);
                return info;
            }
            // 飞机带对子: k threes in a row and k pairs
            if (total % 5 == 0 && FindAircraftBody(counts, total / 5, out var minWing2))
            {
                int k = total / 5;
                bool pairs = numbers.All(n =>
                {
                    int left = counts[n] - (n >= minWing2 && n <= minWing2 + k - 1 ? 3 : 0);
                    return left == 0 || ((left == 2 || left == 4) && n < ECardNumberType.SmallJoker);
                });
                if (pairs)
                {
                    Set(ECardFormType.AircraftWing2, minWing2, minWing2 + k - 1, k);
                    return info;
                }
            }
            return info;
        }

        /// <summary>Whether the numbers follow one another without a gap, none above the A.</summary>
        private static bool IsRow(List<ECardNumberType> sortedNumbers)
        {
            if (sortedNumbers[sortedNumbers.Count - 1] > ECardNumberType.A)
                return false;
            for (int i = 1; i < sortedNumbers.Count; i++)
            {
                if (sortedNumbers[i] != sortedNumbers[i - 1] + 1)
                    return false;
            }
            return true;
        }

        /// <summary>The highest run of length numbers holding three cards or more each, up to the A.</summary>
        private static bool FindAircraftBody(Dictionary<ECardNumberType, int> counts, int length, out ECardNumberType min)
        {
            min = ECardNumberType.invalid;
            if (length < 2)
                return false;
            for (var top = ECardNumberType.A; top - length + 1 >= ECardNumberType.Three; top--)
            {
                bool ok = true;
                for (var n = top - length + 1; n <= top; n++)
                {
                    if (counts.GetValueOrDefault(n) < 3)
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    min = top - length + 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether the cards make a form that may be played.</summary>
        public static bool CanOutTheCards(List<uint> lstCards)
        {
            return GetCardFormType(lstCards) != ECardFormType.invalid;
        }

        /// <summary>
        /// Whether lstCards beats lastCards: the 王炸 beats all; a bomb beats every other form and a lower bomb;
        /// else the same form with as many cards and a higher deciding number.
        /// </summary>
        public static bool IsGreaterCards(List<uint> lstCards, List<uint> lastCards)
        {
            var self = AnalyzeForm(lstCards);
            if (self.formType == ECardFormType.invalid)
                return false;
            var last = AnalyzeForm(lastCards);
            if (last.formType == ECardFormType.invalid)
                return true;
            if (self.formType == ECardFormType.KingBomb)
                return true;
            if (last.formType == ECardFormType.KingBomb)
                return false;
            if (self.formType == ECardFormType.Bomb && last.formType != ECardFormType.Bomb)
                return true;
            if (self.formType != last.formType || lstCards.Count != lastCards.Count)
                return false;
            return self.maxCardType > last.maxCardType;
        }

        /// <summary>Finds in the hand the lowest play that beats lastCards (a bomb or the 王炸 when no play of the form does).</summary>
        public static bool HasGreaterCards(List<uint> handCards, List<uint> lastCards, ref List<uint> outCards)
        {
            var found = GetGreaterCandidates(handCards, lastCards).FirstOrDefault();
            if (found == null)
                return false;
            outCards = found;
            return true;
        }

        /// <summary>Every play of the hand that beats lastCards: those of its form from the lowest up, then the bombs, then the 王炸.</summary>
        public static List<List<uint>> GetGreaterCandidates(List<uint> handCards, List<uint> lastCards)
        {
            var results = new List<List<uint>>();
            var last = AnalyzeForm(lastCards);
            var items = GetCardItems(handCards);
            if (last.formType == ECardFormType.invalid || last.formType == ECardFormType.KingBomb)
                return results;

            int bodyCount = 0, kickerSize = 0, kickerCount = 0, length = last.cardTypeCount;
            switch (last.formType)
            {
                case ECardFormType.Single: bodyCount = 1; break;
                case ECardFormType.Pair: bodyCount = 2; break;
                case ECardFormType.Three: bodyCount = 3; break;
                case ECardFormType.ThreeOne: bodyCount = 3; kickerSize = 1; kickerCount = 1; break;
                case ECardFormType.ThreeTwo: bodyCount = 3; kickerSize = 2; kickerCount = 1; break;
                case ECardFormType.Straight: bodyCount = 1; break;
                case ECardFormType.PairStraight: bodyCount = 2; break;
                case ECardFormType.Aircraft: bodyCount = 3; break;
                case ECardFormType.AircraftWing1: bodyCount = 3; kickerSize = 1; kickerCount = length; break;
                case ECardFormType.AircraftWing2: bodyCount = 3; kickerSize = 2; kickerCount = length; break;
                case ECardFormType.FourTwo: bodyCount = 4; kickerSize = 1; kickerCount = 2; break;
                case ECardFormType.FourFour: bodyCount = 4; kickerSize = 2; kickerCount = 2; break;
                case ECardFormType.Bomb: bodyCount = 4; break;
            }

            for (var top = last.maxCardType + 1; top <= ECardNumberType.BigJoker; top++)
            {
                var bottom = top - length + 1;
                if (length > 1 && top > ECardNumberType.A)
                    break;
                var body = new List<uint>();
                for (var n = bottom; n <= top && body != null; n++)
                {
                    if (!items.TryGetValue(n, out var item) || item.lstCards.Count < bodyCount)
                        body = null;
                    else
                        body.AddRange(item.lstCards.OrderBy(c => c).Take(bodyCount));
                }
                if (body == null)
                    continue;
                var kickers = new List<uint>();
                foreach (var item in items.Values.Where(i => i.cardNumber < bottom || i.cardNumber > top).OrderBy(i => i.cardNumber))
                {
                    if (kickers.Count == kickerCount * kickerSize)
                        break;
                    if (kickerSize == 1)
                    {
                        foreach (var card in item.lstCards.OrderBy(c => c))
                        {
                            if (kickers.Count < kickerCount)
                                kickers.Add(card);
                        }
                    }
                    else if (kickerSize == 2 && item.lstCards.Count >= 2 && item.cardNumber < ECardNumberType.SmallJoker)
                    {
                        kickers.AddRange(item.lstCards.OrderBy(c => c).Take(2));
                    }
                }
                if (kickers.Count != kickerCount * kickerSize)
                    continue;
                body.AddRange(kickers);
                if (IsGreaterCards(body, lastCards))
                    results.Add(body);
            }

            if (last.formType != ECardFormType.Bomb)
            {
                foreach (var item in items.Values.Where(i => i.lstCards.Count == 4).OrderBy(i => i.cardNumber))
                {
                    results.Add(item.lstCards.ToList());
                }
            }
            if (items.ContainsKey(ECardNumberType.SmallJoker) && items.ContainsKey(ECardNumberType.BigJoker))
            {
                results.Add(new List<uint> { (uint)ECardId.SmallJoker, (uint)ECardId.BigJoker });
            }
            return results;
        }

        // list helpers of the hand analysis

        /// <summary>Removes each of the items once; gives the list back.</summary>
        public static void RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> self, Func<KeyValuePair<TKey, TValue>, bool> match)
        {
            foreach (var item in self.Where(match).ToList())
            {
                self.Remove(item.Key);
            }
        }

        /// <summary>Reverses the list in place; gives it back.</summary>
        public static List<T> ReverseSelf<T>(this List<T> self)
        {
            self.Reverse();
            return self;
        }

        /// <summary>A new list of the items of both.</summary>
        public static List<T> AddCollection<T>(this List<T> self, IEnumerable<T> items)
        {
            var result = self.ToList();
            result.AddRange(items);
            return result;
        }

        public static string MembersString<T>(this IEnumerable<T> self)
        {
            return string.Join(",", self);
        }
    }
}
