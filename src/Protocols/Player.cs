/*
 * Declares the protobuf contracts and enums that describe a player: account, sex, where the player
 * is, play modes, games, rank position, and the records exchanged at login, in the mail list and
 * in client notifications. Fields are serialized by their ProtoMember numbers, so a field's
 * number, not its name or place, ties it to the wire. Many enums give several names to one value;
 * once stored or sent, those names cannot be told apart. Classes deriving from ProtoBody are
 * notification bodies; the rest are records nested in other messages or kept as state.
 */
using System;
using System.Collections.Generic;
using GameLib;
using Protocols.GameBox.Race;
using Protocols.gm;
using ProtoBuf;

namespace Protocols
{
    /// <summary>The platform an account comes from.</summary>
    public enum EPID
    {
        /// <summary>
        /// The only platform value shown, and zero, so an unset EPID reads as OfficialFrom.
        /// </summary>
        OfficialFrom = 0,
    }

    public enum EAccountState
    {
        /// <summary>
        /// Zero, so a new stLoginCheckInfo starts with this account state.
        /// </summary>
        eNone = 0,
    }

    public enum ERoleSex
    {
        /// <summary>
        /// Man, ERoleSex_Male and Male all hold 0, so an unset sex field reads as any of them.
        /// </summary>
        Man = 0,
        ERoleSex_Male = Man,
        Male = Man,
    }

    /// <summary>Where a player is: idle (Play), matching, in a room, or in a race.</summary>
    public enum EPlayerState
    {
        /// <summary>
        /// Being 0, this is what a new stPlayerStatus reports until playerState is set.
        /// </summary>
        Play = 0,
        Matching = 1,
        Room = 2,
        Race = 3,
    }

    /// <summary>
    /// Names that share a value are one mode on the wire: Normal, Regular, NoModle and PVP are all
    /// 0, and PM_Rank, OneVsOne, RankRace and EPM_Pk are all 1, like Rank. For a shared value,
    /// Enum.ToString may return any of those names, so comparisons should use the value.
    /// </summary>
    public enum EPlayeModle
    {
        MN_PLAY_MODLE_NORMAL = 0,
        Normal = MN_PLAY_MODLE_NORMAL,
        Rank = 1,
        Pk = 2,
        eSingle = 3,
        Regular = MN_PLAY_MODLE_NORMAL,
        Robot = 4,
        P2P = Robot,
        /// <summary>
        /// A separate block (51 to 54) with no aliases.
        /// </summary>
        EPM_Rank = 51,
        EPM_General = 52,
        Match = 53,
        MatchMatch = 54,
        OnlinePlay = 1800,
        GoldMatch = 1801,
        NoModle = MN_PLAY_MODLE_NORMAL,
        PM_Rank = Rank,
        PVP = MN_PLAY_MODLE_NORMAL,
        OneVsOne = PM_Rank,
        /// <summary>The PK rank race (Tetris PK ...).</summary>
        RankRace = Rank,
        EPM_Pk = RankRace,
        /// <summary>
        /// National, Nomal and EPM_PERSONAL all resolve to 1900 through this member.
        /// </summary>
        Epm_1_Gold = 1900,
        National = Epm_1_Gold,
        Nomal = Epm_1_Gold,
        EPM_PERSONAL = Epm_1_Gold,
    }

    public enum ERaceType
    {
        /// <summary>
        /// Zero, so an unset race type reads as the lobby.
        /// </summary>
        ERaceType_Lobby = 0,
        InviteRace = 1,
        eInviteRace = InviteRace,
        GroupRace = 2,
        eGroupRace = GroupRace,
    }

