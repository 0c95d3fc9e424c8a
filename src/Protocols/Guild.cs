/*
 * Defines the protobuf-net shapes the guild feature exchanges: guild summaries and details,
 * members and their ranks, join applications, chat entries of four kinds, and guild red packets
 * with their shares. A stGuildDetailItem wraps a stGuildItem with the notice text and the
 * red-packet limits of stGuildConfig. GuildChatInfo keeps talks, expressions, strategies,
 * red-packet sends and red-packet receipts in separate lists, and each entry carries its own
 * chatUuid and dateTime, so no order across kinds is stored. GuildRedPacketItem is the only type
 * with logic: it counts itself finished once its received records reach its planned shares.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.Guild
{
    /// <summary>
    /// The wire carries the ProtoMember numbers and the integer values of these enums, not their
    /// names. Names can change freely, but a number must not be changed or reused while peers still
    /// read its old meaning.
    /// </summary>
    public enum EGuildType
    {
        /// <summary>
        /// Zero is the value an unset field reads as, so a guild whose type was never set counts as
        /// pve.
        /// </summary>
        pve = 0,
        BigV = 1,
    }

    public enum EGuildMemberType
    {
        /// <summary>
        /// common is the zero value, so an unset memberType reads as common, not as GUILD_MENBER
        /// (3). A check for GUILD_MENBER alone misses members whose type was never set.
        /// </summary>
        common = 0,
        GUILD_CHIEF = 1,
        GUILD_MANAGER = 2,
        GUILD_MENBER = 3,
    }

    /// <summary>Who may enter a guild: anyone, or who answers its question.</summary>
    public enum EnterConditionType
    {
        allow = 0,
        question = 1,
    }

    /// <summary>The kinds of strategy a member can post in the chat.</summary>
    public enum EGuildChatStrategyType
    {
        /// <summary>
        /// The only member is the zero value, which is also what every unset strategyType reads as.
        /// </summary>
        None = 0,
    }

    /// <summary>The kinds of guild red packet.</summary>
    public enum ERedPacketType
    {
        /// <summary>
        /// Normal is the only member and is the zero default of every type field below.
        /// </summary>
        Normal = 0,
    }

    [ProtoContract]
    public class stGuildItem
    {
        [ProtoMember(1)] public ulong guildUuid;
        [ProtoMember(2)] public string guildName = "";
        [ProtoMember(3)] public int memberCount;
        [ProtoMember(4)] public int memberMaxCount;
        /// <summary>
        /// createTime and existDays are carried side by side; nothing here computes one from the
        /// other, so the sender has to keep them consistent.
        /// </summary>
        [ProtoMember(5)] public DateTime createTime;
        [ProtoMember(6)] public int existDays;
        [ProtoMember(7)] public int unReadMsgCount;
        [ProtoMember(8)] public bool unReadMsgHasRedPacket;
        [ProtoMember(9)] public bool hasApply;
        /// <summary>
        /// Starts empty rather than null on a new instance, as do the other lists and the string
        /// fields initialised to "".
        /// </summary>
        [ProtoMember(10)] public List<ulong> managerIds = new List<ulong>();
        [ProtoMember(11)] public EnterConditionType enterType;
        [ProtoMember(12)] public string enterQuestion = "";
        [ProtoMember(13)] public EGuildType guildType;
        /// <summary>
        /// The same read-state fields (lastReadTime, unReadMsgHasAt, unReadMsgHasAtAll) also live
        /// in GuildChatInfo; nothing in this code links the two copies.
        /// </summary>
        [ProtoMember(14)] public bool unReadMsgHasAt;
        [ProtoMember(15)] public bool unReadMsgHasAtAll;
        [ProtoMember(16)] public DateTime lastReadTime;
        [ProtoMember(17)] public string chiefNickName = "";
        [ProtoMember(18)] public ulong chiefId;
    }

    /// <summary>The red-packet limits of a guild, from the guild config.</summary>
    [ProtoContract]
    public class stGuildConfig
    {
        [ProtoMember(1)] public int redPacketMaxCount;
        [ProtoMember(2)] public double redPacketMaxGold;
        [ProtoMember(3)] public double redPacketMinGold;
    }

    [ProtoContract]
    public class stGuildDetailItem
    {
        [ProtoMember(1)] public stGuildItem basicInfo = new stGuildItem();
        [ProtoMember(2)] public string publicNotice = "";
        [ProtoMember(3)] public stGuildConfig config = new stGuildConfig();
    }

    [ProtoContract]
    public class stGuildMember
    {
        [ProtoMember(1)] public ulong playerId;
        [ProtoMember(2)] public double activePoint;
        [ProtoMember(3)] public EGuildMemberType memberType;
    }

    [ProtoContract]
    public class GuildEnterApplyItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string headImgUrl = "";
        [ProtoMember(3)] public string nickName = "";
        [ProtoMember(4)] public string answer = "";
    }

    [ProtoContract]
    public class GuildChatTalkItem
    {
        [ProtoMember(1)] public string chatUuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong chatPlayerId;
        [ProtoMember(4)] public string content = "";
        [ProtoMember(5)] public string chatNickName = "";
        [ProtoMember(6)] public string headImgUrl = "";
    }

    [ProtoContract]
    public class GuildChatExpressionItem
    {
        [ProtoMember(1)] public string chatUuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong chatPlayerId;
        [ProtoMember(4)] public uint expressionId;
        [ProtoMember(5)] public string chatNickName = "";
        [ProtoMember(6)] public string headImgUrl = "";
    }

    [ProtoContract]
    public class GuildChatStrategyItem
    {
        [ProtoMember(1)] public string chatUuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong chatPlayerId;
        [ProtoMember(4)] public EGuildChatStrategyType strategyType;
        [ProtoMember(5)] public string chatNickName = "";
        [ProtoMember(6)] public string headImgUrl = "";
    }

    [ProtoContract]
    public class GuildRedPacketSendRecordItem
    {
        [ProtoMember(1)] public string chatUuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong senderPlayerId;
        [ProtoMember(4)] public string senderNickName = "";
        [ProtoMember(5)] public string senderHeadImgUrl = "";
        [ProtoMember(6)] public string redPacketUuid = "";
        [ProtoMember(7)] public string redPacketContent = "";
        [ProtoMember(8)] public ERedPacketType type;
    }

    [ProtoContract]
    public class GuildRedPacketReceiveRecordItem
    {
        [ProtoMember(1)] public string chatUuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong senderPlayerId;
        [ProtoMember(4)] public ulong receiverPlayerId;
        [ProtoMember(5)] public string senderNickName = "";
        [ProtoMember(6)] public string receiverNickName = "";
        [ProtoMember(7)] public ERedPacketType type;
        /// <summary>
        /// A stored flag sent with the receipt; it is not recomputed from the GuildRedPacketItem
        /// that BOver works on.
        /// </summary>
        [ProtoMember(8)] public bool bOver;
    }

    /// <summary>A member's view of the guild chat.</summary>
    [ProtoContract]
    public class GuildChatInfo
    {
        [ProtoMember(1)] public List<GuildChatTalkItem> lstTalks = new List<GuildChatTalkItem>();
        [ProtoMember(2)] public List<GuildRedPacketSendRecordItem> lstRedPacketSendItems = new List<GuildRedPacketSendRecordItem>();
        [ProtoMember(3)] public List<GuildRedPacketReceiveRecordItem> lstRedPacketReceiveItems = new List<GuildRedPacketReceiveRecordItem>();
        [ProtoMember(4)] public List<GuildChatExpressionItem> lstExpressions = new List<GuildChatExpressionItem>();
        [ProtoMember(5)] public List<GuildChatStrategyItem> lstStrategys = new List<GuildChatStrategyItem>();
        [ProtoMember(6)] public DateTime lastReadTime;
        [ProtoMember(7)] public bool unReadMsgHasAt;
        [ProtoMember(8)] public bool unReadMsgHasAtAll;
    }

    /// <summary>One share of a red packet that a member received.</summary>
    [ProtoContract]
    public class SingleRedPacketRecordItem
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string headImgUrl = "";
        [ProtoMember(3)] public string nickName = "";
        [ProtoMember(4)] public double currency;
        [ProtoMember(5)] public DateTime dateTime;
        [ProtoMember(6)] public bool bMax;
    }

    /// <summary>A red packet sent into a guild: its shares (currencyLst) and who received which.</summary>
    [ProtoContract]
    public class GuildRedPacketItem
    {
        [ProtoMember(1)] public string redPacketUuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ERedPacketType type;
        [ProtoMember(4)] public ulong senderPlayerId;
        [ProtoMember(5)] public ulong guildUuid;
        [ProtoMember(6)] public string redPacketContent = "";
        [ProtoMember(7)] public double totalCurrency;
        [ProtoMember(8)] public int totalCount;
        [ProtoMember(9)] public string senderNickName = "";
        [ProtoMember(10)] public string senderHeadImgUrl = "";
        /// <summary>
        /// The planned shares, one entry per share. BOver compares against this list's Count, not
        /// against totalCount, so the two must agree for BOver to mean the packet is used up;
        /// nothing checks that the entries add up to totalCurrency.
        /// </summary>
        [ProtoMember(11)] public List<double> currencyLst = new List<double>();
        [ProtoMember(12)] public bool hasMax;
        /// <summary>
        /// Holds one record per share received; CurrentCount is this list's Count. BOver is true
        /// once that count reaches currencyLst.Count: with three shares and two records, 2 &gt;= 3
        /// is false, and a third record makes it true. An empty currencyLst makes BOver true before
        /// anyone receives anything.
        /// </summary>
        [ProtoMember(13)] public List<SingleRedPacketRecordItem> recordItems = new List<SingleRedPacketRecordItem>();

        /// <summary>The shares received so far.</summary>
        public int CurrentCount() => recordItems.Count;

        /// <summary>Whether every share has been received.</summary>
        public bool BOver() => CurrentCount() >= currencyLst.Count;
    }
}
