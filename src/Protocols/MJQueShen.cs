/*
 * Wire and rule-check types for the QueShen mahjong game. Room snapshots nest a RoomConfig, a
 * dismiss vote, the pending peng/gang/hu/eat offer and a map of per-seat stRoomRoleInfo, and the
 * notification bodies carry either these snapshots or single events. stRoomLastOperationInfo keeps
 * state across calls: RecordLastHandCard notes a card and its owner, AddReadyItem queues each
 * claim, and each call to GetFirstMergeOperationItem removes one seat's claims and returns them
 * merged, highest priority first. HasReadyItem tells whether any claims remain, and Clear empties
 * everything. stCheckRoomItem and stCheckRoleItem carry no ProtoContract; they are in-process
 * inputs for rule checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Protocols.Majiang;

namespace Protocols.MJQueShen
{
    public enum EGangCardType
    {
        GangCard_Null = 0,
        GangCard_MingGang = 1,      // 明杠：杠别人打出的牌
        /// <summary>
        /// MingGang, menqing, BuGang, buzhang and AnGang are extra names that share the GangCard_
        /// values. They compare equal to those values and cannot appear beside them as case labels
        /// in one switch.
        /// </summary>
        MingGang = GangCard_MingGang,
        GangCard_AnGang = 2,        // 暗杠（门清杠）：手上四张
        AnGang = GangCard_AnGang,
        menqing = GangCard_AnGang,
        GangCard_BuGang = 3,        // 补杠（补张）：碰了之后摸到第四张
        BuGang = GangCard_BuGang,
        buzhang = GangCard_BuGang,
    }

    /// <summary>The shape of a winning hand; its fans are MJQueShenHelp.GetFanNum.</summary>
    public enum EHuCardType
    {
        /// <summary>
        /// HU_NULL is 0, so a HuCardInfo whose type was never set reads as no winning shape.
        /// </summary>
        HU_NULL = 0,
        HU_PING = 1,                // 平和
        HU_PENG_PENG = 2,           // 碰碰和
        HU_QI_DUI = 3,              // 七对
        HU_QING_YI_SE = 4,          // 清一色
        HU_QING_PENG_PENG = 5,      // 清一色碰碰和
        HU_QING_QI_DUI = 6,         // 清七对
        HU_LIAN_QI_DUI = 7,         // 连七对：一种花色七个相连的对子
    }

    /// <summary>The extra fans of a win.</summary>
    public enum EHuFanType
    {
        EHF_NULL = 0,
        EHF_SELF_TOUCH = 1,         // 自摸
        EHF_MEN_QING = 2,           // 门前清：没有吃碰明杠，胡别人的牌
        EHF_BAO_TING = 3,           // 报听
        EHF_TIAN_TING = 4,          // 天听
        EHF_GANG_SHANG_HUA = 5,     // 杠上开花
        EHF_QIANG_GANG = 6,         // 抢杠和
        EHF_HAI_DI = 7,             // 海底捞月：摸最后一张牌胡
        EHF_TIAN_HU = 8,            // 天胡
        EHF_DI_HU = 9,              // 地胡
        EHF_SI_GUI_YI = 10,         // 四归一：四张一样的不杠，都在手里
    }

    /// <summary>The ids the QueShen robot compares its messages with: each is the ProtoMsgId of the body it reads.</summary>
    public enum EMJQueShenMsgId
    {
        /// <summary>
        /// Each member's value is the ProtoMsgId constant itself. A received id cast to this enum
        /// compares directly with these members; an id with no member here still casts, but matches
        /// none of them.
        /// </summary>
        MJQueShenMatchSuccessNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Gold_Match_Success,
        MJQueShenRoundStartNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Round_Start,
        MJQueShenGetNewCardNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Get_New_Card,
        MJQueShenNeedHandCardNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Need_Hand_Card,
        MJQueShenPengHuCardNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Peng_Hu_Card,
        MJRobotNotifyReadyInfoNtf = GameLib.ProtoMsgId.ID_S2C_MJ_Robot_Notify_Ready_Info,
        MJQueShenHandOutCardNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Hand_Out_Card,
        MJQueShenTimerOutCardNtf = GameLib.ProtoMsgId.ID_S2C_MJQueShen_Timer_Out_Card,
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public ERoomType eRoomType;
        [ProtoMember(2)] public uint matchid;
        [ProtoMember(3)] public double bottomGold;
        /// <summary>
        /// A new config starts with 2 seats, and that value stays when a peer leaves the field off
        /// the wire.
        /// </summary>
        [ProtoMember(4)] public int roleCount = 2;
        [ProtoMember(5)] public uint robotDifficulty;
        [ProtoMember(6)] public ERaceType raceType;
        [ProtoMember(7)] public ulong raceUuid;
        /// <summary>
        /// bGoldMatch, bRace and bRoomCard carry no ProtoMember: each read compares eRoomType with
        /// one room type, and none of them is sent.
        /// </summary>
        public bool bGoldMatch => eRoomType == ERoomType.Speed;
        public bool bRace => eRoomType == ERoomType.Race;
        public bool bRoomCard => eRoomType == ERoomType.RoomCard;
    }

    [ProtoContract]
    public class stDismissInfo
    {
        [ProtoMember(1)] public bool bStart;
        [ProtoMember(2)] public DateTime expireTime;
        [ProtoMember(3)] public ulong firstRoleId;
        /// <summary>
        /// The agree and refuse voters are kept in sets, so a repeated vote by the same role adds
        /// nothing.
        /// </summary>
        [ProtoMember(4)] public HashSet<ulong> setAgreeRoles = new HashSet<ulong>();
        [ProtoMember(5)] public HashSet<ulong> setNotRoles = new HashSet<ulong>();
        [ProtoMember(6)] public int remainSecond;

        public void Clear()
        {
            bStart = false;
            // MinValue is never later than the current time, so RemainSecond returns 0 after Clear
            // until a new expiry is set.
            expireTime = DateTime.MinValue;
            firstRoleId = 0;
            setAgreeRoles.Clear();
            setNotRoles.Clear();
            remainSecond = 0;
        }

        /// <summary>
        /// Computed from the local clock and cast to int, which truncates: an expiry 4.7 seconds
        /// ahead gives 4. It gives 0 when no vote has started or the time has passed, and it
        /// neither reads nor updates the stored remainSecond field.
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
    }

    /// <summary>A seat's claim on a card (or on its own draw), with its priority.</summary>
    [ProtoContract]
    public class stRoleOperationItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bSelfTouch;
        [ProtoMember(3)] public EOperationPriority operationPriority;
        /// <summary>
        /// GetReadyInfo below returns the first entry of lstReadyCards whose cardid matches, or
        /// null if none does. GetReadyCardTypes turns null into an empty list, so passing one's
        /// result to the other cannot throw on a card that has no ready choice.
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
        /// Claims stay in the order AddReadyItem added them, and that order breaks priority ties in
        /// GetFirstMergeOperationItem.
        /// </summary>
        [ProtoMember(4)] public List<stRoleOperationItem> lstReadyItems = new List<stRoleOperationItem>();

        public void Clear()
        {
            // Clearing also drops any queued claims that were never taken.
            roleid = 0;
            cardid = 0;
            canHuRoleCount = 0;
            lstReadyItems.Clear();
        }

        /// <summary>
        /// Only the card and its owner change; the queued claims and canHuRoleCount keep their
        /// values.
        /// </summary>
        public void RecordLastHandCard(ulong roleid, uint cardid)
        {
            this.roleid = roleid;
            this.cardid = cardid;
        }

        public bool HasReadyItem() => lstReadyItems.Count > 0;

        public void AddReadyItem(stRoleOperationItem item) => lstReadyItems.Add(item);

        /// <summary>
        /// Appends the queued items to the caller's list without removing them here, so afterwards
        /// both lists refer to the same objects.
        /// </summary>
        public void CopyOutCardReadyItem(List<stRoleOperationItem> lstItems) => lstItems.AddRange(lstReadyItems);

        /// <summary>
        /// Takes the claims of the seat whose claim comes first (highest priority; on equal priority the seat
        /// next in turn) out of the queue, merged into one: a seat that can both peng and gang chooses once.
        /// </summary>
        public stRoleOperationItem GetFirstMergeOperationItem()
        {
            // An empty queue gives null, so a caller must check before reading the merge.
            if (lstReadyItems.Count == 0) return null;
            // OrderByDescending is a stable sort, so among equal priorities the claim added
            // earliest ranks first. Example: with queue [A peng p2, B hu p3, A gang p2], this call
            // picks B's hu, and the next call picks A's peng.
            var first = lstReadyItems.OrderByDescending(item => item.operationPriority).First();
            var lstRoleItems = lstReadyItems.Where(item => item.roleid == first.roleid).ToList();
            // Every claim of the chosen seat leaves the queue, not just the first, so the next
            // call moves on to a different seat.
            lstReadyItems.RemoveAll(item => item.roleid == first.roleid);
            var merge = new stRoleOperationItem();
            merge.roleid = first.roleid;
            merge.bSelfTouch = first.bSelfTouch;
            merge.operationPriority = first.operationPriority;
            // bSelfTouch, operationPriority and huCardInfo come from the top-ranked claim alone.
            // huCardInfo is the same object as that claim's, not a copy.
            merge.huCardInfo = first.huCardInfo;
            merge.readyInfo.cardRoleId = first.readyInfo.cardRoleId;
            merge.readyInfo.cardid = first.readyInfo.cardid;
            // Flags are ORed and lists concatenated over all of the seat's claims, the first
            // included. In the example above, A's merge has bPeng and bGang set and the gang
            // claim's setGangCards. Duplicate list entries are kept.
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

    [ProtoContract]
    public class RoundSettleRole
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public double score;
        [ProtoMember(4)] public List<uint> handCards = new List<uint>();
        [ProtoMember(5)] public List<MingCardItem> showCards = new List<MingCardItem>();
        [ProtoMember(6)] public uint huCardid;
        [ProtoMember(7)] public int totalFan;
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

    /// <summary>A seat as the rules see it: its hand, melds, whether it declared ready and how the card in question came.</summary>
    public class stCheckRoleItem
    {
        /// <summary>
        /// A set of card ids, so each id is held at most once and dealing order is lost.
        /// </summary>
        public HashSet<uint> handCards = new HashSet<uint>();
        public List<MingCardItem> showCards = new List<MingCardItem>();
        public bool AlreadyBaoTing;
        public List<EMJCardType> lstReadyTypes = new List<EMJCardType>();
        public bool bBanker;
        public int touchCardCount;
        public int outCardCount;
        public EMajongDirection direction;
        public bool bSelfTouch;
        public bool bRobGangHu;
        public bool bGangLaterTouchCard;
        public bool bTianReady;
        public HashSet<uint> otherHandCards = new HashSet<uint>();
        public uint huCardid;
        /// <summary>
        /// Starts at 1, not 0, in each new instance.
        /// </summary>
        public int passHuCount = 1;
    }

    // ---- notifications ----

    [ProtoContract] public class MJQueShenGoldMatchSuccessNtf : ProtoBody
    {
        /// <summary>
        /// roomInfo has no initializer and is null when the message carries no room.
        /// </summary>
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract] public class MJQueShenRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract] public class MJQueShenRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo = new stSettleInfo();
    }

    [ProtoContract] public class MJQueShenGetReadyInfoNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bShowBotton;
    }

    [ProtoContract] public class MJQueShenHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public uint cardid;
        [ProtoMember(3)] public bool bReadyOut;
    }

    [ProtoContract] public class MJQueShenOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract] public class MJQueShenLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract] public class MJQueShenEatCardNtf : ProtoBody
    {
        [ProtoMember(1)] public uint cardId;
        [ProtoMember(2)] public ulong cardRoleId;
        [ProtoMember(3)] public ulong eatRoleId;
        [ProtoMember(4)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJQueShenPengCardNtf : ProtoBody
    {
        [ProtoMember(1)] public uint cardid;
        [ProtoMember(2)] public ulong cardRoleId;
        [ProtoMember(3)] public ulong pengRoleId;
        [ProtoMember(4)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJQueShenHuCardNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bSelfTouch;
        [ProtoMember(2)] public ulong huRoleId;
        [ProtoMember(3)] public uint huCardId;
        [ProtoMember(4)] public bool IsMultiHu;
        [ProtoMember(5)] public ulong cardRoleId;
    }

    [ProtoContract] public class MJQueShenGangCardRsp : ProtoBody
    {
        /// <summary>
        /// Success is 0, so a response decoded without an error code reads as success.
        /// </summary>
        public enum ErrorID
        {
            Success = 0,
            Failed = 1,
        }
        [ProtoMember(1)] public ErrorID errorCode;
        [ProtoMember(2)] public EGangCardType gangType;
        [ProtoMember(3)] public ulong cardRoleId;
        [ProtoMember(4)] public uint cardid;
        [ProtoMember(5)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJQueShenGangCardNtf : ProtoBody
    {
        [ProtoMember(1)] public EGangCardType gangType;
        [ProtoMember(2)] public ulong loseRoleId;
        [ProtoMember(3)] public ulong winRoleId;
        [ProtoMember(4)] public uint cardid;
        [ProtoMember(5)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract] public class MJQueShenReadyCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong readyRoleId;
    }

    [ProtoContract] public class MJQueShenDismissGameNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public int remainSecond;
    }

    [ProtoContract] public class MJQueShenDismissAgreeNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bAgree;
        [ProtoMember(3)] public string nickName = "";
        [ProtoMember(4)] public string weixinHeadImgUrl = "";
    }

    [ProtoContract] public class MJQueShenSpecialEffectsNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public ulong objplayerID;
    }

    [ProtoContract] public class MJRobotNotifyReadyInfoNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public List<EMJCardType> lstHuInfo = new List<EMJCardType>();
    }

    /// <summary>
    /// Has no members, so the message id alone carries the event and the body decodes to an empty
    /// object.
    /// </summary>
    [ProtoContract] public class MJQueShenTimerPengGangHuNtf : ProtoBody
    {
    }

    [ProtoContract] public class MJQueShenTimerOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public uint cardid;
    }

    [ProtoContract] public class MJQueShenPengHuCardNtf : ProtoBody
    {
        /// <summary>
        /// No initializer, so readyInfo is null when the message has none.
        /// </summary>
        [ProtoMember(1)] public stPengGangHuReadyInfo readyInfo;
        [ProtoMember(2)] public ulong roleId;
        [ProtoMember(3)] public int remainSecond;
    }

    [ProtoContract] public class MJQueShenGetNewCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public uint cardid;
    }

    [ProtoContract] public class MJQueShenNeedHandCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong cardRoleId;
        [ProtoMember(2)] public int playRemainSecond;
    }

}
