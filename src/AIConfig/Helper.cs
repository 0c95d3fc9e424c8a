/*
 * Tracks the card counts, role state and play history that the landlord card-game AI reasons over.
 * Counts by card number live either in the stValueCardsItem struct or in a dictionary keyed by
 * ECardNumberType, and the extension methods clear, add or subtract one against the other.
 * AIHandCardRole keeps one player's card ids and their counts, and scores the hand by recursively
 * removing plays chosen by LandlordHelp and then restoring them. AIRoomInfo holds the three seats
 * and the ordered list of recorded plays, and answers which seat is the AI and who played last.
 */
using System.Linq;
using System.Collections.Generic;
using Protocols.ThreeLandlord;
using HelpAsset.ThreeLandlord;
using Log;

namespace AIConfig
{
    /// <summary>
    /// Holds one count per card number, from Three through BigJoker, so a play or a set of cards
    /// can be passed by value without allocating a dictionary.
    /// </summary>
    public struct stValueCardsItem
    {
        public int count3;
        public int count4;
        public int count5;
        public int count6;
        public int count7;
        public int count8;
        public int count9;
        public int count10;
        public int countJ;
        public int countQ;
        public int countK;
        public int countA;
        public int count2;
        public int countSmallJoker;
        public int countBigJoker;

        public void Clear()
        {
            count3 = 0;
            count4 = 0;
            count5 = 0;
            count6 = 0;
            count7 = 0;
            count8 = 0;
            count9 = 0;
            count10 = 0;
            countJ = 0;
            countQ = 0;
            countK = 0;
            countA = 0;
            count2 = 0;
            countSmallJoker = 0;
            countBigJoker = 0;
        }

