using System.Collections.Generic;
using System.Linq;
using HelpAsset.ThreeLandlord;
using Protocols.ThreeLandlord;

namespace AIConfig
{
    /// <summary>The robot's landlord play: the form of counted cards, the play that peels a hand apart, and the plays that press the last one.</summary>
    public static class LandlordHelp
    {
        private static Dictionary<ECardNumberType, int> CountsOf(stValueCardsItem item)
        {
            var counts = new Dictionary<ECardNumberType, int>();
            counts.SetValueCards(item);
            return counts;
        }

        /// <summary>The form the counted cards make (None when they make no single form) and its value.</summary>
        public static stCardFormData GetCardFormType(Dictionary<ECardNumberType, int> cards)
        {
            var info = ThreeLandlordHelp.AnalyzeCounts(cards);
            return new stCardFormData(info.formType, info.minCardType, info.maxCardType);
        }

        public static stCardFormData GetCardFormType(stValueCardsItem item)
        {
            return GetCardFormType(CountsOf(item));
        }

        /// <summary>Whether the cards hold a bomb or the 王炸.</summary>
        public static bool HasBoom(Dictionary<ECardNumberType, int> cards)
        {
            if (cards.GetValueOrDefault(ECardNumberType.SmallJoker) > 0 && cards.GetValueOrDefault(ECardNumberType.BigJoker) > 0)
                return true;
            return cards.Any(item => item.Key <= ECardNumberType.Two && item.Value == 4);
        }

        /// <summary>Whether the cards left make one play.</summary>
        public static bool IsOneCardForm(Dictionary<ECardNumberType, int> cards)
        {
            return GetCardFormType(cards).formType != ECardFormType.None;
        }

        /// <summary>
        /// The play taken off the hand when its worth is counted: the 王炸 and the bombs, then the longest aircraft
        /// (with wings), straight and pair straight, then a three with a kicker, then the lowest pair or single.
        /// </summary>
        public static stValueCardsItem HandOutCardInner(AIHandCardRole role)
        {
            var cards = role.valueCards;
            var result = new stValueCardsItem();
            int Count(ECardNumberType n) => cards.GetValueOrDefault(n);

            if (Count(ECardNumberType.SmallJoker) > 0 && Count(ECardNumberType.BigJoker) > 0)
            {
                result.Add(ECardNumberType.SmallJoker);
                result.Add(ECardNumberType.BigJoker);
                return result;
            }
            for (var n = ECardNumberType.Three; n <= ECardNumberType.Two; n++)
            {
                if (Count(n) == 4)
                {
                    result.Add(n, 4);
                    return result;
                }
            }

            // the longest row of numbers holding at least need cards, of at least minLength
            (ECardNumberType, int) LongestRow(int need, int minLength)
            {
                var bestStart = ECardNumberType.invalid;
                int bestLength = 0;
                for (var start = ECardNumberType.Three; start <= ECardNumberType.A; start++)
                {
                    int length = 0;
                    while (start + length <= ECardNumberType.A && Count(start + length) >= need)
                        length++;
                    if (length >= minLength && length > bestLength)
                    {
                        bestStart = start;
                        bestLength = length;
                    }
                }
                return (bestStart, bestLength);
            }

            // the lowest numbers outside the row that hold exactly size cards (the lone ones first)
            List<ECardNumberType> Kickers(ECardNumberType start, int length, int size, int want)
            {
                var lst = new List<ECardNumberType>();
                for (var n = ECardNumberType.Three; n <= ECardNumberType.BigJoker && lst.Count < want; n++)
                {
                    if (n >= start && n < start + length)
                        continue;
                    if (Count(n) == size)
                        lst.Add(n);
                }
                return lst;
            }

            var plane = LongestRow(3, 2);
            if (plane.Item2 > 0)
            {
                for (var n = plane.Item1; n < plane.Item1 + plane.Item2; n++)
                    result.Add(n, 3);
                var singles = Kickers(plane.Item1, plane.Item2, 1, plane.Item2);
                var pairs = Kickers(plane.Item1, plane.Item2, 2, plane.Item2);
                if (singles.Count == plane.Item2)
                    singles.ForEach(n => result.Add(n, 1));
                else if (pairs.Count == plane.Item2)
                    pairs.ForEach(n => result.Add(n, 2));
                return result;
            }
            var straight = LongestRow(1, 5);
            if (straight.Item2 > 0)
            {
                for (var n = straight.Item1; n < straight.Item1 + straight.Item2; n++)
                    result.Add(n, 1);
                return result;
            }
            var pairStraight = LongestRow(2, 3);
            if (pairStraight.Item2 > 0)
            {
                for (var n = pairStraight.Item1; n < pairStraight.Item1 + pairStraight.Item2; n++)
                    result.Add(n, 2);
                return result;
            }
            for (var n = ECardNumberType.Three; n <= ECardNumberType.Two; n++)
            {
                if (Count(n) == 3)
                {
                    result.Add(n, 3);
                    var single = Kickers(n, 1, 1, 1);
                    var pair = Kickers(n, 1, 2, 1);
                    if (single.Count == 1)
                        result.Add(single[0], 1);
                    else if (pair.Count == 1)
                        result.Add(pair[0], 2);
                    return result;
                }
            }
            for (var n = ECardNumberType.Three; n <= ECardNumberType.BigJoker; n++)
            {
                if (Count(n) > 0)
                {
                    result.Add(n, Count(n));
                    return result;
                }
            }
            return result;
        }

