/*
 * Keeps a player's hand and the card forms it splits into, and answers small questions about the
 * shape of that split. SetHandCards stores a copy of the cards and passes another copy to
 * HandCardHelp.AnalyzeHandCards. It then runs HandCardHelp.OptimizeCardForms over the resulting
 * list, and every Is* property reads only lstForms. Until SetHandCards is called, lstForms is
 * empty, so every property returns false.
 */
using HelpAsset.Landlord;
using Protocols.LandlordOnline;
using System.Collections.Generic;
using System.Linq;


namespace Landlord
{
    public class stHandCard
    {
        /// <summary>
        /// Copy of the cards last given to SetHandCards, so later changes to the caller's list do
        /// not reach it.
        /// </summary>
        public List<uint> handCards = new List<uint>();
        /// <summary>
        /// Forms the hand was split into; each Is* property tests the count first, then the type of
        /// each entry by position.
        /// </summary>
        public List<stCardFormInfo> lstForms = new List<stCardFormInfo>();
        public void SetHandCards(List<uint> handCards)
        {
            // ToList makes new lists here and in the next call, so neither the stored hand nor the
            // caller's list is the one handed to the analysis.
            this.handCards= handCards.ToList<uint>();
            //每次设置后自动分析牌data据
            lstForms = HandCardHelp.AnalyzeHandCards(handCards.ToList<uint>());

            // The properties see lstForms only as it stands after this step.
            HandCardHelp.OptimizeCardForms(lstForms);
        }

        //是一对牌只有两张,如 33
        public bool IsOnePair
        {
            get
            {
                // The whole hand must be one form; a hand split into two or more forms fails here
                // even if one of them is a pair.
                if (lstForms.Count == 1)
                {
                    if (lstForms[0].formType == ECardFormType.FT_Pair)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        //是有两单牌，如 3 4
        public bool IsTwoSingle
        {
            get
            {
                if (lstForms.Count == 2)
                {
                    if (lstForms[0].formType== ECardFormType.FT_SiglePoker&&
                                        lstForms[1].formType == ECardFormType.FT_SiglePoker)
                    {
                        return true;
                    }
                }
                return false;
            }
        }



        //是个三张牌
        public bool IsThree
        {
            get
            {
                if (lstForms.Count == 1)
                {
                    if (lstForms[0].formType == ECardFormType.FT_Three)
                    {
                        return true;
                    }
                }
                return false;

            }
        }

        //是个三张牌带一张牌
        public bool IsThreeOne
        {
            get
            {
                if (lstForms.Count == 1)
                {
                    if (lstForms[0].formType == ECardFormType.FT_ThreeOne)
                    {
                        return true;
                    }
                }
                return false;

            }
        }

        //是3张单牌
        public bool IsThreeSingle
        {
            get
            {
                if (lstForms.Count == 3)
                {
                    // Exactly three forms, all singles; a fourth form, or a pair in any of the
                    // three places, makes this false.
                    if (lstForms[0].formType == ECardFormType.FT_SiglePoker && 
                         lstForms[1].formType == ECardFormType.FT_SiglePoker &&
                         lstForms[2].formType == ECardFormType.FT_SiglePoker)
                    {
                        return true;
                    }
                }
                return false;               
            }
        }

        //是4张单牌
        public bool IsFourSingle
        {
            get
            {
                if (lstForms.Count == 4)
                {
                    if (lstForms[0].formType == ECardFormType.FT_SiglePoker &&
                         lstForms[1].formType == ECardFormType.FT_SiglePoker && 
                         lstForms[2].formType == ECardFormType.FT_SiglePoker &&
                         lstForms[3].formType == ECardFormType.FT_SiglePoker)
                    {
                        return true;
                    }
                }
                return false;

            }
        }
    }
}