        /// <summary>
        /// Adds every entry of the dictionary through Add, so keys without a matching field are
        /// ignored and existing counts are kept rather than replaced.
        /// </summary>
        public void AddNumbers(Dictionary<ECardNumberType, int> values)
        {
            foreach (var item in values)
            {
                Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// The checks are independent ifs, but at most one can match a given number, so only one
        /// field changes. Any ECardNumberType outside the fifteen listed leaves the struct
        /// unchanged. The count defaults to 1 and is not checked, so a negative value lowers the
        /// field.
        /// </summary>
        public void Add(ECardNumberType number, int count = 1)
        {
            if (number == ECardNumberType.Three)
            {
                count3 += count;
            }
            if (number == ECardNumberType.Four)
            {
                count4 += count;
            }
            if (number == ECardNumberType.Five)
            {
                count5 += count;
            }
            if (number == ECardNumberType.Six)
            {
                count6 += count;
            }
            if (number == ECardNumberType.Seven)
            {
                count7 += count;
            }
            if (number == ECardNumberType.Eight)
            {
                count8 += count;
            }
            if (number == ECardNumberType.Nine)
            {
                count9 += count;
            }
            if (number == ECardNumberType.Ten)
            {
                count10 += count;
            }
            if (number == ECardNumberType.J)
            {
                countJ += count;
            }
            if (number == ECardNumberType.Q)
            {
                countQ += count;
            }
            if (number == ECardNumberType.K)
            {
                countK += count;
            }
            if (number == ECardNumberType.A)
            {
                countA += count;
            }
            if (number == ECardNumberType.Two)
            {
                count2 += count;
            }
            if (number == ECardNumberType.SmallJoker)
            {
                countSmallJoker += count;
            }
            if (number == ECardNumberType.BigJoker)
            {
                countBigJoker += count;
            }
        }

        /// <summary>
        /// Sums all fifteen fields, which gives the number of cards the item describes, jokers
        /// included.
        /// </summary>
        public int TotalNumberCount()
        {
            return count3 + count4 + count5 + count6 + count7 + count8 + count9 + count10 + countJ + countQ + countK + countA + count2 + countSmallJoker + countBigJoker;
        }



    }

    public static class ValueCardsExtension
    {
        /// <summary>
        /// Resets the dictionary to all fifteen keys at zero before adding, so afterwards it equals
        /// the item exactly. Keys that were present before and fall outside the range are dropped.
        /// </summary>
        public static Dictionary<ECardNumberType, int> SetValueCards(this Dictionary<ECardNumberType, int> self, stValueCardsItem item)
        {
            self.ClearNumbers();
            self[ECardNumberType.Three] += item.count3;
            self[ECardNumberType.Four] += item.count4;
            self[ECardNumberType.Five] += item.count5;
            self[ECardNumberType.Six] += item.count6;
            self[ECardNumberType.Seven] += item.count7;
            self[ECardNumberType.Eight] += item.count8;
            self[ECardNumberType.Nine] += item.count9;
            self[ECardNumberType.Ten] += item.count10;
            self[ECardNumberType.J] += item.countJ;
            self[ECardNumberType.Q] += item.countQ;
            self[ECardNumberType.K] += item.countK;
            self[ECardNumberType.A] += item.countA;
            self[ECardNumberType.Two] += item.count2;
            self[ECardNumberType.SmallJoker] += item.countSmallJoker;
            self[ECardNumberType.BigJoker] += item.countBigJoker;

            return self;
        }
        /// <summary>
        /// Uses read-modify-write indexing, so all fifteen keys must already exist or a
        /// KeyNotFoundException is thrown. Call ClearNumbers or SetHandCards first to ensure this.
        /// </summary>
        public static Dictionary<ECardNumberType, int> AddNumbers(this Dictionary<ECardNumberType, int> self, stValueCardsItem item)
        {
            self[ECardNumberType.Three] += item.count3;
            self[ECardNumberType.Four] += item.count4;
            self[ECardNumberType.Five] += item.count5;
            self[ECardNumberType.Six] += item.count6;
            self[ECardNumberType.Seven] += item.count7;
            self[ECardNumberType.Eight] += item.count8;
            self[ECardNumberType.Nine] += item.count9;
            self[ECardNumberType.Ten] += item.count10;
            self[ECardNumberType.J] += item.countJ;
            self[ECardNumberType.Q] += item.countQ;
            self[ECardNumberType.K] += item.countK;
            self[ECardNumberType.A] += item.countA;
            self[ECardNumberType.Two] += item.count2;
            self[ECardNumberType.SmallJoker] += item.countSmallJoker;
            self[ECardNumberType.BigJoker] += item.countBigJoker;


            return self;
        }


        /// <summary>
        /// Reverses AddNumbers and has the same requirement that all fifteen keys exist. Counts are
        /// not held at zero, so removing more than is present leaves a negative value.
        /// </summary>
        public static Dictionary<ECardNumberType, int> DelNumbers(this Dictionary<ECardNumberType, int> self, stValueCardsItem item)
        {
            self[ECardNumberType.Three] -= item.count3;
            self[ECardNumberType.Four] -= item.count4;
            self[ECardNumberType.Five] -= item.count5;
            self[ECardNumberType.Six] -= item.count6;
            self[ECardNumberType.Seven] -= item.count7;
            self[ECardNumberType.Eight] -= item.count8;
            self[ECardNumberType.Nine] -= item.count9;
            self[ECardNumberType.Ten] -= item.count10;
            self[ECardNumberType.J] -= item.countJ;
            self[ECardNumberType.Q] -= item.countQ;
            self[ECardNumberType.K] -= item.countK;
            self[ECardNumberType.A] -= item.countA;
            self[ECardNumberType.Two] -= item.count2;
            self[ECardNumberType.SmallJoker] -= item.countSmallJoker;
            self[ECardNumberType.BigJoker] -= item.countBigJoker;


            return self;
        }

        /// <summary>
        /// Fills every enum value from Three through BigJoker inclusive by incrementing the enum,
        /// which gives the full key set that the += and -= indexing above depend on.
        /// </summary>
        public static void ClearNumbers(this Dictionary<ECardNumberType, int> self)
        {
            self.Clear();

            for (var type = ECardNumberType.Three; type <= ECardNumberType.BigJoker; type++)
            {
                self.Add(type, 0);
            }
        }
    }


    /// <summary>
    /// Represents one seat's hand. valueCards mirrors handCards as counts per number and is the
    /// dictionary that the hand evaluation mutates and restores.
    /// </summary>
    public class AIHandCardRole
    {
        public AIRoleState CurrRoleState;
        /// <summary>
        /// Static, so all AIHandCardRole instances share the same five role-state objects, and any
        /// field stored on one of them is seen by every seat.
        /// </summary>
        private static Dictionary<ERoleStateID, AIRoleState> aiRoleStateDic;

        static AIHandCardRole()
        {
            aiRoleStateDic = new Dictionary<ERoleStateID, AIRoleState>();
            aiRoleStateDic[ERoleStateID.Lord] = new AIRoleStateLord();
            aiRoleStateDic[ERoleStateID.LordDownFly] = new AIRoleStateLordDownFly();
            aiRoleStateDic[ERoleStateID.LordDownSupport] = new AIRoleStateLordDownSupport();
            aiRoleStateDic[ERoleStateID.LordUpFly] = new AIRoleStateLordUpFly();
            aiRoleStateDic[ERoleStateID.LordUpSupport] = new AIRoleStateLordUpSupport();
        }
        /// <summary>
        /// Throws KeyNotFoundException for any ERoleStateID other than the five registered in the
        /// static constructor.
        /// </summary>
        public void SetRoleState(ERoleStateID value){
            CurrRoleState = aiRoleStateDic[value];
        }
        /// <summary>
        /// Returns a new list each time, so callers cannot change the stored card ids through it.
        /// </summary>
        public List<uint> HandCards {
            get { 
                return handCards.ToList(); 
            } 
        }

        public  Dictionary<ECardNumberType, int> valueCards = new Dictionary<ECardNumberType, int>();
        List<stCardFormData> constFormCards = new List<stCardFormData>();
        Dictionary<ECardNumberType, int> valueCardsRest = new Dictionary<ECardNumberType, int>();
        List<uint> handCards = new List<uint>();
        /// <summary>
        /// Copies the list so later changes by the caller do not reach this role. It then rebuilds
        /// valueCards from zero, counting each id under its CardNumber(). For example, ids for 3, 3
        /// and the big joker give Three=2, BigJoker=1 and zero for the rest.
        /// </summary>
        public void SetHandCards(List<uint> handCards)
        {
            this.handCards = handCards.ToList();
            valueCards.Clear();
            for (var type = ECardNumberType.Three; type <= ECardNumberType.BigJoker; type++)
            {
                valueCards.Add(type, 0);
            }
            foreach (var item in handCards)
            {
                valueCards[item.CardNumber()]++;
            }
        }

        public int callCount = 0;

        /// <summary>
        /// Sums valueCards, not handCards, so during getHandValue recursion it reflects the cards
        /// that are still unplayed.
        /// </summary>
        public int HandCardCount {
            get {
                var count = 0;

                foreach (var item in valueCards)
                {
                    count += item.Value;
                }

                return count;
            }
        }
        //获取手牌需要出牌次数;
        public HandCardValue GetHandCardValue()
        {
            return getHandValue(valueCards);
        }
        /// <summary>
        /// Counts every call in callCount. The empty check reads valueCards through HandCardCount,
        /// not the cards argument. A hand that forms one pattern and holds no bomb is finished in
        /// one round. Otherwise LandlordHelp.HandOutCardInner chooses a play, which is removed, the
        /// rest is scored recursively, and then the play is added back. The AddNumbers call must
        /// follow the recursion, because without it the caller's counts would stay reduced. For
        /// example, a play worth 5 followed by a rest scoring 8 over 2 rounds gives 13 over 3
        /// rounds.
        /// </summary>
        HandCardValue getHandValue(Dictionary<ECardNumberType, int> cards)
        {
            callCount++;
            HandCardValue result = new HandCardValue();
            if(HandCardCount == 0){
                result.SumValue = 0;
                result.NeedRound = 0;
                return result;
            }

            var cardFormData = LandlordHelp.GetCardFormType(cards);

            if(cardFormData.formType != ECardFormType.None && !LandlordHelp.HasBoom(cards))
            {
                result.SumValue = cardFormData.nValue;
                result.NeedRound = 1;
                return result;
            }
                

            // Receives the whole role rather than cards, so any choice it makes is based on state
            // reachable from this object.
            var useItem = LandlordHelp.HandOutCardInner(this);

            cardFormData = LandlordHelp.GetCardFormType(useItem);

            cards.DelNumbers(useItem);

            var val = getHandValue(cards);

            cards.AddNumbers(useItem);

            result.SumValue = cardFormData.nValue + val.SumValue;

            result.NeedRound = val.NeedRound + 1;

            return result;
            
        }


        /// <summary>
        /// Scores valueCardsRest and then adds each fixed pattern in constFormCards as one more
        /// round worth its nValue.
        /// </summary>
        HandCardValue getHandValue()
        {

            HandCardValue result = getHandValue(valueCardsRest);

            foreach (var item in constFormCards)
            {
                result.SumValue += item.nValue;
                result.NeedRound++;
            }

            return result;
        }

        /// <summary>
        /// Works on a copy so each found id is removed and cannot be returned twice. For each
        /// requested number it takes the first matching id, and a number with no remaining card is
        /// skipped silently. For example, asking for Three and Three with only one 3 in hand
        /// returns one id. The break right after Remove leaves the inner foreach before it advances
        /// over the changed list.
        /// </summary>
        public List<uint> GetCardIdsFromValues(List<ECardNumberType> values)
        {
            List<uint> ret = new List<uint>();

            var currCards = handCards.ToList();
            foreach (var item in values)
            {
                foreach (var cardID in currCards)
                {
                    if (cardID.CardNumber() == item)
                    {
                        ret.Add(cardID);
                        currCards.Remove(cardID);
                        break;
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Expands each count into repeated entries, so Three=2 becomes Three, Three. Zero or
        /// negative counts add nothing. The expansion follows the dictionary's enumeration order.
        /// </summary>
        public List<uint> GetCardIdsFromValues(Dictionary<ECardNumberType, int> mapValues)
        {
            List<ECardNumberType> values = new List<ECardNumberType>();
            foreach (var item in mapValues)
            {
                for (var i = 0; i < item.Value; i++)
                {
                    values.Add(item.Key);
                }
            }
            return GetCardIdsFromValues(values);
        }
    }

    /// <summary>
    /// Holds shared room state for the AI: the three seats, which seat the AI occupies, and every
    /// recorded play in order.
    /// </summary>
    public class AIRoomInfo
    {
        public AIHandCardRole lordUpRole = new AIHandCardRole();
        public AIHandCardRole lordRole = new AIHandCardRole();
        public AIHandCardRole lordDownRole = new AIHandCardRole();
        public ERolePostion selfPosition = ERolePostion.Landlord;

        /// <summary>
        /// Any position other than LandlordUp or Landlord resolves to lordDownRole.
        /// </summary>
        public AIHandCardRole self {
            get {
                if (selfPosition == ERolePostion.LandlordUp)
                {
                    return lordUpRole;
                }
                else if (selfPosition == ERolePostion.Landlord)
                {
                    return lordRole;
                }
                else
                {
                    return lordDownRole;
                }
            }
        }
        
        /// <summary>
        /// The last element is treated as the most recent play, so new plays must be appended at
        /// the end.
        /// </summary>
        public List<KeyValuePair<ERolePostion, stCardFormInfo>> handOutCardForms = new List<KeyValuePair<ERolePostion, stCardFormInfo>>();

        /// <summary>
        /// Returns a default stCardFormInfo when nothing has been played, so callers can read it
        /// before the first play.
        /// </summary>
        public stCardFormInfo lastOutCardForm{
            get
            {
                if (handOutCardForms.Count > 0)
                {
                    return handOutCardForms[handOutCardForms.Count - 1].Value;
                }
                else
                {
                    return new stCardFormInfo();
                }

            }
        }
        /// <summary>
        /// Unlike the Is...HandOut properties, this does not check for an empty history: it indexes
        /// Count - 1 and throws ArgumentOutOfRangeException if no play has been recorded.
        /// </summary>
        public ERolePostion LastHandOutPos
        {
            get
            {
                LogSys.Warn("[三人斗地主机器人][LastHandOutPos]: "+handOutCardForms[handOutCardForms.Count - 1].Key);
                return handOutCardForms[handOutCardForms.Count - 1].Key;
            }

        }


        /// <summary>
        /// The three Is...HandOut properties compare the position of the latest play and return
        /// false when no play has been recorded.
        /// </summary>
        public bool IsLordUpHandOut
        {
            get {
                if (handOutCardForms.Count > 0)
                {
                    return handOutCardForms[handOutCardForms.Count - 1].Key == ERolePostion.LandlordUp;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsLordDownHandOut
        {
            get
            {
                if (handOutCardForms.Count > 0)
                {
                    return handOutCardForms[handOutCardForms.Count - 1].Key == ERolePostion.LandlordDown;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsLordHandOut
        {
            get
            {
                if (handOutCardForms.Count > 0)
                {
                    return handOutCardForms[handOutCardForms.Count - 1].Key == ERolePostion.Landlord;
                }
                else
                {
                    return false;
                }
            }
        }





    }
}
