/*
 * Protobuf-net contracts and enums of a three-seat landlord card game. The enums fix the numbers
 * both ends share: seats (with NextPostion for turn order), role states, called scores, card
 * numbers, card ids and the forms of a play. Many of these enums have alias names that share one
 * value. RoomInfo gathers the seats, config, bottom cards, last play, dismiss vote, settlement and
 * landlord. The notices carry calling, robbing and doubling, hand-outs, chat, the dismiss vote and
 * settlement. Only stDismissInfo and stOutCardItem hold logic, to reset, copy or time their own
 * state.
 */
using System;
using System.Collections.Generic;
using GameLib;
using ProtoBuf;

namespace Protocols.ThreeLandlord
{
    /// <summary>The robot's names of the client message ids it handles (the same values as ProtoMsgId).</summary>
    public enum MsgId
    {
        /// <summary>
        /// Each member takes its value from ProtoMsgId, so casting a received id to MsgId names the
        /// same message. An id not listed here becomes an unnamed MsgId value, not an error.
        /// </summary>
        EThreeLandlordGoldMatchSuccessNtf = ProtoMsgId.ID_S2C_ThreeLandlord_Gold_Match_Success,
        EThreeLandlordNeedCallLandlordNtf = ProtoMsgId.ID_S2C_ThreeLandlord_Need_Call_Landlord,
        EThreeLandlordNeedRobLandlordNtf = ProtoMsgId.ID_S2C_ThreeLandlord_Need_Rob_Landlord,
        EThreeLandlordShowDoubleScalesNtf = ProtoMsgId.ID_S2C_ThreeLandlord_Show_Double_Scales,
        EThreeLandlordNeedHandOutCardNtf = ProtoMsgId.ID_S2C_ThreeLandlord_Need_Hand_Out_Card,
    }

    /// <summary>The three seats of the table, in the order of play.</summary>
    public enum ESeatPosition
    {
        /// <summary>
        /// 0 is what a fresh stRoomRoleInfo.direction holds before a seat is given.
        /// </summary>
        invalid = 0,
        first = 1,
        second = 2,
        third = 3,
        /// <summary>
        /// NextPostion has no case for Up, so Up maps to invalid, just as invalid does.
        /// </summary>
        Up = 4,
    }

    public static class ESeatPositionExtension
    {
        /// <summary>The seat that plays after this one: first, second, third, and round again.</summary>
        public static ESeatPosition NextPostion(this ESeatPosition position)
        {
            // Example: starting from second, three calls give third, then first, then second
            // again, so each of the three seats returns to itself after three steps.
            switch (position)
            {
                case ESeatPosition.first: return ESeatPosition.second;
                case ESeatPosition.second: return ESeatPosition.third;
                case ESeatPosition.third: return ESeatPosition.first;
                // invalid, Up and any other cast number land here. invalid maps to itself, so
                // repeated calls never throw but also never reach a seat.
                default: return ESeatPosition.invalid;
            }
        }
    }

    /// <summary>Where a seat stands in the round; the names of the room and of the role are the same states.</summary>
    public enum ERoomRoleState
    {
        invalid = 0,
        LoadingData = 1,
        /// <summary>
        /// An alias shares its value, so login == LoadingData is true and a switch can list only
        /// one of the two names. ToString of 1 may give either name.
        /// </summary>
        login = LoadingData,
        DataReady = 2,
        overload = DataReady,
        MustCallLandlrod = 3,
        MustRobLandlrod = 4,
        ShowDoubleScale = 5,
        MustHandOutCard = 6,
        handout = MustHandOutCard,
        idle = 7,
        Settle = 8,
        settle = Settle,
    }

    /// <summary>The score called or robbed: none, 1, 2 or 3.</summary>
    public enum EScoreType
    {
        /// <summary>
        /// The value is the score itself, so (int)EScoreType.eScore2 is 2. zero doubles as the none
        /// value under the name EScoreType_NONE.
        /// </summary>
        zero = 0,
        eScore0 = zero,
        EScoreType_NONE = zero,
        one = 1,
        eScore1 = one,
        two = 2,
        eScore2 = two,
        three = 3,
        eScore3 = three,
    }

    /// <summary>How calling and robbing the landlord stands.</summary>
    public enum ERobLordResult
    {
        invalid = 0,
        /// <summary>
        /// success is done and fail is restart, one value per pair, so a switch over this enum may
        /// name only one member of each pair.
        /// </summary>
        done = 1,
        success = done,
        restart = 2,
        fail = restart,
        next = 3,
    }

