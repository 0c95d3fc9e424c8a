/*
 * Protobuf-net contracts for the statistics of the gm area. They hold daily, weekly and all-time
 * counts of roles and online peaks, invite gold, allottable currency, and red-packet outputs and
 * withdrawals. They also hold per-game counts and retention rates, plus an enum naming where gold
 * flowed back from. The types carry data only; no member is computed.
 */
using System;
using ProtoBuf;

namespace Protocols.gm
{
    /// <summary>Where gold flowed back to the system from.</summary>
    public enum EBackWaterType
    {
        GM = 1,
        邀请赛 = 2,
        机器人 = 3,
        摇摆神手机器人 = 4,
        比赛报名回流 = 5,
        百人牛牛机器人 = 6,
        龙虎斗机器人 = 7,
        /// <summary>
        /// An alias: DragonTigerFight and 龙虎斗机器人 are both 7, so either name matches a stored 7.
        /// Enum.ToString on 7 may give either name.
        /// </summary>
        DragonTigerFight = 龙虎斗机器人,
        红包扫雷机器人 = 8,
        Act_RobotHomeLose = 9,
        /// <summary>
        /// Values do not follow declaration order, since 1800 sits between 9 and 10, so code must
        /// go by the numbers, not by positions. A new member needs a value not yet used, or it
        /// silently becomes an alias of an existing one.
        /// </summary>
        GoldLandlord = 1800,
        AccidentClose = 10,
        Xueliu = 1900,
        QueShen = 2000,
    }

    /// <summary>
    /// One day's statistics. Role counts and the online peak are ints, while gold and currency
    /// totals are doubles.
    /// </summary>
    [ProtoContract]
    public class stOneDayData
    {
        [ProtoMember(1)] public DateTime date;
        [ProtoMember(2)] public int dayNewAddRoleCount;
        [ProtoMember(3)] public int dayActiveRoleCount;
        [ProtoMember(4)] public int dayMaxRoleOnlineCount;
        [ProtoMember(5)] public int dayNewAddActiveRoleCount;
        [ProtoMember(6)] public double dayInviteGold;
        [ProtoMember(7)] public double dayCanAllotCurrency;
        [ProtoMember(8)] public double dayAllOutPutRedPacketUSDT;
        [ProtoMember(9)] public double dayAllWithdrawRedPacketUSDT;
        /// <summary>
        /// The RMB totals here and in stHistoryData are long integers, while the USDT totals are
        /// doubles. A new red-packet field for either currency keeps the same split.
        /// </summary>
        [ProtoMember(10)] public long dayAllOutPutRedPacketRMB;
        [ProtoMember(11)] public long dayAllWithdrawRedPacketRMB;
    }

    [ProtoContract]
    public class stOneWeekData
    {
        [ProtoMember(1)] public DateTime date;
        [ProtoMember(2)] public int weekNewAddRoleCount;
        [ProtoMember(3)] public int weekNewAddActiveRoleCount;
        [ProtoMember(4)] public int weekActiveRoleCount;
        [ProtoMember(5)] public int weekMaxRoleOnlineCount;
        [ProtoMember(6)] public double weekInviteGold;
        /// <summary>
        /// Carries the week as text besides the DateTime in field 1. The two are set separately,
        /// and nothing here keeps them in agreement.
        /// </summary>
        [ProtoMember(7)] public string dateStr = "";
        [ProtoMember(8)] public double weekCanAllotCurrency;
    }

    [ProtoContract]
    public class stHistoryData
    {
        [ProtoMember(1)] public int totalRegisterRoleCount;
        [ProtoMember(2)] public int totalNewAddActiveRoleCount;
        [ProtoMember(3)] public int maxRoleOnlineCount;
        [ProtoMember(4)] public double totalInviteGold;
        [ProtoMember(5)] public double gmDelGold;
        [ProtoMember(6)] public double inviteRaceGold;
        [ProtoMember(7)] public double robotGold;
        [ProtoMember(8)] public double diceKingRobotGold;
        [ProtoMember(9)] public double RaceSignGold;
        [ProtoMember(10)] public double shopBuyCurrency;
        [ProtoMember(11)] public double totalOutGold;
        [ProtoMember(12)] public double totalReturnGold;
        [ProtoMember(13)] public double totalRemainGold;
        [ProtoMember(14)] public double canAllotCurrency;
        [ProtoMember(15)] public double allOutPutRedPacketUSDT;
        [ProtoMember(16)] public double allWithdrawRedPacketUSDT;
        [ProtoMember(17)] public long allOutPutRedPacketRMB;
        [ProtoMember(18)] public long allWithdrawRedPacketRMB;
        [ProtoMember(19)] public double dragonTigerRobotGold;
    }

    [ProtoContract]
    public class stGameManageData
    {
        [ProtoMember(1)] public EGameName gameName;
        /// <summary>
        /// Game totals are longs and real-role counts are ints, in both the online pair and the
        /// single pair.
        /// </summary>
        [ProtoMember(2)] public long onlineGameTotalCount;
        [ProtoMember(3)] public int onlineRealRoleCount;
        [ProtoMember(4)] public long singleGameTotalCount;
        [ProtoMember(5)] public int singleRealRoleCount;
    }

    /// <summary>Of the players registered on a day, the per cent still active 2, 3, 7, 15 and 30 days on.</summary>
    [ProtoContract]
    public class PersistenceInfo
    {
        [ProtoMember(1)] public DateTime date;
        [ProtoMember(2)] public double twoDayPersist;
        [ProtoMember(3)] public double threeDayPersist;
        [ProtoMember(4)] public double sevenDayPersist;
        [ProtoMember(5)] public double fifteenDayPersist;
        [ProtoMember(6)] public double thirtyDayPersist;
    }

    /// <summary>One GM action of a day.</summary>
    [ProtoContract]
    public class stGmHandleLog
    {
    }
}
