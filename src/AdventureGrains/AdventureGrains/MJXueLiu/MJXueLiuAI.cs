/*
 * Keeps one seat's private view of a mahjong round and answers the room's prompts for that seat.
 * Init binds the room and role, then InitRobotInfo clears all state and reloads the hand, the wall
 * pool, the other seats and the config from a room snapshot. Notification methods such as
 * DrawNewCardNtf and the Add*Cards meld builders keep that view current. Each Handle* method
 * either calls the matching OnClient* method on the room and then updates the local hand and
 * melds, or falls back to OnClientPass. SelectBestCard picks a discard: first any card of the
 * queType suit, then cards from hand groups (singles, partial runs, pairs, runs, triplets) in that
 * order, holding back cards a ready human seat may be waiting on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.Majiang;
using Protocols.MJXueLiu;
using Utility;
using HelpAsset;
using HelpAsset.MJXueLiu;

namespace MJXueLiu
{
    public class MJXueLiuAI
    {
        /// <summary>
        /// The hand is a set of card ids, so an id is held at most once; First() fallbacks
        /// elsewhere take whatever the set enumerates first.
        /// </summary>
        HashSet<uint> handCards = new HashSet<uint>();
        /// <summary>
        /// Melds on the table; each entry holds its card ids, meld kind, card type and, for claimed
        /// melds, the id of the seat that gave the card.
        /// </summary>
        List<MingCardItem> showCards = new List<MingCardItem>();
        /// <summary>
        /// Card ids still in the wall as this seat sees them; DrawNewCardNtf removes every drawn
        /// card, whoever drew it.
        /// </summary>
        List<uint> lstPoolCards = new List<uint>();
        /// <summary>
        /// One entry per other seat in the room snapshot. SetOtherReadyInfo marks a seat as ready,
        /// and IsFangPao reads these entries.
        /// </summary>
        List<OtherCardInfo> lstOtherInfos = new List<OtherCardInfo>();
        public RoomConfig config = new RoomConfig();

        private MJXueLiuRoom m_room;
        private MJXueLiuRole m_role;
        /// <summary>
        /// Both fields must be set before InitRobotInfo runs, because InitAllRoleCardInfo compares
        /// each seat against m_role.roleid.
        /// </summary>
        public void Init(MJXueLiuRoom room, MJXueLiuRole role)
        {            
            m_room = room;
            m_role = role;
            InitRobotInfo(m_room.GetRoomInfo());
        }

        /// <summary>
        /// These flags can only be changed by methods of this class, and Clear resets all of them.
        /// bAlreadyHu makes SelectBestCard return 0, and queType marks the suit GetBestCard
        /// discards first.
        /// </summary>
        public bool bAlreadyBaoTing { get; private set; }
        public bool bAlreadyHu { get; private set; }
        public UInt32 selfNewCard { get; private set; }
        public bool bStart { get; private set; }
        public bool bFinallyPutCard { get; private set; }
        public EMahjongCard queType { get; private set; }

        /// <summary>
        /// Empties every collection and resets each flag; queType returns to NoCard. m_room, m_role
        /// and config are left as they are.
        /// </summary>
        private void Clear()
        {
            handCards.Clear();
            showCards.Clear();
            lstPoolCards.Clear();
            lstOtherInfos.Clear();
            bAlreadyBaoTing = false;
            selfNewCard = 0;
            bStart = false;
            bFinallyPutCard = false;
            bAlreadyHu = false;
            queType = EMahjongCard.NoCard;
    }
        /// <summary>
        /// Clear runs first so a second call for a new round does not mix in the previous round's
        /// cards. The pool is appended to the now empty list, and config is replaced by the
        /// snapshot's object rather than copied field by field.
        /// </summary>
        public void InitRobotInfo(RoomInfo roomInfo)
        {
            Clear();
            //客户端是广播消息先到。先初始化标志，这样不会先执行开局的抓拍
            bFinallyPutCard = true;
            bStart = true;
            InitAllRoleCardInfo(roomInfo.mapRoles);
            lstPoolCards.AddRange(roomInfo.lstPoolCards);
            config = roomInfo.config;
        }

        /// <summary>
        /// 放宽上一个抓的拍不是必须此轮出的牌的限制
        /// </summary>
        public void ResetFistOutCard()
        {
            bFinallyPutCard = false;
        }

        /// <summary>
        /// List.Remove drops only the first matching id; an id that is not in the list is ignored.
        /// </summary>
        public void RemovePoolCard(uint cardid)
        {
            lstPoolCards.Remove(cardid);
        }

        public void AddHandCard(uint cardid)
        {
            handCards.Add(cardid);
        }

        public void RemoveHandCard(uint cardid)
        {
            handCards.Remove(cardid);
        }

        public void RemoveHandCards(List<uint> cards)
        {
            foreach (var v in cards)
            {
                handCards.Remove(v);
            }
        }

        public void AddHandCards(List<uint> cards)
        {
            handCards.AddRange(cards);
        }

        /// <summary>
        /// Replaces only the hand; melds, pool and flags stay as they are.
        /// </summary>
        public void UpdateHandCards(List<uint> newCards)
        {
            handCards.Clear();
            handCards.AddRange(newCards);
        }

        public void SetPlayerQueType(EMahjongCard _queType)
        {
            queType = _queType;
        }

        /// <summary>
        /// Stores the claimed card first, then the two hand cards. The meld takes its card type
        /// from the claimed card, and handRoleId is the seat that discarded it. AddBuGangCards
        /// later finds this entry by card type.
        /// </summary>
        private void AddPengCards(uint cardid,List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem ming = new MingCardItem();
            ming.mingType = EMingCardType.PengZhuo;
            ming.showCards.Add(cardid);
            ming.showCards.AddRange(lstCards);
            ming.cardType = MJCardHelp.GetMJType(cardid);
            ming.roleId = handRoleId;
            showCards.Add(ming);
        }

        /// <summary>
        /// Same shape as a peng meld but tagged MingGang. HandleGang passes the claimed card plus
        /// every hand card of that type.
        /// </summary>
        public void AddMingGangCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem ming = new MingCardItem();
            ming.mingType = EMingCardType.MingGang;
            ming.showCards.Add(cardid);
            ming.showCards.AddRange(lstCards);
            ming.cardType = MJCardHelp.GetMJType(cardid);
            ming.roleId = handRoleId;
            showCards.Add(ming);
        }

        /// <summary>
        /// A concealed kong has no giving seat, so roleId is left unset. An empty list returns
        /// early; otherwise lstCards[0] would throw.
        /// </summary>
        public void AddAnGangCards(List<uint> lstCards)
        {
            if(lstCards.Count == 0)
            {
                return;
            }
            MingCardItem an = new MingCardItem();
            an.mingType = EMingCardType.AnGang;
            an.showCards.AddRange(lstCards);
            an.cardType = MJCardHelp.GetMJType(lstCards[0]);
            showCards.Add(an);
        }

        /// <summary>
        /// Upgrades an existing meld to a kong. Every meld with the same card type gets lstCards[0]
        /// appended and is re-tagged MingGang. Example: a peng of three cards of one type plus the
        /// fourth gives four cards tagged MingGang. If no meld matches, nothing is recorded,
        /// although HandleGang has already taken the card out of the hand.
        /// </summary>
        public void AddBuGangCards(List<uint> lstCards)
        {
            if(lstCards.Count == 0)
            {
                return;
            }
            EMJCardType cardType = MJCardHelp.GetMJType(lstCards[0]);
            foreach(var v in showCards)
            {
                if(v.cardType == cardType)
                {
                    v.showCards.Add(lstCards[0]);
                    v.mingType = EMingCardType.MingGang;
                }
            }
        }

        /// <summary>
        /// The claimed card is merged with the two hand cards and the three are sorted by id, so
        /// the run is stored in id order whichever position the claimed card filled.
        /// </summary>
        public void AddEatCards(uint cardId, List<uint> lstCards, ulong otherId)
        {
            MingCardItem ming = new MingCardItem();
            ming.mingType = EMingCardType.EatZhuo;
            ming.showCards.AddRange(lstCards);
            ming.showCards.Add(cardId);
            ming.showCards.Sort();
            ming.cardType = MJCardHelp.GetMJType(cardId);
            ming.roleId = otherId;
            showCards.Add(ming);
        }

        /// <summary>
        /// 广播其它玩家的报听信息
        /// </summary>
        /// <param name="roleid"></param>
        /// <param name="lstHuKou"></param>
        public void SetOtherReadyInfo(ulong roleid, List<EMJCardType> lstHuKou)
        {
            foreach (var v in lstOtherInfos)
            {
                if (v.roleId != roleid)
                {
                    continue;
                }
                v.bAlreadyBaoTing = true;
                v.lstHuInfo = lstHuKou;
                break;
            }
        }

        public void DrawNewCardNtf(uint cardid, ulong roleid)
        {
            RemovePoolCard(cardid);
            // Only this seat's own draws reach the hand and selfNewCard.
            if (roleid == m_role.roleid)
            {
                selfNewCard = cardid;
                AddHandCard(cardid);
            }
        }

        void OnPass()
        {
            m_room.OnClientPass(m_role.roleid);
        }

        /// <summary>
        /// bAlreadyHu is set before the room is told, so the flag is already true while
        /// OnClientHuCard runs; from then on SelectBestCard returns 0.
        /// </summary>
        public void HandleHuCard(stPengGangHuReadyInfo readyInfo)
        {
            if(!readyInfo.bHuPai)
            {
                OnPass();
            }
            else
            {
                bAlreadyHu = true;
                m_room.OnClientHuCard(m_role.roleid);
            }
        }

        /// <summary>
        /// Declares ready only if IsCanReadyCard finds a discard with at least two waiting cards.
        /// The chosen card is sent to the room and then taken out of the hand; in every other case
        /// the seat passes.
        /// </summary>
        public void HandleReadyCard(stPengGangHuReadyInfo readyInfo)
        {
            if(!readyInfo.bReadyCard)
            {
                OnPass();
            }
            else
            {
                UInt32 cardId = 0;
                if (IsCanReadyCard(readyInfo.lstReadyCards, ref cardId))
                {
                    m_room.OnClientReadyCard(m_role.roleid, cardId);
                    bAlreadyBaoTing = true;
                    RemoveHandCard(cardId);
                }
                else
                {
                    OnPass();
                }
            }
        }
        /// <summary>
        /// 能不能报听 >= 2张
        /// </summary>
        /// <param name="lstReadyCards"></param>
        /// <returns></returns>
        public bool IsCanReadyCard(List<ReadyInfo> lstReadyCards, ref UInt32 outCardids)
        {
            if(lstReadyCards.Count == 0)
            {
                return false;
            }
            int maxCount = GetReadyCardCount(lstReadyCards[0].lstItems);
            outCardids = lstReadyCards[0].cardid;
            int current = 0;
            foreach(var v in lstReadyCards)
            {
                current = GetReadyCardCount(v.lstItems);
                if(current > maxCount)
                {
                    maxCount = current;
                    outCardids = v.cardid;
                }   
            }
            return maxCount >=2;
        }

        /// <summary>
        /// An empty item list counts as 0.
        /// </summary>
        int GetReadyCardCount(List<ReadyItem> lstItems)
        {
            int nCount = 0;
            foreach(var v in lstItems)
            {
                nCount += v.cardCount;
            }
            return nCount;
        }

        public void HandleGang(stPengGangHuReadyInfo readyInfo)
        {
            if (!readyInfo.bGang || readyInfo.setGangCards.Count == 0)
            {
                OnPass();
            }
            else
            {
                // Only the first offered kong is acted on, whatever other options setGangCards
                // holds.
                GangCardItem gangInfo = readyInfo.setGangCards.First();
                // The room is told before the local hand changes. A gangType outside the three
                // handled kinds only makes this call.
                m_room.OnClientGangCard(m_role.roleid, gangInfo.gangType, gangInfo.cardType);
                if (gangInfo.gangType == EGangCardType.AnGangCard)
                {
                    List<UInt32> cards = GetGangCards(gangInfo.cardType);
                    RemoveHandCards(cards);
                    AddAnGangCards(cards);
                }
                else if (gangInfo.gangType == EGangCardType.BuGangCard)
                {
                    List<UInt32> cards = GetGangCards(gangInfo.cardType);
                    RemoveHandCards(cards);
                    AddBuGangCards(cards);
                }
                else if (gangInfo.gangType == EGangCardType.MingGangCard)
                {
                    // For a claimed kong the hand supplies every card of that type, and the
                    // claimed card readyInfo.cardid is added to the meld.
                    List<UInt32> cards = GetGangCards(gangInfo.cardType);
                    RemoveHandCards(cards);
                    AddMingGangCards(readyInfo.cardid,cards, readyInfo.cardRoleId);
                }
            }
        }

        /// <summary>
        /// When both peng and eat are possible, peng wins.
        /// </summary>
        public void HandlePengEat(stPengGangHuReadyInfo readyInfo)
        {
            if (!readyInfo.bPeng && !readyInfo.bEat)
            {
                OnPass();
            }
            else if (readyInfo.bPeng && !readyInfo.bEat)
            {
                HandlePeng(readyInfo);
            }
            else if (readyInfo.bEat && !readyInfo.bPeng)
            {
                HandleEat(readyInfo);
            }
            else
            {
                HandlePeng(readyInfo);
            }
        }

        /// <summary>
        /// Checks bPeng again, so a direct call with bPeng false still passes.
        /// </summary>
        void HandlePeng(stPengGangHuReadyInfo readyInfo)
        {
            if (!readyInfo.bPeng)
            {
                OnPass();
            }
            else
            {
                EMJCardType cardType = MJCardHelp.GetMJType(readyInfo.cardid);
                // With fewer than two matching hand cards this list is empty. The room is still
                // called, and the meld then holds only the claimed card.
                List<UInt32> cards = GetPengCards(cardType);
                m_room.OnClientPengCard(m_role.roleid,readyInfo.cardRoleId, cards);
                RemoveHandCards(cards);
                AddPengCards(readyInfo.cardid, cards, readyInfo.cardRoleId);
            }
        }
        void HandleEat(stPengGangHuReadyInfo readyInfo)
        {
            if (!readyInfo.bEat)
            {
                OnPass();
            }
            else
            {
                if(readyInfo.lstEatCards.Count == 0)
                {
                    OnPass();
                }
                else
                {
                    // Always takes the first eat option. The same list object goes to the room and
                    // into the meld, where AddRange copies its ids.
                    List<UInt32> cards = readyInfo.lstEatCards[0].lstCard;
                    m_room.OnClientEatCard(m_role.roleid, readyInfo.cardRoleId, cards);
                    RemoveHandCards(cards);
                    AddEatCards(readyInfo.cardid, cards, readyInfo.cardRoleId);
                }
            }
        }

        /// <summary>
        /// Fills caller-supplied items. Hand ids are appended in set order. Melds are appended as
        /// references to the same MingCardItem objects, so a later AddBuGangCards also changes what
        /// the caller holds.
        /// </summary>
        public void GetCheckRoomRoleInfo(stCheckRoomItem room, stCheckRoleItem role, bool bSelfTouch)
        {
            room.config = config;
            role.handCards.AddRange(handCards);
            role.showCards.AddRange(showCards);
            role.bHasHu = bAlreadyHu;
            role.bSelfTouch = bSelfTouch;
        }

        /// <summary>
        /// This seat's own hand comes from its entry. Every other seat gets a fresh OtherCardInfo
        /// that is not yet ready and has an empty waiting list.
        /// </summary>
        void InitAllRoleCardInfo(Dictionary<ulong, stRoomRoleInfo> mapRoles)
        {
            foreach (var v in mapRoles.Values)
            {
                if (v.roleid == m_role.roleid)
                {
                    handCards.AddRange(v.handCards);
                }
                else
                {
                    OtherCardInfo p = new OtherCardInfo();
                    p.bRobot = v.bRobot;
                    p.roleId = v.roleid;
                    lstOtherInfos.Add(p);
                }
            }
        }

        /// <summary>
        /// Returns all hand cards of the type, however many the hand holds; an absent type gives an
        /// empty list.
        /// </summary>
        List<UInt32> GetGangCards(EMJCardType type)
        {
            List<UInt32> lst = new List<uint>();
            foreach (var v in handCards)
            {
                if (MJCardHelp.GetMJType(v) == type)
                {
                    lst.Add(v);
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns the first two matching cards in set order. With only one match the list is
        /// cleared, so a single card is never returned.
        /// </summary>
        List<UInt32> GetPengCards(EMJCardType type)
        {
            List<UInt32> lst = new List<uint>();
            foreach (var v in handCards)
            {
                if (MJCardHelp.GetMJType(v) == type)
                {
                    lst.Add(v);
                    if (lst.Count == 2)
                    {
                        return lst;
                    }
                }
            }
            lst.Clear();
            return lst;
        }

        /// <summary>
        /// 0 means no discard. After a hu it is always 0. If GetBestCard yields 0 with cards still
        /// in hand, the first card is used; an empty hand also gives 0.
        /// </summary>
        public UInt32 SelectBestCard()
        {
            UInt32 cardid = 0;
            //已经胡了，不需要出牌了
            if (bAlreadyHu)
            {
                return cardid;
            }
            cardid = GetBestCard();
            if (cardid == 0 && handCards.Count > 0)
            {
                return handCards.First();
            }
            return cardid;
        }

        /// <summary>
        /// Runs colour indexes 0 to 3 one after another into the same group, each on a fresh copy
        /// of the list. With bRemove each pass can see what earlier colours added to group.
        /// </summary>
        static private void AnalyzeHandCard(List<UInt32> handCards, stCardItemGroup group,bool bRemove)
        {
            for (int colorIndex = 0; colorIndex < 4; ++colorIndex)
            {
                if (bRemove)
                {
                    GetGroupOfHandCardsRemove(handCards.ToList(), colorIndex, group);
                }
                else
                {
                    GetGroupOfHandCards(handCards.ToList(), colorIndex, group);
                }
            }
        }

        /// <summary>
        /// Fills counts from both hand and melds, and returns the first colour index e whose slot
        /// m_vecCards[e][0] is 12 or more. colorIndex is changed only when it returns true.
        /// </summary>
        static private bool IsSameColorTrend(List<UInt32> handCards, List<MingCardItem> showCards, ref int colorIndex)
        {
            VecCards arr = new VecCards();
            arr.FillMingAndHandCards(handCards, showCards);
            for (int e = 0; e < 4; ++e)
            {
                if (arr.m_vecCards[e][0] >= 12)
                {
                    colorIndex = e;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 分析同花色的牌
        /// </summary>
        /// <param name="handCards"></param>
        static private void AnalyzeSameColorHandCard(List<UInt32> handCards, stCardItemGroup group, int colorIndex, bool bRemove)
        {
            if (colorIndex < 0 || colorIndex > 3)
            {
                return;
            }
            if (bRemove)
            {
                GetGroupOfHandCardsRemove(handCards.ToList(), colorIndex, group);
            }
            else
            {
                GetGroupOfHandCards(handCards.ToList(), colorIndex, group);
            }
        }

        /// <summary>
        /// Picks a card from poolRemainCards to suit the given hand and melds, matching by card
        /// type and trying pool cards in list order. With no pairs, the first pool card whose type
        /// matches a single wins. With two or more pairs, there is a 70 percent roll for a pool
        /// card matching a pair; exactly one pair skips both branches. Next comes a 20 percent roll
        /// for a triplet match, then a card completing a run, and finally poolRemainCards[0]. An
        /// empty pool skips every loop and the final index throws ArgumentOutOfRangeException.
        /// </summary>
        public static UInt32 GetGoodCard(List<UInt32> handCards, List<MingCardItem> showCards, List<UInt32> poolRemainCards)
        {
            stCardItemGroup group = new stCardItemGroup();
            int index = 0;
            if (IsSameColorTrend(handCards, showCards, ref index))
            {
                AnalyzeSameColorHandCard(handCards, group, index,true);
            }
            else
            {
                AnalyzeHandCard(handCards, group,true);
            }
            if (group.PairCount == 0)
            {
                //优先散牌
                foreach (UInt32 poolCardid in poolRemainCards)
                {
                    foreach (var v in group.OneCards)
                    {
                        if (MJCardHelp.GetMJType(v.lstCards[0]) == MJCardHelp.GetMJType(poolCardid))
                        {
                            return poolCardid;
                        }
                    }
                } 
            }
            else if(group.PairCount > 1)
            {
                //抽1对的几率大一些
                if(RandomHelp.IsHit(70))
                {
                    foreach (UInt32 poolCardid in poolRemainCards)
                    {
                        foreach (var v in group.PairCards)
                        {
                            if (MJCardHelp.GetMJType(v.lstCards[0]) == MJCardHelp.GetMJType(poolCardid))
                            {
                                return poolCardid;
                            }
                        }
                    }
                }
            }

            if(group.ThreeCards.Count > 0)
            {
                //抽3张的几率
                if(RandomHelp.IsHit(20))
                {
                    foreach (UInt32 poolCardid in poolRemainCards)
                    {
                        foreach (var v in group.ThreeCards)
                        {
                            if (MJCardHelp.GetMJType(v.lstCards[0]) == MJCardHelp.GetMJType(poolCardid))
                            {
                                return poolCardid;
                            }
                        }
                    }
                }
            }

            //最后考虑顺子
            foreach (UInt32 poolCardid in poolRemainCards)
            {
                // Each pool card is tried against each two-card partial. Example: a partial of
                // ranks 4 and 5 with a pool card of rank 6 yields a Straight, so that pool card is
                // returned; a gapped 4 and 6 works the same way with a 5.
                foreach (var v in group.TwoCards)   //当且只有2张牌是可能成为顺子
                {                    
                    List<UInt32> lstHandCards = v.lstCards.ToList();
                    lstHandCards.Add(poolCardid);

                    // A fresh group per trial keeps earlier trials from adding entries to this
                    // check.
                    stCardItemGroup groupFuck = new stCardItemGroup();
                    AnalyzeHandCard(lstHandCards, groupFuck, true);
                    if(groupFuck.StraightCards.Count > 0)
                    {
                        return poolCardid;
                    }
                }
            }
            // Reached when no earlier rule matched or every random roll failed.
            return poolRemainCards[0];
        }

        UInt32 GetBestCard()
        {
            //先考虑自己的缺牌
            List<uint> playerQueCards = GetPlayerQueHandCards();
            // Cards of the queType suit leave first, in set order, before any grouping is done.
            if (playerQueCards.Count > 0)
                return playerQueCards.First();
            stCardItemGroup group = new stCardItemGroup();
            int index = 0;
            if (IsSameColorTrend(handCards.ToList(), showCards, ref index))
            {
                AnalyzeSameColorHandCard(handCards.ToList(), group, index,false);
            }
            else
            {
                AnalyzeHandCard(handCards.ToList(), group,false);
            }
            //打了一圈都没有
            if (group.lstStCard.Count == 0 && handCards.Count > 0)
                return handCards.First();
            // If grouping produced no entries, the first hand card was returned above. Otherwise
            // AttemptOutCard tries singles, two-card partials, pairs, runs and then triplets,
            // skipping any card CanHandOutCard refuses. If every candidate is refused,
            // GetOrdinaryCard takes the first card in the same order without that check.
            UInt32 cardid = 0;
            //先出单牌
            if (AttemptOutCard(EStCardType.OneCard, group.lstStCard, ref cardid))
            {
                return cardid;
            }
            if (AttemptOutCard(EStCardType.TwoCard, group.lstStCard, ref cardid))
            {
                return cardid;
            }
            if (AttemptOutCard(EStCardType.Pair, group.lstStCard, ref cardid))
            {
                return cardid;
            }
            if (AttemptOutCard(EStCardType.Straight, group.lstStCard, ref cardid))
            {
                return cardid;
            }
            if (AttemptOutCard(EStCardType.ThreeSame, group.lstStCard, ref cardid))
            {
                return cardid;
            }
            UInt32 outcardId = GetOrdinaryCard(group.lstStCard);
            return outcardId;
        }

        /// <summary>
        /// Maps each card's type through GetEMahjongCard and keeps those equal to queType, in set
        /// order.
        /// </summary>
        List<uint> GetPlayerQueHandCards()
        {
            List<uint> lst = new List<uint>();
            foreach (var v in handCards)
            {
               if( MJCardHelp.GetEMahjongCard(MJCardHelp.GetMJType(v)) == queType)
                    lst.Add(v);
            }
            return lst;
        }

        /// <summary>
        /// 尝试出牌
        /// </summary>
        /// <param name="attemptCardType">如果这个属性的出完了这轮还没有出牌，则出其他牌。不关联囊括优先级</param>
        /// <param name="lstStCard"></param>
        /// <returns></returns>
        bool AttemptOutCard(EStCardType attemptCardType, List<stAnalyzeCardInfo> lstStCard, ref UInt32 outCardid)
        {
            foreach (var v in lstStCard)
            {
                if (v.type != attemptCardType)
                {
                    continue;
                }
                foreach (var vv in v.lstCards)
                {
                    if (CanHandOutCard(vv))
                    {
                        outCardid = vv;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same order as GetBestCard but takes the first card of the first matching entry
        /// without any check. It returns 0 only when no entry has one of the five types.
        /// </summary>
        UInt32 GetOrdinaryCard(List<stAnalyzeCardInfo> lstStCard)
        {
            if (lstStCard.Count == 0 && handCards.Count > 0)
                return handCards.First();
            //先出单牌
            UInt32 cardid = 0;
            if (CompleOutCard(EStCardType.OneCard, lstStCard, ref cardid))
            {
                return cardid;
            }
            //从单张到顺子，是优先级
            if (CompleOutCard(EStCardType.TwoCard, lstStCard, ref cardid))
            {
                return cardid;
            }
            if (CompleOutCard(EStCardType.Pair, lstStCard, ref cardid))
            {
                return cardid;
            }
            if (CompleOutCard(EStCardType.Straight, lstStCard, ref cardid))
            {
                return cardid;
            }
            if (CompleOutCard(EStCardType.ThreeSame, lstStCard, ref cardid))
            {
                return cardid;
            }
            return 0;
        }

        bool CompleOutCard(EStCardType compleCardType, List<stAnalyzeCardInfo> lstStCard, ref UInt32 outCardid)
        {
            foreach (var v in lstStCard)
            {
                if (v.type != compleCardType)
                {
                    continue;
                }
                foreach (var vv in v.lstCards)
                {
                    {
                        outCardid = vv;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The non-removing scan. The list is never shortened, so each rank from 1 to 9 of colour i
        /// is counted against the whole hand, and one card can end up in several entries. Example:
        /// if tmpArr holds 1 at ranks 1, 2 and 3 and 0 elsewhere, rank 1 yields a Straight, rank 2
        /// a TwoCard with rank 3, and rank 3 a OneCard. A count of 4 matches no branch and adds
        /// nothing.
        /// </summary>
        static void GetGroupOfHandCards(List<uint> handCards, int i, stCardItemGroup group)
        {           
            //遍历的改变不影响上一层
            handCards = handCards.ToList();
            EMJCardType cardType = EMJCardType.NoCard;
            for (int j1 = 1; j1 < 10; j1++)
            {
                VecCards vecCard = new VecCards();
                vecCard.FillHandCards(handCards);
                int[] tmpArr = vecCard.m_vecCards[i];
                //此花色的这类牌已经没了
                if (tmpArr[j1] == 0)
                {
                    continue;
                }
                cardType = MJCardHelp.GetVectorCardType(i, j1);
                if (cardType == EMJCardType.NoCard)
                {
                    continue;
                }
                // AddThreeSameAndPairAndOneCard takes every card of that type from the list.
                if (tmpArr[j1] == 3)
                {
                    AddThreeSameAndPairAndOneCard(handCards,cardType,group,EStCardType.ThreeSame);
                }
                else if (tmpArr[j1] == 2)
                {
                    AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.Pair);
                }
                else if(tmpArr[j1] == 1)
                {
                    // Colour index 3 never forms runs or partials; its lone cards are always
                    // singles.
                    if (i == 3)
                        AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.OneCard);
                    else if (j1 < 8 && tmpArr[j1 + 1] > 0 && tmpArr[j1 + 2] > 0)
                    {
                        // A run needs both following ranks present; j1 < 8 keeps j1 + 2 at or
                        // below 9.
                        AddStraightCard(handCards, i, j1, j1 + 1, j1 + 2, group);
                    }
                    else if (j1 <= 8 && tmpArr[j1 + 1] > 0)
                    {
                        // Adjacent partial; j1 <= 8 keeps j1 + 1 at or below 9.
                        AddTwoCard(handCards, i, j1, j1 + 1, group);
                    }
                    else if (j1 < 8 && tmpArr[j1 + 2] > 0)
                    {
                        // Gapped partial, such as ranks 4 and 6.
                        AddTwoCard(handCards, i, j1, j1 + 2, group);
                    }
                    else
                    {
                        AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.OneCard);
                    }
                }
            }
        }

        /// <summary>
        /// The removing scan runs two passes over ranks 1 to 9 on a private copy. The first pass
        /// takes only triplets and runs starting at a rank with count 1. The second pass classifies
        /// what remains the same way GetGroupOfHandCards does.
        /// </summary>
        static void GetGroupOfHandCardsRemove(List<uint> handCards, int i, stCardItemGroup group)
        {
            //遍历的改变不影响上一层
            handCards = handCards.ToList();
            EMJCardType cardType = EMJCardType.NoCard;

            //先筛出所有三个一样的 12345
            for (int j1 = 1; j1 < 10; j1++)
            {
                // Before every recount, group.allItemCards is taken out of the working copy, so
                // counts cover only cards outside that collection, including those from earlier
                // colours sharing this group.
                handCards.RemoveRange(group.allItemCards);
                VecCards vecCard = new VecCards();
                vecCard.FillHandCards(handCards);
                int[] tmpArr = vecCard.m_vecCards[i];
                //此花色的这类牌已经没了
                if (tmpArr[j1] == 0)
                {
                    continue;
                }
                cardType = MJCardHelp.GetVectorCardType(i, j1);
                if (cardType == EMJCardType.NoCard)
                {
                    continue;
                }
                if (tmpArr[j1] == 3)
                {                   
                    AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.ThreeSame);                    
                }                                 
                else if(tmpArr[j1] == 1)
                {
                    // The first pass skips count 2 and the colour index 3 check, so pairs and that
                    // colour's singles are left for the second pass.
                    if (j1 < 8 && tmpArr[j1 + 1] > 0 && tmpArr[j1 + 2] > 0)
                    {
                        AddStraightCard(handCards, i, j1, j1 + 1, j1 + 2, group);
                    }                    
                }
            }

            for (int j1 = 1; j1 < 10; j1++)
            {
                // The same removal happens again before each rank of the second pass.
                handCards.RemoveRange(group.allItemCards);
                VecCards vecCard = new VecCards();
                vecCard.FillHandCards(handCards);
                int[] tmpArr = vecCard.m_vecCards[i];
                //此花色的这类牌已经没了
                if (tmpArr[j1] == 0)
                {
                    continue;
                }
                cardType = MJCardHelp.GetVectorCardType(i, j1);
                if (cardType == EMJCardType.NoCard)
                {
                    continue;
                }
                if (tmpArr[j1] == 3)
                {
                    AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.ThreeSame);
                }
                else if (tmpArr[j1] == 2)
                {
                    AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.Pair);
                }
                else if (tmpArr[j1] == 1)
                {
                    if (i == 3)
                        AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.OneCard);
                    else if (j1 < 8 && tmpArr[j1 + 1] > 0 && tmpArr[j1 + 2] > 0)
                    {
                        AddStraightCard(handCards, i, j1, j1 + 1, j1 + 2, group);
                    }
                    else if (j1 <= 8 && tmpArr[j1 + 1] > 0)
                    {
                        AddTwoCard(handCards, i, j1, j1 + 1, group);
                    }
                    else if (j1 < 8 && tmpArr[j1 + 2] > 0)
                    {
                        AddTwoCard(handCards, i, j1, j1 + 2, group);
                    }
                    else
                    {
                        AddThreeSameAndPairAndOneCard(handCards, cardType, group, EStCardType.OneCard);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every card of cardType regardless of the label passed in, so the entry's size
        /// follows the list rather than the label. No matching card adds no entry.
        /// </summary>
        static void AddThreeSameAndPairAndOneCard(List<uint> handCards, EMJCardType cardType, stCardItemGroup group, EStCardType type)
        {
            var lst = handCards.Where(x => MJCardHelp.GetMJType(x) == cardType).ToList();
            if (lst.Count == 0)
            {
                return;
            }
            stAnalyzeCardInfo cardInfo = new stAnalyzeCardInfo();
            cardInfo.type = type;
            cardInfo.AddCards(lst);
            group.lstStCard.Add(cardInfo);
        }

        /// <summary>
        /// Takes the first card of each of the three types in list order. All three positions must
        /// map to real card types, and all three must be found, or nothing is added.
        /// </summary>
        static void AddStraightCard(List<uint> handCards, int i, int j1, int j2, int j3, stCardItemGroup group)
        {
            EMJCardType m_Type1 = MJCardHelp.GetVectorCardType(i, j1);
            EMJCardType m_Type2 = MJCardHelp.GetVectorCardType(i, j2);
            EMJCardType m_Type3 = MJCardHelp.GetVectorCardType(i, j3);
            if (m_Type1 == EMJCardType.NoCard || m_Type2 == EMJCardType.NoCard || m_Type3 == EMJCardType.NoCard)
            {
                return;
            }
            EMJCardType cardType = EMJCardType.NoCard;
            bool is1 = false;
            bool is2 = false;
            bool is3 = false;
            List<UInt32> lstStraight = new List<uint>();
            foreach (var v in handCards)
            {
                cardType = MJCardHelp.GetMJType(v);
                // The else-if chain lets one card fill at most one slot.
                if (!is1 && cardType == m_Type1)
                {
                    lstStraight.Add(v);
                    is1 = true;
                }
                else if (!is2 && cardType == m_Type2)
                {
                    lstStraight.Add(v);
                    is2 = true;
                }
                else if (!is3 && cardType == m_Type3)
                {
                    lstStraight.Add(v);
                    is3 = true;
                }
                if (is1 && is2 && is3)
                {
                    break;
                }
            }
            if (lstStraight.Count != 3)
            {
                return;
            }
            stAnalyzeCardInfo validCard = new stAnalyzeCardInfo();
            validCard.type = EStCardType.Straight;
            validCard.AddCards(lstStraight);
            group.lstStCard.Add(validCard);
        }

        /// <summary>
        /// Same approach as AddStraightCard for two types; an entry is added only when both are
        /// found.
        /// </summary>
        static void AddTwoCard(List<uint> handCards, int i, int j1, int j2, stCardItemGroup group)
        {
            EMJCardType m_Type1 = MJCardHelp.GetVectorCardType(i, j1);
            EMJCardType m_Type2 = MJCardHelp.GetVectorCardType(i, j2);
            if (m_Type1 == EMJCardType.NoCard || m_Type2 == EMJCardType.NoCard)
            {
                return;
            }
            EMJCardType cardType = EMJCardType.NoCard;
            bool is1 = false;
            bool is2 = false;
            List<UInt32> twoCard = new List<uint>();
            foreach (var v in handCards)
            {
                cardType = MJCardHelp.GetMJType(v);
                if (!is1 && cardType == m_Type1)
                {
                    twoCard.Add(v);
                    is1 = true;
                }
                else if (!is2 && cardType == m_Type2)
                {
                    twoCard.Add(v);
                    is2 = true;
                }
                if (is1 && is2)
                {
                    break;
                }
            }
            if (twoCard.Count != 2)
            {
                return;
            }
            stAnalyzeCardInfo validCard = new stAnalyzeCardInfo();
            validCard.type = EStCardType.TwoCard;
            validCard.AddCards(twoCard);
            group.lstStCard.Add(validCard);
        }

        /// <summary>
        /// A card whose type is waited on by a ready human seat passes only when
        /// RandomHelp.IsHit(20) succeeds; any other card always passes. Each call rolls again.
        /// </summary>
        public bool CanHandOutCard(UInt32 cardId)
        {         
            EMJCardType type = MJCardHelp.GetMJType(cardId);
            if (IsFangPao(type))
            {
                if (RandomHelp.IsHit(20))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }               
            return true;
        }

        /// <summary>
        /// Robots and seats that have not declared ready are skipped, so only ready human seats
        /// hold cards back.
        /// </summary>
        bool IsFangPao(EMJCardType cardType)
        {
            foreach (var v in lstOtherInfos)
            {
                if(v.bRobot || !v.bAlreadyBaoTing)
                {
                    continue;
                }
                if (v.lstHuInfo.Contains(cardType))
                    return true;
            }
            return false;
        }
        //是否防明刚
        bool IsFangMingGang(UInt32 cardId)
        {
            EMJCardType type = MJCardHelp.GetMJType(cardId);            

            return false;
        }        
    }

    /// <summary>
    /// 出牌占比优先级
    /// </summary>
    public class stAnalyzeCardInfo
    {
        public EStCardType type = EStCardType.Null;
        public List<UInt32> lstCards = new List<uint>();
        public void AddCards(List<UInt32> lst)
        {
            lstCards.AddRange(lst);
        }
    }

    /// <summary>
    /// This seat's record of another seat: whether it is a robot, its id, and, once it declares
    /// ready, the card types it is waiting on.
    /// </summary>
    public class OtherCardInfo
    {
        public bool bRobot = false;
        public ulong roleId = 0;
        /// <summary>
        /// 在其他玩家的防张范围
        /// </summary>
        public List<EMJCardType> lstHuInfo = new List<EMJCardType>();
        public bool bAlreadyBaoTing = false;
    }

    class stReadyEatInfo
    {
        public List<UInt32> lstEatCards = new List<uint>();
        public UInt32 cardid = 0;
        public EMJCardType zhiDuiCardType = EMJCardType.NoCard;
        public int readyCount = 0;
    }
}