    /// <summary>The numbers of the cards, from the 3 up to the big joker (Card1 is the 3, Card13 the 2).</summary>
    public enum ECardNumberType
    {
        /// <summary>
        /// Values rise from Three (1) to BigJoker (15), so comparing them as integers keeps that
        /// order: Two (13) is above A (12), and BigJoker is above SmallJoker.
        /// </summary>
        invalid = 0,
        Three = 1, Card1 = Three, ECNT_1 = Three, Step1 = Three,
        Four = 2, Card2 = Four,
        Five = 3, Card3 = Five,
        Six = 4, Card4 = Six,
        Seven = 5, Card5 = Seven,
        Eight = 6, Card6 = Eight,
        Nine = 7, Card7 = Nine,
        Ten = 8, Card8 = Ten,
        J = 9, Card9 = J,
        Q = 10, Card10 = Q, Queen = Q,
        K = 11, Card11 = K,
        A = 12, Card12 = A, Ace = A,
        Two = 13, Card13 = Two,
        SmallJoker = 14, Card14 = SmallJoker, BlackJoker = SmallJoker,
        BigJoker = 15, Card15 = BigJoker, RedJoker = BigJoker,
    }

    /// <summary>The card ids: four of each number from the 3 (ids 1 to 4) up to the 2 (49 to 52), then the two jokers.</summary>
    public enum ECardId
    {
        /// <summary>
        /// By that layout, an id from 1 to 52 gives its number as (id - 1) / 4 + 1. For example, id
        /// 49 gives 48 / 4 + 1 = 13, the Two, and id 1 gives 1, the Three. The jokers 53 and 54
        /// need their own mapping, since that formula gives 14 for both.
        /// </summary>
        invalid = 0,
        _3J = 1,
        SmallJoker = 53,
        BigJoker = 54,
        /// <summary>
        /// max is one past BigJoker, so a loop from 1 while id &lt; max visits all 54 ids.
        /// </summary>
        max = 55,
    }

    /// <summary>The forms a play may take.</summary>
    public enum ECardFormType
    {
        invalid = 0,
        /// <summary>
        /// None is invalid under a second name; both are 0, the value a fresh
        /// ThreeLandlordHandOutCardNtf.cardForm holds.
        /// </summary>
        None = invalid,
        /// <summary>单张</summary>
        Single = 1,
        /// <summary>对子</summary>
        Pair = 2,
        /// <summary>三张</summary>
        Three = 3,
        /// <summary>三带一</summary>
        ThreeOne = 4,
        /// <summary>三带一对</summary>
        ThreeTwo = 5,
        /// <summary>顺子, five or more single numbers in a row (3 to A)</summary>
        Straight = 6,
        /// <summary>连对, three or more pairs in a row (3 to A)</summary>
        PairStraight = 7,
        StraightPair = PairStraight,
        /// <summary>飞机, two or more threes in a row (3 to A)</summary>
        Aircraft = 8,
        /// <summary>飞机带单张, a single for each three</summary>
        AircraftWing1 = 9,
        /// <summary>飞机带对子, a pair for each three</summary>
        AircraftWing2 = 10,
        /// <summary>四带二, four with two singles</summary>
        FourTwo = 11,
        ECT_FOUR_BRING_TWO = FourTwo,
        /// <summary>四带两对</summary>
        FourFour = 12,
        /// <summary>炸弹, four of a number: 地炸</summary>
        Bomb = 13,
        /// <summary>
        /// ECT_BOMB and cardForm1J1G are further names of Bomb (13), and KingBomb (14) is the only
        /// form valued above it.
        /// </summary>
        ECT_BOMB = Bomb,
        cardForm1J1G = Bomb,
        /// <summary>王炸, the two jokers: 天炸</summary>
        KingBomb = 14,
        cardForm1J1W = KingBomb,
    }

    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public ERoomType eRoomType;
        [ProtoMember(2)] public uint matchid;
        [ProtoMember(3)] public double bottomGold;
        [ProtoMember(4)] public uint robotDifficulty;
        [ProtoMember(5)] public ERaceType raceType;
        [ProtoMember(6)] public ulong raceUuid;

