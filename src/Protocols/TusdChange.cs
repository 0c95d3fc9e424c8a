/*
 * Declares the protobuf record of one change to a player's TUSD balance and the enum that tags its
 * cause. Each record holds who, when, the amount changed, and the balance before and after the
 * change.
 */
using System;
using ProtoBuf;

namespace Protocols
{
    /// <summary>Why a player's TUSD (gold) changed.</summary>
    public enum ETusdChangeType
    {
        /// <summary>
        /// Values are set explicitly and are not in declaration order. Protobuf writes the enum as
        /// its number, so a stored record keeps its cause only while each name keeps its number.
        /// </summary>
        None = 0,
        InviteAward = 1,
        ActiveInviteAward = 2,
        TytCTVerifyRebate = 3,
        ETC_Match_Gold_Robot_Increase = 4,
        ETC_Match_Gold_Robot_Decrease = 5,
        GroupRace = 2600,
        REDPACKET_GUILD = 2500,
        en_Change_Gold_Landlord = 501,
        MatchFee = 502,
        ThreeLandlord = 1800,
        ThreeLandlordRondRebate = 1801,
        /// <summary>A robot's gold set into a game's range as it is taken in (In) or out (Out).</summary>
        ChangeAIIn = 6,
        ChangeAIOut = 7,
        DragonTigerFightChip = 2201,
        DragonTigerFightSettle = 2202,
        DragonTigerFightBackWater = 2203,
        DiceKingConfirmChip = 2101,
        DiceKingReport = 2102,
        DiceKingBackWater = 2103,
        REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN = 2301,
        REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO = 2302,
        ChangeType_DICE_GAME = 2303,
        ChangeType_Rebate = 2304,
        ChangeType_Hundred_CATTLE = 2305,
        RedpacketDeminingSendBonus = 2401,
        RedpacketDeminingPlayerGetBonus = 2402,
        redpacketDeminingItemCost = 2403,
        redpacketDeminingCostBackWater = 2404,
        VictoryXueLiu = 1900,
        ETCT_MATCH_CONSUME = 1901,
        queshen_player_settle = 2000,
        ETCT_GoldMatch_Rebate = 2001,
    }

    /// <summary>One change of a player's TUSD, as recorded by CurrencyChangeRecordGrain.</summary>
    [ProtoContract]
    public class stTusdChangeEventItem
    {
        /// <summary>
        /// Tags, not field order, fix the wire layout: beforeTusd carries tag 8 although it is the
        /// earlier balance, so changing a tag makes old records read wrongly. The string fields
        /// start as empty strings rather than null.
        /// </summary>
        [ProtoMember(1)] public string uuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong playerId;
        [ProtoMember(4)] public string nickName = "";
        [ProtoMember(5)] public ETusdChangeType eventType;
        [ProtoMember(6)] public double changeTusd;
        [ProtoMember(7)] public double AfterTusd;
        [ProtoMember(8)] public double beforeTusd;
    }
}