    /// <summary>The games; each belongs to one EGameName (see GameHelp.GetGameName).</summary>
    public enum EGameType
    {
        /// <summary>
        /// Aliases resolve to the value of the member they name. For example,
        /// LandDouDiZhuPvpGoldMatch is 5 because it equals LandlordPk.
        /// </summary>
        NullCheck = 0,
        FlyBirdPk = 1,
        FlyBird = FlyBirdPk,
        GobangPk = 2,
        TetrisPk = 3,
        Tetris = TetrisPk,
        EGT_RUSSIAN_BLOCK = TetrisPk,
        Pk_Tetris_1v1 = TetrisPk,
        ChineseChessPk = 4,
        GameType_ChineseChessRankMatch = ChineseChessPk,
        eGameType_ChineseChessOnline = ChineseChessPk,
        // the chess room counts its game starts under this name
        GameTypeMultiPerson = ChineseChessPk,
        LandlordPk = 5,
        EGT_LandlordRace = LandlordPk,
        Landlord_Race = LandlordPk,
        LandlordOnline = LandlordPk,
        LandDouDiZhuPvpGoldMatch = LandlordPk,
        StarlistPk = 6,
        GfStarlistRankMatch = StarlistPk,
        AD_STARLIST_PK = StarlistPk,
        LinkPk = 7,
        LinkHoldWait = LinkPk,
        LinkOnline = LinkPk,
        LinkOline = LinkPk,
        FingerPk = 8,
        /// <summary>
        /// MJQueShen is 9 and MJXueLiu is 10, the same numbers as the EGameName members of those
        /// names. POKER_XUELIU and the other XueLiu spellings all equal 10.
        /// </summary>
        MJQueShen = 9,
        MJXueLiu = 10,
        POKER_XUELIU = MJXueLiu,
        MJ_XUE_LIU = MJXueLiu,
        XueLiu = MJXueLiu,
        Egt_2_MJXueLiu = MJXueLiu,
        GAME_TYPE_MJ_QUESHEN = MJQueShen,
        ThreeLandlordPk = 11,
        ThreelordGoldMatch = ThreeLandlordPk,
        ethreeLandlord = ThreeLandlordPk,
        GoldLandlord = ThreeLandlordPk,
        /// <summary>
        /// From 12 to 26 each name has its own value; EGameName goes only up to 13, so games 14 to
        /// 26 have no EGameName of the same number.
        /// </summary>
        HundredCattle = 12,
        RedpacketDemining = 13,
        ECatPlay = 14,
        ECarRace = 15,
        ECooperationGame = 16,
        EGoldPig = 17,
        ENumberRun = 18,
        ESportsCar = 19,
        EZhuangJiRen = 20,
        ANgularity = 21,
        LegacyCardCenter = 22,
        Rank = 23,
        Performance = 24,
        GWOLF4 = 25,
        WOLF3 = 26,
        GobangPkRank = GobangPk,
        EGameGobang = GobangPk,
        EGameType_GobangOnline = GobangPk,
        Finger = FingerPk,
    }

    /// <summary>The games as players see them in their records and counts.</summary>
    public enum EGameName
    {
        /// <summary>
        /// Values 1 to 13 carry the same numbers as the main EGameType members, such as Landlord
        /// being 5 in both enums.
        /// </summary>
        Unknown = 0,
        FlyBird = 1,
        Gobang = 2,
        Tetris = 3,
        ChineseChess = 4,
        Landlord = 5,
        Starlist = 6,
        Link = 7,
        Finger = 8,
        MJQueShen = 9,
        MJXueLiu = 10,
        ThreeLandlord = 11,
        HundredCattle = 12,
        RedpacketDemining = 13,
    }

    public enum ECounterType
    {
        /// <summary>
        /// There is no zero member, so default(ECounterType) is not a named counter.
        /// </summary>
        ECounterType_ChatActive = 1,
        ECounterType_SendRedPacketActive = 2,
        ECounterType_ReceiveRedPacketActive = 3,
    }

    /// <summary>Rank positions, from the first to the top one; each holds NeedPos positions of NeedStar stars.</summary>
    public enum ERankPosType
    {
        /// <summary>
        /// The values rise with the rank, so Bronze (1) &lt; Gold (3) &lt; King (7), and ranks can
        /// be compared by value.
        /// </summary>
        None = 0,
        Bronze = 1,
        Silver = 2,
        Gold = 3,
        Platinum = 4,
        Diamond = 5,
        SuperMaster = 6,
        King = 7,
    }

    /// <summary>
    /// Win counts for promotion games: 3 to move up a rank type, 2 to move up a position.
    /// </summary>
    public static class Constants
    {
        /// <summary>Wins needed in the promotion games that lead to the next rank type.</summary>
        public const int UP_RACE_TYPE_MIN_WIN_COUNT = 3;
        /// <summary>Wins needed in the promotion games that lead to the next position.</summary>
        public const int UP_RACE_MIN_WIN_COUNT = 2;
    }

    /// <summary>
    /// A player's rank: its type, position and stars, plus the state of any promotion games.
    /// </summary>
    [ProtoContract]
    public class RankPosInfo
    {
        [ProtoMember(1)] public ERankPosType type;
        [ProtoMember(2)] public int position;
        [ProtoMember(3)] public int star;
        /// <summary>
        /// Only this field decides BUpRace, so resetting it to 0 ends the promotion state whatever
        /// upRaceCount holds.
        /// </summary>
        [ProtoMember(4)] public int upRaceNeedCount;
        [ProtoMember(5)] public int upRaceCount;

