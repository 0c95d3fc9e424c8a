/*
 * Drives a computer-controlled mahjong seat: it keeps its own view of one player's hand, open
 * melds, the remaining pool and the other seats' ready (bao ting) state, and answers the room's
 * offers of hu, ready, gang, peng and eat. Init must run first, because every handler reads m_room
 * and m_role; InitRobotInfo then rebuilds all state from the room snapshot. The room then feeds
 * updates (draws, other players' ready lists). The decision handlers reply through the room's
 * OnClient* calls and then update the local hand and melds to match. Discard choice and the static
 * GetGoodCard both split a hand into triplets, sequences, pairs, partial sequences and singles per
 * color row, then pick a card by group priority with some random chances.
 */
using System.Collections.Generic;
using System.Linq;
using HelpAsset;
using HelpAsset.MJQueShen;
using Protocols;
using Protocols.MJQueShen;
using Protocols.Majiang;
using Utility;

namespace MJQueShen
{
    public class MJQueShenAI
    {
        /// <summary>
        /// The room receives every decision this seat makes; set only by Init.
        /// </summary>
        private MJQueShenRoom m_room;
        private MJQueShenRole m_role;
        /// <summary>
        /// Own concealed hand as card ids; being a set, a card id added twice is kept once and
        /// enumeration order is not defined, so First() below gives an arbitrary card.
        /// </summary>
        private HashSet<uint> handCards = new HashSet<uint>();
        /// <summary>
        /// Open melds of this seat (peng, gang, eat), also sent out by GetCheckRoomRoleInfo.
        /// </summary>
        private List<MingCardItem> showCards = new List<MingCardItem>();
        /// <summary>
        /// Cards still left to draw; every draw removes one, whoever drew it.
        /// </summary>
        private List<uint> lstPoolCards = new List<uint>();
        /// <summary>
        /// One entry per other seat, holding only its id, robot flag and, after it declares ready,
        /// the card types it can win on.
        /// </summary>
        private List<OtherCardInfo> lstOtherInfos = new List<OtherCardInfo>(); 
        /// <summary>
        /// Once true, SelectBestCard returns 0 instead of choosing a discard.
        /// </summary>
        public bool bAlreadyBaoTing { get; private set; }
        /// <summary>
        /// Last card this seat drew; Clear resets it to 0.
        /// </summary>
        public uint selfNewCard { get; private set; }
        public bool bStart { get; private set; }
        public bool bFinallyPutCard { get; private set; }

        public RoomConfig config = new RoomConfig(); 

        /// <summary>
        /// Must be called before any handler; it stores the room and seat and loads the current
        /// room snapshot.
        /// </summary>
        public void Init(MJQueShenRoom room, MJQueShenRole role)
        {
            m_room = room;
            m_role = role;
            this.InitRobotInfo(m_room.GetRoomInfo());
        }

        private void Clear()
        {
            this.handCards.Clear();
            this.showCards.Clear();
            this.lstPoolCards.Clear();
            this.lstOtherInfos.Clear();

            bAlreadyBaoTing = false;
            this.selfNewCard = 0;
            bStart = false;
            bFinallyPutCard = false;
        }

        /// <summary>
        /// Clear runs first, so a second call replaces the old state instead of merging into it.
        /// </summary>
        public void InitRobotInfo(RoomInfo roomInfo)
        {
            this.Clear();

            this.bFinallyPutCard = true;
            this.bStart = true;

            this.InitAllRoleCardInfo(roomInfo.mapRoles);
            this.lstPoolCards.AddRange(roomInfo.lstPoolCards);
            this.config = roomInfo.config; 
        }

        /// <summary>
        /// Only clears the flag that InitRobotInfo sets; nothing in this class reads it.
        /// </summary>
        public void ResetFistOutCard()
        {
            this.bFinallyPutCard = false;
        }

        /// <summary>
        /// List.Remove drops just the first matching id and does nothing when the id is absent.
        /// </summary>
        public void RemovePoolCard(uint cardid)
        {
            this.lstPoolCards.Remove(cardid); 
        }

        public void AddHandCard(uint cardid)
        {
            this.handCards.Add(cardid); 
        }
        public void RemoveHandCard(uint cardid)
        {
            this.handCards.Remove(cardid);
        }

        public void RemoveHandCards(List<uint> cards)
        {
            foreach(var c in cards)
            { 
                this.handCards.Remove(c);
            }
        }

        public void AddHandCards(List<uint> cards)
        { 
            this.handCards.AddRange(cards); 
        }

        /// <summary>
        /// Builds a PENG meld from the taken card plus the two hand cards, tagged with the seat
        /// that gave the card.
        /// </summary>
        private void AddPengCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem mcItem = new MingCardItem();
            mcItem.mingType = EMingCardType.PENG;
            mcItem.showCards.Add(cardid); 
            mcItem.showCards.AddRange(lstCards);
            mcItem.cardType = MJCardHelp.GetMJType(cardid);
            mcItem.roleId = handRoleId;

