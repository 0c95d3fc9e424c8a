/*
 * Declares the Orleans contracts for one player's data, split across many grains: the core player,
 * account, activity, agent, attributes, comments, counters, guilds, invites, mines, messages, the
 * two per-game buff grains, race, rank race, red packets, room and VIP. Every grain interface here
 * uses a string key, and every grain method returns a Task, so callers await each call. IMsgSender
 * is the one plain interface: its single method is synchronous and returns nothing. Room and match
 * state is spread across grains: IPlayerGrain sets the room uuid and enters states, while
 * IPlayerRoomGrain reads the room uuid, match id and play mode back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLib;
using Orleans;
using Protocols;
using Protocols.GameBox.Race;
using Protocols.gm;
using Protocols.RedpacketDemining;

namespace AdventureGrainInterfaces.PlayerGrain
{
    /// <summary>What a player's state uses to push a notification to its client.</summary>
    public interface IMsgSender
    {
        /// <summary>
        /// Returns void rather than a Task, so the caller cannot await or observe whether the
        /// message was delivered.
        /// </summary>
        void SendMsgToClient(ProtoBody msg);
    }

    /// <summary>A player: account, login, state and client messages. Keyed by the player id as a string.</summary>
    public interface IPlayerGrain : IGrainWithStringKey
    {
        Task<Guid> GetStreamId();
        Task<bool> IsNull();
        Task<ulong> GetAccountId();
        /// <summary>
        /// The account id is passed as a ulong, while the grain itself is addressed by a string
        /// key, so at the call site the two are separate values.
        /// </summary>
        Task FirstInit(ulong accountId, EPID platformType, string account, string nickName, string password);
        Task Online(string sessionId, string clientIp);
        Task Offline();
        /// <summary>
        /// Unlike Offline, this takes a session id, so the caller names which session the check
        /// concerns.
        /// </summary>
        Task CheckOffline(string sessionId);
        Task<bool> IsOnine();
        Task<string> clientIp();
        Task<bool> IsAgent();
        Task<bool> IsAgentLeader();
        Task<bool> IsAgentSecondLeader();
        Task<bool> IsPlayer();
        Task EnterRoomState(EGameType gameType, ulong roomUuid, EPlayeModle playeModle);
        Task<stPlayerStatus> EnterPlayState();
        Task ExitRaceState();
        Task EnterRaceState(ERaceType raceType, ulong raceUuid, EGameType gameType);
        /// <summary>
        /// Doing the check and the entry in one grain call means no other call to this grain runs
        /// between them under Orleans's default one-turn-at-a-time scheduling. A separate
        /// IsInRaceState call followed by EnterRaceState would leave a gap between the two turns.
        /// </summary>
        Task<bool> CheckAndEnterRaceState(ERaceType raceType, ulong raceUuid, EGameType gameType);
        Task SetRoomUuid(ulong roomUuid);
        /// <summary>
        /// Callers that omit matchId pass 0.
        /// </summary>
        Task EnterMatchState(EGameType gameType, EPlayeModle playModle, uint matchId = 0);
        Task<bool> IsInRoomState();
        Task<bool> IsInPlayState();
        Task<bool> IsInMatchState();
        Task<bool> IsInRaceState();
        Task<stRoleItem> GetRoleInfo();
        Task SetGateSessionId(string sessionId);
        Task<string> GateSessionId();
        Task<stLoginCheckInfo> LoginCheckInfo();
        Task<stUserData> GetstUserData();
        Task<stPlayerEthereumTokenItem> GetEthereumTokenItem();
        Task<stAgentData> GetstAgentData();
        Task<stRoomRoleItem> GetRoomRoleItem();
        /// <summary>
        /// The tuple elements are unnamed, so callers read them by position: a long, three strings,
        /// then the agent level.
        /// </summary>
        Task<(long, string, string, string, EAgentLevel)> GetRmbRedPackageCashInfo();
        Task<Guid> GetMsgStreamId();
        /// <summary>
        /// Takes a ProtoMsg, whereas IMsgSender.SendMsgToClient takes a ProtoBody.
        /// </summary>
        Task SendMsgToPlayer(ProtoMsg msg);
        Task<EPlayeModle> GetPlayerRoomPlayeModule();
        /// <summary>The chain of inviters going up: the direct inviter first, then that player's inviter, and so on.</summary>
        Task<List<ulong>> GetInviteUpPlayers();
    }

    public interface IPlayerAccountGrain : IGrainWithStringKey
    {
        Task<string> GetPassword();
        Task SetPassword(string password);
        Task SetHeadImgUrl(string headImgUrl);
        Task<DateTime> GetCreateTime();
        Task RefreshWeixinCodeLogin(string weixinAccessToken, DateTime weixinAccessTokenExpireTime);
        Task<string> GetWeixinHeadImgUrl();
        Task<EAccountState> GetAccountState();
        Task SetAccountState(EAccountState accountState);
        Task SetAddressInfo(string address, float longitude, float latitude);
        /// <summary>
        /// The tuple's types, a string and two floats, line up with SetAddressInfo's parameters:
        /// address, longitude, latitude.
        /// </summary>
        Task<(string, float, float)> GetAddressInfo();
        Task SetIdInfo(string identityNumber, string name);
        Task SetTelehphone(string telehphone);
        Task<bool> GetbCertification();
        /// <summary>
        /// SetIdInfo takes two strings, but this returns three, so not all of the result is written
        /// by SetIdInfo.
        /// </summary>
        Task<(string, string, string)> GetIdInfo();
    }

    public interface IPlayerActivityGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Amounts in this grain are longs, while the attribute grain's currency amounts are
        /// doubles.
        /// </summary>
        Task RmbRedPackageCash(long count);
        Task AddRmbRedPackage(long count);
        Task<long> GetRedPackageRmb();
        Task<long> GetAllRedPackageRmb();
        Task<List<RmbRedPackageNtfItem>> GetRmbNtfItems();
        Task AddRmbNtfItem(bool bInvitor, long awardCount, string nickName);
        Task RmbRedPackageExchangeUsdt(long count);
    }

    public interface IPlayerAgentGrain : IGrainWithStringKey
    {
        Task CreateAgent(EAgentLevel agentLevel, string phone, string name, string area);
        Task Impower();
        Task StopPower();
        Task<EAgencyState> GetAgencyState();
        Task SetAgentLevel(EAgentLevel agentLevel);
        Task<EAgentLevel> GetAgentLevel();
        Task<double> GetDirectlyPercent();
        Task<double> GetIntervalPercent();
        Task<double> GetThreePercent();
        Task<double> GetTeamPercent();
        Task ChangeBaseInfo(string phone, string name, string area);
        Task<DateTime> GetCreatTime();
        Task<string> GetPhone();
        Task<string> GetName();
        Task<string> GetArea();
        Task SetPublicOpenId(string publicOpenId);
        Task<string> GetPublicOpenId();
        Task<(EAgencyState, EAgentLevel)> GetAgentData();
        Task<stPerformanceItem> GetCurrentWeekPerforMance();
        /// <summary>
        /// The range bounds are dates carried as ints rather than DateTime.
        /// </summary>
        Task<List<stPerformanceItem>> GetEveryWeekDatas(int startIntDate, int endIntDate);
        Task<UpgradeCondition> GetUpLevelInfo();
        /// <summary>
        /// ClearUpLevelInfo and SetUpAgentLevel share their names with UpgradeCondition's Clear and
        /// SetUpAgentLevel, the type GetUpLevelInfo returns. There, setting a level also sets
        /// bUpLevel to true, and Clear resets it to false with eNone.
        /// </summary>
        Task ClearUpLevelInfo();
        Task SetUpAgentLevel(EAgentLevel upAgentLevel);
        Task<int> GetAgentTotalRegisterCount();
        Task<string> GetAgentStrLevel();
        Task AddRechargeRecord(string rechargeRecord);
        Task<List<string>> GetLstRechargeRecords();
        Task AddChainCollectRecord(string collectUuid);
        Task AddChainCashRecord(string cashUuid);
        Task<List<string>> GetChainCollectRecords();
        Task<List<string>> GetChainCashRecords();
        Task ThreeRecordPlayerCount();
        Task DirectRecordPlayerCount();
        Task TeamRecordPlayerCount();
        Task<double> GetAllRedPackageGold();
        Task RecordRedPackageGold(double gold);
        Task<List<string>> GetLstRebateRecords();
        /// <summary>
        /// Takes a count and returns a pair: whether a level-up applies, and an agent level.
        /// </summary>
        Task<(bool, EAgentLevel)> CheckCanUpLevel(int threeCount);
    }

    public interface IPlayerAttributeGrain : IGrainWithStringKey
    {
        Task SetWeixinInfo(string nickName, ERoleSex sex, stWeixinInfo weixinInfo);
        Task<string> GetNickName();
        Task ChangeNickName(string nickName);
        Task<ERoleSex> GetSex();
        Task SetPlayState(EPlayerState playState);
        Task<EPlayerState> GetPlayState();
        Task<DateTime> GetOfflineTime();
        Task RecordGoldChange(double gold, ETusdChangeType eventType);
        Task AddTusd(double tusd, ETusdChangeType changeType);
        /// <summary>
        /// Compare HasEnoughTusd: calling it and then a separate change would leave a gap between
        /// two grain turns in which other calls to this grain can run.
        /// </summary>
        Task<bool> CheckDelTusd(double tusd, ETusdChangeType changeType);
        /// <summary>
        /// The robot's currency is corrected against a min and max range. Separate change types are
        /// given for an addition and for a removal.
        /// </summary>
        Task CorrectRobotCurrency(double minCurrency, double maxCurrency, ETusdChangeType addType, ETusdChangeType delType);
        Task<double> GetTusd();
        Task<bool> HasEnoughTusd(double needTusd);
        Task<List<string>> GetlstTusdChangeRecords();
        Task<List<string>> GetlstCurrencyChangeOutRecords();
        Task<List<string>> GetlstCurrencyChangeInsertRecords();
        Task SetlstCurrencyChangeOutRecords(List<string> lst);
        Task SetlstCurrencyChangeInsertRecords(List<string> lst);
        Task RecordSignTime();
        Task<DateTime> GetLastSignTime();
        Task SetEthereumAddr(string ethereumAddr);
        Task<string> GetEthereumAddr();
        Task SetRecordTusd(double tusd);
        Task AddRecordTusd(double tusd);
        Task DelRecordTusd(double tusd);
        Task<double> GetRecordTusd();
        Task<List<stItemInfo>> GetItems();
        Task<bool> HasEnoughItem(uint ItemId, int count);
        /// <summary>
        /// RemoveItem returns a bool, as HasEnoughItem does, so a caller can learn the outcome from
        /// this one call.
        /// </summary>
        Task<bool> RemoveItem(uint ItemId, int count);
        Task AddItem(uint ItemId, int count);
        /// <summary>
        /// One count applies to every id in the list.
        /// </summary>
        Task AddItems(List<uint> lstItemIds, int count);
        Task RecordPlayGame(EGameName gameName);
        Task<List<EGameName>> GetGameRecordLst();
        Task SetConsigneeInfo(string name, string phoneNum, string address);
        Task<(string, string, string)> GetConsigneeInfo();
        Task<DateTime> GetLastOnLineTime();
    }

    public interface IPlayerCommentGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Returns a bool rather than nothing, so a caller can tell the outcome of each add.
        /// </summary>
        Task<bool> AddCommentUuid(ulong commentUuid);
        Task<List<ulong>> GetCommentUuidLst();
    }

    public interface IPlayerCounterGrain : IGrainWithStringKey
    {
        /// <summary>
        /// GetCounter takes no period, while each adder names a day, week or month period.
        /// </summary>
        Task<int> GetCounter(ECounterType id);
        Task<bool> AddCounterDay(ECounterType id, int num);
        Task<bool> AddCounterWeek(ECounterType id, int num);
        Task<bool> AddCounterMonth(ECounterType id, int num);
    }

    public interface IPlayerGuildGrain : IGrainWithStringKey
    {
        Task AddGuild(ulong guildUuid);
        Task AddBigVGuild(ulong guildUuid);
        Task<List<ulong>> GetGuilds();
        Task RemoveGuild(ulong guildUuid);
        Task<bool> IsJoinedOfficialGuild();
        Task RecordJoinedOfficialGuild();
        /// <summary>
        /// The four tuple elements are unnamed and are read by position.
        /// </summary>
        Task<(string, string, bool, DateTime)> GetMemberInfo();
        Task<List<string>> GetRedPacketRecordLst(ulong guildUuid);
        Task RemoveRedPacketRecord(string redPacketId);
        Task RecordRedPacket(ulong guildUuid, string redPacketUuid);
        Task<bool> IsBigV();
        /// <summary>
        /// The flag and the guild-name prefix are set together.
        /// </summary>
        Task SetBigV(bool bValue, string bigVGuildPrefix);
        Task<bool> IsNeedBigvGuildSign();
        Task SetNeedBigvGuildSign(bool bValue);
        Task<List<ulong>> GetBigVGuilds();
        Task<string> GenerateBigVGuildName();
    }

    public interface IPlayerInviteGrain : IGrainWithStringKey
    {
        Task<List<ulong>> GetInviteRoles();
        Task<ulong> GetInviteSelfRoleId();
        Task SetInviteSelfRoleId(ulong inviteSelfRoleId);
        Task AddAwardInfo(AwardInfo awardInfo);
        Task<List<AwardInfo>> GetAwardLst();
        Task AddDirectGold(double gold);
        /// <summary>
        /// Takes the id of another player, the one whose play is being handled.
        /// </summary>
        Task DirectlyRolePlayHandler(ulong playerId);
    }

    public interface IPlayerMineGrain : IGrainWithStringKey
    {
        Task<int> GetFreeWinCount();
        /// <summary>
        /// Returns the count as an int, so the caller gets the new value without a second
        /// GetFreeWinCount call.
        /// </summary>
        Task<int> AddFreeWinCount();
        Task<bool> IsInviterRecvRmbRedPackage();
        Task SetInviterRecvRmbRedPackage();
    }

    public interface IPlayerMsgGrain : IGrainWithStringKey
    {
        Task<bool> HasUnReadMsg();
        Task AddPersonalMsg(MsgItem item);
        Task<DateTime> GetLastRefreshTime();
        Task<MsgItem> FindMsg(string msgUuid);
        /// <summary>
        /// Each message is paired with a bool flag.
        /// </summary>
        Task<List<(MsgItem, bool)>> GetMsgStates();
        Task AddRefreshMsgs(List<MsgItem> msgs);
        Task<List<stMsgData>> GetMsgDatas();
        Task<stMsgDetailData> GetMsgDetailData(string msguuid);
        Task ReadAllMsg();
        Task<bool> IsAttachAlreadyDraw(string msgUuid);
        Task DrawAttach(string msgUuid);
        Task<bool> IsHasUndrawAttachMail();
    }

    public interface IPlayerQueShenGrain : IGrainWithStringKey
    {
        /// <summary>
        /// The buff types are fully qualified because the MJQueShen and MJXueLiu namespaces both
        /// define PlayerGameBuffInfo and EPlayerGameBuff. IPlayerXueLiuGrain mirrors these three
        /// methods.
        /// </summary>
        Task<Protocols.MJQueShen.PlayerGameBuffInfo> GetPlayerQueShenBuffInfo(uint matchId);
        /// <summary>
        /// isClear is passed alongside the value, so one call covers both adding to the accumulated
        /// value and clearing it.
        /// </summary>
        Task UpdatePlayerQueShenAccumulatedValue(uint matchId, double value, bool isClear);
        Task UpdatePlayerQueShenBuffState(uint matchId, Protocols.MJQueShen.EPlayerGameBuff playerBuff);
    }

    public interface IPlayerRaceGrain : IGrainWithStringKey
    {
        Task AddRaceItem(ERaceType raceType, ulong raceUuid, uint raceId);
        Task RemoveRaceItem(ERaceType raceType, ulong raceUuid);
        Task<bool> ContainsRace(ERaceType raceType, ulong raceUuid);
        Task<List<stRoleRaceItem>> GetRaceItems();
        Task<List<ulong>> GetSignRaces(ERaceType raceType);
        Task SetRaceNear(ERaceType raceType, ulong raceUuid, bool raceNear);
        Task<(string, DateTime, ulong)> GetInvteRaceRoleInfo();
    }

    public interface IPlayerRankRaceGrain : IGrainWithStringKey
    {
        Task RecordWinCount(EGameType gameType, bool bWin);
        Task<int> GetConsecutiveWinCount(EGameType gameType);
        Task<double> GetWinRatio(EGameType gameType);
        Task<bool> GetFirstPlay(EGameType gameType);
        /// <summary>
        /// The rank position is computed from a star total supplied by the caller.
        /// </summary>
        Task<RankPosInfo> GetRankPos(int totalStar, EGameType gameType);
        /// <summary>
        /// The caller passes both the new count and the old count.
        /// </summary>
        Task SetUpRaceWinCount(EGameType gameType, int count, int oldCount);
        Task UseRecoverCard(EGameType gameType);
        Task CheckRankChange(EGameType gameType, bool bWin, RankPosInfo rankPosInfo);
        /// <summary>The player's rank-race position in the game, counted over all rank types from 1 (Bronze 1).</summary>
        Task<int> GetRaceRankPos(EGameType gameType);
    }

    public interface IPlayerRedpacketDeminingGrain : IGrainWithStringKey
    {
        Task AddPlayerRobRedpacketRecord(uint matchId, stDeminingRedpacketItem record);
        Task<List<stDeminingRedpacketItem>> GetPlayerRobRedpacketRecord(uint matchId);
        /// <summary>
        /// Records a single rob: who robbed, their display name and head, counts, and the currency
        /// won, all under one match id.
        /// </summary>
        Task RecordPlayerRobInfo(uint matchId, ulong robRoleid, string robRoleName, string robRoleHead, int robCount, int eludeMineCount, double robCurrency);
        Task<AllRedpacketRobRecord> GetPlayerRobInfo(uint matchId);
        Task RecordPlayerOutPreference(uint matchId, ulong outRoleid, double currencyCount, int autoOutCount, int mineCode);
        Task<PlayerOutRedpacketPreference> GetPlayerOutPreference(uint matchId);
        /// <summary>
        /// These buff methods are keyed by roomMatchId, while the record methods above use matchId.
        /// </summary>
        Task<PlayerBuffInfo> GetPlayerBuffInfo(uint roomMatchId);
        /// <summary>
        /// Each of these recorders takes a change plus an isReset flag, so the same call can both
        /// add and reset.
        /// </summary>
        Task RecordRobBuffRobGetGold(uint roomMatchId, double change, bool isReset);
        Task RecordSendBuffSendGetGold(uint roomMatchId, double change, bool isReset);
        Task SetPlayerGetMinePercent(uint roomMatchId, int percent);
        Task SetPlayerRobBuff(uint roomMatchId, ESystemBankerPlayerBuffType robBuff);
        Task SetPlayerSendBuff(uint roomMatchId, EPlayerBankerPlayerBuffType sendBuff);
        Task RecordRobTakeEffectCount(uint roomMatchId, int change, bool isReset);
        Task RecordSendTakeEffectCount(uint roomMatchId, int change, bool isReset);
    }

    public interface IPlayerRoomGrain : IGrainWithStringKey
    {
        /// <summary>
        /// IPlayerGrain.SetRoomUuid is the matching setter. No setter for the room uuid is declared
        /// on this interface.
        /// </summary>
        Task<ulong> GetRoomUuid();
        Task<uint> GetMatchid();
        Task SetMatchid(uint matchid);
        Task<EPlayeModle> GetEPlayModle();
    }

    public interface IPlayerVipGrain : IGrainWithStringKey
    {
        Task AddVipMonth(int month);
        /// <summary>
        /// Adds months and sets a level in one call, whereas AddVipMonth only adds months.
        /// </summary>
        Task AddVipMonthAndLevel(int month, int level);
        Task<bool> IsVip();
        Task RecvItem();
        Task<stVipInfo> GetVipInfo();
        Task CheckVipExp();
    }

    public interface IPlayerXueLiuGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Same shape as IPlayerQueShenGrain, with the MJXueLiu types.
        /// </summary>
        Task<Protocols.MJXueLiu.PlayerGameBuffInfo> GetPlayerXueLiuBuffInfo(uint matchId);
        Task UpdatePlayerXueLiuAccumulatedValue(uint matchId, double value, bool isClear);
        Task UpdatePlayerXueLiuBuffState(uint matchId, Protocols.MJXueLiu.EPlayerGameBuff playerBuff);
    }
}
