/*
 * Protobuf contracts and enums for views of players and agents: a user's account with gold and
 * agent standing, an agent's profile, weekly invitation counts and a chain transaction entry. The
 * classes are plain data carried by tag number, and some enums give more than one name to the same
 * value.
 */
using System;
using ProtoBuf;

namespace Protocols.gm
{
    [ProtoContract]
    public class stChainWaterBillItem
    {
        [ProtoMember(1)] public string tx_hash = "";
    }

    /// <summary>Agent levels: a plain player, then the levels of the three-level rebate (up to THREE), FOUR and FIVE.</summary>
    public enum EAgentLevel
    {
        eNone = 0,
        /// <summary>
        /// Aliases share their number, so for value 0 Enum.ToString may return either name; compare
        /// and parse by value, not by name.
        /// </summary>
        玩家 = eNone,
        Junior = 1,
        EAL_JuniorAgents = Junior,
        Senior = 2,
        THREE = 3,
        FOUR = 4,
        ViceMaster = FOUR,
        FIVE = 5,
        Master = FIVE,
    }

    /// <summary>Whether an agent's rights are given (eAllow, the same as ACTIVATION) or stopped.</summary>
    public enum EAgencyState
    {
        eNull = 0,
        eAllow = 1,
        /// <summary>
        /// Only 0 and 1 are named, and the two names at 1 can be used interchangeably in
        /// comparisons and switches.
        /// </summary>
        ACTIVATION = eAllow,
    }

    /// <summary>An agent's invitations in one week.</summary>
    [ProtoContract]
    public class stPerformanceItem
    {
        /// <summary>
        /// The date is free text, and nothing in this code fixes its format.
        /// </summary>
        [ProtoMember(1)] public string date = "";
        [ProtoMember(2)] public int inviteRoleCount;
        [ProtoMember(3)] public int threeInviteRoleCount;
        [ProtoMember(4)] public int teamInviteRoleCount;
    }

    [ProtoContract]
    public class stUserData
    {
        [ProtoMember(1)] public ulong accountId;
        [ProtoMember(2)] public string nickName = "";
        /// <summary>
        /// The agent level travels as text, not as EAgentLevel, so nothing checks it against the
        /// enum when it is read.
        /// </summary>
        [ProtoMember(3)] public string strAgentLevel = "";
        [ProtoMember(4)] public double gold;
        [ProtoMember(5)] public double currency;
        [ProtoMember(6)] public EAccountState accountState;
        [ProtoMember(7)] public EAgencyState agentState;
        [ProtoMember(8)] public int downRoleCount;
        /// <summary>
        /// DateTime fields use protobuf-net's own DateTime encoding, so a reader needs the same
        /// library to get them back.
        /// </summary>
        [ProtoMember(9)] public DateTime createTime;
        [ProtoMember(10)] public DateTime offlineTime;
        [ProtoMember(11)] public ulong inviteRole;
        [ProtoMember(12)] public string agentName = "";
        [ProtoMember(13)] public string phone = "";
        [ProtoMember(14)] public string Region = "";
        [ProtoMember(15)] public bool isv;
        [ProtoMember(16)] public string bigVGuildPrefix = "";
    }

    [ProtoContract]
    public class stAgentData
    {
        /// <summary>
        /// Uses the same id type as stUserData.accountId, and the agency state and agent level have
        /// the same types as in the user view.
        /// </summary>
        [ProtoMember(1)] public ulong accountId;
        [ProtoMember(2)] public string name = "";
        [ProtoMember(3)] public string phone = "";
        [ProtoMember(4)] public string Region = "";
        [ProtoMember(5)] public EAgencyState agencyState;
        [ProtoMember(6)] public string strAgentLevel = "";
        [ProtoMember(7)] public string playerNiceName = "";
        [ProtoMember(8)] public DateTime createTime;
    }
}
