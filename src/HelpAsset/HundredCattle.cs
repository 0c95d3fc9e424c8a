using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.HundredCattle;
using Utility;

namespace HelpAsset.Hundred
{
    /// <summary>
    /// The niuniu rules of HundredCattle. A card is 1 to 52: its rank is (card - 1) % 13 + 1 (A = 1 ... K = 13), its suit
    /// (card - 1) / 13 (0 方块, 1 梅花, 2 红桃, 3 黑桃; 0 and 2 red). Its point is its rank, 10 for 10 J Q K.
    /// </summary>
    public static class HundredCattleHelp
    {
        public static int Rank(uint card) => (int)((card - 1) % 13) + 1;

        public static int Suit(uint card) => (int)((card - 1) / 13);

        public static int Point(uint card) => Math.Min(Rank(card), 10);

        /// <summary>Sets the form of the five cards.</summary>
        public static void GetFormType(stCardInfo cardInfo)
        {
            cardInfo.formType = GetFormType(cardInfo.handcards);
        }

        /// <summary>The strongest form the five cards make (ECardFormType lists them weakest first).</summary>
        public static ECardFormType GetFormType(List<uint> cards)
        {
            if (cards == null || cards.Count != 5) return ECardFormType.None;

            var ranks = cards.Select(Rank).OrderBy(r => r).ToList();
            var rankCounts = ranks.GroupBy(r => r).Select(g => g.Count()).OrderByDescending(c => c).ToList();
            int pointSum = cards.Sum(Point);
            bool flush = cards.Select(Suit).Distinct().Count() == 1;
            bool straight = rankCounts.Count == 5 && ranks[4] - ranks[0] == 4;
            bool allBelowFive = ranks.All(r => r < 5);

            if (rankCounts[0] == 4) return ECardFormType.Bomb;
            if (allBelowFive && pointSum <= 10) return ECardFormType.FiveLittle;
            if (allBelowFive) return ECardFormType.FiveSmall;
            if (flush && straight) return ECardFormType.SequenceFlower;
            if (rankCounts[0] == 3 && rankCounts[1] == 2) return ECardFormType.Gourd;
            if (flush) return ECardFormType.GoldFlower;
            if (straight) return ECardFormType.SequenceCard;
            if (ranks.All(r => r > 10)) return ECardFormType.GoldBull;
            if (ranks[0] == 10 && ranks.Skip(1).All(r => r > 10)) return ECardFormType.SilverBull;

            int niu = GetNiu(cards);
            if (niu == 10) return ECardFormType.BULLBULL;
            if (niu > 0) return ECardFormType.Cattle1 + (niu - 1);

            bool oneColour = cards.Select(c => Suit(c) % 2).Distinct().Count() == 1;
            if (oneColour) return ECardFormType.SameColour;
            if (pointSum % 10 == 0) return ECardFormType.TenPoint;
            return ECardFormType.CommonCard;
        }

        /// <summary>The best niu of the five cards: three make a multiple of ten, the other two's points mod 10 are the
        /// niu (10 for niuniu); 0 when no three cards make a multiple of ten.</summary>
        public static int GetNiu(List<uint> cards)
        {
            int best = 0;
            int sum = cards.Sum(Point);
            for (int i = 0; i < 5; i++)
                for (int j = i + 1; j < 5; j++)
                    for (int k = j + 1; k < 5; k++)
                    {
                        if ((Point(cards[i]) + Point(cards[j]) + Point(cards[k])) % 10 != 0) continue;
                        int rest = (sum - Point(cards[i]) - Point(cards[j]) - Point(cards[k])) % 10;
                        best = Math.Max(best, rest == 0 ? 10 : rest);
                    }
            return best;
        }

        /// <summary>
        /// The banker's five cards against an area's: the stronger form wins. On equal forms a bomb or a gourd compares
        /// the rank of its four or three, any other form its highest card, by rank and then by suit, so there is no draw.
        /// </summary>
        public static ECompareResult CommonCompareCard(List<uint> bankerCards, List<uint> otherCards)
        {
            var bankerForm = GetFormType(bankerCards);
            var otherForm = GetFormType(otherCards);
            if (bankerForm != otherForm) return bankerForm > otherForm ? ECompareResult.Win : ECompareResult.Lose;

            if (bankerForm == ECardFormType.Bomb || bankerForm == ECardFormType.Gourd)
            {
                return SetRank(bankerCards) > SetRank(otherCards) ? ECompareResult.Win : ECompareResult.Lose;
            }
            return CardValue(bankerCards.OrderByDescending(CardValue).First()) > CardValue(otherCards.OrderByDescending(CardValue).First())
                ? ECompareResult.Win : ECompareResult.Lose;
        }

        private static int CardValue(uint card) => Rank(card) * 4 + Suit(card);

        private static int SetRank(List<uint> cards) => cards.GroupBy(Rank).OrderByDescending(g => g.Count()).First().Key;
    }
}

namespace HelpAsset
{
    /// <summary>Deals a chosen niuniu form out of the card pool, for the rounds whose result the room steers.</summary>
    public class BuffHundredCattle
    {
        private const int MaxTries = 20000;

        /// <summary>A form drawn by the weights; None when there is none to draw.</summary>
        public ECardFormType getBufferType(Dictionary<ECardFormType, uint> weights)
        {
            long total = weights.Values.Sum(w => (long)w);
            if (total <= 0) return ECardFormType.None;
            long hit = (long)(Random.Shared.NextDouble() * total);
            foreach (var item in weights)
            {
                if (hit < item.Value) return item.Key;
                hit -= item.Value;
            }
            return weights.Keys.Last();
        }

        /// <summary>Takes five cards of the pool that make the form into handcards; five from the pool's top when no
        /// such five turn up.</summary>
        public void RandomBuffCards(ECardFormType type, List<uint> poolCards, List<uint> handcards)
        {
            var chosen = poolCards.Take(5).ToList();
            var pick = new List<uint>(5);
            for (int tries = 0; tries < MaxTries && poolCards.Count >= 5; tries++)
            {
                pick.Clear();
                while (pick.Count < 5)
                {
                    var card = poolCards[RandomHelp.RandomInt(poolCards.Count)];
                    if (!pick.Contains(card)) pick.Add(card);
                }
                if (Hundred.HundredCattleHelp.GetFormType(pick) == type)
                {
                    chosen = pick.ToList();
                    break;
                }
            }
            handcards.Clear();
            handcards.AddRange(chosen);
            poolCards.RemoveRange(chosen);
        }
    }
}
