/*
 * Holds the analyzed pieces of a hand, such as pairs, triplets, runs and single cards, in
 * lstStCard. Its properties give filtered views of that list by EStCardType. Each property runs a
 * fresh query over the list, so results follow its current contents, and each list-returning
 * property builds a new list on every call.
 */
using Protocols.Majiang;
using System;
using System.Collections.Generic;
using System.Linq;
using Protocols;

namespace MJXueLiu
{
    public class stCardItemGroup
    {
        //几个对
        public int PairCount
        {
            get
            {
                // Counts the matches directly, without building the list that PairCards returns.
                return lstStCard.Where(item => item.type == EStCardType.Pair).Count();
            }
        }

        //对牌列表
        public List<stAnalyzeCardInfo> PairCards
        {
            get
            {
                return lstStCard.Where(item => item.type == EStCardType.Pair).ToList();
            }
        }


        //返回对二的牌
        public List<stAnalyzeCardInfo> TwoCards
        {
            get
            {
                return lstStCard.Where(item => item.type == EStCardType.TwoCard).ToList();
            }
        }

        //返回三张相同的牌
        public List<stAnalyzeCardInfo> ThreeCards
        {
            get
            {
                return lstStCard.Where(item => item.type == EStCardType.ThreeSame).ToList();
            }
        }

        //返回单牌
        public List<stAnalyzeCardInfo> OneCards
        {
            get
            {
                return lstStCard.Where(item => item.type == EStCardType.OneCard).ToList();
            }
        }

        //返回顺子
        public List<stAnalyzeCardInfo> StraightCards
        {
            get
            {
                return lstStCard.Where(item => item.type == EStCardType.Straight).ToList();
            }
        }

        //所有的牌
        public List<uint> allItemCards
        {
            get
            {
                // Joins every group's cards in list order; a card that appears in more than one
                // group appears that many times here.
                List<uint> lstCards = new List<uint>();
                foreach (var item in lstStCard)
                {
                    lstCards.AddRange(item.lstCards);
                }
                return lstCards;
            }
        }
        //所有的组建
        public List<stAnalyzeCardInfo> lstStCard = new List<stAnalyzeCardInfo>();
    }
}
