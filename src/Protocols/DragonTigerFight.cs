using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.DragonTigerFight
{
    /// <summary>The eight seats around the table; None for a role standing (not seated).</summary>
    public enum ESeatPosition
    {
        None = 0,
        North = 1,
        NorthEast = 2,
        East = 3,
        SouthEast = 4,
        South = 5,
        SouthWeat = 6,
        West = 7,
        NorthWest = 8,
    }

    /// <summary>A round: the bets are taken (WaitSelect), then the cards are shown and paid (Settle).</summary>
    public enum ERoomPlayState
    {
        UnKnown = 0,
        WaitSelect = 1,
        Settle = 2,
    }

    /// <summary>
    /// The result of a draw, and the pool a bet goes on: dragon, tiger or tie (和).
    /// None is no result (the same card twice); each pool has its several names.
    /// </summary>
    public enum EChipResultType
    {
        None = 0,
        none = None,
        UnKnown = None,
        DragonWin = 1,
        Dragon = DragonWin,
        ChipResult_DragonPool = DragonWin,
        TigerWin = 2,
        Tiger = TigerWin,
        ChipResult_TigerPool = TigerWin,
        HeAnd = 3,
        Tie = HeAnd,
        ChipResult_TiePool = HeAnd,
    }

    /// <summary>The gold bet on each of the three pools.</summary>
    [ProtoContract]
    public class stGoldPool
    {
        [ProtoMember(1)] public double dragonPoolGold;
        [ProtoMember(2)] public double tigerPoolGold;
        [ProtoMember(3)] public double tiePoolGold;

        public void Clear()
        {
            dragonPoolGold = 0;
            tigerPoolGold = 0;
            tiePoolGold = 0;
        }
    }

    /// <summary>The round's draw: the dragon's card, the tiger's card (1 to 52) and the result.</summary>
    [ProtoContract]
    public class stCardInfo
    {
        [ProtoMember(1)] public uint dragonCardNum;
        [ProtoMember(2)] public uint tigerCardNum;
        [ProtoMember(3)] public EChipResultType resultType;

        public void Clear()
        {
            dragonCardNum = 0;
            tigerCardNum = 0;
            resultType = EChipResultType.None;
        }
    }

    [ProtoContract]
    public class LastCardDetailInfo
    {
        [ProtoMember(1)] public EChipResultType resultType;
        [ProtoMember(2)] public uint dragonCard;
        [ProtoMember(3)] public uint tigerCard;
    }

    /// <summary>How many rounds the dragon, the tiger and the tie have won.</summary>
    [ProtoContract]
    public class HistoryInfo
    {
        [ProtoMember(1)] public int dragon;
        [ProtoMember(2)] public int tiger;
        [ProtoMember(3)] public int equal;

        public void Clear()
        {
            dragon = 0;
            tiger = 0;
            equal = 0;
        }

        public void AddRound(EChipResultType resultType)
        {
            if (resultType == EChipResultType.DragonWin) dragon++;
            else if (resultType == EChipResultType.TigerWin) tiger++;
            else if (resultType == EChipResultType.HeAnd) equal++;
        }
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public int maxPlayerCount;
        [ProtoMember(2)] public double robotBaseGold;
        [ProtoMember(3)] public double sitDownMinGold;
        [ProtoMember(4)] public double robBankerMinGold;
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ESeatPosition direction;
        [ProtoMember(3)] public stGoldPool bottomGold = new stGoldPool();
        [ProtoMember(4)] public bool bRobBanker;
        [ProtoMember(5)] public string nickName = "";
        [ProtoMember(6)] public string weixinHeadImgUrl = "";
        [ProtoMember(7)] public double gold;
        [ProtoMember(8)] public ERoleSex sex;
        [ProtoMember(9)] public double ropGold;
        [ProtoMember(10)] public double changeGold;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public RoomConfig roomConfig = new RoomConfig();
        [ProtoMember(3)] public ERoomType roomType;
        [ProtoMember(4)] public ERoomPlayState roomPlayState;
        [ProtoMember(5)] public List<LastCardDetailInfo> lastCardDeatilInfoLst = new List<LastCardDetailInfo>();
        [ProtoMember(6)] public stGoldPool goldPool = new stGoldPool();
        [ProtoMember(7)] public int remainSecond;
        [ProtoMember(8)] public HistoryInfo historyInfo = new HistoryInfo();
        [ProtoMember(9)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
        [ProtoMember(10)] public stRoomRoleInfo selfInfo;
        [ProtoMember(11)] public stRoomRoleInfo bankerRole;
    }

    [ProtoContract]
    public class DragonTigerFightRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainSecond;
    }

    [ProtoContract]
    public class DragonTigerFightConfirmBankerNtf : ProtoBody
    {
        [ProtoMember(1)] public stRoomRoleInfo bankerInfo;
    }

    /// <summary>A bet: who, the bettor's bets of the round, the pools, this bet, and the bettor's gold left.</summary>
    [ProtoContract]
    public class DragonTigerFightConfirmChipNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public stGoldPool bottomGold;
        [ProtoMember(3)] public stGoldPool goldPool;
        [ProtoMember(4)] public stGoldPool thisBottomGold;
        [ProtoMember(5)] public double selfGold;
    }

    /// <summary>The round's result; selfWinGold is what the receiver won or lost, after the back water.</summary>
    [ProtoContract]
    public class DragonTigerFightRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stCardInfo cardInfo;
        [ProtoMember(2)] public stRoomRoleInfo maxWinRoleItem;
        [ProtoMember(3)] public double maxWinGold;
        [ProtoMember(4)] public List<LastCardDetailInfo> lastCardDetailInfoLst = new List<LastCardDetailInfo>();
        [ProtoMember(5)] public double bankerWinGold;
        [ProtoMember(6)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
        [ProtoMember(7)] public HistoryInfo historyInfo;
        [ProtoMember(8)] public ulong selfRoleid;
        [ProtoMember(9)] public double selfWinGold;
    }

    [ProtoContract]
    public class DragonTigerFightSpecialEffectsNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong sendRoleId;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public ulong targetRoleId;
    }

    [ProtoContract]
    public class DragonTigerFightRobBankerNtf : ProtoBody
    {
        [ProtoMember(1)] public int roleCount;
        [ProtoMember(2)] public List<stRoomRoleInfo> nextRoundRobBankerLst = new List<stRoomRoleInfo>();
    }

    [ProtoContract]
    public class DragonTigerFightRefreshSeatNtf : ProtoBody
    {
        [ProtoMember(1)] public Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
    }

    /// <summary>A role loses its seat: taken by a richer player (NotMoney), gone to the bank (ShangZhuang), or too poor to keep it (OutDateTime).</summary>
    [ProtoContract]
    public class DragonTigerFightKickSeatNtf : ProtoBody
    {
        public enum outSet
        {
            NotMoney = 1,
            ShangZhuang = 2,
            OutDateTime = 3,
        }

        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public outSet outset;
    }
}
