/*
 * Defines the serializable round state for a mahjong room. RoleRoundInfo holds one player's cards
 * (hand as a set of card ids, melds, discards) along with per-round flags and counters. Its
 * helpers add, remove and query cards, and classify them by suit through MJCardHelp.GetMJType.
 * RoomRoundInfo holds room-wide round state, and it accumulates per-role score changes and gang
 * settlement records. Each class's Clear prepares it for the next deal. stCardItemGroup wraps a
 * list of analyzed card sets and exposes filtered views of it by set type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using GameLib;
using Protocols;
using Protocols.MJQueShen;
using HelpAsset;
using stLobbyConsole;
using Protocols.Majiang;
using HelpAsset.Majiang;

namespace MJQueShen
{
    /// <summary>
    /// The ProtoMember numbers are the field keys in the protobuf encoding. Renumbering or reusing
    /// one changes how stored or sent round data is read back, so new fields need fresh numbers.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class RoleRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public HashSet<uint> handCards = new HashSet<uint>();		//手牌
        [ProtoBuf.ProtoMember(2)]
        public List<MingCardItem> showCards = new List<MingCardItem>();		//明牌
        [ProtoBuf.ProtoMember(3)]
        public List<uint> poolCards = new List<uint>();			//打出过的牌
        [ProtoBuf.ProtoMember(4)]
        public uint lastNewCardId = 0;					//最新的一个牌
        [ProtoBuf.ProtoMember(5)]
        public stRoleOperationItem readyItem = new stRoleOperationItem();       //被动触发的操作信息
        [ProtoBuf.ProtoMember(6)]
        public List<EMJCardType> lstReadyInfo = new List<EMJCardType>();   //是否报叫了（进听）		--------报叫只能在手牌已定卡的情况下才有（未开听）
        [ProtoBuf.ProtoMember(7)]
        public bool bAlreadyBaoTing = false;            //已经报叫了，即开听（税牌前开听了就不能换牌了,表示已经进入胡牌听牌了，不能杠，只能碰杠胡）
        [ProtoBuf.ProtoMember(8)]
        public bool bRobGangHu = false;                 //是否抢杠胡牌
        [ProtoBuf.ProtoMember(9)]
        public bool bGangUpPao = false;                 //是否开杠上跑
        [ProtoBuf.ProtoMember(10)]
        public int outCardCount = 0;                   //出牌次数 用来检查报听的次数
        [ProtoBuf.ProtoMember(11)]
        public int touchCardCount = 0;                  //摸牌次数 用来检查报听的次数 --摸牌的次数只用来判断第一轮报叫次数
        [ProtoBuf.ProtoMember(12)]
        public bool bTianReady = false;                 //是否吉次打开 此局是否是天胡
        [ProtoBuf.ProtoMember(13)]
        public int passHuCount = 1;                 //过胡翻倍 //默认分数是1， 过胡是2，过过胡是4
        [ProtoBuf.ProtoMember(14)]
        public bool isTuoGuanStatic = false;//托管属性
        [ProtoBuf.ProtoMember(15)]
        public double score = 0;

        [ProtoBuf.ProtoMember(16)]
        public bool bShowButton = false;                 //是否出牌下一轮要可以看到出牌面板，否则都得看托管
        /// <summary>
        /// Resets the per-round cards, counters and flags for a new deal. readyItem,
        /// isTuoGuanStatic and score are not touched here, so they keep their values across Clear.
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
            passHuCount = 1;//过胡计数重新初始化
            bShowButton = false;
        }

        /// <summary>
        /// 得到手牌上指定花色的张数
        /// </summary>
        public int GetHandCardCount(EMJCardType type)
        {
            // Maps each card id to its suit through MJCardHelp.GetMJType and counts the matches;
            // an empty hand gives 0.
            int count = 0;
            foreach (var cardid in handCards)
            {
                if (type == HelpAsset.MJCardHelp.GetMJType(cardid))
                {
                    count++;
                }
            }
            return count;
        }

        public void AddHandCard(uint cardid)
        {
            handCards.Add(cardid);
        }
        public void AddHandCards(List<uint> lstCards)
        {
            foreach (var cardid in lstCards)
            {
                handCards.Add(cardid);
            }
        }
        public bool HasHandCard(uint cardid)
        {
            return handCards.Contains(cardid);
        }
        public void RemovePoolCard(uint cardid)
        {
            // List.Remove drops only the first matching id and does nothing when the id is absent.
            poolCards.Remove(cardid);
        }
        public void AddPoolCard(uint cardid)
        {
            poolCards.Add(cardid);
        }
        public void RemoveHandCard(uint cardid)
        {
            // HashSet.Remove does nothing for an id that is not in the hand, so RemoveHandCards
            // does not fail when some ids in its list are missing.
            handCards.Remove(cardid);
        }
        public void RemoveHandCards(List<uint> lstCards)
        {
            foreach (var cardid in lstCards)
            {
                RemoveHandCard(cardid);
            }
        }
        /// <summary>
        /// 得到指定花色的牌
        /// </summary>
        /// <returns></returns>
        public uint GetHandCardByType(Protocols.Majiang.EMJCardType type)
        {
            // Returns the first match in HashSet enumeration order, which is not defined, so which
            // card of that suit comes back is arbitrary. It returns 0 when nothing matches, so
            // callers can only tell "none" apart if 0 is not a real card id.
            foreach (var cardid in handCards)
            {
                if(HelpAsset.MJCardHelp.GetMJType(cardid) == type)
                {
                    return cardid;
                }
            }
            return 0;
        }
    }

    [ProtoBuf.ProtoContract]
    public class RoomRoundInfo
    {
       
        [ProtoBuf.ProtoMember(1)]
        public stRoomLastOperationInfo lastHandCardInfo = new stRoomLastOperationInfo();
        [ProtoBuf.ProtoMember(2)]
        public ulong huRoleId = 0;			//最后一个胡牌者
        [ProtoBuf.ProtoMember(3)]
        public DateTime playStartTime = DateTime.MinValue;	//一局游戏开始的时间
        [ProtoBuf.ProtoMember(4)]
        public List<uint> poolRemainCards = new List<uint>();	        //留在牌池里的牌
        [ProtoBuf.ProtoMember(5)]
        public ulong bankerRoleId = 0;                              //骰子对应的人
        [ProtoBuf.ProtoMember(6)]
        public int huRoleCount = 0;                                 //胡牌人数
        [ProtoBuf.ProtoMember(7)]
        public ulong fireHoleRoleId = 0;                            //点炮人的ID
        [ProtoBuf.ProtoMember(8)]
        public uint diceOne = 0;                                    //骰子一
        [ProtoBuf.ProtoMember(9)]
        public uint diceTwo = 0;                                    //骰子二
        [ProtoBuf.ProtoMember(10)]
        public ulong lastGangRoleId = 0;                                //前推一位的人执行了杠
        [ProtoBuf.ProtoMember(11)]
        public Dictionary<ulong, long> mapRoleScores = new Dictionary<ulong, long>();                //输赢变化分数
        [ProtoBuf.ProtoMember(12)]
        public List<RoundSettleItem> lstSettleItems = new List<RoundSettleItem>();                   //杠的结算
        /// <summary>
        /// Prepares the room for a new round. playStartTime is stamped with the current local time
        /// rather than reset to MinValue, so clearing also marks when the round started.
        /// </summary>
        public void Clear()
        {
            lastHandCardInfo.Clear();
            huRoleId = 0;
            playStartTime = DateTime.Now;
            poolRemainCards.Clear();
            bankerRoleId = 0;
            diceOne = 0;
            diceTwo = 0;
            lastGangRoleId = 0;
            fireHoleRoleId = 0;
            mapRoleScores.Clear();
            lstSettleItems.Clear();
            huRoleCount = 0;
        }
        /// <summary>
        /// Adds to any existing total instead of overwriting it; for example, calls of +3 and then
        /// -1 for the same role leave 2 in mapRoleScores.
        /// </summary>
        public void RecordRoleSettleScore(ulong roleid, long score)
        {
            if (mapRoleScores.ContainsKey(roleid))
            {
                mapRoleScores[roleid] += score;
            }
            else
                mapRoleScores.Add(roleid, score);
        }
        /// <summary>
        /// Appends one record per call with no merging, so two gangs involving the same roles and
        /// card produce two entries.
        /// </summary>
        public void RecordGangSettleItem(EGangCardType gangType, ulong roleid, ulong otherRoleid, uint cardid)
        {
            var settleItem = new RoundSettleItem();
            settleItem.gangType = gangType;
            settleItem.roleid = roleid;
            settleItem.otherRoleId = otherRoleid;
            settleItem.cardid = cardid;
            lstSettleItems.Add(settleItem);
        }
    }
    /// <summary>
    /// Each typed property below filters lstStCard on every access and returns a new list, so
    /// adding to or removing from those lists does not change lstStCard.
    /// </summary>
    public class stCardItemGroup
    {//卡牌组合
        /// <summary>
        /// Gives the same count as PairCards.Count without building the list.
        /// </summary>
        public int PairCount { get { return lstStCard.Where(item => item.type == EStCardType.Pair).Count();} }
        public List<stAnalyzeCardInfo> PairCards { get { return lstStCard.Where(item => item.type == EStCardType.Pair).ToList(); } }
        public List<stAnalyzeCardInfo> TwoCards { get { return lstStCard.Where(item => item.type == EStCardType.TwoCard).ToList(); } }
        public List<stAnalyzeCardInfo> ThreeCards { get { return lstStCard.Where(item => item.type == EStCardType.ThreeSame).ToList(); } }
        public List<stAnalyzeCardInfo> OneCards { get { return lstStCard.Where(item => item.type == EStCardType.OneCard).ToList(); } }
        public List<stAnalyzeCardInfo> StraightCards { get { return lstStCard.Where(item => item.type == EStCardType.Straight).ToList(); } }

        /// <summary>
        /// Concatenates every set's lstCards in lstStCard order and keeps duplicates. For example,
        /// a pair holding ids 11 and 12 followed by a straight of 21, 22 and 23 yields 11, 12, 21,
        /// 22, 23.
        /// </summary>
        public List<uint> allItemCards
        {
            get
            {
                var lstAllCards = new List<uint>();
                foreach (var item in lstStCard)
                {
                    lstAllCards.AddRange(item.lstCards);
                }
                return lstAllCards;
            }
        }
        public List<stAnalyzeCardInfo> lstStCard = new List<stAnalyzeCardInfo>();
    }
}
