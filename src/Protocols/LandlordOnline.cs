/*
 * Defines the protobuf-net shapes for online landlord games: room config, seats, role states, card
 * forms and points, the settle result, and the server notifications a client or robot reads, each
 * one a ProtoBody. RoomInfo gathers the roles, the config, the last cards played and the settle
 * info. The notifications carry either a whole RoomInfo (match success, round start) or a single
 * change, such as who must play, what was played or the total scales. ProtoMID gives two of these
 * notifications the numeric ids of GameLib.ProtoMsgId, so incoming message ids can be compared
 * with them.
 */
using System.Collections.Generic;
using GameLib;
using ProtoBuf;

namespace Protocols.LandlordOnline
{
    /// <summary>The message ids the landlord robot compares, the same values as GameLib.ProtoMsgId's.</summary>
    public enum ProtoMID
    {
        /// <summary>
        /// Each member takes its value from ProtoMsgId, so after a rebuild the ids stay equal even
        /// if ProtoMsgId's numbers change. Only these two notifications have an entry here.
        /// </summary>
        LandlordMatchSuccessNtf = ProtoMsgId.ID_S2C_Landlord_Match_Success,
        LandlordNeedHandOutCardNtf = ProtoMsgId.ID_S2C_Landlord_Need_Hand_Out_Card,
    }

    /// <summary>1-free (loading the fight) 2-loaded 3-handing out cards 4-waiting for the other's cards 5-settling.</summary>
    public enum ERoomRoleState
    {
        Nothing = 0,
        RoomRoleStateFree = 1,
        Loading = RoomRoleStateFree,
        RoomRoleStateOverLoad = 2,
        Overload = RoomRoleStateOverLoad,
        RoomRoleStateLordHandCard = 3,
        HandOutCard = RoomRoleStateLordHandCard,
        RoomRoleStateWaitLordHandCard = 4,
        /// <summary>
        /// Result is another name for 4, the waiting state, not a separate state.
        /// </summary>
        Result = RoomRoleStateWaitLordHandCard,
        RoomRoleStateSettle = 5,
    }

    public enum ESeatPosition
    {
        SeatPositionNull = 0,
        SeatPositionLeft = 1,
        SeatPositionRight = 2,
        Other = 3,
    }

    /// <summary>The card forms: 单牌, 对牌, 三张, 三带一, 三带对, 顺子, 连对, 飞机, 飞机带单, 飞机带对, 炸弹, 王炸.</summary>
    public enum ECardFormType
    {
        ECFT_Error = 0,
        /// <summary>
        /// Many enums in this file give one value several names, and only the number is serialized.
        /// A switch cannot list two aliases of one value as separate cases, and ToString on such a
        /// value may return any of its names, so code should compare values rather than name
        /// strings.
        /// </summary>
        ECFT_Single = 1,
        Single = ECFT_Single,
        FT_SiglePoker = ECFT_Single,
        ECFT_TwoForm = 2,
        Pair = ECFT_TwoForm,
        FT_Pair = ECFT_TwoForm,
        ECFT_Three = 3,
        Three = ECFT_Three,
        FT_Three = ECFT_Three,
        ECFT_ThreeSingle = 4,
        ThreeWithSingle = ECFT_ThreeSingle,
        FT_ThreeOne = ECFT_ThreeSingle,
        ECFT_ThreeDouble = 5,
        ThreeWithPair = ECFT_ThreeDouble,
        ECFT_Straight = 6,
        Straight = ECFT_Straight,
        ECFT_StraightPair = 7,
        StraightPair = ECFT_StraightPair,
        ECFT_Aircraft = 8,
        Aircraft = ECFT_Aircraft,
        ECFT_AircraftSingle = 9,
        AircraftWithSingle = ECFT_AircraftSingle,
        ECFT_AircraftDouble = 10,
        AircraftWithPair = ECFT_AircraftDouble,
        ECFT_ColorBomb = 11,
        Bomb = ECFT_ColorBomb,
        CardFormTypeBomb = ECFT_ColorBomb,
        ECFT_KingBomb = 12,
        KingBomb = ECFT_KingBomb,
        CardFormTypeKingBomb = ECFT_KingBomb,
    }

    /// <summary>The card points in playing order: 3 lowest, then up to K, A, 2, the small and the big king.</summary>
    public enum ECardNumberType
    {
        /// <summary>
        /// Comparing the numeric values ranks the cards: Two (15) beats A (14), and KingB (17)
        /// beats KingS (16). No member has the value 2.
        /// </summary>
        One = 1,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10,
        J = 11,
        Q = 12,
        ECNT_Queen = Q,
        K = 13,
        ECNT_King = K,
        A = 14,
        ECNT_Ace = A,
        Two = 15,
        ECNT_Two = Two,
        KingS = 16,
        KingB = 17,
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public ERoomType eRoomType;
        [ProtoMember(2)] public ERaceType raceType;
        [ProtoMember(3)] public ulong raceUuid;
        [ProtoMember(4)] public uint matchid;
        [ProtoMember(5)] public double bottomGold;