            this.showCards.Add(mcItem); 
        }
        /// <summary>
        /// The meld is the taken card plus the hand cards of the same type, usually three, so the
        /// meld holds four.
        /// </summary>
        public void AddMingGangCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem mcItem = new MingCardItem();
            mcItem.mingType = EMingCardType.MINGGANG;
            mcItem.showCards.Add(cardid);
            mcItem.showCards.AddRange(lstCards);
            mcItem.cardType = MJCardHelp.GetMJType(cardid);
            mcItem.roleId = handRoleId; 

            this.showCards.Add(mcItem);
        }
        /// <summary>
        /// An empty list is ignored because the meld type comes from lstCards[0].
        /// </summary>
        public void AddAnGangCards(List<uint> lstCards)
        {
            if (lstCards.Count == 0)
                return;

            MingCardItem mcItem = new MingCardItem();
            mcItem.mingType = EMingCardType.ANGANG;
            mcItem.showCards.AddRange(lstCards); 
            mcItem.cardType = MJCardHelp.GetMJType(lstCards[0]);

            this.showCards.Add(mcItem);
        }
        /// <summary>
        /// Upgrades an existing meld of the same card type by appending the single added card and
        /// relabelling it MINGGANG.
        /// </summary>
        public void AddBuGangCards(List<uint> lstCards)
        {
            if (lstCards.Count == 0)
                return;

            EMJCardType cardType = MJCardHelp.GetMJType(lstCards[0]);

            // Matches on card type only, so every meld of that type is changed, not just the
            // first.
            var lstItem = from c in this.showCards
                          where c.cardType == cardType
                          select c;

            foreach(MingCardItem item in lstItem)
            { 
                item.showCards.Add(lstCards[0]);
                item.mingType = EMingCardType.MINGGANG;
            }
        }
        /// <summary>
        /// Sorting puts the taken card in rank order with the two hand cards, so a 4 taken for 3
        /// and 5 is stored as 3, 4, 5.
        /// </summary>
        public void AddEatCards(uint cardId, List<uint> lstCards, ulong otherId)
        {
            var item = new MingCardItem();
            item.mingType = EMingCardType.CH;
            item.showCards.AddRange(lstCards);
            item.showCards.Add(cardId);
            item.showCards.Sort(); 
            item.cardType = MJCardHelp.GetMJType(cardId);
            item.roleId = otherId; 

            this.showCards.Add(item);
        }

        /// <summary>
        /// Only the first other seat with this id is updated, and the caller's list is stored as
        /// the same reference, not copied.
        /// </summary>
        public void SetOtherReadyInfo(ulong roleid, List<EMJCardType> lstHuKou)
        {
            foreach (var o in this.lstOtherInfos)
            { 
                if(o.roleId == roleid)
                {
                    o.bAlreadyBaoTing = true;
                    o.lstHuInfo = lstHuKou; 
                    break; 
                }
            }
        }

        /// <summary>
        /// Every draw shrinks the pool; the card joins the hand only when this seat drew it.
        /// </summary>
        public void DrawNewCardNtf(uint cardid, ulong roleid)
        {
            this.RemovePoolCard(cardid);

            if(roleid == this.m_role.roleid)
            {
                this.selfNewCard = cardid;
                this.AddHandCard(cardid);
            }
        }

        private void OnPass()
        {
            this.m_room.OnClientPass(this.m_role.roleid); 
        }

        /// <summary>
        /// Either declines or claims the win; the local hand is not changed here.
        /// </summary>
        public void HandleHuCard(stPengGangHuReadyInfo readyInfo)
        { 
            if(readyInfo.bHuPai == false)
            {
                this.OnPass(); 
            } 
            else
            { 
                this.m_room.OnClientHuCard(this.m_role.roleid);
            }
        }

        /// <summary>
        /// Declines when the offer says no ready is possible, or when IsCanReadyCard finds no
        /// option good enough.
        /// </summary>
        public void HandleReadyCard(stPengGangHuReadyInfo readyInfo)
        {
            if(readyInfo.bReadyCard == false)
            {
                this.OnPass();
                return; 
            }
            //机器人选择最优牌权重，先报听再出牌
            uint readyCardid = 0; 
            if(this.IsCanReadyCard(readyInfo.lstReadyCards, ref readyCardid))
            {
                this.m_room.OnClientReadyCard(this.m_role.roleid, readyCardid);
                // The ready card is played out at once, so it leaves the hand, and later discards
                // are skipped through bAlreadyBaoTing.
                this.bAlreadyBaoTing = true;
                this.RemoveHandCard(readyCardid);
            }
            else
            {
                this.OnPass(); 
            }
        }

        /// <summary>
        /// Picks the ready option whose winning cards add up to the largest cardCount; ties keep
        /// the earliest. Example: options with totals 1, 3, 3 give the second option and true. A
        /// best total below 2 returns false.
        /// </summary>
        public bool IsCanReadyCard(List<ReadyInfo> lstReadyCards, ref uint outCardids)
        {
            if (lstReadyCards.Count == 0)
                return false;

            // The first option is the starting best, so outCardids is set even when the result is
            // false; it stays untouched only for an empty list.
            int lastCanReadyCardCount = GetReadyCardCount(lstReadyCards[0].lstItems);
            outCardids = lstReadyCards[0].cardid; 

            int readyCount = 0; 
            foreach(var c in lstReadyCards)
            {
                readyCount = GetReadyCardCount(c.lstItems);
                if(readyCount > lastCanReadyCardCount)
                { 
                    lastCanReadyCardCount = readyCount;
                    outCardids = c.cardid; 
                }
            }
             
            return lastCanReadyCardCount >= 2;
        }
        /// <summary>
        /// Sums cardCount over all winning items of one ready option; an empty list gives 0.
        /// </summary>
        private int GetReadyCardCount(List<ReadyItem> lstItems)
        {
            int count = 0;
            foreach(var r in lstItems)
            {
                count += r.cardCount; 
            }
            return count; 
        }

        /// <summary>
        /// Only the first gang option enumerated is used. The room is told first, then the local
        /// hand and melds are changed to match.
        /// </summary>
        public void HandleGang(stPengGangHuReadyInfo readyInfo)
        {
            if (readyInfo.bGang == false || readyInfo.setGangCards.Count == 0)
            {
                this.OnPass();
                return;
            }
            var gangItem = readyInfo.setGangCards.First();
            m_room.OnClientGangCard(this.m_role.roleid, gangItem.gangType, gangItem.cardType);

            // GetGangCards takes every hand card of that type: four for a concealed gang, the one
            // added card for a bu gang, three for a gang on a discard.
            if (gangItem.gangType == EGangCardType.AnGang)
            {
                List<uint> lstCards = GetGangCards(gangItem.cardType);
                this.RemoveHandCards(lstCards);
                this.AddAnGangCards(lstCards); 
            }
            else if (gangItem.gangType == EGangCardType.BuGang)
            {
                List<uint> lstCards = GetGangCards(gangItem.cardType);
                this.RemoveHandCards(lstCards);
                this.AddBuGangCards(lstCards); 
            }
            else if (gangItem.gangType == EGangCardType.MingGang)
            {
                List<uint> lstCards = GetGangCards(gangItem.cardType);
                this.RemoveHandCards(lstCards);
                // For a gang on a discard, the discarded card and the seat that played it become
                // part of the meld.
                this.AddMingGangCards(readyInfo.cardid, lstCards, readyInfo.cardRoleId); 
            }
        }

        /// <summary>
        /// When both peng and eat are offered, peng wins, because the last branch also calls
        /// HandlePeng.
        /// </summary>
        public void HandlePengEat(stPengGangHuReadyInfo readyInfo)
        { 
            //可以碰、吃或碰吃都可以
            if(readyInfo.bPeng == false && readyInfo.bEat == false)
            {
                this.OnPass(); 
            }
            else if (readyInfo.bPeng == true && readyInfo.bEat == false)
            {
                this.HandlePeng(readyInfo); 
            }
            else if(readyInfo.bEat == true && readyInfo.bPeng == false)
            {
                this.HandleEat(readyInfo); 
            }
            else
            {
                this.HandlePeng(readyInfo); 
            }
        }

        /// <summary>
        /// Asks GetPengCards for exactly two matching hand cards, reports them to the room, then
        /// moves them from the hand into a PENG meld.
        /// </summary>
        private void HandlePeng(stPengGangHuReadyInfo readyInfo)
        {
            if(readyInfo.bPeng == false)
            { 
                this.OnPass();
                return;
            }
            EMJCardType cardType = MJCardHelp.GetMJType(readyInfo.cardid);
            var lstCards = GetPengCards(cardType);
            m_room.OnClientPengCard(this.m_role.roleid, readyInfo.cardRoleId, lstCards); 

            this.RemoveHandCards(lstCards); 
            this.AddPengCards(readyInfo.cardid, lstCards, readyInfo.cardRoleId);
        }

        /// <summary>
        /// Declines when eating is not offered or no eat combination is listed.
        /// </summary>
        private void HandleEat(stPengGangHuReadyInfo readyInfo)
        { 
            if(readyInfo.bEat == false)
            {
                this.OnPass();
                return; 
            }
            if(readyInfo.lstEatCards.Count == 0)
            {
                this.OnPass();
                return; 
            }
            //只显示一种可以吃
            var lstCards = readyInfo.lstEatCards[0].lstCard;
            // The first listed combination is sent to the room, and those two hand cards then move
            // into a CH meld together with the taken card.
            m_room.OnClientEatCard(this.m_role.roleid, readyInfo.cardRoleId, lstCards);
            this.RemoveHandCards(lstCards);
            this.AddEatCards(readyInfo.cardid, lstCards, readyInfo.cardRoleId);
        }

        /// <summary>
        /// Fills caller-owned objects; the hand and meld lists are appended to, not cleared, so a
        /// reused role object keeps its old entries.
        /// </summary>
        public void GetCheckRoomRoleInfo(stCheckRoomItem room, stCheckRoleItem role, bool bSelfTouch)
        { 
            room.config = this.config;
            role.handCards.AddRange(this.handCards);
            role.showCards.AddRange(this.showCards); 
            role.AlreadyBaoTing = this.bAlreadyBaoTing;
            role.bSelfTouch = bSelfTouch;
        }

        /// <summary>
        /// Only this seat's entry contributes cards; other seats become OtherCardInfo entries with
        /// their id and robot flag.
        /// </summary>
        private void InitAllRoleCardInfo(Dictionary<ulong, stRoomRoleInfo> mapRoles)
        {
            //机器人只知道自己的手牌其他看不到
            foreach (var c in mapRoles.Values)
            { 
                if(c.roleid == this.m_role.roleid)
                {
                    this.handCards.AddRange(c.handCards);
                }
                else
                {
                    OtherCardInfo info = new OtherCardInfo();
                    info.bRobot = c.bRobot;
                    info.roleId = c.roleid; 
                    this.lstOtherInfos.Add(info); 
                }
            } 
        }

        /// <summary>
        /// Returns every hand card of the type, in set order; the count is not checked here.
        /// </summary>
        private List<uint> GetGangCards(EMJCardType type)
        { 
            List<uint> lstCards = new List<uint>(); 
            foreach(var c in this.handCards)
            {
                if(MJCardHelp.GetMJType(c) == type)
                    lstCards.Add(c); 
            }
            return lstCards; 
        }
        /// <summary>
        /// Returns the first two hand cards of the type, or an empty list when the hand holds fewer
        /// than two.
        /// </summary>
        private List<uint> GetPengCards(EMJCardType type)
        { 
            List<uint> lstCards = new List<uint>(); 
            foreach(var c in this.handCards)
            {
                if (MJCardHelp.GetMJType(c) == type)
                { 
                    lstCards.Add(c);
                    if (lstCards.Count == 2)
                    { 
                        return lstCards; 
                    }
                } 
            }
            // One matching card is not enough for peng, so the partial list is emptied before
            // returning.
            lstCards.Clear();
            return lstCards; 
        }

        /// <summary>
        /// Returns 0 once ready has been declared. Otherwise it uses GetBestCard, and if that
        /// yields 0 while cards remain it takes an arbitrary hand card.
        /// </summary>
        public uint SelectBestCard()
        {
            uint bestCardid = 0; 
            if(this.bAlreadyBaoTing == true)
            {
                return bestCardid; 
            }

            bestCardid = this.GetBestCard();
            if(bestCardid == 0 && this.handCards.Count > 0)
            {
                return this.handCards.First();
            }
            return bestCardid; 
        }

        /// <summary>
        /// Runs one of the grouping passes over each of the four color rows, adding into the same
        /// group; each pass works on its own copy, so the caller's list is not changed.
        /// </summary>
        private static void AnalyzeHandCard(List<uint> handCards, stCardItemGroup group, bool bRemove)
        {
            for (int i = 0; i < 4; i++)
            {
                if (bRemove)
                { 
                    GetGroupOfHandCardsRemove(handCards.ToList(), i, group); 
                }
                else
                {
                    GetGroupOfHandCards(handCards.ToList(), i, group); 
                }
            }
        }

        /// <summary>
        /// Counts hand and meld cards together, and the first row whose index 0 reaches 12 is
        /// chosen as the single color to analyze.
        /// </summary>
        private static bool IsSameColorTrend(List<uint> handCards, List<MingCardItem> showCards, ref int colorIndex)
        { 
            VecCards vec = new VecCards(); 
            vec.FillMingAndHandCards(handCards, showCards);
            for(int i = 0; i < 4; i++)
            { 
                if(vec.m_vecCards[i][0] >= 12)
                {
                    colorIndex = i; 
                    return true; 
                }
            }
            return false;
        }
        /// <summary>
        /// A row outside 0 to 3 leaves the group empty.
        /// </summary>
        private static void AnalyzeSameColorHandCard(List<uint> handCards, stCardItemGroup group, int colorIndex, bool bRemove)
        {
            if (colorIndex < 0 || colorIndex > 3)
                return; 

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
        /// Chooses a card from poolRemainCards that fits the analyzed hand. Pool order comes first:
        /// for each pool card in turn, every group of the tested kind is checked before moving to
        /// the next pool card. The grouping uses the triplet-and-sequence-first pass.
        /// </summary>
        public static uint GetGoodCard(List<uint> handCards, List<MingCardItem> showCards, List<uint> poolRemainCards)
        { 
            stCardItemGroup group = new stCardItemGroup();

            int colorIndex = 0; 
            if (IsSameColorTrend(handCards, showCards, ref colorIndex))
            { 
                AnalyzeSameColorHandCard(handCards, group, colorIndex, true);
            }
            else
            { 
                AnalyzeHandCard(handCards, group, true); 
            }

            // With no pairs, the first pool card matching any single's type is returned, always,
            // with no random roll.
            if (group.PairCount == 0)
            {
                foreach (var poolCard in poolRemainCards)
                {
                    foreach (var c in group.OneCards)
                    {
                        if (MJCardHelp.GetMJType(c.lstCards[0]) == MJCardHelp.GetMJType(poolCard))
                        {
                            return poolCard;
                        }
                    }
                }
            }
            else if (group.PairCount > 1)
            {
                // Only with more than one pair, and then with a 70 percent roll, a pool card
                // matching a pair's type is taken; exactly one pair skips this step.
                bool bHit = RandomHelp.IsHit(70);
                if (bHit)
                {
                    foreach (var poolCard in poolRemainCards)
                    {
                        foreach (var c in group.PairCards)
                        {
                            if (MJCardHelp.GetMJType(c.lstCards[0]) == MJCardHelp.GetMJType(poolCard))
                            {
                                return poolCard;
                            }
                        }
                    }
                }
            }
            // A further 20 percent roll may return a pool card matching a triplet's type.
            if(group.ThreeCards.Count > 0)
            {
                bool bHit = RandomHelp.IsHit(20); 
                if(bHit)
                {
                    foreach(var poolCard in poolRemainCards)
                    { 
                        foreach(var c in group.ThreeCards)
                        { 
                            if(MJCardHelp.GetMJType(c.lstCards[0]) == MJCardHelp.GetMJType(poolCard))
                            { 
                                return poolCard; 
                            }
                        }
                    }
                }
            }
            //两张的摸能成顺子的牌
            foreach(var poolCard in poolRemainCards)
            { 
                // Each two-card partial is tried with the pool card added; for example 3 and 4 of
                // a suit plus a pool 5 form a sequence, so that pool card is returned.
                foreach(var c in group.TwoCards)
                { 
                    // Copied so the test does not add the pool card to the group's own list.
                    List<uint> tempHand = c.lstCards.ToList();
                    tempHand.Add(poolCard);
                    stCardItemGroup tempGroup = new stCardItemGroup();
                    AnalyzeHandCard(tempHand, tempGroup, true);
                    if(tempGroup.StraightCards.Count > 0)
                    { 
                        return poolCard;
                    }
                }
            }

            // Falls back to the first pool card; an empty pool list makes this index throw.
            uint firstCardid = poolRemainCards[0];
            return firstCardid;
        }

        /// <summary>
        /// Discards in the order singles, partial sequences, pairs, sequences, triplets, trying
        /// each card through CanHandOutCard, which may veto cards another ready player can win on.
        /// </summary>
        private uint GetBestCard()
        {
            //从手牌中来找最优出牌 
            stCardItemGroup group = new stCardItemGroup();

            int colorIndex = 0;
            // Uses the grouping pass that takes pairs and partials in rank order, unlike
            // GetGoodCard.
            if (IsSameColorTrend(this.handCards.ToList(), this.showCards, ref colorIndex))
            {
                AnalyzeSameColorHandCard(this.handCards.ToList(), group, colorIndex, false);
            }
            else
            {
                AnalyzeHandCard(this.handCards.ToList(), group, false);
            }
             
            // If grouping found nothing but cards remain, an arbitrary hand card is returned.
            if (group.lstStCard.Count == 0 && this.handCards.Count > 0)
            {
                return this.handCards.First(); 
            }
            //第一步优先出最差的牌，先出毫无意义的一张牌
            uint bestCard = 0;
            if (this.AttemptOutCard(EStCardType.OneCard, group.lstStCard, out bestCard))
            {
                return bestCard;
            }
            if (this.AttemptOutCard(EStCardType.TwoCard, group.lstStCard, out bestCard))
            {
                return bestCard;
            }

            if (this.AttemptOutCard(EStCardType.Pair, group.lstStCard, out bestCard))
            {
                return bestCard;
            }
            if (this.AttemptOutCard(EStCardType.Straight, group.lstStCard, out bestCard))
            {
                return bestCard;
            }
            if (this.AttemptOutCard(EStCardType.ThreeSame, group.lstStCard, out bestCard))
            {
                return bestCard;
            }
            // Reached only when every grouped card was vetoed, so this second round picks by the
            // same order without the veto.
            uint ordinaryCard = this.GetOrdinaryCard(group.lstStCard);
            return ordinaryCard; 
        }

        /// <summary>
        /// Scans groups of one kind in list order and returns the first card that passes
        /// CanHandOutCard; outCardid is 0 when none does.
        /// </summary>
        private bool AttemptOutCard(EStCardType attemptCardType, List<stAnalyzeCardInfo> lstStCard, out uint outCardid)
        { 
            foreach(var group in lstStCard)
            { 
                if(group.type != attemptCardType)
                    continue;

                foreach(var c in group.lstCards)
                {
                    // The check includes a random roll, so the same card can pass on one call and
                    // fail on the next.
                    if (this.CanHandOutCard(c))
                    { 
                        outCardid = c;
                        return true; 
                    }
                }
            } 
            outCardid = 0; 
            return false; 
        }

        /// <summary>
        /// Returns the first card of the first group found for each kind in turn, or 0 when no
        /// group has cards.
        /// </summary>
        private uint GetOrdinaryCard(List<stAnalyzeCardInfo> lstStCard)
        { 
            if(lstStCard.Count == 0 && this.handCards.Count > 0)
            {
                return this.handCards.First(); 
            }

            uint outCardid = 0; 
            if (CompleOutCard(EStCardType.OneCard, lstStCard, out outCardid))
                return outCardid;

            if (CompleOutCard(EStCardType.TwoCard, lstStCard, out outCardid))
                return outCardid; 

            if (CompleOutCard(EStCardType.Pair, lstStCard, out outCardid))
                return outCardid; 
 
            if (CompleOutCard(EStCardType.Straight, lstStCard, out outCardid))
                return outCardid;

            if (CompleOutCard(EStCardType.ThreeSame, lstStCard, out outCardid))
                return outCardid; 

            return 0; 
        }

        /// <summary>
        /// Returns the first card of the first group of the given kind, with no veto check.
        /// </summary>
        private bool CompleOutCard(EStCardType compleCardType, List<stAnalyzeCardInfo> lstStCard, out uint outCardid)
        { 
            foreach (stAnalyzeCardInfo info in lstStCard)
            { 
                if(info.type == compleCardType)
                {
                    foreach (uint c in info.lstCards)
                    { 
                        outCardid = c;
                        return true; 
                    } 
                }
            } 
            outCardid = 0; 
            return false; 
        }

        /// <summary>
        /// Walks ranks 1 to 9 of one color row. Three of a rank make a triplet and two make a pair.
        /// A single starts a sequence if the next two ranks exist, else a two-card partial with the
        /// next rank or with a gap of one, else stays a single.
        /// </summary>
        private static void GetGroupOfHandCards(List<uint> handCards, int i, stCardItemGroup group)
        { 
            // Works on a copy, so removing grouped cards below does not change the caller's list.
            handCards = handCards.ToList();
            EMJCardType pCardType = default(EMJCardType); 
            for (int j = 1; j < 10; j++)
            {
                // The count vector is rebuilt each step from the hand minus group.allItemCards, so
                // it reflects the groups added on earlier steps.
                handCards.RemoveRange(group.allItemCards);
                VecCards vec = new VecCards(); 
                vec.FillHandCards(handCards);
                int[] vecCard = vec.m_vecCards[i];
                // A rank with no cards is skipped.
                if (vecCard[j] == 0)
                { 
                    continue;
                }

                // A default type from GetVectorCardType means no card maps to this row and rank,
                // so the rank is skipped.
                pCardType = MJCardHelp.GetVectorCardType(i, j);
                if (pCardType == default(EMJCardType))
                    continue;
                //万筒条 风
                if(vecCard[j] == 3)
                { 
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.ThreeSame); 
                }
                else if(vecCard[j] == 2)
                { 
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.Pair); 
                }
                else if(vecCard[j] == 1)
                { 
                    // Row 3 never forms sequences or partials; any single there is kept as one
                    // card.
                    if(i == 3)
                    { 
                        AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.OneCard);
                        continue;
                    }
                    //找顺子
                    if(j < 8 && vecCard[j + 1] > 0 && vecCard[j + 2] > 0)
                    {
                        // j < 8 keeps j + 2 within rank 9; for example 2, 3 and 4 single form the
                        // sequence 2-3-4.
                        AddStraightCard(handCards, i, j, j + 1, j + 2, group);
                        continue; 
                    }
                    //只有一对或卡顺一张牌
                    if(j <=8 && vecCard[j+1] > 0)
                    {
                        // Adjacent ranks such as 7 and 8 become a partial; this check allows j up
                        // to 8 so j + 1 reaches 9.
                        AddTwoCard(handCards, i, j, j + 1, group);
                        continue;
                    }
                    //卡顺一张牌
                    if(j < 8 && vecCard[j + 2] > 0)
                    { 
                        // A gap of one, such as 1 and 3, also becomes a partial waiting for the
                        // middle rank.
                        AddTwoCard(handCards, i, j, j + 2, group);
                        continue; 
                    }
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.OneCard);
                }
            }
        }

        /// <summary>
        /// Two passes over one color row: the first takes only triplets and sequences starting at a
        /// single card, the second classifies what is left like GetGroupOfHandCards. Example: 2, 4,
        /// 5 and 6 of a suit give the sequence 4-5-6 in the first pass, while the one-pass method
        /// pairs 2 with 4 as a gap partial first.
        /// </summary>
        private static void GetGroupOfHandCardsRemove(List<uint> handCards, int i, stCardItemGroup group)
        {
            handCards = handCards.ToList();
            EMJCardType pCardType = default(EMJCardType);

            //找三张或顺子
            for (int j = 1; j < 10; j++)
            { 
                // Rebuilt every step so cards already placed in groups drop out of the counts.
                handCards.RemoveRange(group.allItemCards);
                VecCards vec = new VecCards();
                vec.FillHandCards(handCards);
                int[] vecCard = vec.m_vecCards[i];
                if (vecCard[j] == 0)
                {
                    continue;
                }

                pCardType = MJCardHelp.GetVectorCardType(i, j);
                if (pCardType == default(EMJCardType))
                    continue;

                if(vecCard[j] == 3)
                { 
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.ThreeSame); 
                }
                else if(vecCard[j] == 1)
                { 
                    //找顺子
                    if(j < 8 && vecCard[j + 1] > 0 && vecCard[j + 2] > 0)
                    { 
                        AddStraightCard(handCards, i, j, j + 1, j + 2, group);
                        continue; 
                    }
                }
            }
            //找两张或一张
            for (int j = 1; j < 10; j++)
            {
                // The second pass starts from a fresh count after the first pass's groups are
                // removed.
                handCards.RemoveRange(group.allItemCards);
                VecCards vec = new VecCards();
                vec.FillHandCards(handCards);
                int[] vecCard = vec.m_vecCards[i];
                if (vecCard[j] == 0)
                {
                    continue;
                }

                pCardType = MJCardHelp.GetVectorCardType(i, j);
                if (pCardType == default(EMJCardType))
                    continue;

                if(vecCard[j] == 3)
                { 
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.ThreeSame); 
                }
                else if(vecCard[j] == 2)
                { 
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.Pair); 
                }
                else if(vecCard[j] == 1)
                { 
                    if(i == 3)
                    { 
                        AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.OneCard);
                        continue;
                    }
                    //找顺子
                    if(j < 8 && vecCard[j + 1] > 0 && vecCard[j + 2] > 0)
                    {
                        AddStraightCard(handCards, i, j, j + 1, j + 2, group);
                        continue; 
                    }
                    //只有一对或卡顺一张牌
                    if(j <=8 && vecCard[j+1] > 0)
                    {
                        AddTwoCard(handCards, i, j, j + 1, group);
                        continue;
                    }
                    //卡顺一张牌
                    if(j < 8 && vecCard[j + 2] > 0)
                    { 
                        AddTwoCard(handCards, i, j, j + 2, group);
                        continue; 
                    }
                    AddThreeSameAndPairAndOneCard(handCards, pCardType, group, EStCardType.OneCard);
                }
            }
        }

        /// <summary>
        /// Groups every remaining hand card of the given type under one kind, so a triplet gets
        /// three cards and a single gets one; nothing is added when none match.
        /// </summary>
        private static void AddThreeSameAndPairAndOneCard(List<uint> handCards, EMJCardType cardType, stCardItemGroup group, EStCardType type)
        { 
            // Reads the already reduced hand, so cards taken by earlier groups are not picked
            // again.
            List<uint> lstCards = handCards.Where(x => MJCardHelp.GetMJType(x) == cardType).ToList();
            if(lstCards.Count == 0)
                return;
            stAnalyzeCardInfo info = new stAnalyzeCardInfo();
            info.type = type;
            info.AddCards(lstCards);
            group.lstStCard.Add(info);
        }
        /// <summary>
        /// Collects, in hand order, the first card of each of the three ranks and adds a sequence
        /// only when all three are found.
        /// </summary>
        private static void AddStraightCard(List<uint> handCards, int i, int j1, int j2, int j3, stCardItemGroup group)
        { 
            EMJCardType c1 = MJCardHelp.GetVectorCardType(i, j1);
            EMJCardType c2 = MJCardHelp.GetVectorCardType(i, j2);
            EMJCardType c3 = MJCardHelp.GetVectorCardType(i, j3);
            // Any rank with no card type means no sequence can be built.
            if(c1 == default(EMJCardType) || c2 == default(EMJCardType) || c3 == default(EMJCardType))
                return;

            EMJCardType tempCardType = default(EMJCardType);
            bool f1 = false;
            bool f2 = false;
            bool f3 = false; 

            List<uint> lstCards = new List<uint>(); 
            // Each card fills at most one open slot, and the loop stops as soon as all three are
            // filled.
            foreach(var c in handCards)
            { 
                tempCardType = MJCardHelp.GetMJType(c); 
                if(f1 == false && tempCardType == c1)
                {
                    lstCards.Add(c);
                    f1 = true;
                }
                else if(f2 == false && tempCardType == c2)
                { 
                    lstCards.Add(c);
                    f2 = true; 
                }
                else if(f3 == false && tempCardType == c3)
                { 
                    lstCards.Add(c);
                    f3 = true; 
                }
                if(f1 && f2 && f3)
                {
                    break; 
                } 
            }

            if(lstCards.Count != 3)
                return;

            stAnalyzeCardInfo info = new stAnalyzeCardInfo();
            info.type = EStCardType.Straight; 
            info.AddCards(lstCards); 
            group.lstStCard.Add(info); 
        }
        /// <summary>
        /// Same as AddStraightCard but for two ranks, giving a TwoCard group of exactly two cards.
        /// </summary>
        private static void AddTwoCard(List<uint> handCards, int i, int j1, int j2, stCardItemGroup group)
        { 
            EMJCardType c1 = MJCardHelp.GetVectorCardType(i, j1);
            EMJCardType c2 = MJCardHelp.GetVectorCardType(i, j2);
            if (c1 == default(EMJCardType) || c2 == default(EMJCardType))
                return;

            EMJCardType tempCardType = default(EMJCardType);
            bool f1 = false;
            bool f2 = false;
            List<uint> lstCards = new List<uint>();
            foreach (var c in handCards)
            {
                tempCardType = MJCardHelp.GetMJType(c); 
                // Only the first card of each rank is used, so a pair of the first rank still
                // contributes one card.
                if(f1 == false && tempCardType == c1)
                {
                    lstCards.Add(c);
                    f1 = true;
                }
                else if(f2 == false && tempCardType == c2)
                { 
                    lstCards.Add(c);
                    f2 = true; 
                } 
                if(f1 && f2)
                {
                    break; 
                }
            }

            if (lstCards.Count != 2)
                return;

            stAnalyzeCardInfo info = new stAnalyzeCardInfo();
            info.type = EStCardType.TwoCard;
            info.AddCards(lstCards);
            group.lstStCard.Add(info); 
        }

        /// <summary>
        /// Allows any card except one whose type a ready human opponent can win on; such a card
        /// passes only on a 20 percent roll.
        /// </summary>
        public bool CanHandOutCard(uint cardId)
        {
            EMJCardType cardType = MJCardHelp.GetMJType(cardId);
            if (IsFangPao(cardType))
            {
                return RandomHelp.IsHit(20) ? true : false;
            }

            return true; 
        }

        /// <summary>
        /// True when any non-robot opponent that has declared ready lists this card type among its
        /// winning types.
        /// </summary>
        private bool IsFangPao(EMJCardType cardType)
        { 
            foreach(var i in lstOtherInfos)
            { 
                // Robot seats and seats not yet ready are ignored, so their winning types are
                // never checked.
                if(i.bRobot || i.bAlreadyBaoTing == false)
                    continue; //机器人不用管
                if(i.lstHuInfo.Contains(cardType))
                {
                    return true; 
                }
            }
            return false; 
        }
        private bool IsFangMingGang(uint cardId)
        {
            EMJCardType cardType = MJCardHelp.GetMJType(cardId);
            return false; 
        }
    }

    /// <summary>
    /// Kinds of groups the hand analysis produces; the discard order in GetBestCard differs from
    /// the order declared here.
    /// </summary>
    public enum EStCardType
    { 
        Null = 0, 
        ThreeSame,  //三张相同
        TwoCard,    //两张可成顺子
        OneCard,    //单张
        Pair,       //对子 可以组三张
        Straight,   //顺子
    }

    /// <summary>
    /// One group from the hand analysis: its kind and the card ids in it.
    /// </summary>
    public class stAnalyzeCardInfo
    { 
        public EStCardType type = EStCardType.Null;
        public List<uint> lstCards = new List<uint>();

        public void AddCards(List<uint> lst)
        { 
            this.lstCards.AddRange(lst); 
        }
    }

    /// <summary>
    /// What this seat knows about another seat: its id, whether it is a robot, and after it
    /// declares ready, its winning card types.
    /// </summary>
    public class OtherCardInfo
    {
        public bool bRobot = false; 
        public ulong roleId = 0; 
        public List<EMJCardType> lstHuInfo = new List<EMJCardType>();
        public bool bAlreadyBaoTing = false;
    }

    class stReadyEatInfo //报听和吃牌都用此数据结构
    {
        public List<uint> lstEatCards = new List<uint>();
        public uint cardid = 0; 

        public EMJCardType zhiDuiCardType = default(EMJCardType);
        public int readyCount = 0;  //可报听的牌数量
    }
}
