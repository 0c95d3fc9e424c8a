/*
 * Splits a hand of card ids into play forms for a Landlord game and scores the split.
 * AnalyzeHandCards runs AnalyzeHandCardsInner once for every ordering of the bomb, aircraft,
 * straight and straight-pair extractors, each time on a copy of the hand, and keeps the
 * highest-scoring result. In each run, the extractors share the remaining-hand list, from which
 * they remove the cards they claim, and an output form list that they append to. Straights and
 * straight pairs are then trimmed at their ends when those cards form better groups with
 * leftovers. OptimizeCardForms can then attach low singles and pairs to aircraft and three forms
 * before the final CalCardFormsScore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HelpAsset.Landlord;
using Protocols.LandlordOnline;
using Utility;

namespace Landlord
{
    /// <summary>
    /// Stateless helper: every member is static and works only on the lists passed in, mutating
    /// them in place.
    /// </summary>
    class HandCardHelp
    {
        /// <summary>
        /// Runs the full pipeline on a list of card ids. The best split is chosen by score before
        /// optimizing, and the returned score is taken after low singles and pairs have been
        /// regrouped as attached cards.
        /// </summary>
        public static double CalCardFormsScore(List<uint> handCards)
        {
            //把手牌转换为牌型分析结果集合
            var lstCardPatterns = AnalyzeHandCards(handCards);

            //把小的单牌和对牌拆开作为带牌
            OptimizeCardForms(lstCardPatterns);

            // Scores the optimized forms, so attachments made by OptimizeCardForms are reflected
            // in the result.
            var score = CalCardFormsScore(lstCardPatterns);

            return score;
        }

        /// <summary>
        /// 计算牌型分数
        /// </summary>
        /// <param name="srcCardForms"></param>
        /// <returns></returns>
        public static double CalCardFormsScore(List<stCardFormInfo> srcCardForms)
        {
            // Sums a per-form value, mostly built from the integer value of maxCardType minus 8.
            // Forms below that point score negative, except where a branch clamps or scales the
            // value. Form types without a branch add nothing.
            double score = 0;
            // Branches are checked in order and each ends with continue, so a form that matches an
            // earlier branch never reaches a later one.
            foreach (var cardPattern in srcCardForms)
            {
                //2
                if (cardPattern.maxCardType == ECardNumberType.Two)
                {
                    // The Two check comes before the form-type checks, so every form whose top
                    // card is Two is scored here, whatever its type. The value is multiplied by
                    // the number of cards, so three cards of an enum value v score 3*(v-8).
                    int threeKingScore = ((int) cardPattern.maxCardType - 8) * cardPattern.lstCards.Count;
                    score += threeKingScore;
                    continue;
                }

                //单牌
                if (cardPattern.formType == ECardFormType.Single)
                {
                    // A single scores v-8 with no scaling. For example, a value of 6 gives -2.
                    int eachScore = (int) cardPattern.maxCardType - 8;
                    score += eachScore;
                    continue;
                }

                //对牌
                if (cardPattern.formType == ECardFormType.Pair)
                {
                    // The 1.5 factor applies only when the value is positive. A pair at value 12
                    // gives 4*1.5 = 6, while a pair at value 5 stays at -3.
                    double v2 = ((int) cardPattern.maxCardType - 8);
                    if (v2 > 0)
                    {
                        v2 *= 1.5;
                    }

                    score += v2;

                    continue;
                }

                //三张
                if (cardPattern.formType == ECardFormType.Three)
                {
                    // The same shape as pairs, but doubled. A three at value 11 gives 3*2 = 6.
                    double v2 = ((int) cardPattern.maxCardType - 8);
                    if (v2 > 0)
                    {
                        v2 *= 2;
                    }

                    score += v2;

                    continue;
                }

                // Forms with attached cards are scored only from their top card type. The 1.5
                // factor also applies at zero, which leaves the result at 0.
                if (cardPattern.formType == ECardFormType.ThreeWithSingle
                    || cardPattern.formType == ECardFormType.ThreeWithPair)
                {
                    double scoreInner;
                    var maxCardValue = (int) cardPattern.maxCardType - 8;
                    if (maxCardValue >= 0)
                    {
                        scoreInner = maxCardValue * 1.5;
                    }
                    else
                    {
                        scoreInner = maxCardValue;
                    }

                    score += scoreInner;
                    continue;
                }

                //顺子和连对 (最大值-8)/2,不小于0
                if (cardPattern.formType == ECardFormType.Straight ||
                    cardPattern.formType == ECardFormType.StraightPair)
                {
                    // Straights and straight pairs are scored from their top type only, so length
                    // adds nothing. A value of 13 gives 2.5, and any value under 8 is raised to 0.
                    double value = (((int) cardPattern.maxCardType - 8) * 1.0 / 2);
                    if (value < 0)
                    {
                        value = 0;
                    }

                    score += value;
                    continue;
                }

                //aircraft
                if (cardPattern.formType == ECardFormType.Aircraft)
                {
                    // Aircraft scale by cardTypeCount as well as the top type. A value of 10 with
                    // cardTypeCount 2 gives 4, which doubles to 8.
                    double value = ((int) cardPattern.maxCardType - 8) * cardPattern.cardTypeCount;
                    if (value > 0)
                    {
                        value *= 2;
                    }

                    score += value;

                    continue;
                }

                if (cardPattern.formType == ECardFormType.AircraftWithSingle
                    || cardPattern.formType == ECardFormType.AircraftWithPair)
                {
                    //最大值*张数
                    double value = ((int) cardPattern.maxCardType - 8) * cardPattern.cardTypeCount;
                    // Aircraft with attached cards use 1.5 instead of 2 on positive values.
                    if (value > 0)
                    {
                        value *= 1.5;
                    }

                    score += value;
                    continue;
                }

                // Bombs and king bombs score fixed amounts that do not depend on rank.
                if (cardPattern.formType == ECardFormType.Bomb)
                {
                    double value = 9;
                    score += value;
                    continue;
                }

                if (cardPattern.formType == ECardFormType.KingBomb)
                {
                    double value = 13;
                    score += value;
                    continue;
                }
            }

            return score;
        }

        /// <summary>
        /// 拆牌型,把K及以下的单牌和对牌拆开,作为飞机和三张的带牌,
        /// 剩余的牌重新组成对牌和单牌.
        /// </summary>
        /// <param name="srcCardForms"></param>
        /// <returns></returns>
        public static void OptimizeCardForms(List<stCardFormInfo> srcCardForms)
        {
            //取出K及以下的单牌和对牌
            var lstSingle = srcCardForms
                .Where(item => (item.formType == ECardFormType.Pair || item.formType == ECardFormType.Single) && item.maxCardType <= ECardNumberType.K)
                .OrderBy(item => item.maxCardType)
                .ToList();

            // Removes the collected single and pair forms from the list. Their cards are rebuilt
            // later from lstDelCards, so no card is lost as long as the rebuild runs.
            srcCardForms.RemoveRange(lstSingle);

            // Aircraft are snapshotted before any change, and ResetCards mutates these same form
            // objects in place, so the changes show up in srcCardForms.
            var lstAircraft = srcCardForms.Where(item => item.formType == ECardFormType.Aircraft).ToList();

            // Pool of loose cards, lowest types first because lstSingle was ordered by
            // maxCardType. Each type appears at most twice, because every pair or single form
            // holds all remaining cards of its type.
            List<uint> lstDelCards = new List<uint>();
            foreach (var single in lstSingle)
            {
                lstDelCards.AddRange(single.lstCards);
            }

            // Each aircraft in turn takes cardTypeCount cards from the front of the pool, so the
            // lowest loose cards are attached first.
            foreach (var aircraft in lstAircraft)
            {
                // Uses <=, so an aircraft can take the whole pool when the sizes match exactly.
                if (aircraft.cardTypeCount <= lstDelCards.Count)
                {
                    List<uint> lstAircraftLinkSingle = aircraft.lstCards.ToList();
                    lstAircraftLinkSingle.AddRange(lstDelCards.GetRange(0, aircraft.cardTypeCount));
                    aircraft.ResetCards(lstAircraftLinkSingle);
                    // Removing the combined list also removes the aircraft's own cards, which are
                    // not in the pool, so in effect only the taken loose cards leave the pool.
                    lstDelCards.RemoveRange(lstAircraftLinkSingle);
                }
            }

            // Three forms are handled after aircraft, so they only get cards the aircraft left
            // behind.
            List<stCardFormInfo> lstAircraftWithPair =
                srcCardForms.Where(item => item.formType == ECardFormType.Three).ToList();

            foreach (var aircraftWithPair in lstAircraftWithPair)
            {
                if (aircraftWithPair.cardTypeCount <= lstDelCards.Count)
                {
                    List<uint> lstWithPairTail;
                    // If the two lowest pooled cards share a number, they came from a split pair
                    // and are attached together. This keeps the pair whole instead of breaking it
                    // into single attachments.
                    if (lstDelCards.Count >= 2)
                    {
                        if (lstDelCards[0].CardNumber() == lstDelCards[1].CardNumber())
                        {
                            //处理拆开的对牌组成三带对的牌型
                            var withPairTailTemp = aircraftWithPair.lstCards.ToList();
                            withPairTailTemp.AddRange(lstDelCards.GetRange(0, 2));
                            aircraftWithPair.ResetCards(withPairTailTemp);

                            lstDelCards.RemoveRange(withPairTailTemp);

                            // Skips the single-attachment path for this three, because it has
                            // already taken its pair.
                            continue;
                        }
                    }

                    lstWithPairTail = aircraftWithPair.lstCards.ToList();
                    // Otherwise attaches cardTypeCount cards from the front of the pool.
                    lstWithPairTail.AddRange(lstDelCards.GetRange(0, aircraftWithPair.cardTypeCount));
                    aircraftWithPair.ResetCards(lstWithPairTail);

                    lstDelCards.RemoveRange(lstWithPairTail);
                }
            }

            // Pooled cards that were not attached are regrouped. Pairs are formed first, so two
            // remaining cards of one type become a pair form, not two singles.
            CheckParis(lstDelCards, srcCardForms);

            //单牌    
            CheckSingles(lstDelCards, srcCardForms);
        }

        /// <summary>
        /// Does the same as OptimizeCardForms with three differences. It pools only single forms,
        /// up to and including KingS, so pairs are never broken. It attaches only when the pool
        /// holds strictly more cards than cardTypeCount, which always leaves at least one card
        /// loose. Threes never take a pair tail.
        /// </summary>
        public static void OptimizeCardFormsByEnemy1(List<stCardFormInfo> srcCardForms)
        {
            //取出小王及以下的单牌
            var lstSingle = srcCardForms.Where(item => item.formType == ECardFormType.Single && item.maxCardType <= ECardNumberType.KingS)
                    .OrderBy(item => item.maxCardType)
                    .ToList();

            srcCardForms.RemoveRange(lstSingle);

            var lstAircraft = srcCardForms.Where(item => item.formType == ECardFormType.Aircraft).ToList();

            List<uint> lstDelCards = new List<uint>();
            foreach (var single in lstSingle)
            {
                lstDelCards.AddRange(single.lstCards);
            }

            foreach (var aircraft in lstAircraft)
            {
                if (aircraft.cardTypeCount < lstDelCards.Count)
                {
                    List<uint> lstAircraftLinkSingle = aircraft.lstCards.ToList();
                    lstAircraftLinkSingle.AddRange(lstDelCards.GetRange(0, aircraft.cardTypeCount));
                    aircraft.ResetCards(lstAircraftLinkSingle);

                    lstDelCards.RemoveRange(lstAircraftLinkSingle);
                }
            }

            List<stCardFormInfo> lstAircraftWithPair =
                srcCardForms.Where(item => item.formType == ECardFormType.Three).ToList();

            foreach (var aircraftWithPair in lstAircraftWithPair)
            {
                if (aircraftWithPair.cardTypeCount < lstDelCards.Count)
                {
                    var lstWithPairTail = aircraftWithPair.lstCards.ToList();

                    lstWithPairTail.AddRange(lstDelCards.GetRange(0, aircraftWithPair.cardTypeCount));

                    aircraftWithPair.ResetCards(lstWithPairTail);

                    lstDelCards.RemoveRange(lstWithPairTail);
                }
            }

            CheckParis(lstDelCards, srcCardForms);

            //单牌    
            CheckSingles(lstDelCards, srcCardForms);
        }

        /// <summary>
        /// 分析牌型函数，返回各牌型的张数
        /// </summary>
        /// <param name="handCards"></param>
        /// <returns></returns>
        public static List<stCardFormInfo> AnalyzeHandCards(List<uint> handCards)
        {
            // Best split found so far. It stays an empty list if lstOrders is empty.
            List<stCardFormInfo> lstPattern = new List<stCardFormInfo>();
            // Starts at zero. While it is still zero, the next order's result replaces it
            // regardless of its score, even if that score is negative.
            double maxScore = 0;


            List<ECardFormType> order = new List<ECardFormType>();
            //尝试不同分析顺序
            List<List<ECardFormType>> lstOrders = GetAllGroups();
            // With four extractors there are 24 orders. Ties keep the earlier order, because
            // replacement needs a strictly higher score once maxScore is non-zero.
            for (int i = 0; i < lstOrders.Count; i++)
            {
                List<ECardFormType> orderTemp = lstOrders[i];
                // Passes a copy because AnalyzeHandCardsInner removes cards from its input, and
                // every order must start from the full hand.
                var lstCardPatterns = AnalyzeHandCardsInner(handCards.ToList(), orderTemp);

                //根据手牌情况计算优先级
                var scoreOfPatterns = CalCardFormsScore(lstCardPatterns);
                // IsEqual is used for the zero check, so a best score of exactly zero is not
                // protected and can be replaced by a lower one.
                if (maxScore.IsEqual(0))
                {
                    maxScore = scoreOfPatterns;
                    lstPattern = lstCardPatterns;
                    order = orderTemp;
                }
                else
                {
                    if (maxScore < scoreOfPatterns)
                    {
                        maxScore = scoreOfPatterns;
                        lstPattern = lstCardPatterns;
                        order = orderTemp;
                    }
                }
            }

            return lstPattern;
        }

        /// <summary>
        /// Builds the orders from the four extractors whose order changes the result. Kings, twos,
        /// threes, pairs and singles always run at fixed points.
        /// </summary>
        private static List<List<ECardFormType>> GetAllGroups()
        {
            List<ECardFormType> inputOrders = new List<ECardFormType>();
            inputOrders.Add(ECardFormType.Bomb);
            inputOrders.Add(ECardFormType.Aircraft);
            inputOrders.Add(ECardFormType.Straight);
            inputOrders.Add(ECardFormType.StraightPair);
            return GetAllGroups(inputOrders);
        }

        /// <summary>
        /// Returns every permutation of inputOrders. Each element in turn is placed in front of
        /// every permutation of the rest. For example, [A, B] yields [A, B] and [B, A]. An empty
        /// input gives an empty list rather than one empty permutation.
        /// </summary>
        private static List<List<ECardFormType>> GetAllGroups(List<ECardFormType> inputOrders)
        {
            List<List<ECardFormType>> lstGroups = new List<List<ECardFormType>>();
            if (inputOrders.Count == 0)
            {
                return lstGroups;
            }

            if (inputOrders.Count == 1)
            {
                List<ECardFormType> groupItem = inputOrders.ToList();
                lstGroups.Add(groupItem);
                return lstGroups;
            }

            for (int i = 0; i < inputOrders.Count; i++)
            {
                var itemInner = inputOrders[i];
                // The recursive call gets a copy without position i, so the caller's list is never
                // modified.
                var ordersInner = inputOrders.ToList();
                ordersInner.RemoveAt(i);
                List<List<ECardFormType>> lstHalfGroups = GetAllGroups(ordersInner);
                foreach (var halfGroup in lstHalfGroups)
                {
                    // Inserting in place is safe because each inner list is freshly created by the
                    // recursive call.
                    halfGroup.Insert(0, itemInner);
                    lstGroups.Add(halfGroup);
                }
            }

            return lstGroups;
        }

        /// <summary>
        /// 内部分析牌型函数
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public static List<stCardFormInfo> AnalyzeHandCardsInner(List<uint> handCards, List<ECardFormType> orders)
        {
            // Greedy extraction. Each step removes the cards it claims from handCards, so later
            // steps only see what is left.
            List<stCardFormInfo> lstOutput = new List<stCardFormInfo>();

            // King bomb and twos are taken before anything else, so later extractors, which filter
            // out Two and above, never compete for them.
            CheckKingBomb(handCards, lstOutput);

            CheckTwo(handCards, lstOutput);

            // Each extractor appears once per order, so the loop runs each of them exactly once,
            // in that order.
            foreach (var item in orders)
            {
                if (item == ECardFormType.Bomb)
                {
                    CheckBombs(handCards, lstOutput);
                }

                if (item == ECardFormType.Aircraft)
                {
                    //先找到所有飞机
                    CheckAircrafts(handCards, lstOutput);
                }

                if (item == ECardFormType.Straight)
                {
                    //找出顺子，然后尝试拆分顺子组成更好的牌型
                    CheckStraights(handCards, lstOutput);
                }

                if (item == ECardFormType.StraightPair)
                {
                    CheckStraightPairs(handCards, lstOutput);
                    //连对超过3对时，尝试把首尾的对牌与剩余的牌组成三张
                    HandleStraightPairs(handCards, lstOutput);
                }
            }

            // Threes, pairs and singles each take groups of an exact size. They run last, so they
            // pick up what the ordered extractors left.
            CheckThrees(handCards, lstOutput);

            CheckParis(handCards, lstOutput);

            //剩余的单牌
            CheckSingles(handCards, lstOutput);

            //检查分析正确性
            if (handCards.Count != 0)
            {
                // Any card not absorbed means the split is incomplete. The output is cleared and
                // returned empty, which scores 0 in CalCardFormsScore.
                Log.LogSys.Warn($"[{nameof(HandCardHelp)}][{nameof(AnalyzeHandCards)}],分析牌型失败,{nameof(handCards)}.Count != 0");
                lstOutput.Clear();

                return lstOutput;
            }

            return lstOutput;
        }

        /// <summary>
        /// 分析2，分析后元素会从原集合中移除
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckTwo(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Groups the remaining cards by number. All twos become one form, whatever their
            // count, and ResetCards derives that form from the cards.
            var lstWhere = LandlordHelp.GetCardItems(handCards);
            if (lstWhere.ContainsKey(ECardNumberType.Two))
            {
                var itemList = lstWhere[ECardNumberType.Two];
                var single2 = new stCardFormInfo();
                single2.ResetCards(itemList.lstCards);
                lstResults.Add(single2);
                handCards.RemoveRange(itemList.lstCards);
            }
        }

        /// <summary>
        /// 分析顺子
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void HandleStraights(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Repeats splitting until a full pass over all straights changes nothing. Each
            // successful split shrinks a straight that has more than five cards, so the loop ends.
            while (CheckStraightSplit(handCards, lstResults))
            {
            }
        }

        /// <summary>
        /// Iterates over a snapshot because SplitOneStraightPair appends new three forms to
        /// lstResults.
        /// </summary>
        private static void HandleStraightPairs(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var where = lstResults.Where(item => item.formType == ECardFormType.StraightPair);

            foreach (var item in where.ToList())
            {
                SplitOneStraightPair(handCards, lstResults, item);
            }
        }

        /// <summary>
        /// 当有三个以上连对的时候，对连对组成的牌型做拆分，
        /// 如果大于3个连对，则可能从头或者从尾的某一对牌与手中
        /// 剩余的同点数牌组成三张，这样牌型更优。
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <param name="straightPairInfo"></param>
        /// <returns></returns>
        private static void SplitOneStraightPair(List<uint> handCards, List<stCardFormInfo> lstResults, stCardFormInfo straightPairInfo)
        {
            // Only runs of more than three pairs are trimmed, so at least three pairs always
            // remain.
            if (straightPairInfo.cardTypeCount <= 3)
            {
                return;
            }

            var lstCardItems = LandlordHelp.GetCardItems(handCards);
            // Cards of number Two and above cannot join the triple.
            lstCardItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            var lstCards = straightPairInfo.lstCards.ToList();
            lstCards.Sort();

            // Uses the number of the card that sorts first by id as the run's first end.
            var firstCardType= lstCards[0].CardNumber();

            // If the hand still holds a card of that number, the end pair plus that card becomes a
            // new three-card form. The run loses one pair. For example, a five-pair run with a
            // matching leftover becomes a triple and a four-pair run.
            if (lstCardItems.ContainsKey(firstCardType))
            {
                var lstTempCards = lstCards.GetRange(0, 2);

                lstTempCards.Add(lstCardItems[firstCardType].lstCards[0]);

                stCardFormInfo tempInfo = new stCardFormInfo();
                tempInfo.ResetCards(lstTempCards);
                
                lstResults.Add(tempInfo);
                // Only the one hand card used is removed from handCards. The other two cards were
                // already taken out when the run was extracted.
                handCards.Remove(lstCardItems[firstCardType].lstCards[0]);

                lstCards = lstCards.RemoveRange(lstTempCards);
                
                straightPairInfo.ResetCards(lstCards);
            }

            // Checked again because the first trim may have left exactly three pairs.
            if (straightPairInfo.cardTypeCount <= 3)
            {
                return;
            }

            // Regrouped because the first trim may have removed a hand card.
            lstCardItems = LandlordHelp.GetCardItems(handCards);
            lstCardItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            lstCards = straightPairInfo.lstCards.ToList();
            lstCards.Sort();

            // The other end is taken from the card that sorts last by id. Its pair is the last two
            // cards of the sorted list.
            var lastCardType = lstCards[lstCards.Count - 1].CardNumber();

            if (lstCardItems.ContainsKey(lastCardType))
            {
                var lstTempCards = lstCards.GetRange(lstCards.Count - 2, 2);

                lstTempCards.Add(lstCardItems[lastCardType].lstCards[0]);

                stCardFormInfo tempInfo = new stCardFormInfo();
                tempInfo.ResetCards(lstTempCards);
                
                lstResults.Add(tempInfo);
                handCards.Remove(lstCardItems[lastCardType].lstCards[0]);

                lstCards = lstCards.RemoveRange(lstTempCards);
                
                straightPairInfo.ResetCards(lstCards);
            }
        }

        /// <summary>
        /// 分析王炸
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckKingBomb(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Both ids must be present. They form one form whose range is set explicitly to KingS
            // through KingB.
            uint card53 = 53;
            uint card54 = 54;
            if (handCards.Contains(card53) && handCards.Contains(card54))
            {
                List<uint> lstCards = new List<uint>();
                lstCards.Add(card53);
                lstCards.Add(card54);
                stCardFormInfo stcards = new stCardFormInfo(ECardFormType.KingBomb, ECardNumberType.KingS,
                    ECardNumberType.KingB,
                    lstCards);
                lstResults.Add(stcards);
                handCards.RemoveRange(lstCards);
            }
        }

        /// <summary>
        /// 分析炸弹
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckBombs(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Any number with four or more copies becomes a single bomb form that holds all of
            // those cards. Twos and kings are already gone by this point, because CheckTwo and
            // CheckKingBomb always run first.
            var dicBombs = LandlordHelp.GetCardItems(handCards);

            foreach (var item in dicBombs)
            {
                // Skips groups with fewer than four cards. Each qualifying group's cards are
                // removed from handCards, and the dictionary stays unchanged while iterating.
                if (item.Value.lstCards.Count < 4)
                {
                    continue;
                }

                stCardFormInfo stBombs = new stCardFormInfo(ECardFormType.Bomb, item.Value.type, item.Value.type,
                    item.Value.lstCards);
                lstResults.Add(stBombs);
                handCards.RemoveRange(item.Value.lstCards);
            }
        }

        /// <summary>
        /// 分析飞机
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckAircrafts(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            //先去掉不满3张的牌，然后再去掉2及以上的
            var dicSingles = LandlordHelp.GetCardItems(handCards);
            // Only numbers with at least three copies and below Two can be part of an aircraft.
            dicSingles.RemoveAll(item => item.Value.lstCards.Count < 3);
            dicSingles.RemoveAll(item => item.Key >= ECardNumberType.Two);

            // An aircraft needs at least two consecutive numbers, so fewer than two candidates
            // cannot produce one.
            if (dicSingles.Count < 2)
            {
                return;
            }

            List<ECardNumberType> lstValidCards = dicSingles.Keys.ToList();
            List<ECardNumberType> lstTemp = new List<ECardNumberType>();
            // Numbers are sorted so that runs can be found by checking that each enum value is one
            // more than the previous.
            lstValidCards.Sort();

            //连续牌只要超过2张是飞机
            for (int i = 0; i < lstValidCards.Count; i++)
            {
                lstTemp.Add(lstValidCards[i]);
                // Keeps extending the current run while the next candidate is adjacent. A run
                // closes at a gap or at the last candidate.
                if (i < lstValidCards.Count - 1 && lstValidCards[i] + 1 == lstValidCards[i + 1])
                {
                    continue;
                }

                // A closed run of one number is dropped, so it can still become a three or
                // something else later.
                if (lstTemp.Count <= 1)
                {
                    lstTemp.Clear();
                    continue;
                }

                List<uint> lstCards = new List<uint>();
                foreach (var cardNumberType in lstTemp)
                {
                    // Takes exactly three cards per number. A fourth copy stays in hand for later
                    // extractors.
                    lstCards.AddRange(dicSingles[cardNumberType].lstCards.GetRange(0, 3));
                }

                stCardFormInfo stAircrafts =
                    new stCardFormInfo(ECardFormType.Aircraft, lstTemp[0], lstTemp[lstTemp.Count - 1],
                        lstCards);

                lstResults.Add(stAircrafts);
                handCards.RemoveRange(lstCards);

                lstTemp.Clear();
            }
        }

        /// <summary>
        /// 分析三不带
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckThrees(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Groups with exactly three cards become three forms. Four remaining copies of a
            // number would match none of the three, pair or single extractors.
            var groupCardItems = LandlordHelp.GetCardItems(handCards);
            foreach (var item in groupCardItems)
            {
                if (item.Value.lstCards.Count == 3)
                {
                    stCardFormInfo stThree = new stCardFormInfo();
                    stThree.ResetCards(item.Value.lstCards);
                    lstResults.Add(stThree);
                    handCards.RemoveRange(item.Value.lstCards);
                }
            }
        }

        /// <summary>
        /// 分析对牌
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckParis(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Only groups of exactly two become pairs.
            var groupCardItems = LandlordHelp.GetCardItems(handCards);
            foreach (var item in groupCardItems)
            {
                if (item.Value.lstCards.Count == 2)
                {
                    stCardFormInfo stPair = new stCardFormInfo();
                    stPair.ResetCards(item.Value.lstCards);
                    lstResults.Add(stPair);
                    handCards.RemoveRange(item.Value.lstCards);
                }
            }
        }

        /// <summary>
        /// 分析单牌
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckSingles(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Only groups of exactly one become singles.
            var groupCardItems = LandlordHelp.GetCardItems(handCards);
            foreach (var item in groupCardItems)
            {
                if (item.Value.lstCards.Count == 1)
                {
                    stCardFormInfo stSingle = new stCardFormInfo();
                    stSingle.ResetCards(item.Value.lstCards);
                    lstResults.Add(stSingle);
                    handCards.RemoveRange(item.Value.lstCards);
                }
            }
        }

        /// <summary>
        /// 分析连对
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckStraightPairs(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            //先去掉不满2张的牌，然后再去掉2及以上的
            var lstCardItems = LandlordHelp.GetCardItems(handCards);
            // Candidates are numbers below Two with at least two copies.
            lstCardItems.RemoveAll(item => item.Value.lstCards.Count < 2);
            lstCardItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            // A run needs three pairs, so fewer than three candidates cannot produce one.
            if (lstCardItems.Count < 3)
            {
                return;
            }

            //连续牌只要超过3对是连对
            var lstValidCards = lstCardItems.Keys.ToList();
            List<ECardNumberType> lstTemp = new List<ECardNumberType>();
            lstValidCards.Sort();
            // Uses the same run scan as CheckAircrafts. Runs of three or more consecutive numbers
            // are kept, and shorter runs are dropped.
            for (int i = 0; i < lstValidCards.Count; i++)
            {
                lstTemp.Add(lstValidCards[i]);
                if (i < lstValidCards.Count - 1 && lstValidCards[i] + 1 == lstValidCards[i + 1])
                {
                    continue;
                }

                if (lstTemp.Count <= 2)
                {
                    lstTemp.Clear();
                    continue;
                }

                List<uint> lstCards = new List<uint>();
                foreach (var cardNumberType in lstTemp)
                {
                    // Takes two cards per number, so a third copy stays in hand.
                    lstCards.AddRange(lstCardItems[cardNumberType].lstCards.GetRange(0, 2));
                }

                stCardFormInfo stStraightPairs =
                    new stCardFormInfo(ECardFormType.StraightPair, lstTemp[0], lstTemp[lstTemp.Count - 1],
                        lstCards);

                lstResults.Add(stStraightPairs);
                handCards.RemoveRange(lstCards);

                lstTemp.Clear();
            }
        }

        /// <summary>
        /// 分析顺子
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static void CheckStraights(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            //先找出所有顺子，再尝试拆分
            while (CheckStraightOneTurn(handCards, lstResults))
            {
            }

            // Splitting starts only after no more straights can be extracted, so ends are traded
            // only with cards that no straight could use.
            HandleStraights(handCards, lstResults);
        }

        /// <summary>
        /// Extracts at most one straight per call and returns whether it did. The caller loops, so
        /// each call regroups the reduced hand. For example, two copies each of five consecutive
        /// numbers give two straights over two calls.
        /// </summary>
        private static bool CheckStraightOneTurn(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            var lstItems = LandlordHelp.GetCardItems(handCards);
            // Straights cannot include Two or above.
            lstItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            //先从小的到大的排好序
            var lstCardTypes = lstItems.Keys.ToList();
            var lstTemp = new List<ECardNumberType>();
            lstCardTypes.Sort();

            //这里需要判断相邻牌是否相差为1，上面已经过滤掉与2相加的情况了
            while (lstCardTypes.Count > 0)
            {
                // Scans distinct numbers in ascending order, growing lstTemp while each number is
                // one above the previous.
                var itemHead = lstCardTypes[0];
                lstCardTypes.RemoveAt(0);
                if (lstTemp.Count == 0)
                {
                    lstTemp.Add(itemHead);
                    continue;
                }

                var itemLast = lstTemp[lstTemp.Count - 1];
                if (itemLast + 1 == itemHead)
                {
                    lstTemp.Add(itemHead);
                    continue;
                }

                // At a gap, a run shorter than five is discarded and a new run starts from the
                // current number.
                if (lstTemp.Count < 5)
                {
                    lstTemp.Clear();
                    lstTemp.Add(itemHead);
                    continue;
                }
                else
                {
                    // The first run of five or more found at a gap is extracted at once, using one
                    // card per number, and the call returns.
                    List<uint> lstCardSeqs = new List<uint>();
                    foreach (var cardNumberType in lstTemp)
                    {
                        lstCardSeqs.Add(lstItems[cardNumberType].lstCards[0]);
                    }

                    stCardFormInfo stSequence = new stCardFormInfo(ECardFormType.Straight, lstTemp[0],
                        lstTemp[lstTemp.Count - 1],
                        lstCardSeqs);

                    lstResults.Add(stSequence);
                    handCards.RemoveRange(lstCardSeqs);

                    return true;
                }
            }

            //当lstTemp里面有5个或以上的牌时，表示此为最后一个顺子
            if (lstTemp.Count >= 5)
            {
                // Handles a run that reaches the last number without a gap after it.
                List<uint> lstCardSeqs = new List<uint>();
                foreach (var cardNumberType in lstTemp)
                {
                    lstCardSeqs.Add(lstItems[cardNumberType].lstCards[0]);
                }

                stCardFormInfo stSequence = new stCardFormInfo(ECardFormType.Straight, lstTemp[0],
                    lstTemp[lstTemp.Count - 1],
                    lstCardSeqs);

                lstResults.Add(stSequence);
                handCards.RemoveRange(lstCardSeqs);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 当检测到顺子的时候，尝试从首尾拆出牌与剩余的牌组成新的牌型，如果有的话就拆分出来
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <returns></returns>
        private static bool CheckStraightSplit(List<uint> handCards, List<stCardFormInfo> lstResults)
        {
            // Tries each straight once per pass and reports whether any straight was split. The
            // snapshot allows lstResults to grow during the loop.
            var where = lstResults.Where(item => item.formType == ECardFormType.Straight);
            var result = false;
            foreach (var item in where.ToList())
            {
                if (SplitOneStraight(handCards, lstResults, item))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// 拆分一个顺子，从头或者从尾拆出若干张牌，与剩余的牌组成顺子、连对或三张
        /// </summary>
        /// <param name="handCards"></param>
        /// <param name="lstResults"></param>
        /// <param name="straightInfo"></param>
        /// <returns></returns>
        private static bool SplitOneStraight(List<uint> handCards, List<stCardFormInfo> lstResults,
            stCardFormInfo straightInfo)
        {
            // Works on a sorted copy. The straight's own list is replaced only through ResetCards
            // on success.
            var tempCardsAll = straightInfo.lstCards.ToList();
            tempCardsAll.Sort();

            // The highest prefix length that still leaves five cards in the straight. For example,
            // a seven-card straight tries prefixes of 1 and 2 cards.
            var cardsIndexMax = tempCardsAll.Count - 5;

            for (Int32 i = 1; i <= cardsIndexMax; i++)
            {
                var tempCardsIndex = tempCardsAll.ToList().GetRange(0, i);

                // Gets copies, so failed attempts leave the real hand unchanged.
                var info = SplitOneStraightOneTurn(handCards.ToList(), tempCardsIndex.ToList());
                if (info != null)
                {
                    lstResults.Add(info);
                    // Removes the new form's cards from handCards. Its prefix cards were already
                    // out of the hand, since they still belonged to the straight.
                    handCards.RemoveRange(info.lstCards);

                    // The straight keeps its other cards. The first success returns, so only one
                    // split is made per call.
                    var tempCards = tempCardsAll.RemoveRange(tempCardsIndex);
                    straightInfo.ResetCards(tempCards);

                    return true;
                }
            }

            // If no prefix works, the same attempt is made from the top end using a reversed copy.
            tempCardsAll = straightInfo.lstCards.ToList();
            tempCardsAll.Sort();
            tempCardsAll.ReverseSelf();

            cardsIndexMax = tempCardsAll.Count - 5;

            for (Int32 i = 1; i <= cardsIndexMax; i++)
            {
                var tempCardsIndex = tempCardsAll.ToList().GetRange(0, i);

                var info = SplitOneStraightOneTurn(handCards.ToList(), tempCardsIndex.ToList());
                if (info != null)
                {
                    lstResults.Add(info);
                    handCards.RemoveRange(info.lstCards);

                    var lstCards = tempCardsAll.RemoveRange(tempCardsIndex);
                    straightInfo.ResetCards(lstCards);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries regrouping in a fixed order: a longer straight, then a straight pair for three or
        /// more cards, then a triple for a single card. It returns null when none applies.
        /// </summary>
        private static stCardFormInfo SplitOneStraightOneTurn(List<uint> handCards,
            List<uint> lstDelCards)
        {
            var result = SplitOneStraightByStraight(handCards.ToList(), lstDelCards.ToList());
            if (result != null)
            {
                return result;
            }

            if (lstDelCards.Count >= 3)
            {
                result = SplitOneStraightByStraightPair(handCards.ToList(), lstDelCards.ToList());
                if (result != null)
                {
                    return result;
                }
            }

            if (lstDelCards.Count == 1)
            {
                result = SplitOneStraightByThree(handCards.ToList(), lstDelCards.ToList());
                if (result != null)
                {
                    return result;
                }
            }

            return result;
        }

        private static stCardFormInfo SplitOneStraightByStraight(List<uint> handCards,
            List<uint> lstDelCards)
        {
            var lstCardItems = LandlordHelp.GetCardItems(handCards);
            // Extension uses only leftover hand cards below Two.
            lstCardItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            var lstCardsTemp = lstCardItems.Keys.ToList();
            lstCardsTemp.Sort();

            // lstDelCards come from one straight, so their numbers are distinct and consecutive.
            var lstDelCardTypes =
                lstDelCards.Select(cardid => cardid.CardNumber()).ToList();

            
            
            // Holds the numbers of the straight being built. It only grows outward, so no number
            // is added twice.
            var listConBygain = new List<ECardNumberType>();
            listConBygain.AddRange(lstDelCardTypes);
            listConBygain.Sort();
            List<uint> cardSeqsAppend = new List<uint>();

            var bAppendCards = true;
            // Each pass extends by one number, trying the low end first. After a low extension,
            // continue goes back to the low end. For example, from removed numbers t and t+1, with
            // t-3, t-2 and t-1 in hand, three passes reach five numbers.
            while (bAppendCards)
            {
                listConBygain.Sort();
                bAppendCards = false;
                
                var minCardTemp = listConBygain[0];
                var maxCardTemp = listConBygain[listConBygain.Count - 1];

                // One and A bound the low and high ends. Without these checks, the loop would look
                // past the ends of the number range.
                if (minCardTemp != ECardNumberType.One)
                {
                    var minTemp = minCardTemp - 1;
                    if (lstCardItems.ContainsKey(minTemp))
                    {
                        bAppendCards = true;
                        cardSeqsAppend.Add(lstCardItems[minTemp].lstCards[0]);

                        listConBygain.Add(minTemp);
                        continue;
                    }
                }

                if (maxCardTemp !=ECardNumberType.A)
                {
                    var maxTemp = maxCardTemp + 1;
                    if (lstCardItems.ContainsKey(maxTemp))
                    {
                        bAppendCards = true;
                        cardSeqsAppend.Add(lstCardItems[maxTemp].lstCards[0]);

                        listConBygain.Add(maxTemp);
                    }
                }
            }

            // The new group is a straight only if it covers five or more numbers. Otherwise the
            // split is rejected.
            if (listConBygain.Count < 5)
            {
                return null;
            }
            
            // The result is the removed cards plus one hand card per added number.
            var lstResutMerge = new List<uint>();
            lstResutMerge.AddRange(lstDelCards);
            lstResutMerge.AddRange(cardSeqsAppend);
            lstResutMerge.Sort();

            stCardFormInfo stSequence = new stCardFormInfo(ECardFormType.Straight, listConBygain[0],
                listConBygain[listConBygain.Count - 1],
                lstResutMerge);
            return stSequence;
        }

        private static stCardFormInfo SplitOneStraightByStraightPair(List<uint> handCards,
            List<uint> lstDelCards)
        {
            var lstCardItems = LandlordHelp.GetCardItems(handCards);
            lstCardItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            List<uint> cardSeqsOutput = new List<uint>();
            var lstDelCardTypes =
                lstDelCards.Select(cardid => cardid.CardNumber()).ToList();

            // Every removed card needs a hand card of the same number, or the attempt fails. For
            // example, three removed cards of numbers t, t+1 and t+2 plus one hand card of each
            // give six cards.
            foreach (var eDelType in lstDelCardTypes)
            {
                if (!lstCardItems.ContainsKey(eDelType))
                {
                    return null;
                }

                cardSeqsOutput.Add(lstCardItems[eDelType].lstCards[0]);
            }

            // The result combines the hand card for each number with the removed straight card of
            // that number. ResetCards then derives the form.
            cardSeqsOutput.AddRange(lstDelCards);

            stCardFormInfo infoNew = new stCardFormInfo();
            infoNew.ResetCards(cardSeqsOutput);

            return infoNew;
        }

        private static stCardFormInfo SplitOneStraightByThree(List<uint> handCards,
            List<uint> lstDelCards)
        {
            // A triple can only be built from one removed card.
            if (lstDelCards.Count != 1)
            {
                return null;
            }

            var eShortType = lstDelCards[0].CardNumber();

            var lstCardItems = LandlordHelp.GetCardItems(handCards);
            lstCardItems.RemoveAll(item => item.Key >= ECardNumberType.Two);

            if (!lstCardItems.ContainsKey(eShortType))
            {
                return null;
            }

            // The hand must hold at least two more cards of the removed card's number.
            if (lstCardItems[eShortType].lstCards.Count < 2)
            {
                return null;
            }

            // Two hand cards plus the removed card make the three cards.
            var lstCardIds = lstCardItems[eShortType].lstCards.GetRange(0, 2);
            lstCardIds.AddRange(lstDelCards);

            stCardFormInfo info = new stCardFormInfo();
            info.ResetCards(lstCardIds);
            return info;
        }
    }
}
