/*
 * Five seat-specific AI strategies for a three-player landlord card game, each deriving from
 * AIRoleState and overriding the same three hooks. Every HandOutCardsAcitve override simply defers
 * to the base class. In the Support and Fly variants, HandOutCardsPress returns an empty list when
 * the previous hand came from one watched seat. The exception is a bomb or four-with-two whose
 * maxCardType is at or below an integer threshold; that case, and every other case, goes to base.
 * HandOutCardsAcitvePass returns an empty item, except in the Support variants, which play one
 * card or a pair when a watched role holds exactly one or two cards.
 */
using System.Collections.Generic;
using Protocols.ThreeLandlord;

namespace AIConfig
{
	/// <summary>
	/// Plain lord strategy: the active and press hooks defer to base, and the pass hook always
	/// yields an empty item.
	/// </summary>
	public class AIRoleStateLord : AIRoleState
	{
		public override stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
		{
			return base.HandOutCardsAcitve(room);
        }
        public override List<uint> HandOutCardsPress(AIRoomInfo room)
        {
            return base.HandOutCardsPress(room);
        }

        /// <summary>
        /// Returns a new, empty stValueCardsItem, so this role never adds cards in this hook.
        /// </summary>
        protected override stValueCardsItem HandOutCardsAcitvePass(AIRoomInfo room)
        {
            stValueCardsItem outCards = new stValueCardsItem();
            return outCards;
        }
	}

	public class AIRoleStateLordUpSupport : AIRoleState
    {
		public override stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
		{
			return base.HandOutCardsAcitve(room);
		}

        /// <summary>
        /// Only hands played from the LandlordDown seat are filtered; the filter keys on the form
        /// type and on the integer value of maxCardType.
        /// </summary>
        public override List<uint> HandOutCardsPress(AIRoomInfo room)
        {
            if (room.LastHandOutPos == ERolePostion.LandlordDown)
            {
                // Example: a bomb whose maxCardType casts to 8 still goes to base, one that casts
                // to 9 does not; for four-with-two the cutoff is 9 instead.
                if (((room.lastOutCardForm.formType == ECardFormType.ECT_BOMB && (int)room.lastOutCardForm.maxCardType <= 8) || (room.lastOutCardForm.formType == ECardFormType.ECT_FOUR_BRING_TWO && ((int)room.lastOutCardForm.maxCardType <= 9))))
                {
                    return base.HandOutCardsPress(room);
                }
                else
                {
                    // Every other form from that seat, singles and pairs included, gets an empty
                    // list without consulting base.
                    return new List<uint>();
                }
            }
                // Hands from any other seat always go to base.
                return base.HandOutCardsPress(room);
        }

        /// <summary>
        /// Looks at how many cards lordDownRole holds and, for a count of one or two, plays the
        /// first matching rank found from ECNT_1 upward.
        /// </summary>
        protected override stValueCardsItem HandOutCardsAcitvePass(AIRoomInfo room)
        {
            AIHandCardRole self = room.self;
            stValueCardsItem outCards = new stValueCardsItem();
            
            if (room.lordDownRole.HandCardCount == 1)
			{
				// Scans from ECNT_1 up to integer value 15 and returns the first rank held, as one
				// card.
				for(ECardNumberType i = ECardNumberType.ECNT_1; (int)i <= 15; i ++) {

                    if (self.valueCards[i] >= 1)
                    {
                        outCards.Clear();
                        outCards.Add(i, 1);
                        return outCards;
                    }
                }
			}

            if (room.lordDownRole.HandCardCount == 2)
            {
                // The upper bound here is 13 rather than 15, so ranks above 13 are never offered
                // as a pair.
                for(ECardNumberType i = ECardNumberType.ECNT_1; (int)i <= 13; i ++) {

                    if (self.valueCards[i] >= 2)
                    {
                        outCards.Clear();
                        // Two Add calls of one card each make up the pair for rank i.
                        outCards.Add(i, 1);
						outCards.Add(i, 1);
						return outCards;
					}
				}
			}
            // Reached when the watched role holds neither one nor two cards, or no qualifying rank
            // is held; the item is then empty.
            return outCards;
        }
	}

	/// <summary>
	/// Mirror of AIRoleStateLordUpSupport with the seats swapped: it filters hands from LandlordUp
	/// and watches lordUpRole's card count.
	/// </summary>
	public class AIRoleStateLordDownSupport : AIRoleState
    {
		public override stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
		{
			return base.HandOutCardsAcitve(room);
        }