        /// <summary>In promotion games: all stars of the position are won.</summary>
        public bool BUpRace() => upRaceNeedCount > 0;
    }

    [ProtoContract]
    public class stWeixinInfo
    {
        /// <summary>
        /// The string fields start as empty strings, so a newly built instance has no null strings.
        /// </summary>
        [ProtoMember(1)] public string weixinOpenid = "";
        [ProtoMember(2)] public string weixinHeadImgUrl = "";
        [ProtoMember(3)] public bool bHeadImgChanged;
        [ProtoMember(4)] public string weixinAccessToken = "";
        [ProtoMember(5)] public DateTime weixinAccessTokenExpireTime;
    }

    [ProtoContract]
    public class stItemInfo
    {
        [ProtoMember(1)] public uint itemId;
        [ProtoMember(2)] public int count;
    }

    [ProtoContract]
    public class stVipInfo
    {
        /// <summary>
        /// remainDateCount, the VIP level and the experience fields are kept beside bVip; nothing
        /// here derives one from another.
        /// </summary>
        [ProtoMember(1)] public bool bVip;
        [ProtoMember(2)] public int remainDateCount;
        [ProtoMember(3)] public uint vipLevel;
        [ProtoMember(4)] public long currentVipExp;
        [ProtoMember(5)] public bool bItemRecieved;
        [ProtoMember(6)] public int needVipExp;
    }

    [ProtoContract]
    public class stRoleItem
    {
        /// <summary>
        /// A seat's public view of a player: identity, online flag, gold and reported location.
        /// </summary>
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public ERoleSex sex;
        [ProtoMember(4)] public string clientIp = "";
        [ProtoMember(5)] public string weixinHeadImgUrl = "";
        [ProtoMember(6)] public bool isOnline;
        [ProtoMember(7)] public double gold;
        [ProtoMember(8)] public string address = "";
        [ProtoMember(9)] public float longitude;
        [ProtoMember(10)] public float latitude;
    }

    [ProtoContract]
    public class stPlayerStatus
    {
        /// <summary>
        /// playerState, roomUuid, gameType and raceUuid are separate fields; nothing in this class
        /// ties one to another.
        /// </summary>
        [ProtoMember(1)] public EPlayerState playerState;
        [ProtoMember(2)] public ulong roomUuid;
        [ProtoMember(3)] public EGameType gameType;
        [ProtoMember(4)] public ulong raceUuid;
    }

    [ProtoContract]
    public class PlayerData
    {
        [ProtoMember(1)] public ulong accountId;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public ulong inviteSelfRoleId;
        [ProtoMember(4)] public string selfIp = "";
        [ProtoMember(5)] public ERoleSex sex;
        [ProtoMember(6)] public string weixinHeadImgUrl = "";
        /// <summary>
        /// gold and tusd are doubles, so balances are fractional and can carry rounding.
        /// </summary>
        [ProtoMember(7)] public double gold;
        [ProtoMember(8)] public double tusd;
        [ProtoMember(9)] public string ethereumAddr = "";
        [ProtoMember(10)] public string telehphone = "";
        [ProtoMember(11)] public string identityNumber = "";
        [ProtoMember(12)] public string name = "";
        [ProtoMember(13)] public uint inviteRoleCount;
        [ProtoMember(14)] public uint nextInviteRoleCount;
        [ProtoMember(15)] public uint nextInviteAwardRoomCard;
        [ProtoMember(16)] public List<stRoleRaceItem> lstRaceItems = new List<stRoleRaceItem>();
        [ProtoMember(17)] public List<stItemInfo> lstItems = new List<stItemInfo>();
        /// <summary>
        /// This field has no initializer, so it stays null on a new PlayerData until something
        /// assigns it.
        /// </summary>
        [ProtoMember(18)] public stVipInfo vipInfo;
        [ProtoMember(19)] public bool bNeedBigvGuildSign;
    }

    [ProtoContract]
    public class stLoginCheckInfo
    {
        /// <summary>
        /// Bundles what a login needs in one record. playerData, status and weixinInfo are left
        /// null on a new instance, so readers must check them before use.
        /// </summary>
        [ProtoMember(1)] public EAccountState accountState;
        [ProtoMember(2)] public string password = "";
        [ProtoMember(3)] public bool isOnline;
        [ProtoMember(4)] public string sessionId = "";
        [ProtoMember(5)] public PlayerData playerData;
        [ProtoMember(6)] public stPlayerStatus status;
        [ProtoMember(7)] public bool isAgent;
        [ProtoMember(8)] public EAgencyState agentState;
        [ProtoMember(9)] public stWeixinInfo weixinInfo;
        [ProtoMember(10)] public Guid msgStreamId;
    }

