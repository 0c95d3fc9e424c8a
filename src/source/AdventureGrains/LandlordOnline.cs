/*
 * Chooses which cards a computer-controlled player puts down, either to beat cards someone else
 * just played or to lead when nothing has to be beaten. Hands are lists of uint card ids, and
 * HandCardHelp.AnalyzeHandCards splits a hand into stCardFormInfo groups. Most choices filter
 * those groups by formType and compare maxCardType and cardTypeCount against the opponent's group.
 * HandOutCardPressCard classifies the cards to beat and hands off to one helper per form type. It
 * then falls back to bombs and confirms the choice with LandlordHelp.IsGreaterCards.
 * HandOutCardActive picks a lead from the opponent's remaining card count and shape, and may call
 * IsOneSmall, which reruns HandOutCardPressCard from the opponent's side; an empty list means pass
 * or no choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Orleans;
using System.Data;
using ServerLib;
using Protocols;
using Protocols.LandlordOnline;
using HelpAsset;
using HelpAsset.Landlord;
using Utility;

namespace Landlord
{
    /// <summary>
    /// Holds only static methods and no fields, so each result depends only on the lists and the
    /// stHandCard passed in, apart from the lists the methods change in place.
    /// </summary>
    class LandlordOnlineAI
    {
        /// <summary>
        /// Returns cards from selfHandCards that beat otherOutCards, or an empty list to pass.
        /// enemy supplies the opponent's cards and analysed forms, which decide how freely high
        /// cards and bombs are spent. The result is the whole hand, a copy of one or more groups,
        /// or cards cut from a group.
        /// </summary>
        public static List<uint> HandOutCardPressCard(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            //玩家可以全部打出对方大
            if (LandlordHelp.IsGreaterCards(selfHandCards, otherOutCards))
            {
                // Playing the full hand ends it at once, so no analysis follows; the caller gets
                // back the very list it passed in, not a copy.
                return selfHandCards;
            }
            // GetCardFormType is called on this instance, and the bomb comparison below reads
            // otherInfo.maxCardType after it, so the call has to come before that read.
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);

            // Nothing ranks above a king bomb, so the only answer is to pass.
            if(ECardFormType.ECFT_KingBomb == otherForm)
            {
                return new List<uint>();
            }
            else if (ECardFormType.ECFT_ColorBomb == otherForm)
            {
                //更大的炸弹
                List<stCardFormInfo> colorSingleRaw = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
                // Only bombs of a higher rank qualify, and ascending order makes index 0 the
                // cheapest winner. For example, against a bomb of 8s, bombs of 10s and Queens both
                // pass the filter and the 10s are chosen.
                List<stCardFormInfo> colorSingles = colorSingleRaw.Where(item => item.formType == ECardFormType.ECFT_ColorBomb && item.maxCardType > otherInfo.maxCardType).OrderBy(item => item.maxCardType).ToList();
                if (colorSingles.Count > 0)
                {
                    return colorSingles[0].lstCards.ToList();
                }

                //王炸
                List<stCardFormInfo> colorSingles1 = colorSingleRaw.Where(item => item.formType == ECardFormType.ECFT_KingBomb).ToList();
                if (colorSingles1.Count > 0)
                {
                    return colorSingles1[0].lstCards.ToList();
                }
                
                return new List<uint>();
            }

            // Starts empty, so any form type not listed below, and any helper that finds nothing,
            // drops through to the bomb fallback.
            List<uint> resCardIds = new List<uint>();
            if (otherForm == ECardFormType.ECFT_Three || otherForm == ECardFormType.ECFT_ThreeSingle || otherForm == ECardFormType.ECFT_ThreeDouble)
            {
                resCardIds = HandOutCardPressCardThree(selfHandCards, otherOutCards, enemy);
            }
            else if (otherForm == ECardFormType.ECFT_Aircraft || otherForm == ECardFormType.ECFT_AircraftSingle || otherForm == ECardFormType.ECFT_AircraftDouble)
            {
                resCardIds = HandOutCardPressCardAircraft(selfHandCards, otherOutCards, enemy);
            }
            else if (otherForm == ECardFormType.ECFT_Straight)
            {
                resCardIds = HandOutCardPressCardStraight(selfHandCards, otherOutCards, enemy);
            }
            else if (otherForm == ECardFormType.ECFT_StraightPair)
            {
                resCardIds = HandOutCardPressCardStraightPair(selfHandCards, otherOutCards, enemy);
            }
            else if (otherForm == ECardFormType.ECFT_TwoForm)
            {
                resCardIds = HandOutCardPressCardPair(selfHandCards, otherOutCards, enemy);
            }
            else if (otherForm == ECardFormType.ECFT_Single)
            {
                resCardIds = HandOutCardPressCardSingle(selfHandCards, otherOutCards, enemy);
            }

            //普通炸弹
            if (resCardIds.Count == 0)
            {
                // The hand is analysed again here because the helpers work on their own analyses
                // and return only card ids.
                List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());

                // Bombs are held back only while the opponent has more than two forms and more
                // than six cards. With 3 forms and 5 cards a bomb may be played; with 4 forms and
                // 7 cards it is not.
                if (!(enemy.lstForms.Count > 2 && enemy.handCards.Count > 6))
                {
                    // Ordinary and king bombs are both candidates, lowest maxCardType first.
                    List<stCardFormInfo> bombs = newCardForms.Where(item => (item.formType == ECardFormType.ECFT_ColorBomb || item.formType == ECardFormType.ECFT_KingBomb)).OrderBy(item => item.maxCardType).ToList();
                    if (bombs.Count > 0)
                    {
                        resCardIds = bombs[0].lstCards.ToList();
                    }
                }
            }

            // Every candidate passes this last check, so anything a helper returns that does not
            // outrank otherOutCards becomes a pass. This includes an empty list and Twos cut from
            // a larger group.
            if(!LandlordHelp.IsGreaterCards(resCardIds, otherOutCards))
            {
                return new List<uint>();
            }

            return resCardIds;
        }

        /// <summary>
        /// 出牌-压牌-3
        /// </summary>
        private static List<uint> HandOutCardPressCardThree(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            //3带 (ECFT_ThreeSingle, ECFT_ThreeDouble),拆开飞机
            List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            // Answers a trio, a trio with a single or a trio with a pair. Aircraft groups are
            // first cut back into separate trios so that one trio inside an aircraft can be played
            // alone; the aircraft entries are then taken out of newCardForms.
            List<stCardFormInfo> btwoForms = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Aircraft).ToList();
            newCardForms.RemoveRange(btwoForms);
            foreach (stCardFormInfo item in btwoForms)
            {
                // Each aircraft's lstCards is consumed three ids at a time from the front, so its
                // length must be a multiple of three and its cards grouped by rank. A 6-card
                // aircraft yields two trios, each rebuilt by ResetCards into its own form, and the
                // aircraft object is left empty.
                while (item.lstCards.Count > 0)
                {
                    List<uint> lstTempCards = item.lstCards.GetRange(0, 3);
                    item.lstCards.RemoveRange(lstTempCards);
                    stCardFormInfo tempInfo = new stCardFormInfo();
                    tempInfo.ResetCards(lstTempCards);
                    newCardForms.Add(tempInfo);
                }
            }

            // The opponent's shape and rank are read from otherInfo after this call, as in the
            // caller.
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);
            if (otherForm == ECardFormType.ECFT_Three)
            {
                // Trios whose rank is Two or higher are never used here. In ascending order, the
                // first trio above the opponent's rank is the cheapest that wins.
                List<stCardFormInfo> lstThrees = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Three && item.maxCardType < ECardNumberType.ECNT_Two).OrderBy(item => item.maxCardType).ToList();
                foreach (stCardFormInfo item in lstThrees)
                {
                    if (item.maxCardType > otherInfo.maxCardType)
                    {
                        return item.lstCards.ToList();
                    }
                }
            }
            else if (otherForm == ECardFormType.ECFT_ThreeSingle)
            {
                // OptimizeCardForms runs only in this branch, on the list that already holds the
                // split trios, and its output is then searched for ThreeSingle groups. The
                // plain-trio and trio-with-pair branches use the groups as analysed.
                HandCardHelp.OptimizeCardForms(newCardForms);
                List<stCardFormInfo> lstThrees = newCardForms.Where(item => item.formType == ECardFormType.ECFT_ThreeSingle && item.maxCardType < ECardNumberType.ECNT_Two).OrderBy(item => item.maxCardType).ToList();
                foreach (stCardFormInfo item in lstThrees)
                {
                    if (item.maxCardType > otherInfo.maxCardType)
                    {
                        return item.lstCards.ToList();
                    }
                }
            }
            else if (otherForm == ECardFormType.ECFT_ThreeDouble)
            {
                // The trio-with-pair answer is assembled here from a plain trio above the
                // opponent's rank and the lowest pair of rank King or below. The pair's ids come
                // first in the returned list.
                List<stCardFormInfo> lstThrees = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Three && item.maxCardType < ECardNumberType.ECNT_Two).OrderBy(item => item.maxCardType).ToList();
                foreach (stCardFormInfo item in lstThrees)
                {
                    if (item.maxCardType > otherInfo.maxCardType)
                    {
                        List<stCardFormInfo> lstTwo = newCardForms.Where(tempItem => tempItem.formType == ECardFormType.ECFT_TwoForm && tempItem.maxCardType <= ECardNumberType.ECNT_King).OrderBy(tempItem => tempItem.maxCardType).ToList();
                        // Without such a pair the loop moves to the next trio, which meets the
                        // same empty pair list, so the method ends by returning nothing.
                        if (lstTwo.Count > 0)
                        {
                            List<uint> idList = lstTwo[0].lstCards.ToList();
                            idList.AddRange(item.lstCards);
                            return idList;
                        }
                    }
                }
            }
            return new List<uint>();
        }

        /// <summary>
        /// 出牌-压牌-4
        /// </summary>
        private static List<uint> HandOutCardPressCardAircraft(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            // An aircraft answer must match the opponent's cardTypeCount and have a strictly
            // higher maxCardType. Ascending order makes the first match the cheapest.
            List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);
            if (otherForm == ECardFormType.ECFT_Aircraft)
            {
                List<stCardFormInfo> lstThrees = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Aircraft).OrderBy(item => item.maxCardType).ToList();
                foreach (stCardFormInfo item in lstThrees)
                {
                    if (item.maxCardType > otherInfo.maxCardType)
                    {
                        if (item.cardTypeCount == otherInfo.cardTypeCount)
                        {
                            return item.lstCards.ToList();
                        }
                    }
                }
            }
            else if(otherForm == ECardFormType.ECFT_AircraftSingle)
            {
                // Only the single-wing case optimises the groups first, so AircraftSingle groups
                // can be found in the result.
                HandCardHelp.OptimizeCardForms(newCardForms);
                List<stCardFormInfo> lstThrees = newCardForms.Where(item => item.formType == ECardFormType.ECFT_AircraftSingle).OrderBy(item => item.maxCardType).ToList();
                foreach (stCardFormInfo item in lstThrees)
                {
                    if (item.maxCardType > otherInfo.maxCardType)
                    {
                        if (item.cardTypeCount == otherInfo.cardTypeCount)
                        {
                            return item.lstCards.ToList();
                        }
                    }
                }
            }
            else if(otherForm == ECardFormType.ECFT_AircraftDouble)
            {
                // A pair-wing answer starts from a plain aircraft and adds its pairs separately,
                // as the trio-with-pair branch does.
                List<stCardFormInfo> lstThrees = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Aircraft).OrderBy(item => item.maxCardType).ToList();
                foreach(stCardFormInfo item in lstThrees)
                {
                    if (item.maxCardType > otherInfo.maxCardType)
                    {
                        if (item.cardTypeCount == otherInfo.cardTypeCount)
                        {
                            List<stCardFormInfo> lstTwos = newCardForms.Where(tempItem => tempItem.formType == ECardFormType.ECFT_TwoForm && tempItem.maxCardType < ECardNumberType.ECNT_Two).OrderBy(tempItem => tempItem.maxCardType).ToList();
                            // One pair below Two is needed per unit of cardTypeCount. With
                            // cardTypeCount 2 and pairs of 4s, 9s and Jacks, the aircraft's ids
                            // are followed by the 4s and then the 9s.
                            if (lstTwos.Count >= item.cardTypeCount)
                            {
                                List<uint> idList = item.lstCards.ToList();
                                for (int pairIdx = 0; pairIdx < item.cardTypeCount; pairIdx++)
                                {
                                    idList.AddRange(lstTwos[pairIdx].lstCards);
                                }
                                return idList;
                            }
                        }
                    }
                }
            }
            // Reached when no group has the same size and a higher rank, or when too few pairs are
            // available.
            return new List<uint>();
        }

        /// <summary>
        /// 出牌-压牌-5
        /// </summary>
        private static List<uint> HandOutCardPressCardStraight(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            // The answer must have the same form type and cardTypeCount as the played straight and
            // a strictly higher maxCardType; the lowest such group is returned.
            List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);
            List<stCardFormInfo> lstTotalStraight = newCardForms.Where(item => item.formType == otherForm
                    && item.maxCardType > otherInfo.maxCardType && item.cardTypeCount == otherInfo.cardTypeCount).OrderBy(item => item.maxCardType).ToList();

            if (lstTotalStraight.Count > 0)
            {
                return lstTotalStraight[0].lstCards.ToList();
            }
            return new List<uint>();
        }

        /// <summary>
        /// 出牌-压牌-6
        /// </summary>
        private static List<uint> HandOutCardPressCardStraightPair(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            // Same search as the straight helper. It filters on the form type reported for
            // otherOutCards, so it matches straight pairs of the same length.
            List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);
            List<stCardFormInfo> lstTotalStraight = newCardForms.Where(item => item.formType == otherForm
                    && item.maxCardType > otherInfo.maxCardType && item.cardTypeCount == otherInfo.cardTypeCount).OrderBy(item => item.maxCardType).ToList();

            if (lstTotalStraight.Count > 0)
            {
                return lstTotalStraight[0].lstCards.ToList();
            }
            return new List<uint>();
        }

        /// <summary>
        /// 出牌-压牌-7
        /// </summary>
        private static List<uint> HandOutCardPressCardPair(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            // Answers a pair in two stages. First comes an ordinary pair under a rank ceiling;
            // then, when the opponent's form count calls for it, two cards cut from a group of
            // Twos.
            List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);
            // With more than six opponent forms, pairs must be below Ace; otherwise anything below
            // Two is allowed. So with 7 forms a pair of Aces is held back, and with 6 or fewer it
            // can be played.
            if (enemy.lstForms.Count > 6)
            {
                List<stCardFormInfo> fitTwos = newCardForms.Where(item => item.formType == ECardFormType.ECFT_TwoForm
                     && item.maxCardType > otherInfo.maxCardType && item.maxCardType < ECardNumberType.ECNT_Ace).OrderBy(item => item.maxCardType).ToList();
                if (fitTwos.Count > 0)
                {
                    return fitTwos[0].lstCards.ToList();
                }
            }
            else
            {
                List<stCardFormInfo> fitTwos = newCardForms.Where(item => item.formType == ECardFormType.ECFT_TwoForm
                    && item.maxCardType > otherInfo.maxCardType && item.maxCardType < ECardNumberType.ECNT_Two).OrderBy(item => item.maxCardType).ToList();
                if (fitTwos.Count > 0)
                {
                    return fitTwos[0].lstCards.ToList();
                }
            }

            // bAttack holds when the opponent has at most three forms; bDefence holds when it has
            // fewer than six and played Queens or higher. Neither holds when Twos were played,
            // since Twos cannot top Twos. For example, 5 forms against a pair of Kings sets
            // bDefence.
            bool bAttack = (enemy.lstForms.Count <= 3 && otherInfo.maxCardType != ECardNumberType.ECNT_Two);
            bool bDefence = (enemy.lstForms.Count < 6 && otherInfo.maxCardType >= ECardNumberType.ECNT_Queen && otherInfo.maxCardType != ECardNumberType.ECNT_Two);
            bool bOnlyTwo = (newCardForms.Count == 2);
            if (bAttack || bDefence)
            {
                // The first group of rank Two of any form type is taken, and two cards are cut
                // from it, which can break up a trio of Twos. The result is not compared here; the
                // caller's IsGreaterCards does that.
                List<stCardFormInfo> singlesToBoom = newCardForms.Where(item => (item.maxCardType == ECardNumberType.ECNT_Two)).ToList();
                if (singlesToBoom.Count > 0)
                {
                    if (singlesToBoom[0].lstCards.Count >= 2)
                    {
                        return singlesToBoom[0].lstCards.GetRange(0, 2);
                    }
                }
            }

            return new List<uint>();
        }

        /// <summary>
        /// 出牌-压牌-单牌
        /// </summary>
        private static List<uint> HandOutCardPressCardSingle(List<uint> selfHandCards, List<uint> otherOutCards, stHandCard enemy)
        {
            // Answers a single by trying, in order: a plain single under a rank ceiling, the top
            // card of a long straight, a Two, and then a single ranked above Two.
            List<stCardFormInfo> newCardForms = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            stCardFormInfo otherInfo = new stCardFormInfo();
            ECardFormType otherForm = otherInfo.GetCardFormType(otherOutCards);
            // Uses the same opponent-form threshold as the pair helper: more than six forms caps
            // plain singles below Ace, otherwise below Two.
            if (enemy.lstForms.Count > 6)
            {
                //攻防同时进行
                List<stCardFormInfo> singles = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Single
                        && item.maxCardType > otherInfo.maxCardType && item.maxCardType < ECardNumberType.ECNT_Ace).OrderBy(item => item.maxCardType).ToList();
                if (singles.Count > 0)
                {
                    return singles[0].lstCards.ToList();
                }
            }
            else
            {
                List<stCardFormInfo> singles = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Single
                        && item.maxCardType > otherInfo.maxCardType && item.maxCardType < ECardNumberType.ECNT_Two).OrderBy(item => item.maxCardType).ToList();

                if (singles.Count > 0)
                {
                    return singles[0].lstCards.ToList();
                }
            }

            // Only straights at least six cards long, whose top rank is King or higher and above
            // the played card, may give up a card.
            List<stCardFormInfo> newCardForms01 = newCardForms.Where(item => item.formType == ECardFormType.ECFT_Straight
                        && item.maxCardType > otherInfo.maxCardType && item.cardTypeCount >= 6 && item.maxCardType >= ECardNumberType.ECNT_King).OrderBy(item => item.maxCardType).ToList();

            if (newCardForms01.Count > 0)
            {
                List<uint> lstId = new List<uint>();
                // Only the largest card id of that straight is played, and the rest of the
                // straight stays in hand.
                lstId.Add(newCardForms01[0].lstCards.Max());
                return lstId;
            }

            // A Two is considered when the played card is an Ace, or the opponent has at most
            // three forms and played below Two, or the opponent has fewer than six forms and
            // played Queen through Ace. It is also considered when this hand analyses into exactly
            // two groups.
            bool bAttack = (otherInfo.maxCardType == ECardNumberType.ECNT_Ace);
            bool bAttack2 = (enemy.lstForms.Count <= 3 && otherInfo.maxCardType < ECardNumberType.ECNT_Two);

            bool bDefence = (enemy.lstForms.Count < 6 && (otherInfo.maxCardType >= ECardNumberType.ECNT_Queen && otherInfo.maxCardType < ECardNumberType.ECNT_Two));
             
            bool bOnlyTwo = (newCardForms.Count == 2);
            if (bAttack || bAttack2 || bDefence || bOnlyTwo)
            {
                // Takes the first group of rank Two of any form and cuts one card from it. The
                // OrderBy sorts on equal keys, so the analysis order is kept.
                List<stCardFormInfo> singlesToBoom = newCardForms.Where(item => (item.maxCardType == ECardNumberType.ECNT_Two
                                )).OrderBy(item => item.maxCardType).ToList();
                if(singlesToBoom.Count > 0)
                {
                    if (singlesToBoom[0].lstCards.Count >= 1)
                    {
                        return singlesToBoom[0].lstCards.GetRange(0, 1);
                    }
                }
            }

            // A single above Two is considered when the played card is a Two, the opponent has at
            // most two forms, or the opponent has at most four forms and played King or higher. It
            // is also considered when this hand has exactly two groups. For example, a played Two
            // sets bBigger.
            bool bBigger = (otherInfo.maxCardType == ECardNumberType.ECNT_Two);
            bool bBigger2 = (enemy.lstForms.Count <= 2);
            bool bBigger3 = (enemy.lstForms.Count <= 4 && (otherInfo.maxCardType >= ECardNumberType.ECNT_King));
            bool bOnlyTwo2 = (newCardForms.Count == 2);

            if (bBigger || bBigger2 || bBigger3 || bOnlyTwo2)
            {
                // Only single-form groups ranked above Two qualify, and the lowest is played.
                List<stCardFormInfo> bigBooms = newCardForms.Where(item => (item.maxCardType > ECardNumberType.ECNT_Two && item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                if (bigBooms.Count > 0)
                {
                    if (bigBooms[0].lstCards.Count >= 1)
                    {
                        return bigBooms[0].lstCards.GetRange(0, 1);
                    }
                }
            }

            // Reached when no step found a card; the caller may still try a bomb.
            return new List<uint>();
        }

        /// <summary>
        /// 出牌-只能自己出时候，出牌
        /// </summary>
        public static List<uint> HandOutCardActive(List<uint> selfHandCards, stHandCard enemy)
        {
            //直接出掉
            ECardFormType formType = LandlordHelp.GetCardFormType(selfHandCards);
            // Leads when nothing has to be beaten. A hand that already forms one valid shape
            // (anything but ECFT_Error) is played whole, returning the same list instance.
            if (ECardFormType.ECFT_Error != formType)
            {
                return selfHandCards;
            }

            // The lead is chosen by how many cards the opponent holds (one, two, three, four or
            // more) and, for two to four cards, the shape those cards make. Each branch tries
            // group kinds in a fixed order and takes the lowest maxCardType of the first kind that
            // exists.
            List<stCardFormInfo> lstForm = HandCardHelp.AnalyzeHandCards(selfHandCards.ToList());
            // One card left: after OptimizeCardFormsByEnemy1, two or more singles lead with the
            // second-lowest single and keep the lowest. Otherwise the lowest non-single group
            // leads. For example, singles 3, 7 and Jack lead with the 7.
            if (enemy.handCards.Count == 1)
            {
                HandCardHelp.OptimizeCardFormsByEnemy1(lstForm);
                List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                if (rsSingle.Count >= 2)
                {
                    return rsSingle[1].lstCards.ToList();
                }
                else
                {
                    List<stCardFormInfo> rsNoSingle = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsNoSingle.Count >= 1)
                    {
                        return rsNoSingle[0].lstCards.ToList();
                    }
                }
            }
            else if (enemy.handCards.Count == 2)
            {
                // Opponent holds a pair: lead the lowest single, else the second-lowest pair, else
                // the lowest group that is not a pair.
                if (enemy.IsOnePair)
                {
                    HandCardHelp.OptimizeCardForms(lstForm);
                    List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsSingle.Count > 0)
                    {
                        return rsSingle[0].lstCards.ToList();
                    }

                    List<stCardFormInfo> rsTowForm = lstForm.Where(item => (item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                    if (rsTowForm.Count >= 2)
                    {
                        return rsTowForm[1].lstCards.ToList();
                    }

                    List<stCardFormInfo> rsNoTwoForm = lstForm.Where(item => (item.formType != ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                    if (rsNoTwoForm.Count >= 1)
                    {
                        return rsNoTwoForm[0].lstCards.ToList();
                    }
                }
                else
                {
                    // Two unmatched cards: any non-single group leads before a single, lowest rank
                    // first.
                    HandCardHelp.OptimizeCardFormsByEnemy1(lstForm);
                    List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsSingle.Count > 0)
                    {
                        return rsSingle[0].lstCards.ToList();
                    }
                    
                    List<stCardFormInfo> rsTowForm = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsTowForm.Count > 0)
                    {
                        return rsTowForm[0].lstCards.ToList();
                    }
                }
            }
            else if (enemy.handCards.Count == 3)
            {
                // Opponent holds a trio: try the lowest single, then the lowest pair, then the
                // lowest non-trio group, and finally the first group in list order.
                if (enemy.IsThree)
                {
                    HandCardHelp.OptimizeCardForms(lstForm);
                    List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsSingle.Count > 0)
                    {
                        return rsSingle[0].lstCards.ToList();
                    }

                    List<stCardFormInfo> rsTowForm = lstForm.Where(item => (item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                    if (rsTowForm.Count > 0)
                    {
                        return rsTowForm[0].lstCards.ToList();
                    }

                    List<stCardFormInfo> rsNoThree = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Three)).OrderBy(item => item.maxCardType).ToList();
                    if (rsNoThree.Count > 0)
                    {
                        return rsNoThree[0].lstCards.ToList();
                    }
                    else if(lstForm.Count > 0)
                    {
                        return lstForm[0].lstCards.ToList();
                    }
                }
                else if (enemy.IsThreeSingle)
                {
                    // Any non-single group is preferred over a single here, lowest rank first.
                    HandCardHelp.OptimizeCardFormsByEnemy1(lstForm);
                    List<stCardFormInfo> rsNoSingle = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsNoSingle.Count > 0)
                    {
                        return rsNoSingle[0].lstCards.ToList();
                    }


                    List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsSingle.Count > 0)
                    {
                        return rsSingle[0].lstCards.ToList();
                    }
                }
                else
                {
                    // Singles and pairs are counted together. With exactly one such group it is
                    // kept for last, and the lowest of the other groups leads; groups [pair of 5s,
                    // trio of 9s] lead with the trio. With none or several, the lowest single
                    // leads, else the lowest non-single.
                    HandCardHelp.OptimizeCardForms(lstForm);
                    List<stCardFormInfo> rsOne = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single || item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                    if (rsOne.Count == 1)
                    {
                        rsOne = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single && item.formType != ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                        if (rsOne.Count > 0)
                        {
                            return rsOne[0].lstCards.ToList();
                        }
                        // Reached only when every group is a single or pair, so this returns that
                        // one group.
                        rsOne = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single || item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                        if (rsOne.Count > 0)
                        {
                            return rsOne[0].lstCards.ToList();
                        }
                    }
                    else
                    {
                        List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                        if (rsSingle.Count > 0)
                        {
                            return rsSingle[0].lstCards.ToList();
                        }

                        List<stCardFormInfo> rsNoSingle = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                        if (rsNoSingle.Count > 0)
                        {
                            return rsNoSingle[0].lstCards.ToList();
                        }
                    }
                }
            }
            else if (enemy.handCards.Count == 4)
            {
                // Opponent holds a trio with one: the lowest pair leads, then the lowest single,
                // then the lowest non-trio group, then the first group.
                if (enemy.IsThreeOne)
                {
                    HandCardHelp.OptimizeCardForms(lstForm);
                    List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                    if (rsSingle.Count > 0)
                    {
                        return rsSingle[0].lstCards.ToList();
                    }

                    List<stCardFormInfo> rsTowForm = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsTowForm.Count > 0)
                    {
                        return rsTowForm[0].lstCards.ToList();
                    }

                    List<stCardFormInfo> rsNoThree = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Three)).OrderBy(item => item.maxCardType).ToList();
                    if (rsNoThree.Count > 0)
                    {
                        return rsNoThree[0].lstCards.ToList();
                    }
                    else if (lstForm.Count > 0)
                    {
                        return lstForm[0].lstCards.ToList();
                    }
                }
                else if (enemy.IsFourSingle)
                {
                    // Groups are optimised with OptimizeCardFormsByEnemy1 here, and non-single
                    // groups lead before singles.
                    HandCardHelp.OptimizeCardFormsByEnemy1(lstForm);

                    List<stCardFormInfo> rsNoThree = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsNoThree.Count > 0)
                    {
                        return rsNoThree[0].lstCards.ToList();
                    }
                    List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                    if (rsSingle.Count > 0)
                    {
                        return rsSingle[0].lstCards.ToList();
                    }
                }
                else
                {
                    // Same rule as the three-card fallback: a lone single-or-pair group is saved
                    // for last; otherwise singles lead before other groups.
                    HandCardHelp.OptimizeCardForms(lstForm);
                    List<stCardFormInfo> rsOne = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single || item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                    if (rsOne.Count == 1)
                    {
                        rsOne = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single && item.formType != ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                        if (rsOne.Count > 0)
                        {
                            return rsOne[0].lstCards.ToList();
                        }
                        rsOne = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single || item.formType == ECardFormType.ECFT_TwoForm)).OrderBy(item => item.maxCardType).ToList();
                        if (rsOne.Count > 0)
                        {
                            return rsOne[0].lstCards.ToList();
                        }
                    }
                    else
                    {
                        List<stCardFormInfo> rsSingle = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                        if (rsSingle.Count > 0)
                        {
                            return rsSingle[0].lstCards.ToList();
                        }
                        List<stCardFormInfo> rsNoSingle = lstForm.Where(item => (item.formType != ECardFormType.ECFT_Single)).OrderBy(item => item.maxCardType).ToList();
                        if (rsNoSingle.Count > 0)
                        {
                            return rsNoSingle[0].lstCards.ToList();
                        }
                    }
                }
            }
            else
            {
                // Five or more opponent cards, or none. The groups are optimised once, and
                // IsOneSmall may reorder lstForm before the later searches.
                HandCardHelp.OptimizeCardForms(lstForm);
                // When IsOneSmall returns true it has moved every group the opponent cannot beat
                // to the front. Index 0 is then such a group, unless the one beatable group is the
                // only group.
                if (lstForm.Count <= 4)
                {
                    //优先出小牌
                    if (IsOneSmall(lstForm, enemy))
                    {
                        return lstForm[0].lstCards.ToList();
                    }
                }
                // With at most six groups, the lowest straight leads.
                if (lstForm.Count <= 6)
                {
                    List<stCardFormInfo> rsStraight = lstForm.Where(item => (item.formType == ECardFormType.ECFT_Straight)).OrderBy(item => item.maxCardType).ToList();
                    if (rsStraight.Count > 0)
                    {
                        return rsStraight[0].lstCards.ToList();
                    }
                }

                // Otherwise the lowest group below Two that is not a ColorBomb leads.
                List<stCardFormInfo> rs = lstForm.Where(item => (item.formType != ECardFormType.ECFT_ColorBomb
                && item.maxCardType < ECardNumberType.ECNT_Two)).OrderBy(item => item.maxCardType).ToList();
                if (rs.Count > 0)
                {
                    return rs[0].lstCards.ToList();
                }

                // Last resort: the first group in lstForm's current order, which IsOneSmall may
                // have changed.
                if (lstForm.Count > 0)
                {
                    return lstForm[0].lstCards.ToList();
                }
            }
            // Returns empty when no branch matched a group, including an empty analysis.
            return new List<uint>();
        }

        /// <summary>
        /// 判断是否能一次都出完
        /// </summary>
        private static bool IsOneSmall(List<stCardFormInfo> srcCardForms, stHandCard enemy)
        {
            // Checks each group by calling HandOutCardPressCard with the roles swapped:
            // enemy.handCards answers, and this hand, wrapped in otherEnemy, is the opponent.
            // Groups that get no answer go into resValue, and groups that can be beaten go into
            // resValue01. There is no loop back, because HandOutCardPressCard never calls this
            // method.
            List<uint> srcCards = new List<uint>();

            foreach (stCardFormInfo item in srcCardForms)
            {
                srcCards.AddRange(item.lstCards);
            }

            // otherEnemy stands for this hand, so the bomb threshold and form-count checks inside
            // HandOutCardPressCard are read from this hand's cards and forms.
            stHandCard otherEnemy = new stHandCard();
            otherEnemy.SetHandCards(srcCards);

            List<stCardFormInfo> resValue = new List<stCardFormInfo>();
            List<stCardFormInfo> resValue01 = new List<stCardFormInfo>();

            foreach (stCardFormInfo item in srcCardForms)
            {
                // Copies are passed so that the call cannot change the opponent's hand list or
                // this group's ids.
                List<uint> resCardIds = HandOutCardPressCard(enemy.handCards.ToList(), item.lstCards.ToList(), otherEnemy);
                if(resCardIds.Count == 0)
                {
                    resValue.Add(item);
                }
                else
                {
                    resValue01.Add(item);
                }
            }

            // Exactly one beatable group: the caller's list is rewritten in place, with unbeatable
            // groups first in their old order and the beatable one last. Groups A, B, C with only
            // B beatable become A, C, B. With zero or two or more beatable groups the list is left
            // unchanged and false is returned.
            if(resValue01.Count == 1)
            {
                srcCardForms.Clear();
                srcCardForms.AddRange(resValue);
                srcCardForms.AddRange(resValue01);

                return true;
            }

            return false;
        }
    }
}