        /// <summary>
        /// These are computed from eRoomType and carry no ProtoMember, so they are never sent. At
        /// most one is true, and all three are false for any other room type.
        /// </summary>
        public bool bGoldMatch => eRoomType == ERoomType.GoldMatch;
        public bool bRace => eRoomType == ERoomType.Race;
        public bool bRankMatch => eRoomType == ERoomType.RankMatch;
    }

    /// <summary>The vote to dismiss the game.</summary>
    [ProtoContract]
    public class stDismissInfo
    {
        [ProtoMember(1)] public bool bStart;
        /// <summary>
        /// MinValue is never after now, so RemainSecond gives 0 until a vote sets a real expiry.
        /// </summary>
        [ProtoMember(2)] public DateTime expireTime = DateTime.MinValue;
        [ProtoMember(3)] public ulong firstRoleId;
        /// <summary>
        /// Each set holds a role id once, so a second vote of the same kind from the same role does
        /// not count twice.
        /// </summary>
        [ProtoMember(4)] public HashSet<ulong> setAgreeRoles = new HashSet<ulong>();
        [ProtoMember(5)] public HashSet<ulong> setNotRoles = new HashSet<ulong>();
        /// <summary>
        /// Clear leaves this field as it is. It is a plain serialised number, separate from the
        /// RemainSecond method, which works its result out from expireTime.
        /// </summary>
        [ProtoMember(6)] public int remainSecond;

        /// <summary>
        /// Both sets are emptied in place, so references to them held elsewhere see the empty sets.
        /// </summary>
        public void Clear()
        {
            bStart = false;
            expireTime = DateTime.MinValue;
            firstRoleId = 0;
            setAgreeRoles.Clear();
            setNotRoles.Clear();
        }

        /// <summary>Whole seconds left of the vote, 0 once it has run out.</summary>
        public int RemainSecond()
        {
            var now = DateTime.Now;
            // Compares with local DateTime.Now, so expireTime must also be in local time. The cast
            // truncates: an expiry 9.7 seconds ahead gives 9, and one already passed gives 0,
            // never a negative number.
            return expireTime > now ? (int)(expireTime - now).TotalSeconds : 0;
        }
    }

    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public ESeatPosition direction;
        [ProtoMember(3)] public ERoomRoleState roleState;
        [ProtoMember(4)] public int remainSecond;
        /// <summary>
        /// Hand cards travel as plain uint ids, not as ECardId, so no enum typing applies on the
        /// wire.
        /// </summary>
        [ProtoMember(5)] public List<uint> handCards = new List<uint>();
        [ProtoMember(6)] public int scales;
        [ProtoMember(7)] public int totalScales;
    }

    [ProtoContract]
    public class stRoleSettleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public int totalScales;
        [ProtoMember(4)] public bool bLandlord;
        [ProtoMember(5)] public double changeGT;
        [ProtoMember(6)] public List<uint> handCards = new List<uint>();
        [ProtoMember(7)] public double bottomScore;
    }

    [ProtoContract]
    public class stSettleInfo
    {
        [ProtoMember(1)] public ulong winRoleId;
        [ProtoMember(2)] public bool bSpring;
        [ProtoMember(3)] public bool bRSpring;
        [ProtoMember(4)] public List<stRoleSettleInfo> lstSettleRoles = new List<stRoleSettleInfo>();
    }

    /// <summary>The last play on the table and who made it.</summary>
    [ProtoContract]
    public class stOutCardItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public List<uint> lstCards = new List<uint>();

        /// <summary>
        /// Copies the given list, so later changes to the caller's list do not alter the record. A
        /// null list throws ArgumentNullException from the List constructor.
        /// </summary>
        public void RecordOutCard(ulong roleid, List<uint> lstCards)
        {
            this.roleid = roleid;
            this.lstCards = new List<uint>(lstCards);
        }

        /// <summary>
        /// Empties the list in place. After RecordOutCard that list is the record's own copy, so
        /// the caller's list is untouched.
        /// </summary>
        public void Clear()
        {
            roleid = 0;
            lstCards.Clear();
        }
    }

    /// <summary>The multiples every seat shares: doubled by each bomb and by a spring.</summary>
    [ProtoContract]
    public class stPublicScales
    {
        /// <summary>
        /// Both start at 1 so the product is 1 while nothing has doubled; a start of 0 in either
        /// would zero every total. Example: two bombs (bombScales 4) and a spring (springScales 2)
        /// give totalScales 4 × 2 = 8.
        /// </summary>
        [ProtoMember(1)] public int bombScales = 1;
        [ProtoMember(2)] public int springScales = 1;

        /// <summary>
        /// Worked out from the two fields on each read and never serialised, as it carries no
        /// ProtoMember.
        /// </summary>
        public int totalScales => bombScales * springScales;
    }

    [ProtoContract]
    public class stRobLordItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bRob;
        [ProtoMember(3)] public EScoreType score;
    }

    [ProtoContract]
    public class DoubleScalesInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bDoubleScales;
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public Dictionary<ulong, stRoomRoleInfo> mapRoles = new Dictionary<ulong, stRoomRoleInfo>();
        [ProtoMember(3)] public RoomConfig config = new RoomConfig();
        [ProtoMember(4)] public List<uint> bottomCards = new List<uint>();
        [ProtoMember(5)] public stSettleInfo settleInfo = new stSettleInfo();
        [ProtoMember(6)] public stOutCardItem lastOutCardItem = new stOutCardItem();
        [ProtoMember(7)] public stDismissInfo dismissInfo = new stDismissInfo();
        /// <summary>
        /// 0 on a fresh RoomInfo until a landlord is set.
        /// </summary>
        [ProtoMember(8)] public ulong lordRoleId;
    }

    [ProtoContract]
    public class ThreeLandlordGoldMatchSuccessNtf : ProtoBody
    {
        /// <summary>
        /// No initialiser, so this is null unless the sender fills it, while mapRoleInfos always
        /// starts as an empty dictionary.
        /// </summary>
        [ProtoMember(1)] public RoomInfo roomInfo;
        [ProtoMember(2)] public Dictionary<ulong, stRoleItem> mapRoleInfos = new Dictionary<ulong, stRoleItem>();
    }

    [ProtoContract]
    public class ThreeLandlordDismissGameSuccessNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bSuccess;
        [ProtoMember(2)] public stSettleInfo settleInfo;
    }

    [ProtoContract]
    public class ThreeLandlordRoundSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public stSettleInfo settleInfo;
    }

    [ProtoContract]
    public class ThreeLandlordOverLoadNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
    }

    [ProtoContract]
    public class ThreeLandlordCallLandlordNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bCall;
        [ProtoMember(3)] public EScoreType score;
    }

    [ProtoContract]
    public class ThreeLandlordRobLandlordNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bRob;
        [ProtoMember(3)] public EScoreType score;
    }

    [ProtoContract]
    public class ThreeLandlordRobLandlordResultNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong lordRoleId;
        /// <summary>
        /// An int here, while stRoleSettleInfo.bottomScore is a double, so copying one into the
        /// other needs a conversion.
        /// </summary>
        [ProtoMember(2)] public int bottomScore;
    }

    [ProtoContract]
    public class ThreeLandlordDoubleScalesNtf : ProtoBody
    {
        [ProtoMember(1)] public List<DoubleScalesInfo> info = new List<DoubleScalesInfo>();
    }

    [ProtoContract]
    public class ThreeLandlordHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bHandOut;
        [ProtoMember(3)] public ECardFormType cardForm;
        [ProtoMember(4)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract]
    public class ThreeLandlordNeedShowNewCardsNtf : ProtoBody
    {
        [ProtoMember(1)] public RoomInfo roomInfo;
    }

    [ProtoContract]
    public class ThreeLandlordChatNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint chatid;
    }

    [ProtoContract]
    public class ThreeLandlordEmoticonNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint iconid;
    }

    [ProtoContract]
    public class ThreeLandlordSpecialEffectsNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public uint itemId;
        [ProtoMember(3)] public ulong objplayerID;
    }

    [ProtoContract]
    public class ThreeLandlordDismissGameNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public int remainSecond;
    }

    [ProtoContract]
    public class ThreeLandlordDismissAgreeNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bAgree;
    }

    [ProtoContract]
    public class ThreeLandlordTimerHandOutNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bHandOut;
        [ProtoMember(2)] public List<uint> lstCards = new List<uint>();
    }

    [ProtoContract]
    public class ThreeLandlordTimerCallLandlordNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bCall;
    }

    [ProtoContract]
    public class ThreeLandlordTimerRobLandlordNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bRob;
    }

    [ProtoContract]
    public class ThreeLandlordNeedCallLandlordNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleId;
        /// <summary>
        /// Only field number 2 goes on the wire, so this member's name has no effect on encoding
        /// and is never matched by name.
        /// </summary>
        [ProtoMember(2)] public int remainSceond;
    }

    [ProtoContract]
    public class ThreeLandlordNeedRobLandlordNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleId;
        /// <summary>
        /// The lowest EScoreType the rob may use; its integer value is the score itself.
        /// </summary>
        [ProtoMember(2)] public EScoreType minScore;
        [ProtoMember(3)] public int remainSecond;
    }

    [ProtoContract]
    public class ThreeLandlordShowDoubleScalesNtf : ProtoBody
    {
        [ProtoMember(1)] public int remainSecond;
    }

    [ProtoContract]
    public class ThreeLandlordTotalScalesChangeNtf : ProtoBody
    {
        [ProtoMember(1)] public int totalScales;
    }

    [ProtoContract]
    public class ThreeLandlordNeedHandOutCardNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bMust;
        [ProtoMember(3)] public int remainSecond;
        [ProtoMember(4)] public List<uint> tipCards = new List<uint>();
    }

    [ProtoContract]
    public class ThreeLandlordGetRemainCardInfoNtf : ProtoBody
    {
        /// <summary>
        /// A count for each card number. protobuf-net writes a dictionary as repeated key-value
        /// entries, with each key as the enum's number.
        /// </summary>
        [ProtoMember(1)] public Dictionary<ECardNumberType, int> NumberTypeCountDic = new Dictionary<ECardNumberType, int>();
    }
}
