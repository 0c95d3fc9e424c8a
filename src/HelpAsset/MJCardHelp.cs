using System.Collections.Generic;
using System.Linq;
using Protocols.Majiang;

namespace HelpAsset
{
    /// <summary>
    /// The mahjong tiles: 108 card ids, four of each of the 27 kinds (wan, tiao, tong 1 to 9).
    /// Kind k (EMJCardType) has the card ids 4k-3 to 4k.
    /// </summary>
    public static class MJCardHelp
    {
        public const int KindCount = 27;
        public const uint MaxCardId = KindCount * 4;

        public static EMJCardType GetMJType(uint cardid)
        {
            if (cardid == 0 || cardid > MaxCardId)
            {
                return EMJCardType.NoCard;
            }
            return (EMJCardType)((cardid - 1) / 4 + 1);
        }

        /// <summary>The suit of a kind: wan (Multi), tiao or tong.</summary>
        public static EMahjongCard GetEMahjongCard(EMJCardType cardType)
        {
            int kind = (int)cardType;
            if (kind < 1 || kind > KindCount)
            {
                return EMahjongCard.Undefined;
            }
            return (EMahjongCard)((kind - 1) / 9 + 1);
        }

        /// <summary>The kind at row colorIndex (0 wan, 1 tiao, 2 tong; 3 the honours, which these games lack), point 1 to 9.</summary>
        public static EMJCardType GetVectorCardType(int colorIndex, int point)
        {
            if (colorIndex < 0 || colorIndex > 2 || point < 1 || point > 9)
            {
                return EMJCardType.NoCard;
            }
            return (EMJCardType)(colorIndex * 9 + point);
        }

        /// <summary>The point (1 to 9) of a kind within its suit.</summary>
        public static int GetPoint(EMJCardType cardType) => ((int)cardType - 1) % 9 + 1;

        /// <summary>How many cards of each kind (index 1 to 27).</summary>
        public static int[] CountKinds(IEnumerable<uint> cards)
        {
            int[] counts = new int[KindCount + 1];
            foreach (var cardid in cards)
            {
                var kind = GetMJType(cardid);
                if (kind != EMJCardType.NoCard)
                {
                    counts[(int)kind]++;
                }
            }
            return counts;
        }

        /// <summary>
        /// Whether the kinds form melds only (three alike, or three in a row of one suit) plus, when withPair, one pair.
        /// </summary>
        public static bool IsAllMelds(int[] counts, bool withPair)
        {
            int[] work = (int[])counts.Clone();
            if (!withPair)
            {
                return CanSplitMelds(work);
            }
            for (int kind = 1; kind <= KindCount; kind++)
            {
                if (work[kind] < 2) continue;
                work[kind] -= 2;
                bool ok = CanSplitMelds(work);
                work[kind] += 2;
                if (ok) return true;
            }
            return false;
        }

        private static bool CanSplitMelds(int[] counts)
        {
            int kind = 1;
            while (kind <= KindCount && counts[kind] == 0) kind++;
            if (kind > KindCount) return true;
            if (counts[kind] >= 3)
            {
                counts[kind] -= 3;
                bool ok = CanSplitMelds(counts);
                counts[kind] += 3;
                if (ok) return true;
            }
            // a run starts at the lowest kind left and stays in its suit
            if (GetPoint((EMJCardType)kind) <= 7 && counts[kind + 1] > 0 && counts[kind + 2] > 0)
            {
                counts[kind]--; counts[kind + 1]--; counts[kind + 2]--;
                bool ok = CanSplitMelds(counts);
                counts[kind]++; counts[kind + 1]++; counts[kind + 2]++;
                if (ok) return true;
            }
            return false;
        }

        /// <summary>Seven pairs: fourteen cards in the hand, every kind held twice or four times.</summary>
        public static bool IsSevenPairs(int[] counts)
        {
            int total = 0;
            for (int kind = 1; kind <= KindCount; kind++)
            {
                if (counts[kind] % 2 != 0) return false;
                total += counts[kind];
            }
            return total == 14;
        }

        /// <summary>The suits of the cards.</summary>
        public static HashSet<EMahjongCard> GetSuits(IEnumerable<uint> cards) =>
            new HashSet<EMahjongCard>(cards.Select(card => GetEMahjongCard(GetMJType(card))).Where(suit => suit != EMahjongCard.Undefined));

        /// <summary>How many of the cards are of the kind.</summary>
        internal static int CountOfKind(IEnumerable<uint> cards, EMJCardType cardType) => cards.Count(card => GetMJType(card) == cardType);

        /// <summary>The cards with one card of the kind added (a copy the cards do not hold).</summary>
        internal static List<uint> WithKind(IEnumerable<uint> cards, EMJCardType cardType)
        {
            var res = cards.ToList();
            res.Add(FreeCardOfKind(res, cardType));
            return res;
        }

        internal static uint FreeCardOfKind(IEnumerable<uint> cards, EMJCardType cardType)
        {
            uint last = (uint)cardType * 4;
            for (uint cardid = last - 3; cardid <= last; cardid++)
            {
                if (!cards.Contains(cardid)) return cardid;
            }
            return last;
        }

        /// <summary>One card of each kind in the hand.</summary>
        internal static List<uint> DistinctKindCards(IEnumerable<uint> handCards) =>
            handCards.GroupBy(card => GetMJType(card)).Select(group => group.Max()).ToList();
    }

    /// <summary>A hand counted by suit row (0 wan, 1 tiao, 2 tong, 3 honours): [row][0] the row's total, [row][point] the count of a point.</summary>
    public class VecCards
    {
        public int[][] m_vecCards = new int[4][] { new int[12], new int[12], new int[12], new int[12] };

        public void FillHandCards(IEnumerable<uint> handCards)
        {
            foreach (var cardid in handCards)
            {
                AddCard(cardid);
            }
        }

        public void FillMingAndHandCards(IEnumerable<uint> handCards, IEnumerable<MingCardItem> showCards)
        {
            FillHandCards(handCards);
            foreach (var item in showCards)
            {
                FillHandCards(item.showCards);
            }
        }

        private void AddCard(uint cardid)
        {
            var kind = MJCardHelp.GetMJType(cardid);
            if (kind == EMJCardType.NoCard) return;
            int row = ((int)kind - 1) / 9;
            m_vecCards[row][0]++;
            m_vecCards[row][MJCardHelp.GetPoint(kind)]++;
        }
    }
}