        public override List<uint> HandOutCardsPress(AIRoomInfo room)
        {
            if (room.LastHandOutPos == ERolePostion.LandlordUp)
            {
                // Same thresholds as the other Support class: a bomb with maxCardType up to 8, or
                // a four-with-two up to 9, still goes to base.
                if (((room.lastOutCardForm.formType == ECardFormType.ECT_BOMB && (int)room.lastOutCardForm.maxCardType <= 8) || (room.lastOutCardForm.formType == ECardFormType.ECT_FOUR_BRING_TWO && ((int)room.lastOutCardForm.maxCardType <= 9))))
                {
                    return base.HandOutCardsPress(room);
                }
                else
                {
                    return new List<uint>();
                }
            }
            return base.HandOutCardsPress(room);
        }

        protected override stValueCardsItem HandOutCardsAcitvePass(AIRoomInfo room)
        {
            AIHandCardRole self = room.self;
            stValueCardsItem outCards = new stValueCardsItem();

            if (room.lordUpRole.HandCardCount == 1)
            {
                for (ECardNumberType i = ECardNumberType.ECNT_1; (int)i <= 15; i++)
                {

                    if (self.valueCards[i] >= 1)
                    {
                        outCards.Clear();
                        outCards.Add(i, 1);
                        return outCards;
                    }
                }
            }

            if (room.lordUpRole.HandCardCount == 2)
            {
                for (ECardNumberType i = ECardNumberType.ECNT_1; (int)i <= 13; i++)
                {

                    if (self.valueCards[i] >= 2)
                    {
                        outCards.Clear();
                        outCards.Add(i, 1);
                        outCards.Add(i, 1);
                        return outCards;
                    }
                }
            }
            return outCards;
        }

	}

    /// <summary>
    /// Fly variant that filters hands from LandlordUp with looser thresholds (bomb up to 10,
    /// four-with-two up to 11) and never plays in the pass hook.
    /// </summary>
    public class AIRoleStateLordDownFly : AIRoleState
    {
        public override stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
        {
            return base.HandOutCardsAcitve(room);
        }
        public override List<uint> HandOutCardsPress(AIRoomInfo room)
        {
            if (room.LastHandOutPos == ERolePostion.LandlordUp)
            {
                if (((room.lastOutCardForm.formType == ECardFormType.ECT_BOMB && (int)room.lastOutCardForm.maxCardType <= 10) || (room.lastOutCardForm.formType == ECardFormType.ECT_FOUR_BRING_TWO && ((int)room.lastOutCardForm.maxCardType <= 11))))
                {
                    return base.HandOutCardsPress(room);
                }
                else
                {
                    return new List<uint>();
                }
            }
            return base.HandOutCardsPress(room);
        }

        protected override stValueCardsItem HandOutCardsAcitvePass(AIRoomInfo room)
        {
            stValueCardsItem outCards = new stValueCardsItem();
            return outCards;
        }
    }

    /// <summary>
    /// Mirror of AIRoleStateLordDownFly that filters hands from LandlordDown, with the same 10 and
    /// 11 thresholds.
    /// </summary>
    public class AIRoleStateLordUpFly : AIRoleState  // 地主上家飞机
    {
        public override stValueCardsItem HandOutCardsAcitve(AIRoomInfo room)
        {
            return base.HandOutCardsAcitve(room);
        }

        public override List<uint> HandOutCardsPress(AIRoomInfo room)
        {
            if (room.LastHandOutPos == ERolePostion.LandlordDown)
            {
                if (((room.lastOutCardForm.formType == ECardFormType.ECT_BOMB && (int)room.lastOutCardForm.maxCardType <= 10) || (room.lastOutCardForm.formType == ECardFormType.ECT_FOUR_BRING_TWO && ((int)room.lastOutCardForm.maxCardType <= 11))))
                {
                    return base.HandOutCardsPress(room);
                }
                else
                {
                    return new List<uint>();
                }
            }
            return base.HandOutCardsPress(room);
        }

        protected override stValueCardsItem HandOutCardsAcitvePass(AIRoomInfo room)
        {
            stValueCardsItem outCards = new stValueCardsItem();
            return outCards;
        }
    }
}