        /// <summary>
        /// Neither property has a ProtoMember, so neither is serialized; both are worked out from
        /// eRoomType on each read.
        /// </summary>
        public bool bRace => eRoomType == ERoomType.ERoomTypeRace;
        public bool bGoldMatch => eRoomType == ERoomType.MatchPvp;
    }

    [ProtoContract]
    public class stRoleCardItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public List<uint> lstCards = new List<uint>();

        /// <summary>
        /// The parameters shadow the fields, which is why both assignments use this. The list is
        /// copied into a new List, so later changes to the caller's list do not reach the recorded
        /// cards. Passing a null list throws ArgumentNullException from the List constructor.
        /// </summary>
        public void RecordCard(ulong roleid, List<uint> lstCards)
        {
            this.roleid = roleid;
            this.lstCards = new List<uint>(lstCards);
        }
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ESeatPosition direction;
        [ProtoMember(3)] public ERoomRoleState roleState;
        [ProtoMember(4)] public int remainSecond;
        [ProtoMember(5)] public List<uint> handCards = new List<uint>();
        [ProtoMember(6)] public bool bManaged;
        [ProtoMember(7)] public int scales;
        [ProtoMember(8)] public int totalScales;
    }

    [ProtoContract]
    public class stRoleSettleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public double bottomScore;
        [ProtoMember(4)] public double changeGT;
        [ProtoMember(5)] public int totalScales;
        [ProtoMember(6)] public bool bLandlord;
        [ProtoMember(7)] public List<uint> handCards = new List<uint>();
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        /// <summary>
        /// lordRoleId also appears in RoomInfo; nothing here keeps the two equal.
        /// </summary>
        [ProtoMember(2)] public ulong lordRoleId;
        [ProtoMember(3)] public List<stRoleCardItem> remainCardLst = new List<stRoleCardItem>();
        [ProtoMember(4)] public List<stRoleSettleInfo> lstSettleRoles = new List<stRoleSettleInfo>();
        [ProtoMember(5)] public bool bSpring;
        [ProtoMember(6)] public bool bRSpring;
        [ProtoMember(7)] public bool bUpRace;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        /// <summary>
        /// Keyed by ulong; nothing in this type checks that a key matches its entry's roleid.
        /// </summary>
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        [ProtoMember(3)] public RoomConfig config = new RoomConfig();
        /// <summary>
        /// A new RoomInfo starts with an empty card item, roleid 0 and no cards, rather than null.
        /// </summary>
        [ProtoMember(4)] public stRoleCardItem lastOutCardItem = new stRoleCardItem();
        [ProtoMember(5)] public ulong lordRoleId;
        [ProtoMember(6)] public bool bSettle;
        [ProtoMember(7)] public stSettleInfo settleInfo = new stSettleInfo();
    }

    [ProtoContract]
    public class LandlordMatchSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    /// <summary>
    /// Has the same fields and numbers as LandlordMatchSuccessNtf; only the class tells the two
    /// apart, and ProtoMID has no entry for this one.
    /// </summary>
    [ProtoContract]
    public class LandlordGoldMatchSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class LandlordOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class LandlordLeaveRoomNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class LandlordRoundStartNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
    }

    [ProtoContract]
    public class LandlordNeedHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bMust;
        [ProtoMember(3)] public int remainSecond;
    }

    [ProtoContract]
    public class LandlordHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bHandOut;
        [ProtoMember(3)] public ECardFormType cardForm;
        [ProtoMember(4)] public List<uint> lstCards = new List<uint>();
    }

    /// <summary>
    /// Has the same card fields as LandlordHandOutCardNtf minus its roleid, with each field
    /// numbered one lower, so a message of one type cannot be read as the other.
    /// </summary>
    [ProtoContract]
    public class LandlordTimerHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bHandOut;
        [ProtoMember(2)] public ECardFormType cardForm;
        [ProtoMember(3)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract]
    public class LandlordTotalScalesChangeNtf : ProtoBody
    {
        [ProtoMember(1)] public int totalScales;
    }

    [ProtoContract]
    public class LandlordRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
        [ProtoMember(2)] public RankPosInfo selfRankPos;
        [ProtoMember(3)] public int winCount;
        [ProtoMember(4)] public int currentRaceSeason;
    }
}
