/*
 * Splits a hand of card ids into playing forms (rocket, bombs, aircraft, straights, pair
 * straights, threes, pairs, singles) and scores the split. AnalyzeHandCards runs
 * AnalyzeHandCardsInner once for every order of the four order-dependent form types and keeps the
 * split whose summed Score() is highest. Within one run, each Check* helper groups the remaining
 * cards by rank through ThreeLandlordHelp.GetCardItems, claims cards for its form and removes them
 * from the shared handCards list, so later helpers only see what is left. After a split is found,
 * OptimizeCardForms or OptimizeCardFormsByEnemy1 breaks up low singles and pairs and attaches them
 * as kickers to aircraft and threes. CalCardFormsScore ties analysis, optimisation and scoring
 * together.
 */
using HelpAsset.ThreeLandlord;
using Protocols.ThreeLandlord;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace ThreeLandlord
{
    /// <summary>
    /// 手牌处理帮助类
    /// </summary>
    class HandCardHelp
    {
        /// <summary>
        /// 对手牌进行弧牌分组，并计算牌力值
        /// </summary>
        /// <returns>牌力值</returns>
        public static double CalCardFormsScore(List<UInt32> handCards)
        {
            // Analysis works on copies of handCards, so the caller's list is not emptied here; an
            // analysis that fails yields an empty list.
            List<stCardFormInfo> validTypes = AnalyzeHandCards(handCards);
            // Mutates validTypes in place: low singles and pairs are removed and their cards
            // become kickers or are regrouped.
            OptimizeCardForms(validTypes);
            double result = CalCardFormsScore(validTypes);
            return result;
        }

        /// <summary>
        /// 计算牌型分组的牌力值
        /// </summary>
        public static double CalCardFormsScore(List<stCardFormInfo> srcCardForms)
        {
            // The result is the plain sum of each form's Score(); an empty list, which is what a
            // failed analysis returns, scores 0.
            double result = srcCardForms.Select(item => item.Score()).Sum();

            return result;
        }

        /// <summary>
        /// 优化牌型，找最大单顺/对顺/飞机的带牌方式
        /// </summary>
        /// <param name="srcCardForms"></param>
        public static void OptimizeCardForms(List<stCardFormInfo> srcCardForms)
        {
            // Only singles and pairs up to Card11 are broken up; sorting by maxCardType ascending
            // puts the lowest cards first in the kicker pool.
            List<stCardFormInfo> list = srcCardForms.Where(item => (item.formType == ECardFormType.Pair ||
            item.formType == ECardFormType.Single) && item.maxCardType <= ECardNumberType.Card11)
            .OrderBy(item => item.maxCardType).ToList();

            // These forms leave the list; their cards come back either inside an aircraft or
            // three, or regrouped by CheckParis and CheckSingles at the end.
            srcCardForms.RemoveRange(list);


            List<stCardFormInfo> list2 = srcCardForms.Where(item => item.formType == ECardFormType.Aircraft).ToList();
            List<uint> handCards = new List<uint>();

            //拆解已存在的单牌和对子
            foreach (var item in list)
            {
                // The pool keeps the ascending order of the removed forms, so GetRange(0, n) below
                // always hands out the lowest cards first.
                handCards.AddRange(item.lstCards);
            }

            foreach (var item in list2)
            {
                // An aircraft takes cardTypeCount kickers only when the pool holds at least that
                // many cards; otherwise it stays without kickers.
                if (item.cardTypeCount <= handCards.Count)
                {
                    var splitcard = item.lstCards.ToList();
                    splitcard.AddRange(handCards.GetRange(0, item.cardTypeCount));
                    // The aircraft is rebuilt from its own cards plus the kickers, and the kickers
                    // are then taken out of the pool so that no other form reuses them.
                    item.ResetCards(splitcard);

                    handCards.RemoveRange(splitcard);
                }
            }

            List<stCardFormInfo> list3 = srcCardForms.Where(item => item.formType == ECardFormType.Three).ToList();
            foreach (var item in list3)
            {
                if (item.cardTypeCount <= handCards.Count)
                {
                    if (handCards.Count >= 2)
                    {
                        // A three prefers a pair as its kicker: with a pool of [5,5,8], both 5s go
                        // to the three; with [5,8,8], the first two cards differ in rank, so it
                        // falls through and takes cardTypeCount cards from the front.
                        if (handCards[0].CardNumber() == handCards[1].CardNumber())
                        {
                            var splitcard = item.lstCards.ToList();
                            splitcard.AddRange(handCards.GetRange(0, 2));
                            item.ResetCards(splitcard);

                            handCards.RemoveRange(splitcard);
                            // Skips the single-kicker path below, since this three already has its
                            // pair.
                            continue;
                        }
                    }

                    var currentCards = item.lstCards.ToList();
                    currentCards.AddRange(handCards.GetRange(0, item.cardTypeCount));
                    item.ResetCards(currentCards);

                    handCards.RemoveRange(currentCards);
                }
            }

            //拆对子
            CheckParis(handCards, srcCardForms);
            CheckSingles(handCards, srcCardForms);
        }

        /// <summary>
        /// Variant of OptimizeCardForms that breaks up only singles, and all singles up to Card14;
        /// aircraft and threes take kickers only when the pool holds strictly more cards than
        /// cardTypeCount, and threes get no pair preference.
        /// </summary>
        public static void OptimizeCardFormsByEnemy1(List<stCardFormInfo> srcCardForms)
        {
            List<stCardFormInfo> list = srcCardForms.Where(item => item.formType == ECardFormType.Single && item.maxCardType <= ECardNumberType.Card14)
            .OrderBy(item => item.maxCardType).ToList();

            srcCardForms.RemoveRange(list);

            List<stCardFormInfo> list2 = srcCardForms.Where(item => item.formType == ECardFormType.Aircraft).ToList();
            List<uint> handCards = new List<uint>();

            //拆解已存在的单牌
            foreach (var item in list)
            {
                handCards.AddRange(item.lstCards);
            }

            foreach (var item in list2)
            {
                // Strict comparison: with cardTypeCount 2 the pool needs at least 3 cards before
                // any are attached.
                if (item.cardTypeCount < handCards.Count)
                {
                    var splitcard = item.lstCards.ToList();
                    splitcard.AddRange(handCards.GetRange(0, item.cardTypeCount));
                    item.ResetCards(splitcard);

                    handCards.RemoveRange(splitcard);
                }
            }

            List<stCardFormInfo> list3 = srcCardForms.Where(item => item.formType == ECardFormType.Three).ToList();
            foreach (var item in list3)
            {
                if (item.cardTypeCount < handCards.Count)
                {
                    var currentCards = item.lstCards.ToList();
                    currentCards.AddRange(handCards.GetRange(0, item.cardTypeCount));
                    item.ResetCards(currentCards);

                    handCards.RemoveRange(currentCards);
                }
            }

            //拆对子
            CheckParis(handCards, srcCardForms);
            CheckSingles(handCards, srcCardForms);
        }


        /// <summary>
        /// 分析手牌，实际保存的是分析过程中，牌型得分最高的方式
        /// </summary>
        /// <param name="handCards"></param>
        /// <returns></returns>
        public static List<stCardFormInfo> AnalyzeHandCards(List<UInt32> handCards)
        {
            // Stays empty if no order is tried, and an empty result also sums to a score of 0.
            List<stCardFormInfo> records = new List<stCardFormInfo>();
            double score = 0;
            var validOrders = new List<ECardFormType>();
            //得到各个优先级的顺序，按照炸弹、飞机、顺子、连对处理，得出最大值
            var formsOrders = GetAllGroups();
            for (int i = 0; i < formsOrders.Count; i++)
            {
                var order = formsOrders[i];
                // A fresh copy per order is required because AnalyzeHandCardsInner removes cards
                // from the list it receives.
                List<stCardFormInfo> results = AnalyzeHandCardsInner(handCards.ToList(), order);
                var testScore = CalCardFormsScore(results);
                // While the best score is still zero, every new result replaces the record; after
                // that only a strictly higher score wins, so ties keep the earlier order.
                if (Utility.DoubleExtension.IsEqual(score, 0))
                {
                    score = testScore;
                    records = results;
                    validOrders = order;
                }
                else
                {
                    if (score < testScore)
                    {
                        score = testScore;
                        records = results;
                        validOrders = order;
                    }
                }
            }
            return records;
        }

        /// <summary>
        /// Builds the permutations of the four order-dependent types; the king bomb, the Card13
        /// cards, threes, pairs and singles are handled in fixed positions by
        /// AnalyzeHandCardsInner.
        /// </summary>
        private static List<List<ECardFormType>> GetAllGroups()
        {
            var list = new List<ECardFormType>();
            list.Add((ECardFormType.Bomb));
            list.Add(ECardFormType.Aircraft);
            list.Add(ECardFormType.Straight);
            list.Add(ECardFormType.PairStraight);
            return GetAllGroups(list);
        }

        /// <summary>
        /// Recursive permutation: each element in turn is placed in front of every permutation of
        /// the remaining ones. For 4 types this gives 4 × 6 = 24 lists, and an empty input gives an
        /// empty result.
        /// </summary>
        private static List<List<ECardFormType>> GetAllGroups(List<ECardFormType> inputOrders)
        {
            List<List<ECardFormType>> result = new List<List<ECardFormType>>();
            if (inputOrders.Count == 0) { return result; }
            if (inputOrders.Count == 1)
            {
                var oneItem = inputOrders.ToList();
                result.Add(oneItem);
                return result;
            }
            for (int i = 0; i < inputOrders.Count; i++)
            {
                var item = inputOrders[i];

                var leftItems = inputOrders.ToList();
                leftItems.RemoveAt(i);
                var leftGroups = GetAllGroups(leftItems);
                foreach (var leftItem in leftGroups)
                {
                    // Each leftItem is a new list produced by the recursive call, so inserting the
                    // head at position 0 does not affect the other permutations.
                    leftItem.Insert(0, item);
                    result.Add(leftItem);
                }
            }
            return result;
        }

        /// <summary>
        /// 按照给定顺序进行手牌分析并保存结果
        /// </summary>
        /// <param name="handCards">手牌</param>
        /// <returns></returns>
        public static List<stCardFormInfo> AnalyzeHandCardsInner(List<UInt32> handCards, List<ECardFormType> orders)
        {
            // handCards is consumed as forms claim cards; callers pass a copy so that each order
            // starts from the full hand.
            List<stCardFormInfo> lstResults = new List<stCardFormInfo>();
            //王炸
            CheckKingBomb(handCards, lstResults);

            //两个2 
            CheckTwo(handCards, lstResults);

            // The only order-dependent part: whichever type runs first claims the cards that the
            // later types would have wanted.
            foreach (var item in orders)
            {
                //炸弹处理
                if (item == ECardFormType.Bomb)
                {
                    CheckBombs(handCards, lstResults);
                }
                //飞机处理
                if (item == ECardFormType.Aircraft)
                {
                    CheckAircrafts(handCards, lstResults);
                }
                //顺子处理
                if (item == ECardFormType.Straight)
                {
                    CheckStraights(handCards, lstResults);
                }
                //连对处理
                if (item == ECardFormType.PairStraight)
                {
                    CheckStraightPairs(handCards, lstResults);
                    // Runs right after the pair straights are found, so long pair straights can
                    // give their end pairs to loose cards of the same rank before the other types
                    // run.
                    HandleStraightPairs(handCards, lstResults);
                }
            }
            //三个相同
            CheckThrees(handCards, lstResults);
            //对子处理
            CheckParis(handCards, lstResults);
            //单牌处理
            CheckSingles(handCards, lstResults);
            // Any card still unclaimed makes this order fail; the empty list scores 0, so
            // AnalyzeHandCards keeps it only if no order scores above zero.
            if (handCards.Count != 0)
            {
                Log.LogSys.Warn("[HandCardHelp][AnalyzeHandCards],分析牌型失败,handCards.Count != 0");
                lstResults.Clear();
                return lstResults;
            }

            return lstResults;
        }

        /// <summary>
        /// 考察两个以上的2，将2分离出来
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckTwo(List<UInt32> handCards, List<stCardFormInfo> lstResults)
        {
            // Every card of rank Card13 becomes one form, whatever its count; because this runs
            // first, bombs, straights and aircraft never see these cards, and their own filters
            // also exclude Card13 and above.
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);

            if (kvs.ContainsKey(ECardNumberType.Card13))
            {
                var item = kvs[ECardNumberType.Card13];
                stCardFormInfo cardform11 = new stCardFormInfo();
                cardform11.ResetCards(item.lstCards);
                lstResults.Add(cardform11);
                handCards.RemoveRange(item.lstCards);

            }
        }

        /// <summary>
        /// 拆散所有顺子并重新合并
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void HandleStraights(List<UInt32> handCards, List<stCardFormInfo> lstResults)
        {
            while (CheckStraightSplit(handCards, lstResults))
            {
            }
        }

        /// <summary>
        /// 拆散所有的连对顺子并重新合并
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void HandleStraightPairs(List<UInt32> handCards, List<stCardFormInfo> lstResults)
        {
            var pairs = lstResults.Where(item => item.formType == ECardFormType.PairStraight);
            foreach (var item in pairs.ToList())
            {
                SplitOneStraightPair(handCards, lstResults, item);
            }
        }

        /// <summary>
        /// 考察手牌中是否存在王炸，王炸必然单独成为一个牌型
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckKingBomb(List<uint> handCards, List<stCardFormInfo> lstResults)
        {

            // Card ids 53 and 54 must both be in the hand; a single one is left for the later
            // steps.
            uint min = 53;

            uint max = 54;

            if (handCards.Contains(min) && handCards.Contains(max))
            {
                var records = new List<UInt32>();
                records.Add(min);
                records.Add(max);
                stCardFormInfo info = new stCardFormInfo(records);
                lstResults.Add(info);
                handCards.RemoveRange(records);
            }
        }

        /// <summary>
        /// 考察手牌中是否存在炸弹
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckBombs(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Every rank with four or more cards becomes one form made of all its cards.
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            foreach (var item in kvs)
            {
                if (item.Value.lstCards.Count < 4) { continue; }

                stCardFormInfo info = new stCardFormInfo(item.Value.lstCards);
                lstResults.Add(info);
                handCards.RemoveRange(item.Value.lstCards);

            }
        }

        /// <summary>
        /// 考察手牌中是否有飞机
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckAircrafts(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            // Only ranks with at least three cards and below Card13 can join an aircraft, and at
            // least two such ranks are needed.
            kvs.RemoveAll(item => item.Value.lstCards.Count < 3);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);
            if (kvs.Count < 2)
            {
                return;
            }

            var keys = kvs.Keys.ToList();
            var lstDels = new List<ECardNumberType>();
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                lstDels.Add(keys[i]);
                // A run ends at the last key or before a gap; for example, keys 5,6,7,9 give the
                // run 5-6-7, while 9 alone is dropped and left for CheckThrees.
                if (i == keys.Count - 1 || keys[i] + 1 != keys[i + 1])
                {
                    if (lstDels.Count > 1)
                    {
                        var cards = new List<uint>();
                        foreach (var item in lstDels)
                        {
                            // Exactly three cards per rank are taken, so a rank with four cards
                            // (when bombs run later) leaves one card in the hand.
                            cards.AddRange(kvs[item].lstCards.GetRange(0, 3));
                        }
                        var info = new stCardFormInfo(cards);
                        lstResults.Add(info);

                        handCards.RemoveRange(cards);
                    }

                    lstDels.Clear();
                }
            }

        }

        /// <summary>
        /// 考察手牌中是否有三张相同的
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckThrees(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            foreach (var item in kvs)
            {
                // Exactly three: a rank with more or fewer cards is left for another step.
                if (item.Value.lstCards.Count == 3)
                {
                    stCardFormInfo cardform = new stCardFormInfo();
                    cardform.ResetCards(item.Value.lstCards);
                    lstResults.Add(cardform);
                    handCards.RemoveRange(item.Value.lstCards);
                }
            }
        }

        /// <summary>
        /// 考察手牌中是否有对
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckParis(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            foreach (var item in kvs)
            {
                if (item.Value.lstCards.Count == 2)
                {
                    stCardFormInfo cardform = new stCardFormInfo();
                    cardform.ResetCards(item.Value.lstCards);
                    lstResults.Add(cardform);
                    handCards.RemoveRange(item.Value.lstCards);
                }
            }
        }

        /// <summary>
        /// 考察手牌中是否有单牌
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckSingles(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            foreach (var item in kvs)
            {
                if (item.Value.lstCards.Count == 1)
                {
                    stCardFormInfo cardform = new stCardFormInfo();
                    cardform.ResetCards(item.Value.lstCards);
                    lstResults.Add(cardform);
                    handCards.RemoveRange(item.Value.lstCards);
                }
            }
        }

        /// <summary>
        /// 考察手牌中是否有连对
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckStraightPairs(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Same run detection as aircraft, but needing two cards per rank and runs of three
            // ranks or more; for example, pairs at 4,5,6 and 8 give one 6-card form for 4-6, and 8
            // stays in the hand.
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Value.lstCards.Count < 2);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);

            if (kvs.Count < 3)
            {
                return;
            }

            var keys = kvs.Keys.ToList();
            var lstDels = new List<ECardNumberType>();
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                lstDels.Add(keys[i]);
                // The run is closed at the last key or at a gap; runs of one or two ranks are
                // discarded.
                if (i == keys.Count - 1 || keys[i] + 1 != keys[i + 1])
                {
                    if (lstDels.Count > 2)
                    {
                        var cards = new List<uint>();
                        foreach (var item in lstDels)
                        {
                            cards.AddRange(kvs[item].lstCards.GetRange(0, 2));
                        }
                        var info = new stCardFormInfo(cards);
                        lstResults.Add(info);

                        handCards.RemoveRange(cards);
                    }

                    lstDels.Clear();
                }
            }
        }

        /// <summary>
        /// 考察手牌中是否有顺子
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static void CheckStraights(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            while (CheckStraightOneTurn(handCards, lstResults)) { };
            // Once no more straights can be extracted, existing straights are repeatedly trimmed
            // until no split succeeds.
            HandleStraights(handCards, lstResults);
        }

        /// <summary>
        /// 考察顺子，循环次数的一次，实际执行次数不一定是这么多，主要是轮询中从后面开始
        /// 避免递归无限循环结构（递归结构和循环结构不能造成内存共享）
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        private static bool CheckStraightOneTurn(List<uint> handCards, List<stCardFormInfo> lstResults)
        {

            // Any rank below Card13 with at least one card counts, so a rank held twice can feed
            // two successive straights.
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);
            var keys = kvs.Keys.ToList();
            var lstDels = new List<ECardNumberType>();
            keys.Sort();
            while (true)
            {
                //最后一轮要小心
                if (keys.Count == 0) { break; }
                var cur = keys[0];
                keys.RemoveAt(0);
                if (lstDels.Count == 0)
                {
                    lstDels.Add(cur);
                }
                else
                {
                    var last = lstDels[lstDels.Count - 1];
                    // A gap closes the current run; runs shorter than five ranks are discarded and
                    // a new run starts at cur.
                    if (last + 1 != cur) //非常规
                    {
                        if (lstDels.Count >= 5)
                        {
                            var cards = new List<uint>();
                            foreach (var item in lstDels)
                            {
                                // One card of each rank is taken, namely the first card
                                // GetCardItems lists for it.
                                cards.Add(kvs[item].lstCards[0]);
                            }
                            var info = new stCardFormInfo(cards);
                            lstResults.Add(info);

                            handCards.RemoveRange(cards);
                            // Returns after a single straight so that the caller regroups the
                            // hand; two copies of ranks 3-7 thus yield two separate straights
                            // across two calls.
                            return true;

                        }
                        else
                        {
                            lstDels.Clear();
                            lstDels.Add(cur);
                        }

                    }
                    else
                    {
                        lstDels.Add(cur);
                    }
                }

            }

            // Handles a run that reaches the end of the keys, such as 8-12 with no gap after it.
            if (lstDels.Count >= 5)
            {
                var cards = new List<uint>();
                foreach (var item in lstDels)
                {
                    cards.Add(kvs[item].lstCards[0]);
                }
                var info = new stCardFormInfo(cards);
                lstResults.Add(info);

                handCards.RemoveRange(cards);
                return true;
            }


            return false;
        }

        private static bool CheckStraightSplit(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var straights = lstResults.Where(item => item.formType == ECardFormType.Straight);
            bool isSplitted = false;
            // ToList snapshots the straights because SplitOneStraight adds new forms to lstResults
            // while the loop runs; the result is true if any straight was split.
            foreach (var item in straights.ToList())
            {
                if (SplitOneStraight(handCards, lstResults, item))
                {
                    isSplitted = true;
                }
            }
            return isSplitted;
        }

        private static void SplitOneStraightPair(List<uint> handCards, List<stCardFormInfo> lstResults, stCardFormInfo straightPairInfo)
        {
            // Needs more than three ranks, so the pair straight stays valid after losing one end
            // pair.
            if (straightPairInfo.cardTypeCount <= 3) { return; }
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);
            var cards = straightPairInfo.lstCards.ToList();
            cards.Sort();
            // The rank of the first card after sorting is checked against the loose cards in the
            // hand.
            var first = cards[0].CardNumber();
            if (kvs.ContainsKey(first))
            {
                var items = cards.GetRange(0, 2);
                // The first two cards of the pair straight plus one loose card of that rank form a
                // three; for example, 55-66-77-88 with a loose 5 becomes 555 and 66-77-88.
                items.Add(kvs[first].lstCards[0]);
                handCards.Remove(kvs[first].lstCards[0]);
                stCardFormInfo cardForm = new stCardFormInfo();
                cardForm.ResetCards(items);
                lstResults.Add(cardForm);
                cards = cards.RemoveRange(items);
                straightPairInfo.ResetCards(cards);
            }

            // The counts are checked again after the low end may have shrunk, before the high end
            // is tried the same way.
            if (straightPairInfo.cardTypeCount <= 3) { return; }
            kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);
            cards = straightPairInfo.lstCards.ToList();
            cards.Sort();
            var last = cards[cards.Count - 1].CardNumber();
            if (kvs.ContainsKey(last))
            {
                var items = cards.GetRange(cards.Count - 2, 2);
                items.Add(kvs[last].lstCards[0]);
                handCards.Remove(kvs[last].lstCards[0]);
                stCardFormInfo cardForm = new stCardFormInfo();
                cardForm.ResetCards(items);
                lstResults.Add(cardForm);
                cards = cards.RemoveRange(items);
                straightPairInfo.ResetCards(cards);
            }
        }

        /// <summary>
        /// 拆牌顺子，对顺子内的排序从左边开始，一个一个向右进行轮询
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <param name="straightInfo"></param>
        /// <returns></returns>
        private static bool SplitOneStraight(List<uint> handCards, List<stCardFormInfo> lstResults, stCardFormInfo straightInfo)
        {
            var cardsLeft = straightInfo.lstCards.ToList();
            cardsLeft.Sort();
            // rounds = Count - 5 keeps at least five cards in the trimmed straight; for example, a
            // 7-card straight tries removing 1 or 2 cards, while a 5-card straight is never split.
            var rounds = cardsLeft.Count - 5;
            for (int k = 1; k <= rounds; k++)
            {

                // Takes the k lowest cards, trying k = 1 first so the smallest cut that forms
                // something is used.
                var items = cardsLeft.ToList().GetRange(0, k);//这里容易出错，如果weitem.ToList()就会变成在straightInfo上循环
                // Copies are passed so that a failed attempt leaves handCards untouched.
                var calResult = SplitOneStraightOneTurn(handCards.ToList(), items.ToList());
                if (calResult != null)
                {
                    lstResults.Add(calResult);
                    handCards.RemoveRange(calResult.lstCards);
                    // The straight keeps only the cards not moved into the new form.
                    var left = cardsLeft.RemoveRange(items);
                    straightInfo.ResetCards(left);

                    return true;
                }
            }

            cardsLeft = straightInfo.lstCards.ToList();
            cardsLeft.Sort();
            // Second pass: the same search from the high end of the straight.
            cardsLeft.ReverseSelf();
            rounds = cardsLeft.Count - 5;
            for (int k = 1; k <= rounds; k++)
            {
                var items = cardsLeft.ToList().GetRange(0, k);//这里容易出错，如果weitem.ToList()就会变成在straightInfo上循环
                var calResult = SplitOneStraightOneTurn(handCards.ToList(), items.ToList());
                if (calResult != null)
                {
                    lstResults.Add(calResult);
                    handCards.RemoveRange(calResult.lstCards);
                    var left = cardsLeft.RemoveRange(items);
                    straightInfo.ResetCards(left);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to turn the cut cards plus loose hand cards into a new form, in this order: a
        /// straight, then pair partners (only for 3 or more cards), then a three (only for exactly
        /// 1 card); returns null if none fits.
        /// </summary>
        private static stCardFormInfo SplitOneStraightOneTurn(List<uint> handCards, List<uint> lstDelCards)
        {
            var calResult = SplitOneStraightByStraight(handCards.ToList(), lstDelCards.ToList());
            if (calResult != null)
            {
                return calResult;
            }
            //将连对顺子与好的组合；常见组合添加、replace牌型分割
            if (lstDelCards.Count >= 3)
            {
                calResult = SplitOneStraightByStraightPair(handCards.ToList(), lstDelCards.ToList());
                if (calResult != null)
                {
                    return calResult;
                }
            }

            //判断准则为  单牌 优先 对牌 三张牌
            if (lstDelCards.Count == 1)//单个 且只剩余一种牌
            {
                calResult = SplitOneStraightByThree(handCards.ToList(), lstDelCards.ToList());
                if (calResult != null)
                {
                    return calResult;
                }
            }

            return calResult;
        }

        private static stCardFormInfo SplitOneStraightByStraight(List<UInt32> handCards, List<UInt32> lstDelCards)
        {
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);
            var keys = kvs.Keys.ToList();
            keys.Sort();
            var lstCardNumbers = lstDelCards.Select(cardid => cardid.CardNumber()).ToList();
            var lstWant = new List<ECardNumberType>();
            lstWant.AddRange(lstCardNumbers);
            lstWant.Sort();
            List<UInt32> lstRecords = new List<uint>();
            bool isAdd = true;
            // Grows the range of ranks one step at a time, preferring downward; continue restarts
            // so the low end keeps extending before the high end is tried.
            while (isAdd)
            {
                lstWant.Sort();
                isAdd = false;
                var first = lstWant[0];
                var end = lstWant[lstWant.Count - 1];
                // Extension never goes below Card1 or above Card12, matching the exclusion of
                // Card13 and higher ranks.
                if (first != ECardNumberType.Card1)
                {
                    var num = first - 1;
                    if (kvs.ContainsKey(num))
                    {
                        isAdd = true;
                        lstRecords.Add(kvs[num].lstCards[0]);
                        lstWant.Add(num);
                        continue;
                    }
                }
                if (end != ECardNumberType.Card12)
                {
                    var num = end + 1;
                    if (kvs.ContainsKey(num))
                    {
                        isAdd = true;
                        lstRecords.Add(kvs[num].lstCards[0]);
                        lstWant.Add(num);
                    }
                }
            }

            // Five or more ranks, counting the cut cards, make a new straight; for example, cut
            // ranks 3,4 plus loose 5,6,7 give 3-7.
            if (lstWant.Count >= 5)
            {
                var lstResults = new List<uint>();
                lstResults.AddRange(lstDelCards);
                lstResults.AddRange(lstRecords);
                lstResults.Sort();
                stCardFormInfo info = new stCardFormInfo(lstResults);
                return info;
            }

            return null;

        }

        private static stCardFormInfo SplitOneStraightByStraightPair(List<UInt32> handCards, List<UInt32> lstDelCards)
        {
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);

            List<UInt32> records = new List<UInt32>();
            var lstCardNumbers = lstDelCards.Select(cardid => cardid.CardNumber()).ToList();

            // Every cut rank needs a loose card of the same rank; one miss returns null.
            foreach (var item in lstCardNumbers)
            {
                if (!kvs.ContainsKey(item))
                {
                    return null;
                }
                else
                {
                    records.Add(kvs[item].lstCards[0]);
                }
            }
            // The result holds 2k cards, one loose card and one cut card for each rank.
            records.AddRange(lstDelCards);

            stCardFormInfo info = new stCardFormInfo();
            info.ResetCards(records);
            return info;
        }

        private static stCardFormInfo SplitOneStraightByThree(List<UInt32> handCards, List<UInt32> lstDelCards)
        {
            // Only a single cut card can become a three.
            if (lstDelCards.Count != 1) { return null; }

            var cardNumber = lstDelCards[0].CardNumber();
            var kvs = ThreeLandlordHelp.GetCardItems(handCards);
            kvs.RemoveAll(item => item.Key >= ECardNumberType.Card13);

            if (!kvs.ContainsKey(cardNumber))
            {
                return null;
            }
            // Two loose cards of that rank are needed; they join the cut card to make three of a
            // kind.
            if (kvs[cardNumber].lstCards.Count < 2) { return null; }

            var records = kvs[cardNumber].lstCards.GetRange(0, 2);
            records.AddRange(lstDelCards);
            stCardFormInfo info = new stCardFormInfo();
            info.ResetCards(records);
            return info;
        }
    }
}
