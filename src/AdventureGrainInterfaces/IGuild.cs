/*
 * Declares the guild grain contracts. A center grain (integer key) holds the guild uuids and
 * names, and one grain per guild (string key) keeps its members, managers, enter applies, chat and
 * activity. A grain keeps the official guilds, and a center keeps guild red packets. Guilds are
 * named by a UInt64 uuid throughout, even though the per-guild grain's key is a string.
 * AddRedPacket returns a string, and the red packet lookups and the guild grain's SendRedPacket
 * take a red packet uuid as a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.Guild;

namespace AdventureGrainInterfaces
{
    /// <summary>All guilds: their uuids and names.</summary>
    public interface IGuildCenter : IGrainWithIntegerKey
    {
        /// <summary>
        /// RandomUuid returns a UInt64, the type that AddGuild, Contains, RemoveGuild and the
        /// per-guild FirstInit take as the guild uuid.
        /// </summary>
        Task<UInt64> RandomUuid();
        Task<bool> Contains(UInt64 guildUuid);
        Task AddGuild(UInt64 guildUuid, string guildName);
        Task RemoveGuild(UInt64 guildUuid);
        Task ChangeGuildName(UInt64 guildUuid, string guildName);
        /// <summary>
        /// Takes a free-text searchCondition and returns matching guild uuids; GetAllGuilds returns
        /// uuids with no condition.
        /// </summary>
        Task<List<UInt64>> GetAllMatchGuilds(string searchCondition);
        Task<List<UInt64>> GetAllGuilds();
    }

    /// <summary>A guild: its members, applies and chat. Keyed by the guild uuid as a string.</summary>
    public interface IGuildGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Takes the uuid as a ulong beside the grain's string key, together with the name and an
        /// EGuildType.
        /// </summary>
        Task FirstInit(ulong guildUuid, string guildName, EGuildType guildType);
        Task ModifyPublicNotice(string notice);
        Task<stGuildItem> GetBasicInfo(ulong playerId);
        Task<string> GetGuildName();
        Task<DateTime> GetGuildCreateTime();
        Task<stGuildDetailItem> GetDetailInfo(ulong playerId);
        /// <summary>
        /// A member joins with an EGuildMemberType; ManagerCount, AppointManager and bManager deal
        /// with the manager rank.
        /// </summary>
        Task AddMember(ulong playerId, EGuildMemberType memberType);
        Task<int> ManagerCount();
        Task<bool> AppointManager(ulong playerId, bool bAppoint);
        Task<bool> IsFull();
        Task<List<stGuildMember>> GetGuildMembers();
        Task<List<ulong>> GetAllMasters();
        Task<bool> IsChief(ulong playerId);
        Task<ulong> GetChiefId();
        Task<string> GetChiefName();
        Task<List<ulong>> GetMembers();
        Task RemoveMember(ulong playerId);
        Task<bool> ContainsMember(ulong playerId);
        Task<bool> TransferChief(ulong chiefId, ulong memberId);
        Task<bool> bManager(ulong playerId);
        Task Talk(ulong accountId, string content, string nickName, string headImgUrl);
        Task SendExpression(ulong accountId, uint expressionId, string nickName, string headImgUrl);
        Task SendStrategy(ulong accountId, EGuildChatStrategyType type, string nickName, string headImgUrl);
        /// <summary>
        /// redPacketUuid is a string, the type that IGuildRedPacketCenter.AddRedPacket returns and
        /// GetRedPacket takes.
        /// </summary>
        Task SendRedPacket(ulong accountId, string nickName, string headImgUrl, string redPacketUuid, string redPacketContent, ERedPacketType type);
        /// <summary>
        /// Names both sides of a receipt, sender and receiver each with id and nickname, plus the
        /// bOver flag and the packet type.
        /// </summary>
        Task ReceiveRedPacket(ulong senderPlayerId, string senderNickName, ulong receiverPlayerId, string receiverNickName, bool bOver, ERedPacketType type);
        /// <summary>
        /// Takes the asking player's id, a bAll flag and a start time; UnReadMsgCount takes the
        /// player id alone.
        /// </summary>
        Task<GuildChatInfo> GetChatRecords(ulong playerId, bool bAll, DateTime timeStart);
        Task<int> UnReadMsgCount(ulong playerId);
        Task Close();
        /// <summary>
        /// Takes many player ids in one call, with a double signCost.
        /// </summary>
        Task AddActivePoint(List<ulong> lstPlayerIds, double signCost);
        /// <summary>
        /// The EnterConditionType and question set here have the types of the (type, question) pair
        /// that GetGuildEnterCondition returns.
        /// </summary>
        Task ChangeGuildInfo(string guildName, EnterConditionType enterType, string enterQuestion);
        Task<bool> PowEnough(ulong playerId, ulong targetId);
        /// <summary>
        /// An apply carries the applicant's answer; GetEnterApplyLst returns the applies, and
        /// DealEnterApply takes a roleid with bAgree and returns a bool.
        /// </summary>
        Task ApplyEnter(ulong roleid, string headImgUrl, string nickName, string answer);
        Task<List<GuildEnterApplyItem>> GetEnterApplyLst();
        Task<(EnterConditionType type, string question)> GetGuildEnterCondition();
        Task<bool> DealEnterApply(ulong roleid, bool bAgree);
        Task<bool> IsBigVGuild();
        Task TryAddChatActive(ulong roleId);
        Task TryAddSendRedPacketActive(ulong roleId);
        Task TryAddReceiveRedPacketActive(ulong roleId);
        Task<double> GetGuildActive();
    }

    /// <summary>The official guilds: their uuids and the numbering of their names.</summary>
    public interface IOfficialGuildGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Official guilds are named by ulong uuid; GenerateOfficialGuildName takes no argument and
        /// returns a string.
        /// </summary>
        Task AddGuild(ulong guildUuid);
        Task<List<ulong>> GetGuildUuids();
        Task<string> GenerateOfficialGuildName();
        Task<bool> IsInOfficialGuild(ulong guildUuid);
    }

    /// <summary>The red packets sent into guilds, and their shares.</summary>
    public interface IGuildRedPacketCenter : IGrainWithIntegerKey
    {
        Task OnClockCallbackGuildRedPacket();
        /// <summary>
        /// Takes the total as a double currency and an int share count, and returns the new
        /// packet's uuid as a string.
        /// </summary>
        Task<string> AddRedPacket(ERedPacketType type, ulong senderPlayerId, ulong guildUuid, string redPacketContent, double totalCurrency, int totalCount);
        Task<GuildRedPacketItem> GetRedPacket(string redpacketUuid);
        Task<List<GuildRedPacketItem>> GetRedPacketLst(List<string> redpacketUuidLst);
        Task<List<string>> GetAllRedPacketUuids();
        /// <summary>
        /// Takes a packet's string uuid and the receiving role, and returns a double.
        /// </summary>
        Task<double> ReceiveRedPacket(string redUuid, ulong roleid, string headImgUrl, string nickName);
    }
}
