/*
 * Wire and rule-check types for the XueLiu mahjong game, plus a MsgId enum in the outer Protocols
 * namespace. Room snapshots nest a RoomConfig, a dismiss vote, the pending claim offer and a map
 * of per-seat stRoomRoleInfo; a seat also carries a void-suit card type, exchange and void-suit
 * recommendations, and lists of won cards. stRoomLastOperationInfo is stateful: a card is
 * recorded, claims are queued, and each call to GetFirstMergeOperationItem removes one seat's
 * claims and merges them, highest priority first. Settlement pairs per-seat lists of score-change
 * items with hu and gang items. Other notifications report card exchange, void-suit choice, score
 * changes and bankruptcy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLib;
using ProtoBuf;
using Protocols.Majiang;

namespace Protocols
{
    /// <summary>The ids the XueLiu robot compares its messages with: each is the ProtoMsgId of the body it reads.</summary>
    public enum MsgId
    {
        /// <summary>
        /// Each value is a ProtoMsgId member, so an incoming int id cast to this enum compares
        /// directly. The names do not all follow ProtoMsgId: StartPlay is Round_Start, NewCard is
        /// Hand_Out_Card, LeftTimeOutCard is Timer_Out_Card, and SendRobotOtherReadyInfo is
        /// Robot_Notify_Ready_Info.
        /// </summary>
        MIDMJXueLiuS2CGoldMatchSuccessNtf = ProtoMsgId.ID_S2C_MJXueLiu_Gold_Match_Success,
        MIDMJXueLiuS2CStartPlayNtf = ProtoMsgId.ID_S2C_MJXueLiu_Round_Start,
        MIDMJXueLiuS2CGetNewCardNtf = ProtoMsgId.ID_S2C_MJXueLiu_Get_New_Card,
        MIDMJXueLiuS2CNeedHandCardNtf = ProtoMsgId.ID_S2C_MJXueLiu_Need_Hand_Card,
        MIDMJXueLiuS2CPengHuCardNtf = ProtoMsgId.ID_S2C_MJXueLiu_Peng_Hu_Card,
        MIDMJXueLiuS2CSendRobotOtherReadyInfoNtf = ProtoMsgId.ID_S2C_MJXueLiu_Robot_Notify_Ready_Info,
        MIDMJXueLiuS2CNewCardNtf = ProtoMsgId.ID_S2C_MJXueLiu_Hand_Out_Card,
        MIDMJXueLiuS2CLeftTimeOutCardNtf = ProtoMsgId.ID_S2C_MJXueLiu_Timer_Out_Card,
        MIDMJXueLiuS2CNeedExchangeCardsNtf = ProtoMsgId.ID_S2C_MJXueLiu_Need_Exchange_Cards,
        MIDMJXueLiuS2CExchangeCardsCompletedNtf = ProtoMsgId.ID_S2C_MJXueLiu_Exchange_Cards_Completed,
        MIDMJXueLiuS2CNeedDingQueNtf = ProtoMsgId.ID_S2C_MJXueLiu_Need_Ding_Que,
        MIDMJXueLiuS2CDingQueCompletedNtf = ProtoMsgId.ID_S2C_MJXueLiu_Ding_Que_Completed,
    }
}

namespace Protocols.MJXueLiu
{
    public enum EGangCardType
    {
        GANG_NULL = 0,
        GANG_MING = 1,          // 明杠：杠别人打出的牌
        /// <summary>
        /// MingGangCard, AnGang, AnGangCard, BuGang and BuGangCard are extra names for the GANG_
        /// values. ToString on such a value may give any of its names, and two names of one value
        /// cannot both be case labels in a switch.
        /// </summary>
        MingGangCard = GANG_MING,
        GANG_AN = 2,            // 暗杠：手上四张
        AnGang = GANG_AN,
        AnGangCard = GANG_AN,
        GANG_BU = 3,            // 补杠：碰了之后摸到第四张
        BuGang = GANG_BU,
        BuGangCard = GANG_BU,
    }

    /// <summary>The shape of a winning hand.</summary>
    public enum EHuCardType
    {
        /// <summary>
        /// HU_NULL is 0, so an unfilled HuCardInfo reads as no winning shape.
        /// </summary>
        HU_NULL = 0,
        HU_PING = 1,                // 平胡
        HU_DUI_DUI = 2,             // 对对胡（碰碰胡）
        HU_QING_YI_SE = 3,          // 清一色
        HU_QI_DUI = 4,              // 七对
        HU_QING_DUI = 5,            // 清对：清一色对对胡
        HU_LONG_QI_DUI = 6,         // 龙七对：七对里有四张一样的
        HU_QING_QI_DUI = 7,         // 清七对
        HU_QING_LONG_QI_DUI = 8,    // 清龙七对
    }

    /// <summary>The extra fans of a win.</summary>
    public enum EHuFanType
    {
        EBT_NULL = 0,
        EBT_SELF_TOUCH = 1,         // 自摸
        EBT_GANG_UP_FLOWER = 2,     // 杠上花
        EBT_GANG_UP_PAO = 3,        // 杠上炮
        EBT_ROB_GANG = 4,           // 抢杠胡
        EBT_HAI_DI_LAO = 5,         // 海底捞月
        EBT_TIAN_HU = 6,            // 天胡
        EBT_DI_HU = 7,              // 地胡
        EBT_GEN = 8,                // 根（四张一样的）
    }

    public enum EExchangeCardsWay
    {
        /// <summary>
        /// CLOCKWISE is 0, so an exchange notification that leaves exchangeWay unset decodes as
        /// clockwise.
        /// </summary>
        CLOCKWISE = 0,
        ANTICLOCKWISE = 1,
        OPPOSITE = 2,
    }

    public enum EPlayerScoreChangeType
    {
        /// <summary>
        /// PSC_NULL is 0, so a score change item whose changeType was never set reads as this
        /// value.
        /// </summary>
        PSC_NULL = 0,
        PSC_HU = 1,
        PSC_GANG = 2,
        PSC_TUISHUI = 3,    // 退税：没听牌的人退还杠钱
        PSC_DAJIAO = 4,     // 查大叫：没听牌的人赔听牌的人
        PSC_HUAZHU = 5,     // 查花猪：手上还有缺门的牌
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public ERoomType eRoomType;
        [ProtoMember(2)] public uint matchid;
        [ProtoMember(3)] public double bottomGold;
        /// <summary>
        /// A new config starts with 4 seats, and that value stays when a peer omits the field.
        /// </summary>
        [ProtoMember(4)] public int roleCount = 4;
        [ProtoMember(5)] public uint robotDifficulty;
        [ProtoMember(6)] public ERaceType raceType;
        [ProtoMember(7)] public ulong raceUuid;
        /// <summary>
        /// These three flags have no ProtoMember and are never sent. Each read compares eRoomType
        /// with one of Ert_3_GoldMatch, Ert_2_Race or Ert_1_RoomCard.
        /// </summary>
        public bool bGoldMatch => eRoomType == ERoomType.Ert_3_GoldMatch;
        public bool bRace => eRoomType == ERoomType.Ert_2_Race;
        public bool bRoomCard => eRoomType == ERoomType.Ert_1_RoomCard;
    }

    [ProtoContract]
    public class stDismissInfo
    {
        [ProtoMember(1)] public bool bStart;
        [ProtoMember(2)] public DateTime expireTime;
        [ProtoMember(3)] public ulong firstRoleId;
        /// <summary>
        /// Voters are held in sets, so a role that votes the same way twice is counted once.
        /// </summary>
        [ProtoMember(4)] public HashSet<ulong> setAgreeRoles = new HashSet<ulong>();
        [ProtoMember(5)] public HashSet<ulong> setNotRoles = new HashSet<ulong>();
        [ProtoMember(6)] public int remainSecond;

        public void Clear()
        {
            bStart = false;
            // MinValue is earlier than any current time, so RemainSecond gives 0 after Clear until
            // a new expiry is stored.
            expireTime = DateTime.MinValue;
            firstRoleId = 0;
            setAgreeRoles.Clear();
            setNotRoles.Clear();
            remainSecond = 0;
        }

        /// <summary>
        /// Read from the local clock and truncated by the int cast: 59.9 seconds left gives 59. It
        /// gives 0 when bStart is false or expireTime has passed, and it ignores the stored
        /// remainSecond field.
        /// </summary>
        public int RemainSecond() => bStart && expireTime > DateTime.Now ? (int)(expireTime - DateTime.Now).TotalSeconds : 0;
    }

    [ProtoContract]
    public class GangCardItem
    {
        [ProtoMember(1)] public EGangCardType gangType;
        [ProtoMember(2)] public EMJCardType cardType;
    }

    /// <summary>What a seat may do now: hu, gang, peng, eat a card, or declare ready with one of its discards.</summary>
    [ProtoContract]
    public class stPengGangHuReadyInfo
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public uint cardid;
        [ProtoMember(3)] public bool bHuPai;
        [ProtoMember(4)] public bool bGang;
        [ProtoMember(5)] public bool bPeng;
        [ProtoMember(6)] public bool bEat;
        [ProtoMember(7)] public bool bReadyCard;
        [ProtoMember(8)] public List<GangCardItem> setGangCards = new List<GangCardItem>();
        [ProtoMember(9)] public List<ReadyInfo> lstReadyCards = new List<ReadyInfo>();
        [ProtoMember(10)] public List<uint> lstNotSeeCardids = new List<uint>();
        [ProtoMember(11)] public List<stEatCardListInfo> lstEatCards = new List<stEatCardListInfo>();
    }

    [ProtoContract]
    public class HuCardInfo
    {
        [ProtoMember(1)] public EHuCardType huCardType;
        [ProtoMember(2)] public List<EHuFanType> setHuFanTypes = new List<EHuFanType>();
        [ProtoMember(3)] public int genCount;
    }

    /// <summary>A seat's claim on a card (or on its own draw), with its priority.</summary>
    [ProtoContract]
    public class stRoleOperationItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bSelfTouch;
        [ProtoMember(3)] public EOperationPriority operationPriority;
        /// <summary>
        /// The helpers below search this object's lstReadyCards. GetReadyInfo returns the first
        /// entry with a matching cardid, or null. GetReadyCardTypes maps null to an empty list, so
        /// chaining the two never throws.
        /// </summary>
        [ProtoMember(4)] public stPengGangHuReadyInfo readyInfo = new stPengGangHuReadyInfo();
        [ProtoMember(5)] public HuCardInfo huCardInfo = new HuCardInfo();

        /// <summary>The ready choice that discards the card.</summary>
        public ReadyInfo GetReadyInfo(uint cardid) => readyInfo.lstReadyCards.Find(item => item.cardid == cardid);

        /// <summary>The kinds that win once the ready choice's card is out.</summary>
        public List<EMJCardType> GetReadyCardTypes(ReadyInfo info) =>
            info == null ? new List<EMJCardType>() : info.lstItems.Select(item => item.cardType).Distinct().ToList();
    }

    /// <summary>The last card handed out and the claims on it waiting their turn.</summary>
    [ProtoContract]
    public class stRoomLastOperationInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint cardid;
        [ProtoMember(3)] public int canHuRoleCount;
        /// <summary>
        /// Insertion order is kept, and it decides which of several equal-priority claims ranks
        /// first.
        /// </summary>
        [ProtoMember(4)] public List<stRoleOperationItem> lstReadyItems = new List<stRoleOperationItem>();

        public void Clear()
        {
            // Clears the queue as well, so any claims still waiting are discarded.
            roleid = 0;
            cardid = 0;
            canHuRoleCount = 0;
            lstReadyItems.Clear();
        }

        public void RecordLastHandCard(ulong roleid, uint cardid)
        {
            // Only the card and its owner are overwritten; queued claims and canHuRoleCount stay
            // as they were.
            this.roleid = roleid;
            this.cardid = cardid;
        }

        public bool HasReadyItem() => lstReadyItems.Count > 0;

        public void AddReadyItem(stRoleOperationItem item) => lstReadyItems.Add(item);

        /// <summary>
        /// Copies the queued item references into the caller's list and leaves this queue
        /// unchanged.
        /// </summary>
        public void CopyOutCardReadyItem(List<stRoleOperationItem> lstItems) => lstItems.AddRange(lstReadyItems);

        /// <summary>
        /// Takes the claims of the seat whose claim comes first (highest priority; on equal priority the seat
        /// next in turn) out of the queue, merged into one: a seat that can both peng and gang chooses once.
        /// </summary>
        public stRoleOperationItem GetFirstMergeOperationItem()
        {
            // Returns null on an empty queue instead of throwing, so callers test the result
            // before using it.
            if (lstReadyItems.Count == 0) return null;
            // A stable descending sort, so ties go to the earliest queued claim. Example: with [C
            // peng p2, D peng p2, C gang p2], C ranks first because it was added first, even
            // though D has the same priority.
            var first = lstReadyItems.OrderByDescending(item => item.operationPriority).First();
            var lstRoleItems = lstReadyItems.Where(item => item.roleid == first.roleid).ToList();
            // All of the chosen seat's claims are removed in one step. In the example, only D's
            // peng is left for the next call.
            lstReadyItems.RemoveAll(item => item.roleid == first.roleid);
            var merge = new stRoleOperationItem();
            merge.roleid = first.roleid;
            merge.bSelfTouch = first.bSelfTouch;
            merge.operationPriority = first.operationPriority;
            // Priority, bSelfTouch and huCardInfo are taken from the top-ranked claim alone, and
            // the HuCardInfo object is shared with it rather than copied.
            merge.huCardInfo = first.huCardInfo;
            merge.readyInfo.cardRoleId = first.readyInfo.cardRoleId;
            merge.readyInfo.cardid = first.readyInfo.cardid;
            // Flags are ORed and lists concatenated over the seat's claims, the first one
            // included. For C above, the merge has bPeng and bGang true and the gang claim's
            // setGangCards. Repeated entries are not removed.
            foreach (var item in lstRoleItems)
            {
                merge.readyInfo.bHuPai |= item.readyInfo.bHuPai;
                merge.readyInfo.bGang |= item.readyInfo.bGang;
                merge.readyInfo.bPeng |= item.readyInfo.bPeng;
                merge.readyInfo.bEat |= item.readyInfo.bEat;
                merge.readyInfo.bReadyCard |= item.readyInfo.bReadyCard;
                merge.readyInfo.setGangCards.AddRange(item.readyInfo.setGangCards);
                merge.readyInfo.lstEatCards.AddRange(item.readyInfo.lstEatCards);
                merge.readyInfo.lstReadyCards.AddRange(item.readyInfo.lstReadyCards);
            }
            return merge;
        }
    }

    [ProtoContract]
    public class RoundSettleItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ulong otherRoleId;
        [ProtoMember(3)] public uint cardid;
        [ProtoMember(4)] public EGangCardType gangType;
        [ProtoMember(5)] public bool bSelfTouch;
        [ProtoMember(6)] public HuCardInfo huCardInfo;
    }

    /// <summary>One change of a seat's score: by a hu, a gang or a final punishment, with whom it came from.</summary>
    [ProtoContract]
    public class stPlayerScoreChangeItem
    {
        [ProtoMember(1)] public EPlayerScoreChangeType changeType;
        [ProtoMember(2)] public EGangCardType gangType;
        [ProtoMember(3)] public EHuCardType huType;
        [ProtoMember(4)] public List<EHuFanType> fanTypeList = new List<EHuFanType>();
        /// <summary>
        /// A list of role ids, so a single score change can name more than one other role.
        /// </summary>
        [ProtoMember(5)] public List<ulong> fromId = new List<ulong>();
        [ProtoMember(6)] public int scale;
        [ProtoMember(7)] public double changeScore;
        [ProtoMember(8)] public double resultScore;
        [ProtoMember(9)] public int genCount;
        [ProtoMember(10)] public bool callDivert;       // 呼叫转移：杠上炮时杠钱转给胡牌的人
    }

    [ProtoContract]
    public class RoundSettleRole
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public double score;
        [ProtoMember(4)] public List<uint> handCards = new List<uint>();
        [ProtoMember(5)] public List<MingCardItem> showCards = new List<MingCardItem>();
        /// <summary>
        /// A list, so more than one winning card can be recorded for the seat.
        /// </summary>
        [ProtoMember(6)] public List<uint> huCardid = new List<uint>();
        [ProtoMember(7)] public List<stPlayerScoreChangeItem> playerChangeScoreList = new List<stPlayerScoreChangeItem>();
    }

    [ProtoContract]
    public class stRoundSettleInfo
    {
        [ProtoMember(1)] public ulong bankerRoleId;
        [ProtoMember(2)] public List<RoundSettleItem> lstSettleItems = new List<RoundSettleItem>();
        [ProtoMember(3)] public List<RoundSettleRole> lstSettleRoles = new List<RoundSettleRole>();
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public stRoundSettleInfo roundSettleInfo = new stRoundSettleInfo();
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public EMajongDirection direction;
        [ProtoMember(3)] public List<uint> handCards = new List<uint>();
        [ProtoMember(4)] public List<MingCardItem> showCards = new List<MingCardItem>();
        [ProtoMember(5)] public List<uint> poolCards = new List<uint>();
        [ProtoMember(6)] public ERoomRoleState roleState;
        [ProtoMember(7)] public int remainSecond;
        [ProtoMember(8)] public uint lastNewCardId;
        [ProtoMember(9)] public stPengGangHuReadyInfo pengGangHuReadyInfo = new stPengGangHuReadyInfo();
        [ProtoMember(10)] public bool bBaoTing;
        [ProtoMember(11)] public bool bRobot;
        [ProtoMember(12)] public bool bShowBotton;
        [ProtoMember(13)] public EMahjongCard queCardType;
        [ProtoMember(14)] public bool isGameOver;
        [ProtoMember(15)] public List<uint> huCardList = new List<uint>();
        [ProtoMember(16)] public List<uint> recommendExchangeCardList = new List<uint>();
        [ProtoMember(17)] public EMahjongCard recommendQueType;
        [ProtoMember(18)] public bool isCollocation;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public int remainCardCount;
        [ProtoMember(3)] public ulong bankerRoleId;
        [ProtoMember(4)] public RoomConfig config = new RoomConfig();
        [ProtoMember(5)] public stDismissInfo dismissInfo = new stDismissInfo();
        [ProtoMember(6)] public uint diceOne;
        [ProtoMember(7)] public uint diceTwo;
        [ProtoMember(8)] public stPengGangHuReadyInfo pengGangHuEatInfo = new stPengGangHuReadyInfo();
        [ProtoMember(9)] public List<uint> lstPoolCards = new List<uint>();
        [ProtoMember(10)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
    }

    /// <summary>The room as the rules see it when checking a seat.</summary>
    public class stCheckRoomItem
    {
        public RoomConfig config = new RoomConfig();
        public bool bHasRoleMingCard;
        public int poolCardCount;
        public List<uint> lstPoolCards = new List<uint>();
        public int bankerOutCradCount;
    }

    /// <summary>A seat as the rules see it: its hand, melds, void suit and how the card in question came.</summary>
    public class stCheckRoleItem
    {
        /// <summary>
        /// A set of card ids, so a repeated id is held once and the original order is not kept.
        /// </summary>
        public HashSet<uint> handCards = new HashSet<uint>();
        public List<MingCardItem> showCards = new List<MingCardItem>();
        public bool bHasHu;
        public List<EMJCardType> lstReadyTypes = new List<EMJCardType>();
        public bool bBanker;
        public int touchCardCount;
        public int outCardCount;
        public EMajongDirection direction;
        public bool bSelfTouch;
        public bool bRobGangHu;
        public bool bGangLaterTouchCard;
        public bool bTianReady;
        public bool bGangShangPao;
        public bool bHaiDiLao;
        public EMahjongCard queCardType;
        public HashSet<uint> otherHandCards = new HashSet<uint>();
        public uint huCardid;
    }

    // ---- notifications ----

    [ProtoContract] public class MJXueLiuGoldMatchSuccessNtf : ProtoBody
    {
        /// <summary>
        /// roomInfo has no initializer and stays null when the message carries no room.
        /// </summary>
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract] public class MJXueLiuRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract] public class MJXueLiuRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo = new stSettleInfo();
    }

    [ProtoContract] public class MJXueLiuPlayerScoreChangeNtf : ProtoBody
    {
        /// <summary>
        /// A dictionary, so one notification holds at most one change item per key.
        /// </summary>
        [ProtoMember(1)] public Dictionary<ulong, stPlayerScoreChangeItem> playerSocreChangeDic = new Dictionary<ulong, stPlayerScoreChangeItem>();
    }

    [ProtoContract] public class MJXueLiuGetReadyInfoNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bShowBotton;
    }

    [ProtoContract] public class MJXueLiuHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public uint cardid;
        [ProtoMember(3)] public bool bReadyOut;
    }

    [ProtoContract] public class MJXueLiuOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract] public class MJXueLiuLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract] public class MJXueLiuEatCardNtf : ProtoBody
    {
        [ProtoMember(1)] public uint cardId;
        [ProtoMember(2)] public ulong cardRoleId;
        [ProtoMember(3)] public ulong eatRoleId;
        [ProtoMember(4)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJXueLiuPengCardNtf : ProtoBody
    {
        [ProtoMember(1)] public uint cardid;
        [ProtoMember(2)] public ulong cardRoleId;
        [ProtoMember(3)] public ulong pengRoleId;
        [ProtoMember(4)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJXueLiuHuCardNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bSelfTouch;
        /// <summary>
        /// A list of role ids, so several winners can be reported for the one card in huCardId.
        /// </summary>
        [ProtoMember(2)] public List<ulong> huRoleId = new List<ulong>();
        [ProtoMember(3)] public uint huCardId;
        [ProtoMember(4)] public bool IsMultiHu;
        [ProtoMember(5)] public ulong cardRoleId;
    }

    [ProtoContract] public class MJXueLiuGangCardRsp : ProtoBody
    {
        public enum ErrorID
        {
            /// <summary>
            /// Succ is 0, so a response decoded without an error code reads as success.
            /// </summary>
            Succ = 0,
            Failed = 1,
        }
        [ProtoMember(1)] public ErrorID errorCode;
        [ProtoMember(2)] public EGangCardType gangType;
        [ProtoMember(3)] public ulong cardRoleId;
        [ProtoMember(4)] public uint cardid;
        [ProtoMember(5)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJXueLiuGangCardNtf : ProtoBody
    {
        [ProtoMember(1)] public EGangCardType gangType;
        [ProtoMember(2)] public ulong loseRoleId;
        [ProtoMember(3)] public ulong winRoleId;
        [ProtoMember(4)] public uint cardid;
        [ProtoMember(5)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJXueLiuReadyCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong readyRoleId;
    }

    [ProtoContract] public class MJXueLiuDismissGameNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public int remainSecond;
    }

    [ProtoContract] public class MJXueLiuDismissAgreeNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bAgree;
        [ProtoMember(3)] public string nickName = "";
        [ProtoMember(4)] public string weixinHeadImgUrl = "";
    }

    [ProtoContract] public class MJXueLiuSpecialEffectsNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public ulong objplayerID;
    }

    [ProtoContract] public class MJXueLiuRobotNotifyReadyInfoNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public List<EMJCardType> lstHuInfo = new List<EMJCardType>();
    }

    [ProtoContract] public class MJXueLiuRoleBankruptNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleId;
    }

    [ProtoContract] public class MJXueLiuExchangeCardsCompletedNtf : ProtoBody
    {
        /// <summary>
        /// Three maps, each keyed by a ulong id. A key missing from a map has no list at all rather
        /// than an empty one, so lookups should use TryGetValue.
        /// </summary>
        [ProtoMember(1)] public Dictionary<ulong, List<uint>> getExchangeCards = new Dictionary<ulong, List<uint>>();
        [ProtoMember(2)] public Dictionary<ulong, List<uint>> outExchangeCards = new Dictionary<ulong, List<uint>>();
        [ProtoMember(3)] public Dictionary<ulong, List<uint>> newHandCard = new Dictionary<ulong, List<uint>>();
        [ProtoMember(4)] public EExchangeCardsWay exchangeWay;
    }

    [ProtoContract] public class MJXueLiuDingQueCompletedNtf : ProtoBody
    {
        /// <summary>
        /// A dictionary, so each key holds one chosen card type.
        /// </summary>
        [ProtoMember(1)] public Dictionary<ulong, EMahjongCard> playerQueTypeDic = new Dictionary<ulong, EMahjongCard>();
    }

    /// <summary>
    /// Has no members; the message id alone marks the event.
    /// </summary>
    [ProtoContract] public class MJXueLiuTimerPengGangHuNtf : ProtoBody
    {
    }

    [ProtoContract] public class MJXueLiuTimerOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public uint cardid;
    }

    [ProtoContract] public class MJXueLiuPengHuCardNtf : ProtoBody
    {
        /// <summary>
        /// No initializer, so readyInfo is null when the server sends none.
        /// </summary>
        [ProtoMember(1)] public stPengGangHuReadyInfo readyInfo;
        [ProtoMember(2)] public ulong roleId;
        [ProtoMember(3)] public int remainSecond;
    }

    [ProtoContract] public class MJXueLiuGetNewCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public uint cardid;
    }

    [ProtoContract] public class MJXueLiuNeedHandCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public int playRemainSecond;
        /// <summary>
        /// The initializer gives a new notification an empty list rather than null, even when no
        /// ready choices are sent.
        /// </summary>
        [ProtoMember(3)] public List<ReadyInfo> lstReadyInfo = new List<ReadyInfo>();
    }

    [ProtoContract] public class MJXueLiuNeedExchangeCardsNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainTime;
        /// <summary>
        /// Initialized, so it is an empty list rather than null when no recommended cards are sent.
        /// </summary>
        [ProtoMember(2)] public List<uint> recommendCardList = new List<uint>();
    }

    [ProtoContract] public class MJXueLiuNeedDingQueNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainTime;
        /// <summary>
        /// queType is a single EMahjongCard value, and it reads as the enum's zero value when the
        /// message omits it.
        /// </summary>
        [ProtoMember(2)] public EMahjongCard queType;
    }
}
