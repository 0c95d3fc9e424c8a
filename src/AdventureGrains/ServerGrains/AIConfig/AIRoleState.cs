/*
 * Chooses which cards a computer player in the three-player landlord card game plays, working on a
 * per-rank count table (valueCards) of its own hand. Each candidate play is tried by subtracting
 * its cards from that table, asking GetHandCardValue to score what would remain, and adding the
 * cards back, so the table is shared mutable state that must be whole again after every trial.
 * HandOutCardsAcitve picks a lead in stages: whole-hand and finishing-bomb checks, the overridable
 * HandOutCardsAcitvePass hook, a switch to HandOutCardsAcitveUnpass when an opponent holds one or
 * two cards, and then a scored search over trio-based forms, straights and small groups.
 * HandOutCardsPress answers the previous play with finishing moves and bombs first, then hands off
 * to a LandlordHelp routine chosen by that play's form type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.ThreeLandlord;

namespace AIConfig
{
    /// <summary>
    /// Base AI strategy with three virtual methods, so a derived role can replace the lead logic,
    /// the press logic, or only the hook that runs before the general lead search. Leads come back
    /// as an stValueCardsItem of ranks, presses as a list of card ids.
    /// </summary>
    public class AIRoleState
    {
        protected stValueCardsItem item;

        /// <summary>
        /// Hook consulted by HandOutCardsAcitve after the finishing checks. This base version
        /// builds nothing and returns an empty item, whose zero TotalNumberCount lets the caller
        /// continue; an override that returns any cards ends the lead decision with those cards.
        /// </summary>
        protected virtual stValueCardsItem HandOutCardsAcitvePass(AIRoomInfo room)
        {
            stValueCardsItem Result = new stValueCardsItem();
            AIHandCardRole selfRole = room.self;

            return Result;
        }

        /// <summary>
        /// Lead search that HandOutCardsAcitve calls with enemyFormType Single when it saw an
        /// opponent holding one card and Pair when it saw two. Apart from that argument it runs the
        /// same stages as the general lead, but its last-resort single/pair/triple pick starts at
        /// the highest rank and overrides the score of candidates of the named form.
        /// </summary>
        protected stValueCardsItem HandOutCardsAcitveUnpass(AIRoomInfo room, ECardFormType enemyFormType)
        {
            // selfRole.valueCards is edited in place below; each trial subtracts cards and adds
            // the same cards back before anything is returned, so the count table ends as it
            // started.
            AIHandCardRole selfRole = room.self;
            stValueCardsItem Result = new stValueCardsItem();

            //数字越大价值越高

            if (LandlordHelp.IsOneCardForm(selfRole.valueCards))                              //牌型只剩1个
            {
                // When the whole hand already forms one play, every count is copied into the
                // result and no other option is weighed.
                Result.Clear();
                Result.AddNumbers(selfRole.valueCards);
                return Result;
            }

            //王炸/炸弹
            #region
            if (selfRole.valueCards[ECardNumberType.RedJoker] > 0 && selfRole.valueCards[ECardNumberType.BlackJoker] > 0)     //王炸
            {
                // King bomb test: both jokers are taken out, the rest is scored, then both are put
                // back before the outcome is read, so the table is whole whichever way the test
                // goes.
                selfRole.valueCards[ECardNumberType.RedJoker]--;
                selfRole.valueCards[ECardNumberType.BlackJoker]--;
                HandCardValue handCardValue = selfRole.GetHandCardValue();
                selfRole.valueCards[ECardNumberType.BlackJoker]++;
                selfRole.valueCards[ECardNumberType.RedJoker]++;
                // The jokers are played only when GetHandCardValue reports NeedRound == 1 for what
                // would remain; any other round count leaves them in hand for now.
                if (handCardValue.NeedRound == 1)
                {
                    Result.Clear();
                    Result.Add(ECardNumberType.BlackJoker, 1);
                    Result.Add(ECardNumberType.RedJoker, 1);
                    return Result;
                }
            }
                                                                                               //炸弹
            for (ECardNumberType type = ECardNumberType.Step1; type <= ECardNumberType.Ace; type++)
            {
                // Scans ranks Step1 through Ace in ascending order for four of a kind, so the
                // lowest bomb that passes the same NeedRound == 1 test is the one played.
                if (selfRole.valueCards[type] == 4)
                {
                    // All four cards are lifted for scoring and restored before the test, keeping
                    // the table intact if the bomb is not played.
                    selfRole.valueCards[type] -= 4;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[type] += 4;
                    if (handCardValue.NeedRound == 1)
                    {
                        Result.Clear();
                        Result.Add(type, 1);
                        Result.Add(type, 1);
                        Result.Add(type, 1);
                        Result.Add(type, 1);
                        return Result;
                    }
                }
            }
            #endregion

            // Best-so-far score shared by every search below. It starts at NeedRound 20 + 1 = 21
            // with SumValue -25; a candidate replaces it when its FinalValue is at least as large,
            // so on ties the candidate tried later wins.
            HandCardValue MinHandCardValue = new HandCardValue();
            MinHandCardValue.NeedRound = 20;
            MinHandCardValue.SumValue = -25;
            MinHandCardValue.NeedRound++;
            //三带1
            #region
            for (ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value ++)
            {
                // Ranks held four times are kept as bombs and never serve as the trio in any
                // trio-based form.
                if (selfRole.valueCards[value] == 4)
                    continue;
                // Trio plus one single: only ranks up to Queen may form the trio. Since bomb ranks
                // were skipped, the trio rank held exactly three and is empty after removal, so it
                // can never be its own kicker.
                if (selfRole.valueCards[value] > 2 && value <= ECardNumberType.Queen)
                {
                    selfRole.valueCards[value] -= 3;
                    // Every rank from Step1 up to RedJoker that still holds a card is tried as the
                    // kicker.
                    for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)       //以顺序方式扩大单牌
                    {
                        if (selfRole.valueCards[kickValue] > 0)
                        {
                            // The kicker is removed only for the scoring call and restored at
                            // once, while the trio stays removed until the whole kicker loop ends.
                            selfRole.valueCards[kickValue] -= 1;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();             //计算新的手牌的价值
                            selfRole.valueCards[kickValue] += 1;
                            // Result is cleared and rebuilt on each improvement, so it always
                            // holds exactly the cards of the current MinHandCardValue candidate.
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(kickValue, 1);
                            }
                        }
                    }
                    // Restores the trio before the next check on the same rank, which tests the
                    // count again and needs the full three.
                    selfRole.valueCards[value] += 3;
                }

                #region
                // Trio plus a pair, trio rank again limited to Queen; pair ranks run only Step1 to
                // Ace here.
                if (selfRole.valueCards[value] > 2 && value <= ECardNumberType.Queen)                              //三带2
                {
                    for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.Ace; kickValue++)
                    {
                        // The trio is taken out and put back inside each kicker iteration rather
                        // than around the loop; the net effect per iteration is zero, and the trio
                        // rank cannot count as a pair because its count is zero at the check.
                        selfRole.valueCards[value] -= 3;
                        if (selfRole.valueCards[kickValue] > 1)
                        {
                            selfRole.valueCards[kickValue] -= 2;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            selfRole.valueCards[kickValue] += 2;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                // Five cards are recorded: the three trio cards then two of the
                                // kicker rank.
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(kickValue, 1);
                                Result.Add(kickValue, 1);
                            }
                        }
                        selfRole.valueCards[value] += 3;
                    }
                }
                #endregion

                #region
                // Airplane with single wings: from this rank, bigValue walks upward while each
                // rank holds at least three, counting the run length in repeatNumberCount; the
                // walk stops before Ace, so Ace never joins this run.
                if (selfRole.valueCards[value] > 2)
                {
                    // Reset for each starting rank, so runs are measured from every possible
                    // start, not only from the lowest.
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        // Later ranks in the run may hold four; only three of each are lifted,
                        // leaving one card of that rank available as a kicker.
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        // A search runs at lengths 2, 3 and 4 as the walk reaches them, so three
                        // consecutive trios give both a two-trio and a three-trio candidate;
                        // longer runs add nothing further.
                        if (repeatNumberCount == 2)       //飞机带2张单牌
                        {
                            // Three cards are lifted from every rank in value..bigValue before
                            // kickers are chosen, so no kicker can take a card belonging to the
                            // airplane.
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            // Kicker pairs are enumerated with kickValue2 starting at kickValue,
                            // giving each unordered pair of ranks once; one rank supplies both
                            // kickers when it still has a card after the first is removed.
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 0)
                                {
                                    selfRole.valueCards[kickValue] -= 1;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.RedJoker; kickValue2 ++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 0)
                                        {
                                            selfRole.valueCards[kickValue2] -= 1;
                                            // Scoring happens with both kickers out; the inner
                                            // kicker is put back after the comparison and the
                                            // outer one after the inner loop ends, so each pass
                                            // leaves the table unchanged.
                                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                            {
                                                MinHandCardValue = handCardValue;
                                                Result.Clear();
                                                // The play lists each run rank three times then the
                                                // kickers; a run of ranks r and r+1 with kickers a
                                                // and b gives r r r r+1 r+1 r+1 a b, eight cards.
                                                for(ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                {
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                }
                                                Result.Add(kickValue, 1);
                                                Result.Add(kickValue2, 1);
                                            }
                                            selfRole.valueCards[kickValue2] += 1;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 1;
                                }
                            }
                            // Puts the three cards back on every run rank so the walk can continue
                            // to the next length with the full table.
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                        // Three-trio run with three single kickers, enumerated as nondecreasing
                        // rank triples kickValue <= kickValue2 <= kickValue3; each level removes
                        // its card before the next level checks counts, so a rank supplies as many
                        // kickers as it has cards left.
                        if (repeatNumberCount == 3)       //飞机带3张单牌
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 0)
                                {
                                    selfRole.valueCards[kickValue] -= 1;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.RedJoker; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 0)
                                        {
                                            selfRole.valueCards[kickValue2] -= 1;
                                            for (ECardNumberType kickValue3 = kickValue2; kickValue3 <= ECardNumberType.RedJoker; kickValue3++)
                                            {
                                                if (selfRole.valueCards[kickValue3] > 0)
                                                {
                                                    selfRole.valueCards[kickValue3] -= 1;
                                                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                                                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                                    {
                                                        MinHandCardValue = handCardValue;
                                                        Result.Clear();
                                                        // Twelve cards in all: nine from the three run ranks
                                                        // plus three kickers.
                                                        for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                        {
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                        }
                                                        Result.Add(kickValue, 1);
                                                        Result.Add(kickValue2, 1);
                                                        Result.Add(kickValue3, 1);
                                                    }
                                                    selfRole.valueCards[kickValue3] += 1;
                                                }
                                            }
                                            selfRole.valueCards[kickValue2] += 1;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 1;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                        // Four-trio run with four single kickers, sixteen cards; the same
                        // nondecreasing enumeration goes one level deeper, so the number of
                        // scoring calls grows quickly with the number of distinct ranks left as
                        // kickers.
                        if (repeatNumberCount == 4)       //飞机带4张单牌
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 0)
                                {
                                    selfRole.valueCards[kickValue] -= 1;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.RedJoker; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 0)
                                        {
                                            selfRole.valueCards[kickValue2] -= 1;
                                            for (ECardNumberType kickValue3 = kickValue2; kickValue3 <= ECardNumberType.RedJoker; kickValue3++)
                                            {
                                                if (selfRole.valueCards[kickValue3] > 0)
                                                {
                                                    selfRole.valueCards[kickValue3] -= 1;
                                                    for (ECardNumberType kickValue4 = kickValue3; kickValue4 <= ECardNumberType.RedJoker; kickValue4++)
                                                    {
                                                        if (selfRole.valueCards[kickValue4] > 0)
                                                        {
                                                            selfRole.valueCards[kickValue4] -= 1;
                                                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                                                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                                            {
                                                                MinHandCardValue = handCardValue;
                                                                Result.Clear();
                                                                for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                                {
                                                                    Result.Add(beyondValue, 1);
                                                                    Result.Add(beyondValue, 1);
                                                                    Result.Add(beyondValue, 1);
                                                                }
                                                                Result.Add(kickValue, 1);
                                                                Result.Add(kickValue2, 1);
                                                                Result.Add(kickValue3, 1);
                                                                Result.Add(kickValue4, 1);
                                                            }
                                                            // Each kicker level restores its own card after its
                                                            // inner levels finish, innermost first, matching the
                                                            // order of removal in reverse.
                                                            selfRole.valueCards[kickValue4] += 1;
                                                        }
                                                    }
                                                    selfRole.valueCards[kickValue3] += 1;
                                                }
                                            }
                                            selfRole.valueCards[kickValue2] += 1;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 1;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                    }
                }
                // Airplane with pair wings: the same run walk, but here bigValue may reach Ace
                // inclusive, and only run lengths 2 and 3 are searched.
                if (selfRole.valueCards[value] > 2)
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue <= ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        // Two trios plus two pairs, ten cards; kickValue2 starts at kickValue, so
                        // a rank with four cards left after the run is lifted can give both pairs.
                        if (repeatNumberCount == 2)        //飞机带2对
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.Ace; kickValue++)
                            {
                                // A pair rank needs at least two cards remaining; ranks of the run
                                // itself qualify only if they held four or more before the lift.
                                if (selfRole.valueCards[kickValue] > 1)
                                {
                                    selfRole.valueCards[kickValue] -= 2;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.Ace; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 1)
                                        {
                                            selfRole.valueCards[kickValue2] -= 2;
                                            // Scored with both pairs removed; the pairs return
                                            // only after the comparison, mirroring the single-wing
                                            // version.
                                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                            {
                                                MinHandCardValue = handCardValue;
                                                Result.Clear();
                                                for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                {
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                }
                                                Result.Add(kickValue, 1);
                                                Result.Add(kickValue, 1);
                                                Result.Add(kickValue2, 1);
                                                Result.Add(kickValue2, 1);
                                            }
                                            selfRole.valueCards[kickValue2] += 2;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 2;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                        // Three trios plus three pairs, fifteen cards, with pair ranks enumerated
                        // as nondecreasing triples.
                        if (repeatNumberCount == 3)                                   //飞机带3对
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.Ace; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 1)
                                {
                                    selfRole.valueCards[kickValue] -= 2;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.Ace; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 1)
                                        {
                                            selfRole.valueCards[kickValue2] -= 2;
                                            for (ECardNumberType kickValue3 = kickValue2; kickValue3 <= ECardNumberType.Ace; kickValue3++)
                                            {
                                                if (selfRole.valueCards[kickValue3] > 1)
                                                {
                                                    selfRole.valueCards[kickValue3] -= 2;
                                                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                                                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                                    {
                                                        MinHandCardValue = handCardValue;
                                                        Result.Clear();
                                                        for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                        {
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                        }
                                                        Result.Add(kickValue, 1);
                                                        Result.Add(kickValue, 1);
                                                        Result.Add(kickValue2, 1);
                                                        Result.Add(kickValue2, 1);
                                                        Result.Add(kickValue3, 1);
                                                        Result.Add(kickValue3, 1);
                                                    }
                                                    selfRole.valueCards[kickValue3] += 2;
                                                }
                                            }
                                            selfRole.valueCards[kickValue2] += 2;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 2;
                                }
                            }
                            // Restores the run before the walk tries a longer run or the loop
                            // moves to the next starting rank.
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Any trio-based candidate that scored at least the baseline is played at once, so
            // straights are reached only when none did.
            if (Result.TotalNumberCount() != 0) return Result;
            
            #region
            // Straight search over starting ranks; a start that is empty or a bomb is skipped,
            // though ranks later in a straight may be bomb ranks and lose cards to it.
            for (ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value++)
            {
                if (selfRole.valueCards[value] == 0)
                    continue;
                if (selfRole.valueCards[value] == 4)      //是个炸弹
                    continue;
                // Single straight: every length from five up is scored as the walk grows, and the
                // walk stops before Ace. With ranks r..r+5 each held, start r gives r..r+4 and
                // r..r+5, and start r+1 gives r+1..r+5.
                if (selfRole.valueCards[value] > 0)                           //单牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 0)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 5)
                        {
                            // Cards are removed only around the scoring call and restored before
                            // the comparison, so the table is whole when Result is rebuilt.
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 1;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 1;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                    Result.Add(v, 1);
                            }
                        }
                    }
                }
                // Pair straight: consecutive ranks holding at least two each, scored at every
                // length from three upward, never reaching Ace.
                if (selfRole.valueCards[value] > 1)                           //对牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 1)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 3)       //最小的序列3
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 2;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 2;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                {
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                }
                            }
                        }
                    }
                }
                #region
                // Consecutive trios without wings, scored at every length from two upward; they
                // compete on the same best score as the straights above.
                if (selfRole.valueCards[value] > 2)                           //三牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 2)      //最小的序列2
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                {
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Straight-type candidates are played if one was recorded; otherwise the last-resort
            // single/pair/triple choice follows.
            if (Result.TotalNumberCount() != 0) return Result;

            // Walks from Ace downward and returns inside the first iteration that reaches a rank
            // held one to three times, so only the highest such rank is considered; ranks with
            // zero or four cards are passed over.
            for (ECardNumberType value = ECardNumberType.Ace; value >= ECardNumberType.Step1; value--)
            {
                if (selfRole.valueCards[value] == 0 || selfRole.valueCards[value] == 4)                      //没有牌或是炸弹
                    continue;

                if (selfRole.valueCards[value] > 0)
                {
                    // The single is scored with one card of this rank removed, then the card is
                    // restored before the override and comparison.
                    selfRole.valueCards[value]--;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[value]++;
                    // When enemyFormType is Single, this candidate's SumValue is replaced by -25,
                    // the value the baseline started with, so the comparison does not see the
                    // candidate's own sum.
                    if (enemyFormType == ECardFormType.Single)
                        handCardValue.SumValue = -25;
                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                    {
                        MinHandCardValue = handCardValue;
                        Result.Clear();
                        Result.Add(value, 1);
                    }
                }
                // The pair of this rank is tried next; because of <=, an equal score replaces the
                // single, and a triple can in turn replace either.
                if (selfRole.valueCards[value] > 1)
                {
                    selfRole.valueCards[value] -= 2;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[value] += 2;
                    // The same SumValue override applies to the pair candidate when the opponent's
                    // form is Pair; the triple below is never overridden.
                    if (enemyFormType == ECardFormType.Pair)
                        handCardValue.SumValue = -25;
                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                    {
                        MinHandCardValue = handCardValue;
                        Result.Clear();
                        Result.Add(value, 1);
                        Result.Add(value, 1);
                    }
                }
                if (selfRole.valueCards[value] > 2)
                {
                    selfRole.valueCards[value] -= 3;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[value] += 3;
                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                    {
                        MinHandCardValue = handCardValue;
                        Result.Clear();
                        Result.Add(value, 1);
                        Result.Add(value, 1);
                        Result.Add(value, 1);
                    }
                }
                // Both statements return Result, so the loop never moves past this rank whether or
                // not a candidate beat the baseline.
                if (Result.TotalNumberCount() != 0) return Result;
                return Result;                                 //每次只出去一种牌型
            }

            // Reached only when every rank Step1 to Ace holds zero or four cards; a lone joker is
            // led if exactly one of the two is held.
            if (selfRole.valueCards[ECardNumberType.BlackJoker] == 1 && selfRole.valueCards[ECardNumberType.RedJoker] == 0)
            {
                Result.Clear();
                Result.Add(ECardNumberType.BlackJoker, 1);
                return Result;
            }
            else if (selfRole.valueCards[ECardNumberType.BlackJoker] == 0 && selfRole.valueCards[ECardNumberType.RedJoker] == 1)
            {
                Result.Clear();
                Result.Add(ECardNumberType.RedJoker, 1);
                return Result;
            }

            // Otherwise the lowest four of a kind is led; if there is none, the empty Result comes
            // back.
            for(ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value ++)
            {                    
                if (selfRole.valueCards[value] == 4)
                {
                    Result.Clear();
                    Result.Add(value, 1);
                    Result.Add(value, 1);
                    Result.Add(value, 1);
                    Result.Add(value, 1);
                    return Result;
                }
            }
            return Result;
        }

        /// <summary>
        /// General lead when this player starts a trick. Stages run in order: whole-hand play,
        /// finishing king bomb or bomb, the overridable hook, the switch to
        /// HandOutCardsAcitveUnpass when an opponent is low, then trio-based forms, straights, and
        /// finally a small group from the lowest held rank, a lone joker or a bomb.
        /// </summary>
        public virtual stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
        {
            AIHandCardRole selfRole = room.self;
            stValueCardsItem Result = new stValueCardsItem();

            //数字越大价值越高

            if (LandlordHelp.IsOneCardForm(selfRole.valueCards))                              //牌型只剩1个
            {
                // A hand that is already one form is played whole; this check precedes the bomb
                // checks, so such a hand is never split.
                Result.Clear();
                Result.AddNumbers(selfRole.valueCards);
                return Result;
            }

            //王炸/炸弹
            #region
            if (selfRole.valueCards[ECardNumberType.RedJoker] > 0 && selfRole.valueCards[ECardNumberType.BlackJoker] > 0)     //王炸
            {
                // Finishing king bomb: jokers lifted, remainder scored, jokers restored, and
                // played only when NeedRound == 1 for what would remain.
                selfRole.valueCards[ECardNumberType.RedJoker]--;
                selfRole.valueCards[ECardNumberType.BlackJoker]--;
                HandCardValue handCardValue = selfRole.GetHandCardValue();
                selfRole.valueCards[ECardNumberType.BlackJoker]++;
                selfRole.valueCards[ECardNumberType.RedJoker]++;
                if (handCardValue.NeedRound == 1)
                {
                    Result.Clear();
                    Result.Add(ECardNumberType.BlackJoker, 1);
                    Result.Add(ECardNumberType.RedJoker, 1);
                    return Result;
                }
            }
                                                                                               //炸弹
            for (ECardNumberType type = ECardNumberType.Step1; type <= ECardNumberType.Ace; type++)
            {
                // A four of a kind is played here only as a finishing move; otherwise it stays in
                // hand, since every later search skips starting ranks held four times.
                if (selfRole.valueCards[type] == 4)
                {
                    selfRole.valueCards[type] -= 4;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[type] += 4;
                    if (handCardValue.NeedRound == 1)
                    {
                        Result.Clear();
                        Result.Add(type, 1);
                        Result.Add(type, 1);
                        Result.Add(type, 1);
                        Result.Add(type, 1);
                        return Result;
                    }
                }
            }
            #endregion


            // Result is replaced by the hook's output; in this base class that is empty, so
            // control continues.
            Result = HandOutCardsAcitvePass(room);
            if (Result.TotalNumberCount() != 0)
                return Result;

            // As LandlordUp, lordRole holding one card switches the search to
            // HandOutCardsAcitveUnpass with Single, and two cards to Pair; other counts fall
            // through to the general search.
            if (room.selfPosition == ERolePostion.LandlordUp)
            {
                if(room.lordRole.HandCardCount == 1)
                    return HandOutCardsAcitveUnpass(room, ECardFormType.Single);
                if(room.lordRole.HandCardCount == 2)
                    return HandOutCardsAcitveUnpass(room, ECardFormType.Pair);
            }
            else if (room.selfPosition == ERolePostion.Landlord)
            {
                // As Landlord, either other role holding one card selects Single; this runs before
                // the two-card check, so one opponent at one card and the other at two selects
                // Single.
                if (room.lordUpRole.HandCardCount == 1 || room.lordDownRole.HandCardCount == 1)
                    return HandOutCardsAcitveUnpass(room, ECardFormType.Single);
                if (room.lordUpRole.HandCardCount == 2 || room.lordDownRole.HandCardCount == 2)
                    return HandOutCardsAcitveUnpass(room, ECardFormType.Pair);
            }

            // From here the search matches the one in HandOutCardsAcitveUnpass up to the final
            // small-group choice; the best score again starts at NeedRound 21 and SumValue -25.
            HandCardValue MinHandCardValue = new HandCardValue();
            MinHandCardValue.NeedRound = 20;
            MinHandCardValue.SumValue = -25;
            MinHandCardValue.NeedRound++;
            //三带1
            #region
            for (ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value ++)
            {
                if (selfRole.valueCards[value] == 4)
                    continue;
                // Trio plus single; a trio rank above Queen never takes this form, though such a
                // rank can still appear in airplanes and trio runs below.
                if (selfRole.valueCards[value] > 2 && value <= ECardNumberType.Queen)
                {
                    selfRole.valueCards[value] -= 3;
                    for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)       //以顺序方式扩大单牌
                    {
                        if (selfRole.valueCards[kickValue] > 0)
                        {
                            selfRole.valueCards[kickValue] -= 1;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();             //计算新的手牌的价值
                            selfRole.valueCards[kickValue] += 1;
                            // Ties replace the earlier candidate, so among kickers giving equal
                            // scores for the same trio the higher kicker rank, tried later, stays
                            // in Result.
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(kickValue, 1);
                            }
                        }
                    }
                    selfRole.valueCards[value] += 3;
                }

                #region
                // Trio plus pair, trio rank limited to Queen and pair rank to Step1 through Ace.
                if (selfRole.valueCards[value] > 2 && value <= ECardNumberType.Queen)                              //三带2
                {
                    for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.Ace; kickValue++)
                    {
                        selfRole.valueCards[value] -= 3;
                        if (selfRole.valueCards[kickValue] > 1)
                        {
                            selfRole.valueCards[kickValue] -= 2;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            selfRole.valueCards[kickValue] += 2;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(value, 1);
                                Result.Add(kickValue, 1);
                                Result.Add(kickValue, 1);
                            }
                        }
                        selfRole.valueCards[value] += 3;
                    }
                }
                #endregion

                #region
                // Airplane with single wings over runs of two to four consecutive trios below Ace;
                // each qualifying length is searched once as the walk reaches it.
                if (selfRole.valueCards[value] > 2)
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount == 2)       //飞机带2张单牌
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            // Single kickers may be any rank up to RedJoker that still has a card
                            // after the run is lifted.
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 0)
                                {
                                    selfRole.valueCards[kickValue] -= 1;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.RedJoker; kickValue2 ++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 0)
                                        {
                                            selfRole.valueCards[kickValue2] -= 1;
                                            // Scoring happens with both kickers out; the inner one
                                            // is put back after the comparison and the outer one
                                            // after its inner loop finishes.
                                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                            {
                                                MinHandCardValue = handCardValue;
                                                Result.Clear();
                                                for(ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                {
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                }
                                                Result.Add(kickValue, 1);
                                                Result.Add(kickValue2, 1);
                                            }
                                            selfRole.valueCards[kickValue2] += 1;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 1;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                        // Three-trio run with three single kickers, twelve cards.
                        if (repeatNumberCount == 3)       //飞机带3张单牌
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 0)
                                {
                                    selfRole.valueCards[kickValue] -= 1;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.RedJoker; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 0)
                                        {
                                            selfRole.valueCards[kickValue2] -= 1;
                                            for (ECardNumberType kickValue3 = kickValue2; kickValue3 <= ECardNumberType.RedJoker; kickValue3++)
                                            {
                                                if (selfRole.valueCards[kickValue3] > 0)
                                                {
                                                    selfRole.valueCards[kickValue3] -= 1;
                                                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                                                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                                    {
                                                        MinHandCardValue = handCardValue;
                                                        Result.Clear();
                                                        for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                        {
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                        }
                                                        Result.Add(kickValue, 1);
                                                        Result.Add(kickValue2, 1);
                                                        Result.Add(kickValue3, 1);
                                                    }
                                                    selfRole.valueCards[kickValue3] += 1;
                                                }
                                            }
                                            selfRole.valueCards[kickValue2] += 1;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 1;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                        // Four-trio run with four single kickers, sixteen cards; a run of five or
                        // more trios contributes only its length-2, 3 and 4 prefixes from each
                        // start.
                        if (repeatNumberCount == 4)       //飞机带4张单牌
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.RedJoker; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 0)
                                {
                                    selfRole.valueCards[kickValue] -= 1;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.RedJoker; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 0)
                                        {
                                            selfRole.valueCards[kickValue2] -= 1;
                                            for (ECardNumberType kickValue3 = kickValue2; kickValue3 <= ECardNumberType.RedJoker; kickValue3++)
                                            {
                                                if (selfRole.valueCards[kickValue3] > 0)
                                                {
                                                    selfRole.valueCards[kickValue3] -= 1;
                                                    for (ECardNumberType kickValue4 = kickValue3; kickValue4 <= ECardNumberType.RedJoker; kickValue4++)
                                                    {
                                                        if (selfRole.valueCards[kickValue4] > 0)
                                                        {
                                                            selfRole.valueCards[kickValue4] -= 1;
                                                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                                                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                                            {
                                                                MinHandCardValue = handCardValue;
                                                                Result.Clear();
                                                                for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                                {
                                                                    Result.Add(beyondValue, 1);
                                                                    Result.Add(beyondValue, 1);
                                                                    Result.Add(beyondValue, 1);
                                                                }
                                                                Result.Add(kickValue, 1);
                                                                Result.Add(kickValue2, 1);
                                                                Result.Add(kickValue3, 1);
                                                                Result.Add(kickValue4, 1);
                                                            }
                                                            selfRole.valueCards[kickValue4] += 1;
                                                        }
                                                    }
                                                    selfRole.valueCards[kickValue3] += 1;
                                                }
                                            }
                                            selfRole.valueCards[kickValue2] += 1;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 1;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                    }
                }
                // Airplane with pair wings: this run walk may include Ace, and pairs are drawn
                // from Step1 through Ace.
                if (selfRole.valueCards[value] > 2)
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue <= ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        // Two-trio run with two pairs, ten cards.
                        if (repeatNumberCount == 2)        //飞机带2对
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.Ace; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 1)
                                {
                                    selfRole.valueCards[kickValue] -= 2;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.Ace; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 1)
                                        {
                                            selfRole.valueCards[kickValue2] -= 2;
                                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                            {
                                                MinHandCardValue = handCardValue;
                                                Result.Clear();
                                                for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                {
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                    Result.Add(beyondValue, 1);
                                                }
                                                Result.Add(kickValue, 1);
                                                Result.Add(kickValue, 1);
                                                Result.Add(kickValue2, 1);
                                                Result.Add(kickValue2, 1);
                                            }
                                            selfRole.valueCards[kickValue2] += 2;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 2;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                        // Three-trio run with three pairs, fifteen cards; longer runs are not
                        // searched in this form.
                        if (repeatNumberCount == 3)                                   //飞机带3对
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            for (ECardNumberType kickValue = ECardNumberType.Step1; kickValue <= ECardNumberType.Ace; kickValue++)
                            {
                                if (selfRole.valueCards[kickValue] > 1)
                                {
                                    selfRole.valueCards[kickValue] -= 2;
                                    for (ECardNumberType kickValue2 = kickValue; kickValue2 <= ECardNumberType.Ace; kickValue2++)
                                    {
                                        if (selfRole.valueCards[kickValue2] > 1)
                                        {
                                            selfRole.valueCards[kickValue2] -= 2;
                                            for (ECardNumberType kickValue3 = kickValue2; kickValue3 <= ECardNumberType.Ace; kickValue3++)
                                            {
                                                if (selfRole.valueCards[kickValue3] > 1)
                                                {
                                                    selfRole.valueCards[kickValue3] -= 2;
                                                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                                                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                                                    {
                                                        MinHandCardValue = handCardValue;
                                                        Result.Clear();
                                                        for (ECardNumberType beyondValue = value; beyondValue <= bigValue; beyondValue++)
                                                        {
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                            Result.Add(beyondValue, 1);
                                                        }
                                                        Result.Add(kickValue, 1);
                                                        Result.Add(kickValue, 1);
                                                        Result.Add(kickValue2, 1);
                                                        Result.Add(kickValue2, 1);
                                                        Result.Add(kickValue3, 1);
                                                        Result.Add(kickValue3, 1);
                                                    }
                                                    selfRole.valueCards[kickValue3] += 2;
                                                }
                                            }
                                            selfRole.valueCards[kickValue2] += 2;
                                        }
                                    }
                                    selfRole.valueCards[kickValue] += 2;
                                }
                            }
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                        }
                    }
                }
                #endregion
            }
            #endregion

            // A trio-based candidate, if any scored at least the baseline, is played before
            // straights are looked at.
            if (Result.TotalNumberCount() != 0) return Result;
            
            #region
            // Same straight, pair-straight and trio-run search as in HandOutCardsAcitveUnpass; the
            // last candidate scoring at least as high as the best so far is kept.
            for (ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value++)
            {
                if (selfRole.valueCards[value] == 0)
                    continue;
                if (selfRole.valueCards[value] == 4)      //是个炸弹
                    continue;
                // Single straights of five or more, never including Ace; holding ranks r..r+6
                // gives three candidates from start r, of lengths 5, 6 and 7.
                if (selfRole.valueCards[value] > 0)                           //单牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 0)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 5)
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 1;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 1;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                    Result.Add(v, 1);
                            }
                        }
                    }
                }
                // Pair straights of three or more pairs; four consecutive pairs from start r score
                // both r..r+2 and r..r+3.
                if (selfRole.valueCards[value] > 1)                           //对牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 1)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 3)       //最小的序列3
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 2;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 2;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                {
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                }
                            }
                        }
                    }
                }
                #region
                // Trio runs of two or more trios without wings.
                if (selfRole.valueCards[value] > 2)                           //三牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 2)      //最小的序列2
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                {
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            // Falls through to the small-group choice only when no straight-type candidate was
            // recorded.
            if (Result.TotalNumberCount() != 0) return Result;

            #region
            // Walks upward and returns in the first iteration that reaches a rank held one to
            // three times, so the lowest such rank decides the play; no candidate's score is
            // overridden here, unlike the descending search in HandOutCardsAcitveUnpass.
            for (ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value++)
            {
                if (selfRole.valueCards[value] == 0 || selfRole.valueCards[value] == 4)                      //没有牌或是炸弹
                    continue;

                // Single, pair and triple of this rank are compared in that order with <=, so an
                // equal score favours the larger group.
                if (selfRole.valueCards[value] > 0)
                {
                    selfRole.valueCards[value]--;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[value]++;
                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                    {
                        MinHandCardValue = handCardValue;
                        Result.Clear();
                        Result.Add(value, 1);
                    }
                }
                if (selfRole.valueCards[value] > 1)
                {
                    selfRole.valueCards[value] -= 2;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[value] += 2;
                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                    {
                        MinHandCardValue = handCardValue;
                        Result.Clear();
                        Result.Add(value, 1);
                        Result.Add(value, 1);
                    }
                }
                if (selfRole.valueCards[value] > 2)
                {
                    selfRole.valueCards[value] -= 3;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[value] += 3;
                    if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                    {
                        MinHandCardValue = handCardValue;
                        Result.Clear();
                        Result.Add(value, 1);
                        Result.Add(value, 1);
                        Result.Add(value, 1);
                    }
                }

                #region
                // Straights, pair straights and trio runs starting at this rank are scored again
                // and can replace the small group if they score at least as well.
                if (selfRole.valueCards[value] > 0)                           //单牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 0)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 5)
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 1;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 1;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                    Result.Add(v, 1);
                            }
                        }
                    }
                }

                if (selfRole.valueCards[value] > 1)                           //对牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 1)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 3)       //最小的序列3
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 2;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 2;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                {
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                }
                            }
                        }
                    }
                }

                if (selfRole.valueCards[value] > 2)                           //三牌顺序
                {
                    int repeatNumberCount = 0;
                    for (ECardNumberType bigValue = value; bigValue < ECardNumberType.Ace; bigValue++)
                    {
                        if (selfRole.valueCards[bigValue] > 2)
                            repeatNumberCount++;
                        else
                            break;
                        if (repeatNumberCount >= 2)      //最小的序列2
                        {
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] -= 3;
                            HandCardValue handCardValue = selfRole.GetHandCardValue();
                            for (ECardNumberType v = value; v <= bigValue; v++)
                                selfRole.valueCards[v] += 3;
                            if (MinHandCardValue.FinalValue <= handCardValue.FinalValue)
                            {
                                MinHandCardValue = handCardValue;
                                Result.Clear();
                                for (ECardNumberType v = value; v <= bigValue; v++)
                                {
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                    Result.Add(v, 1);
                                }
                            }
                        }
                    }
                }
                #endregion
                // Either return ends the method with this rank's best; the loop body never reaches
                // a second rank.
                if (Result.TotalNumberCount() != 0) return Result;                                 //每次只出去一种牌型
                return Result;
            }
            #endregion

            // Only reached when every rank Step1 through Ace holds zero or four cards: a single
            // joker is led if exactly one is held, otherwise the lowest bomb, otherwise an empty
            // result.
            if (selfRole.valueCards[ECardNumberType.BlackJoker] == 1 && selfRole.valueCards[ECardNumberType.RedJoker] == 0)
            {
                Result.Clear();
                Result.Add(ECardNumberType.BlackJoker, 1);
                return Result;
            }
            else if (selfRole.valueCards[ECardNumberType.BlackJoker] == 0 && selfRole.valueCards[ECardNumberType.RedJoker] == 1)
            {
                Result.Clear();
                Result.Add(ECardNumberType.RedJoker, 1);
                return Result;
            }

            for (ECardNumberType value = ECardNumberType.Step1; value <= ECardNumberType.Ace; value++)
            {
                if (selfRole.valueCards[value] == 4)
                {
                    Result.Clear();
                    Result.Add(value, 1);
                    Result.Add(value, 1);
                    Result.Add(value, 1);
                    Result.Add(value, 1);
                    return Result;
                }
            }
            return Result;
        }

        /// <summary>
        /// Chooses a reply that must beat room.lastOutCardForm and returns card ids rather than
        /// ranks. The whole hand goes if it beats the last play; then a king bomb or bomb is used
        /// only as a finishing move; otherwise a LandlordHelp routine matched to the last form's
        /// type picks the reply.
        /// </summary>
        public virtual List<uint> HandOutCardsPress(AIRoomInfo room)
        {
            AIHandCardRole selfRole = room.self;
            // IsGreaterCards compares the full hand with the cards last played; when it holds,
            // HandCards itself is returned and no further checks run.
            if (HelpAsset.ThreeLandlord.ThreeLandlordHelp.IsGreaterCards(room.self.HandCards, room.lastOutCardForm.lstCards))
            {
                return room.self.HandCards;
            }

            // King bomb as a finishing move, played when the rest of the hand reports NeedRound ==
            // 1; the jokers are restored in the opposite order to removal, which leaves the same
            // counts.
            if (selfRole.valueCards[ECardNumberType.RedJoker] > 0 && selfRole.valueCards[ECardNumberType.BlackJoker] > 0)     //王炸
            {
                selfRole.valueCards[ECardNumberType.RedJoker]--;
                selfRole.valueCards[ECardNumberType.BlackJoker]--;
                HandCardValue handCardValue = selfRole.GetHandCardValue();
                selfRole.valueCards[ECardNumberType.RedJoker]++;
                selfRole.valueCards[ECardNumberType.BlackJoker]++;
                if (handCardValue.NeedRound == 1)
                {
                    List<ECardNumberType> lstResult = new List<ECardNumberType>();
                    lstResult.Add(ECardNumberType.RedJoker);
                    lstResult.Add(ECardNumberType.BlackJoker);
                    // Ranks are turned into actual card ids from this player's hand by
                    // GetCardIdsFromValues.
                    return selfRole.GetCardIdsFromValues(lstResult);
                }
            }
            // Bomb as a finishing move, tried from the lowest rank upward with the same
            // lift-score-restore steps.
            for (ECardNumberType type = ECardNumberType.Step1; type <= ECardNumberType.Ace; type++)
            {
                if (selfRole.valueCards[type] == 4)
                {
                    selfRole.valueCards[type] -= 4;
                    HandCardValue handCardValue = selfRole.GetHandCardValue();
                    selfRole.valueCards[type] += 4;
                    // A bomb may answer only if it beats the last play: against a bomb its rank
                    // must exceed maxCardType, against a king bomb it never can, and against any
                    // other form it always can. A bomb of rank r facing a bomb whose maxCardType
                    // is r+1 is not played here.
                    if (handCardValue.NeedRound == 1 && (room.lastOutCardForm.formType == ECardFormType.Bomb ? type > room.lastOutCardForm.maxCardType : room.lastOutCardForm.formType != ECardFormType.KingBomb))
                    {
                        List<ECardNumberType> lstResult = new List<ECardNumberType>();
                        lstResult.Add(type);
                        lstResult.Add(type);
                        lstResult.Add(type);
                        lstResult.Add(type);
                        return selfRole.GetCardIdsFromValues(lstResult);
                    }
                }
            }

            // Otherwise the reply depends on the last form's type; each branch delegates to the
            // matching LandlordHelp routine, which reads the same room.
            if (room.lastOutCardForm.formType == ECardFormType.Single)
            {
                return LandlordHelp.HandOutCardPressCardSingle(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.Pair)
            {
                return LandlordHelp.HandOutCardPressCardPair(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.Three)
            {
                return LandlordHelp.HandOutCardPressCardThree(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.Straight)
            {
                return LandlordHelp.HandOutCardPressCardStraight(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.StraightPair)
            {
                return LandlordHelp.HandOutCardPressCardStraightPair(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.Aircraft)
            {
                return LandlordHelp.HandOutCardPressCardAircraft(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.ThreeOne)
            {
                return LandlordHelp.HandOutCardPressCardThreeOne(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.ThreeTwo)
            {
                return LandlordHelp.HandOutCardPressCardThreeTwo(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.AircraftWing1)
            {
                return LandlordHelp.HandOutCardPressCardAircraftWing1(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.AircraftWing2)
            {
                return LandlordHelp.HandOutCardPressCardAircraftWing2(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.FourTwo)
            {
                return LandlordHelp.HandOutCardPressCardFourTwo(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.FourFour)
            {
                return LandlordHelp.HandOutCardPressCardFourFour(room);
            }
            else if (room.lastOutCardForm.formType == ECardFormType.Bomb)
            {
                // A bomb in the last play goes to HandOutCardsPressCardBomb only after the
                // finishing bomb check above has declined.
                return LandlordHelp.HandOutCardPressCardBomb(room);
            }
            // Any other form type, KingBomb included, yields an empty list.
            return new List<uint>();
        }
    }
}