        /// <summary>The robot's own lead, by the state of its seat.</summary>
        public static stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
        {
            return room.self.CurrRoleState.HandOutCardsAcitve(room);
        }

        /// <summary>The robot's answer to the last play, by the state of its seat (empty to pass).</summary>
        public static List<uint> HandOutCardPressCard(AIRoomInfo room)
        {
            return room.self.CurrRoleState.HandOutCardsPress(room);
        }

        /// <summary>Of the plays of the last play's form that beat it, the one that leaves the hand worth most; empty when none does.</summary>
        private static List<uint> PressSameForm(AIRoomInfo room)
        {
            var self = room.self;
            var last = room.lastOutCardForm;
            var candidates = ThreeLandlordHelp.GetGreaterCandidates(self.HandCards, last.lstCards)
                .Where(cards => ThreeLandlordHelp.GetCardFormType(cards) == last.formType).ToList();
            List<uint> best = new List<uint>();
            int bestValue = int.MinValue;
            foreach (var cards in candidates)
            {
                var numbers = cards.Select(card => card.CardNumber()).ToList();
                numbers.ForEach(n => self.valueCards[n]--);
                int value = self.GetHandCardValue().FinalValue;
                numbers.ForEach(n => self.valueCards[n]++);
                if (value > bestValue)
                {
                    bestValue = value;
                    best = self.GetCardIdsFromValues(numbers);
                }
            }
            return best;
        }

        public static List<uint> HandOutCardPressCardSingle(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardPair(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardThree(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardStraight(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardStraightPair(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardAircraft(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardThreeOne(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardThreeTwo(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardAircraftWing1(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardAircraftWing2(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardFourTwo(AIRoomInfo room) => PressSameForm(room);
        public static List<uint> HandOutCardPressCardFourFour(AIRoomInfo room) => PressSameForm(room);

        /// <summary>A higher bomb, else the 王炸, else nothing.</summary>
        public static List<uint> HandOutCardPressCardBomb(AIRoomInfo room)
        {
            var lst = PressSameForm(room);
            if (lst.Count != 0)
                return lst;
            var self = room.self;
            if (self.valueCards[ECardNumberType.SmallJoker] > 0 && self.valueCards[ECardNumberType.BigJoker] > 0)
                return self.GetCardIdsFromValues(new List<ECardNumberType> { ECardNumberType.SmallJoker, ECardNumberType.BigJoker });
            return new List<uint>();
        }
    }
}
