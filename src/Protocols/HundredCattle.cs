using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.HundredCattle
{
    /// <summary>A betting area (天地玄黄) against the banker; BankerIsBig asks the deal for a banker stronger than all of them.</summary>
    public enum EDiceResultType
    {
        None = 0,
        DiceSelectTian = 1,
        DiceSelectDi = 2,
        DiceSelectXuan = 3,
        DiceSelectHuang = 4,
        BankerIsBig = 5,

        E_DICE_RESULT_INVALID = None,
        E_DICE_RESULT_TIAN = DiceSelectTian,
        E_DICE_RESULT_DI = DiceSelectDi,
        E_DICE_RESULT_XUAN = DiceSelectXuan,
        E_DICE_RESULT_HUANG = DiceSelectHuang,
    }

    /// <summary>The room's round: betting (SelectState), then the cards are shown and paid (SettleState).</summary>
    public enum ERoomPlayState
    {
        ROOM_STATE_INVALID = 0,
        SelectState = 1,
        SettleState = 2,
    }

    /// <summary>The eight seats of the room; Null is standing.</summary>
    public enum ESeatPosition
    {
        Null = 0,
        Seat1 = 1,
        Seat2 = 2,
        Seat3 = 3,
        Seat4 = 4,
        Seat5 = 5,
        Seat6 = 6,
        Seat7 = 7,
        Seat8 = 8,

        E_SEAT_POSITION_INVALID = Null,
    }

    /// <summary>
    /// The niuniu forms of five cards, weakest first: a higher value beats a lower one (HundredCattleHelp.GetFormType).
    /// Card points: A is 1, 2 to 9 their number, 10 J Q K are 10. A hand "has niu" when three of its cards add up to a
    /// multiple of ten; the other two cards' points (mod 10) are its niu, 10 being niuniu.
    /// </summary>
    public enum ECardFormType
    {
        None = 0,
        /// <summary>无牛: no three cards add up to a multiple of ten.</summary>
        CommonCard = 1,
        /// <summary>无牛 whose five cards still add up to a multiple of ten (十点).</summary>
        TenPoint = 2,
        /// <summary>无牛 whose five cards are all red or all black (同色).</summary>
        SameColour = 3,
        /// <summary>牛一 to 牛九.</summary>
        Cattle1 = 4,
        Cattle2 = 5,
        Cattle3 = 6,
        Cattle4 = 7,
        Cattle5 = 8,
        Cattle6 = 9,
        Cattle7 = 10,
        Cattle8 = 11,
        Cattle9 = 12,
        /// <summary>牛牛: the other two cards make a multiple of ten too.</summary>
        BULLBULL = 13,
        /// <summary>银牛 (四花): four face cards (J Q K) and a 10.</summary>
        SilverBull = 14,
        /// <summary>金牛 (五花): five face cards.</summary>
        GoldBull = 15,
        /// <summary>顺子: five ranks in a row (A low).</summary>
        SequenceCard = 16,
        /// <summary>金花: five cards of one suit.</summary>
        GoldFlower = 17,
        /// <summary>葫芦: three of a rank and a pair.</summary>
        Gourd = 18,
        /// <summary>同花顺: a row in one suit.</summary>
        SequenceFlower = 19,
        /// <summary>五小: five cards below 5.</summary>
        FiveSmall = 20,
        /// <summary>五小牛: five cards below 5 adding up to 10 or less.</summary>
        FiveLittle = 21,
        /// <summary>炸弹: four of a rank.</summary>
        Bomb = 22,
    }

    /// <summary>The banker's hand against an area's: Win, the banker wins.</summary>
    public enum ECompareResult
    {
        Win = 1,
        Lose = 2,
    }

    /// <summary>Gold bet on each area.</summary>
    [ProtoContract]
    public class stGoldPool
    {
        [ProtoMember(1)] public double tianPoolGold;
        [ProtoMember(2)] public double diPoolGold;
        [ProtoMember(3)] public double xuanPoolGold;
        [ProtoMember(4)] public double huangPoolGold;

        public void Clear()
        {
            tianPoolGold = 0;
            diPoolGold = 0;
            xuanPoolGold = 0;
            huangPoolGold = 0;
        }

        public double poolGoldSum() => tianPoolGold + diPoolGold + xuanPoolGold + huangPoolGold;
    }

    /// <summary>Five cards (1 to 52) and their form.</summary>
    [ProtoContract]
    public class stCardInfo
    {
        [ProtoMember(1)] public List<uint> handcards = new List<uint>();
        [ProtoMember(2)] public ECardFormType formType;
    }

    /// <summary>The round's deal: the banker's (庄) and the four areas' cards, and each area's result in multiples of
    /// its bets (above 0 the area wins, below 0 it loses).</summary>
    [ProtoContract]
    public class stDiceInfo
    {
        [ProtoMember(1)] public stCardInfo zhuangCardInfo = new stCardInfo();
        [ProtoMember(2)] public stCardInfo tianCardInfo = new stCardInfo();
        [ProtoMember(3)] public stCardInfo diCardInfo = new stCardInfo();
        [ProtoMember(4)] public stCardInfo xuanCardInfo = new stCardInfo();
        [ProtoMember(5)] public stCardInfo huangCardInfo = new stCardInfo();
        [ProtoMember(6)] public Dictionary<EDiceResultType, int> poolsWinOrLose = new Dictionary<EDiceResultType, int>();

        public void addPoolsWinOrLose(EDiceResultType type, int value)
        {
            poolsWinOrLose.TryGetValue(type, out int old);
            poolsWinOrLose[type] = old + value;
        }

        public void Clear()
        {
            zhuangCardInfo = new stCardInfo();
            tianCardInfo = new stCardInfo();
            diCardInfo = new stCardInfo();
            xuanCardInfo = new stCardInfo();
            huangCardInfo = new stCardInfo();
            poolsWinOrLose.Clear();
        }
    }

    /// <summary>Which areas won in one of the last rounds.</summary>
    [ProtoContract]
    public class LastDiceDetailInfo
    {
        [ProtoMember(1)] public bool tian;
        [ProtoMember(2)] public bool di;
        [ProtoMember(3)] public bool xuan;
        [ProtoMember(4)] public bool huang;
    }

    [ProtoContract]
    public class HistoryInfo
    {
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public int maxPlayerCount;
        [ProtoMember(2)] public double bankMinGold;
        [ProtoMember(3)] public double sitDownMinGold;
    }

    /// <summary>A player of the room as the clients see it.</summary>
    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ESeatPosition direction;
        [ProtoMember(3)] public stGoldPool bottomGold = new stGoldPool();
        [ProtoMember(4)] public bool bRobBanker;
        [ProtoMember(5)] public double ropGold;
        [ProtoMember(6)] public string nickName = "";
        [ProtoMember(7)] public string weixinHeadImgUrl = "";
        [ProtoMember(8)] public double gold;
        [ProtoMember(9)] public ERoleSex sex;
        [ProtoMember(10)] public double changeGold;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public RoomConfig roomConfig = new RoomConfig();
        [ProtoMember(3)] public ERoomType roomType;
        [ProtoMember(4)] public ERoomPlayState roomPlayState;
        [ProtoMember(5)] public List<LastDiceDetailInfo> lastDiceDeatilInfoLst = new List<LastDiceDetailInfo>();
        [ProtoMember(6)] public stGoldPool goldPool = new stGoldPool();
        [ProtoMember(7)] public int remainSecond;
        [ProtoMember(8)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
        [ProtoMember(9)] public stRoomRoleInfo selfInfo;
        [ProtoMember(10)] public stRoomRoleInfo bankerRole;
    }

    [ProtoContract]
    public class HundredCattleRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainSecond;
    }

    [ProtoContract]
    public class HundredCattleConfirmBankerNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public List<stRoomRoleInfo> robRoles = new List<stRoomRoleInfo>();
        [ProtoMember(3)] public double ropGold;
    }

    [ProtoContract]
    public class HundredCattleRobBankerNtf : ProtoBody
    {
        [ProtoMember(1)] public List<stRoomRoleInfo> lstRobBankerRoles = new List<stRoomRoleInfo>();
        [ProtoMember(2)] public int roleCount;
    }

    [ProtoContract]
    public class HundredCattleConfirmChipNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public stGoldPool bottomGold;
        [ProtoMember(3)] public stGoldPool goldPool;
        [ProtoMember(4)] public stGoldPool thisBottomGold;
        [ProtoMember(5)] public double selfGold;
    }

    [ProtoContract]
    public class HundredCattleSpecialEffectsNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public ulong objplayerID;
    }

    [ProtoContract]
    public class HundredCattleRefreshSeatNtf : ProtoBody
    {
        [ProtoMember(1)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
    }

    /// <summary>A player is put off its seat: by another player, because it became the banker, or for too little gold.</summary>
    [ProtoContract]
    public class HundredCattleKickSeatNtf : ProtoBody
    {
        public enum outSet
        {
            ByRole = 1,
            zhuangRemove = 2,
            NoGold = 3,
        }

        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public outSet outset;
    }

    [ProtoContract]
    public class HundredCattleRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong selfRoleid;
        [ProtoMember(2)] public double selfWinGold;
        [ProtoMember(3)] public stDiceInfo diceInfo;
        [ProtoMember(4)] public stRoomRoleInfo maxWinRoleItem;
        [ProtoMember(5)] public double maxWinGold;
        [ProtoMember(6)] public List<LastDiceDetailInfo> lastDiceDetailInfoLst = new List<LastDiceDetailInfo>();
        [ProtoMember(7)] public double bankerWinGold;
        [ProtoMember(8)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
        [ProtoMember(9)] public HistoryInfo historyInfo;
    }
}
