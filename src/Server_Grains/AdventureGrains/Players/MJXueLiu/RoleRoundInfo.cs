/*
 * Holds one player's per-round mahjong state as a protobuf-net contract. It covers the hand, the
 * exposed melds, discards, ready and win flags, scores and the suit declared as missing. Hand
 * cards sit in a set of card ids, so lookups and removals go by id, while discards and winning
 * cards are ordered lists. The helper methods classify hand cards through
 * HelpAsset.MJCardHelp.GetMJType. Clear resets the round-specific fields so the same object can be
 * reused for the next round.
 */
using Protocols.Majiang;
using Protocols.MJXueLiu;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace MJXueLiu
{
    /// <summary>
    /// The ProtoMember numbers identify each field in the serialized data, so renumbering or
    /// reusing a number stops earlier serialized data from mapping back onto the same fields.
    /// </summary>
    [ProtoContract]
    public class RoleRoundInfo
    {
        /// <summary>
        /// A set, so adding an id that is already present has no effect and each id appears at most
        /// once.
        /// </summary>
        [ProtoMember(1)]
        public HashSet<uint> handCards = new HashSet<uint>();             //玩家手牌
        [ProtoMember(2)]
        public List<MingCardItem> showCards = new List<MingCardItem>();     //玩家已经暴露的牌
        /// <summary>
        /// Kept in discard order and may hold repeated ids, unlike the hand set.
        /// </summary>
        [ProtoMember(3)]
        public List<uint> poolCards = new List<uint>();          //出的牌
        [ProtoMember(4)]
        public uint lastNewCardId = 0;              //刚刚摸到或者请求到的牌
        [ProtoMember(5)]
        public stRoleOperationItem readyItem = new stRoleOperationItem();           //玩家的特殊操作
        [ProtoMember(6)]
        public List<EMJCardType> lstReadyInfo = new List<EMJCardType>();           //列表报听
        [ProtoMember(7)]
        public bool bAlreadyBaoTing = false;       //是否已经报听  
        [ProtoMember(8)]
        public bool bRobGangHu = false;            //是否可以抢杠胡
        [ProtoMember(9)]
        public bool bGangUpPao = false;            //是否杠上炮
        [ProtoMember(10)]
        public int outCardCount = 0;               //玩家的出牌次数
        [ProtoMember(11)]
        public int touchCardCount = 0;             //玩家自己的摸牌次数
        [ProtoMember(12)]
        public bool bTianReady = false;            //是否是天报听
        [ProtoMember(13)]
        public int genCount = 0;                    //组建的数量
        [ProtoMember(14)]
        public bool isTuoGuanStatic = false;        //是否已经托管
        [ProtoMember(15)]
        public double score = 0;                     //玩家的的分数
        [ProtoMember(16)]
        public bool bShowButton = false;            //是否自动显示按钮
        [ProtoMember(17)]
        public EMahjongCard queCardType = EMahjongCard.Undefined;        //缺牌的类型 
        [ProtoMember(18)]
        public bool isGameOver=false;               //玩家是否已经就结束
        [ProtoMember(19)]
        public List<stPlayerScoreChangeItem> playerScoreChangeList = new List<stPlayerScoreChangeItem>();

        [ProtoMember(20)]
        public List<uint> huCardList = new List<uint>();       //当前胡的牌的信息

        [ProtoMember(21)]
        public List<uint> needOutExchangeCardList = new List<uint>();

        [ProtoMember(22)]
        public List<uint> recommendOutExchangeCardList = new List<uint>();

        [ProtoMember(23)]
        public EMahjongCard recommendQueCardType = EMahjongCard.Undefined;        //缺牌的类型 

        [ProtoMember(24)]
        public bool bSeaBedTakeMoon = false;       //是否海底捞月

        [ProtoMember(25)]
        public double roundScore = 0;          //这一局的得分 

        [ProtoMember(26)]
        public int maxScale = 1;


        /// <summary>
        /// Counts the hand cards whose id maps to the given type; for hand ids mapping to types [X,
        /// X, Y], asking for X gives 2.
        /// </summary>
        public int GetHandCardCount(Protocols.Majiang.EMJCardType type)
        {
            int count = 0;
            foreach (var item in handCards)
            {
                if (type == HelpAsset.MJCardHelp.GetMJType(item))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Resets the round data; readyItem, isTuoGuanStatic, score and maxScale are not touched
        /// here and keep their values into the next round.
        /// </summary>
        public void Clear()
        {
            handCards.Clear();
            showCards.Clear();
            poolCards.Clear();
            lastNewCardId = 0;
            bAlreadyBaoTing = false;
            lstReadyInfo.Clear();
            bRobGangHu = false;
            bGangUpPao = false;
            outCardCount = 0;
            touchCardCount = 0;
            bTianReady = false;
            genCount = 0;
            bShowButton = false;
            queCardType = EMahjongCard.Undefined;
            isGameOver = false;
            playerScoreChangeList.Clear();
            huCardList.Clear();
            needOutExchangeCardList.Clear();
            recommendOutExchangeCardList.Clear();
            recommendQueCardType = EMahjongCard.Undefined;
            bSeaBedTakeMoon = false;
            roundScore = 0;
        }

        public void AddHandCard(uint cardid)
        {
            handCards.Add(cardid);
        }

        public void AddHandCards(List<uint> lstCards)
        {
            foreach (var item in lstCards)
            {
                handCards.Add(item);
            }
        }

        public bool HasHandCard(uint cardid)
        {
            return handCards.Contains(cardid);
        }

        /// <summary>
        /// List.Remove drops only the first matching id, so a repeated id loses just one copy per
        /// call.
        /// </summary>
        public void RemovePoolCard(uint cardid)
        {
            poolCards.Remove(cardid);
        }

        public void AddPoolCard(uint cardid)
        {
            poolCards.Add(cardid);
        }

        public void RemoveHandCard(uint cardid)
        {
            handCards.Remove(cardid);
        }

        /// <summary>
        /// Each id goes through the set removal, so ids that are not in the hand are simply
        /// ignored.
        /// </summary>
        public void RemoveHandCards(List<uint> lstCards)
        {
            foreach (var item in lstCards)
            {
                RemoveHandCard(item);
            }
        }

        /// <summary>
        /// Returns the first hand card whose type matches, in set enumeration order, or 0 if no
        /// hand card has that type.
        /// </summary>
        public uint GetHandCardByType(EMJCardType type)
        {
            foreach (var item in handCards)
            {
                if (HelpAsset.MJCardHelp.GetMJType(item) == type)
                    return item;
            }
            return 0;
        }

        //得到组建的数量，用来计算分数
        public int GetGenCount()
        {
            int count = 0;
            List<EMJCardType> cardlist = new List<EMJCardType>();
            foreach (var item in handCards)
            {
                var cardType = HelpAsset.MJCardHelp.GetMJType(item);
                cardlist.Add(cardType);
            }
            // Sorting puts equal types next to each other so runs can be counted in one pass; for
            // types [A,A,A,A,B] the A run reaches four and adds 1, and B adds nothing.
            cardlist.Sort();
            int tempcount = 0;
            // Reads the first element, so the hand must hold at least one card when this is
            // called.
            EMJCardType temptype = cardlist[0];
            for (int i = 0; i < cardlist.Count; i++)
            {
                if (cardlist[i] == temptype)
                {
                    tempcount++;
                    // Checked for equality with four, so a run adds one exactly when its fourth
                    // card is reached and never more.
                    if (tempcount == 4)
                        count++;
                }
                else
                {
                    temptype = cardlist[i];
                    tempcount = 1;
                }
            }

            // Each exposed concealed kong or ordinary kong adds one more; other meld types add
            // nothing.
            foreach (var item in showCards)
            {
                if (item.mingType == EMingCardType.AnGang || item.mingType == EMingCardType.Gang)
                    count++;
            }
            return count;
        }

        //是否有胡
        public bool bHasHu
        {
            get
            {
                // A player counts as having won as soon as any winning card is recorded.
                return huCardList.Count > 0;
            }
        }

        /// <summary>
        /// True if any hand card still belongs to the suit stored in queCardType, found by mapping
        /// the card to its type and then to its suit.
        /// </summary>
        public bool IsHuaZHu()
        {
            foreach (var item in handCards)
            {
                if (HelpAsset.MJCardHelp.GetEMahjongCard(HelpAsset.MJCardHelp.GetMJType(item)) == queCardType)
                    return true;
            }
            return false;
        }
    }
}