    [ProtoContract]
    public class stPlayerEthereumTokenItem
    {
        /// <summary>
        /// One player's token record: the recorded TUSD amount and the ethereum address it belongs
        /// to.
        /// </summary>
        [ProtoMember(1)] public ulong playerId;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public double recordTusd;
        [ProtoMember(4)] public string ethereumAddr = "";
    }

    [ProtoContract]
    public class stMsgData
    {
        /// <summary>
        /// A mail list entry. stMsgDetailData carries the same uuid together with the content and
        /// the attachment.
        /// </summary>
        [ProtoMember(1)] public string msgUuid = "";
        [ProtoMember(2)] public string name = "";
        [ProtoMember(3)] public DateTime dateTime;
        [ProtoMember(4)] public TimeSpan delTime;
        [ProtoMember(5)] public bool bRead;
        [ProtoMember(6)] public bool bHasAttach;
        [ProtoMember(7)] public bool bDrawAttach;
    }

    [ProtoContract]
    public class stMsgDetailData
    {
        [ProtoMember(1)] public string msgUuid = "";
        [ProtoMember(2)] public string name = "";
        [ProtoMember(3)] public string content = "";
        [ProtoMember(4)] public MailAttach mailAttch;
        [ProtoMember(5)] public DateTime dateTime;
        [ProtoMember(6)] public bool bDrawAttach;
    }

    [ProtoContract]
    public class RmbRedPackageNtfItem
    {
        /// <summary>
        /// bInvitor marks whether this notice goes to the inviting side of a red-package award.
        /// </summary>
        [ProtoMember(1)] public bool bInvitor;
        [ProtoMember(2)] public long awardCount;
        [ProtoMember(3)] public string nickName = "";
    }

    /// <summary>
    /// Derives from ProtoBody so it can be sent as a notification body. It carries two amounts,
    /// curCurrency and changeCurrency.
    /// </summary>
    [ProtoContract]
    public class PlayerCurrencyChangeNtf : ProtoBody
    {
        [ProtoMember(1)] public double curCurrency;
        [ProtoMember(2)] public double changeCurrency;
    }

    [ProtoContract]
    public class PlayerItemsChangeNtf : ProtoBody
    {
        /// <summary>
        /// Carries a list of stItemInfo entries, each an item id with a count.
        /// </summary>
        [ProtoMember(1)] public List<stItemInfo> lstItems = new List<stItemInfo>();
    }

    [ProtoContract]
    public class VipInfoChangeNtf : ProtoBody
    {
        [ProtoMember(1)] public stVipInfo vipInfo;
    }

    [ProtoContract]
    public class PublicNoticeNtf : ProtoBody
    {
        [ProtoMember(1)] public string notice = "";
    }
}

namespace Protocols
{
    /// <summary>The public notices; each value is the id of its text in the noticeData table.</summary>
    public enum ENoticeType
    {
        /// <summary>
        /// The values are not contiguous and not in declaration order (2200 comes before 2101, and
        /// 1900 after 2301). There is no zero member, so an unset notice type names no notice.
        /// </summary>
        ENT_ContinueKill = 1,
        ENT_FastKill = 2,
        ENT_HunterKill = 3,
        ENT_RaceKill = 4,
        ENT_RankBreakRecordKill = 5,
        ENT_RankContinueKill = 6,
        ENT_RevengeKill = 7,
        ENT_ScoreKill = 8,
        ENT_TeamContinueKill = 9,
        ENT_TeamKill = 10,
        ENT_UnderDogKill = 11,
        ENT_FriendRmbInvite = 12,
        ESeasonWinAward = 13,
        EWinTimesRank = 14,
        /// <summary>
        /// Values from 1800 up form separate blocks away from the general notices 1 to 14.
        /// </summary>
        TLandlordSpringWin = 1800,
        TLandlordTotalScore = 1801,
        /// <summary>A player wins much in a DragonTigerFight round.</summary>
        DragonTigerFightNoticeType = 2200,
        EDiceKingBigAward = 2101,
        DiceKing = 2102,
        ENT_MaiZiZhuCheng = 2301,
        ENT_WXGAME_END = 1900,
        MGame = 2000,
    }
}
