/*
 * Defines the protobuf-net contracts for a dice room: enums for the dice result, the round state
 * and the eight seats, data types for pools, dice, history and players, a RoomInfo snapshot of the
 * whole room, and the notifications that report each step of a round. HistoryInfo is the one type
 * with behaviour: AddRound increments one counter per result and Clear zeroes them. The
 * notification classes derive from ProtoBody and carry only fields. Each field's ProtoMember
 * number, not its name, identifies it when encoded, so the numbers must stay unchanged for both
 * ends of the connection to agree.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.DiceKing
{
    /// <summary>What three dice show: small (4 to 10), big (11 to 17), or a triple (豹子), which the banker takes all on.</summary>
    public enum EDiceResultType
    {
        /// <summary>
        /// The values start at 1, so an enum field that was never set holds 0, which names no
        /// result, and AddRound counts nothing for it.
        /// </summary>
        SmallDice = 1,
        BigDice = 2,
        AllKill = 3,
    }

    /// <summary>The room's round: betting (WaitSelect), then the dice are shown and paid (Settle).</summary>
    public enum ERoomPlayState
    {
        /// <summary>
        /// None is 0, the value a new RoomInfo's roomPlayState holds until it is set.
        /// </summary>
        None = 0,
        WaitSelect = 1,
        Settle = 2,
    }

    /// <summary>The eight seats of the room; None is standing.</summary>
    public enum ESeatPosition
    {
        /// <summary>
        /// None is 0, so a new stRoomRoleInfo's direction is None until a seat is assigned.
        /// </summary>
        None = 0,
        SeatOne = 1,
        SeatTwo = 2,
        SeatThree = 3,
        SeatFour = 4,
        SeatFive = 5,
        SeatSix = 6,
        SeatSeven = 7,
        SeatEight = 8,
    }

    /// <summary>Gold bet on big and on small.</summary>
    [ProtoContract]
    public class stGoldPool
    {
        [ProtoMember(1)] public double bigPoolGold;
        [ProtoMember(2)] public double smallPoolGold;
    }

    /// <summary>The three dice of a round and what they make.</summary>
    [ProtoContract]
    public class stDiceInfo
    {
        /// <summary>
        /// The three faces are plain uints with no range check here, and diceResult is stored
        /// beside them rather than derived from them in this type.
        /// </summary>
        [ProtoMember(1)] public uint diceOne;
        [ProtoMember(2)] public uint diceTwo;
        [ProtoMember(3)] public uint diceThree;
        [ProtoMember(4)] public EDiceResultType diceResult;
    }

    /// <summary>One of the last rounds' dice.</summary>
    [ProtoContract]
    public class LastDiceDetailInfo
    {
        /// <summary>
        /// Holds the same data as stDiceInfo but with the result at tag 1 and the dice at tags 2 to
        /// 4, so the two types do not decode as each other.
        /// </summary>
        [ProtoMember(1)] public EDiceResultType diceResultType;
        [ProtoMember(2)] public uint diceOne;
        [ProtoMember(3)] public uint diceTwo;
        [ProtoMember(4)] public uint diceThree;
    }

    /// <summary>How many rounds came out big, small and triple.</summary>
    [ProtoContract]
    public class HistoryInfo
    {
        [ProtoMember(1)] public int big;
        [ProtoMember(2)] public int small;
        [ProtoMember(3)] public int allKill;

        public void Clear()
        {
            big = 0;
            small = 0;
            allKill = 0;
        }

        /// <summary>
        /// Increments exactly one counter for a known result, and any other value leaves all three
        /// unchanged. For example, Big, Big, AllKill gives big 2, small 0, allKill 1.
        /// </summary>
        public void AddRound(EDiceResultType roundType)
        {
            if (roundType == EDiceResultType.BigDice) big++;
            else if (roundType == EDiceResultType.SmallDice) small++;
            else if (roundType == EDiceResultType.AllKill) allKill++;
        }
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
        /// <summary>
        /// Starts as an empty pool, so a new role has zero bet on both sides instead of a null
        /// pool.
        /// </summary>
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
        [ProtoMember(8)] public HistoryInfo historyInfo = new HistoryInfo();
        /// <summary>
        /// Keyed by seat, so the map holds at most one role per seat.
        /// </summary>
        [ProtoMember(9)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
        /// <summary>
        /// selfInfo and bankerRole have no initializer and stay null until set.
        /// </summary>
        [ProtoMember(10)] public stRoomRoleInfo selfInfo;
        [ProtoMember(11)] public stRoomRoleInfo bankerRole;
    }

    [ProtoContract]
    public class DiceKingRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainSecond;
    }

    [ProtoContract]
    public class DiceKingConfirmBankerNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public List<stRoomRoleInfo> robRoles = new List<stRoomRoleInfo>();
        [ProtoMember(3)] public double ropGold;
    }

    [ProtoContract]
    public class DiceKingRobBankerNtf : ProtoBody
    {
        [ProtoMember(1)] public List<stRoomRoleInfo> lstRobBankerRoles = new List<stRoomRoleInfo>();
        [ProtoMember(2)] public int roleCount;
    }

    [ProtoContract]
    public class DiceKingConfirmChipNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        /// <summary>
        /// The three pools have no initializer, so a new notice holds null for each until it is
        /// filled.
        /// </summary>
        [ProtoMember(2)] public stGoldPool bottomGold;
        [ProtoMember(3)] public stGoldPool goldPool;
        [ProtoMember(4)] public stGoldPool thisBottomGold;
        [ProtoMember(5)] public double selfGold;
    }

    [ProtoContract]
    public class DiceKingSpecialEffectsNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public ulong objplayerID;
    }

    [ProtoContract]
    public class DiceKingRefreshSeatNtf : ProtoBody
    {
        [ProtoMember(1)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
    }

    /// <summary>A player is put off its seat: by another player, because it became the banker, or by the system (too little gold).</summary>
    [ProtoContract]
    public class DiceKingKickSeatNtf : ProtoBody
    {
        /// <summary>
        /// The reasons start at 1, and 0, the default, names none.
        /// </summary>
        public enum outSet
        {
            Other = 1,
            Banker = 2,
            System = 3,
        }

        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public outSet outset;
    }

    [ProtoContract]
    public class DiceKingRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong selfRoleid;
        [ProtoMember(2)] public double selfWinGold;
        [ProtoMember(3)] public stDiceInfo diceInfo;
        [ProtoMember(4)] public stRoomRoleInfo maxWinRoleItem;
        [ProtoMember(5)] public double maxWinGold;
        [ProtoMember(6)] public List<LastDiceDetailInfo> lastDiceDetailInfoLst = new List<LastDiceDetailInfo>();
        [ProtoMember(7)] public double bankerWinGold;
        [ProtoMember(8)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
        /// <summary>
        /// Unlike RoomInfo.historyInfo, this has no initializer and is null until set.
        /// </summary>
        [ProtoMember(9)] public HistoryInfo historyInfo;
    }
}
