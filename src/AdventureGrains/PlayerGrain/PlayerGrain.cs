using AdventureService;
using AdventureGrainInterfaces;
using GameLib;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Orleans.Streams;
using Protocols;
using Redis;
using System;
using System.Collections.Generic;
using static Protocols.Constants;
using System.Linq;
using Microsoft.Extensions.Logging;
using Protocols.gm;
using System.Threading.Tasks;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols.GameBox;
using Protocols.GameBox.Race;
using Protocols.MJQueShen;
using Protocols.RedpacketDemining;
using Protocols.MJXueLiu;
using Utility;

namespace AdventureGrains.PlayerGrain
{
    public class PlayerGrain : Grain,
        IPlayerAccountGrain,
        IPlayerActivityGrain,
        IPlayerAgentGrain,
        IPlayerAttributeGrain,
        IPlayerCommentGrain,
        IPlayerCounterGrain,
        IPlayerGrain,
        IMsgSender,
        IIncomingGrainCallFilter,
        IPlayerGuildGrain,
        IPlayerInviteGrain,
        IPlayerMineGrain,
        IPlayerMsgGrain,
        IPlayerQueShenGrain,
        IPlayerRaceGrain,
        IPlayerRankRaceGrain,
        IPlayerRedpacketDeminingGrain,
        IPlayerRoomGrain,
        IPlayerVipGrain,
        IPlayerXueLiuGrain
    {
        public string lastMd5 = "";

        private readonly IRedisServiceClient redisDb;
        public readonly PlayerGrainState self;
        private ILogger logger;

        private IAsyncStream<ProtoMsg> stream;

        public PlayerGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient
            , ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<PlayerGrainState>();
            this.self = new PlayerGrainState(this,logger);
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            var playerId = this.GetPrimaryKeyString();
            var key = RedisName.player_ + playerId.ToString();
            var data = await redisDb.Loadbinary(key);
            if(null == data)
            {
                return;
            }
            self.SerializeFromBinary(data);  
            lastMd5 = data.ToMD5String();
            InitStream();
        }

        private void InitStream()
        {
            var streamprovider = this.GetStreamProvider("NtfMsg");
            stream = streamprovider.GetStream<ProtoMsg>(self.Attribute.MsgStreamId, "PlayerMsg");
        }

        public async Task Invoke(IIncomingGrainCallContext context)
        {
            await context.Invoke();
            SaveDb();
        }

        public Task<Guid> GetStreamId()
        {
            return Task.FromResult(stream.Guid);
        }

        public Task<bool> IsNull()
        {
            return Task.FromResult(self.GetAccountId() == 0);
        }


        void SaveDb()
        {
            if (self.GetAccountId() == 0)
            {
                return;
            }
            var key = RedisName.player_ + self.GetAccountId().ToString();
            byte[] buff;
            self.SerializeToBinary(out buff);
            var md5 = buff.ToMD5String();
            if (md5 == lastMd5)
            {
                return ;
            }
            lastMd5 = md5;
            redisDb.SaveBinary(key, buff);
        }

        #region account

        public Task<ulong> GetAccountId()
        {
            return Task.FromResult(self.GetAccountId());
        }

        public Task FirstInit(ulong accountId, EPID platformType, string account, string nickName, string password)
        {
            this.self.Attribute.FirstInit(nickName, default(ERoleSex));
            this.self.mAccount.CreatAccount(accountId, platformType, account, password);
            self.Attribute.MsgStreamId = Guid.NewGuid();
            InitStream();
            return Task.CompletedTask;
        }

        public Task<string> GetPassword()
        {
            return Task.FromResult(self.mAccount.GetPassword());
        }

        public Task SetPassword(string password)
        {
            self.mAccount.SetPassword(password);
            return Task.CompletedTask;
        }

        public Task SetHeadImgUrl(string headImgUrl)
        {
            var weixinInfo = self.mAccount.GetWeixinInfo();
            weixinInfo.weixinHeadImgUrl = headImgUrl;
            weixinInfo.bHeadImgChanged = true;
            self.mAccount.SetWeixinInfo(weixinInfo);
            return Task.CompletedTask;
        }

        public Task<DateTime> GetCreateTime()
        {
            return Task.FromResult(self.mAccount.GetCreateTime());
        }

        public Task RefreshWeixinCodeLogin(string weixinAccessToken, DateTime weixinAccessTokenExpireTime)
        {
            self.mAccount.RefreshWeixinCodeLogin(weixinAccessToken, weixinAccessTokenExpireTime);
            return Task.CompletedTask;
        }

        public Task<string> GetWeixinHeadImgUrl()
        {
            return Task.FromResult(self.mAccount.GetWeixinHeadImgUrl());
        }

        public Task<EAccountState> GetAccountState()
        {
            return Task.FromResult(self.mAccount.GetAccountState());
        }

        public Task SetAccountState(EAccountState accountState)
        {
            self.mAccount.SetAccountState(accountState);
            return Task.CompletedTask;
        }

        public Task SetAddressInfo(string address, float longitude, float latitude)
        {
            self.mAccount.SetAddressInfo(address, longitude, latitude);
            return Task.CompletedTask;
        }

        public Task<(string, float, float)> GetAddressInfo()
        {
            return Task.FromResult(self.mAccount.GetAddressInfo());
        }

        public Task SetIdInfo(string identityNumber, string name)
        {
            self.mAccount.SetIdInfo(identityNumber, name);
            return Task.CompletedTask;
        }

        public Task SetTelehphone(string telehphone)
        {
            self.mAccount.SetTelehphone(telehphone);
            return Task.CompletedTask;
        }

        public Task<bool> GetbCertification()
        {
            return Task.FromResult(self.mAccount.GetbCertification());
        }

        public Task<(string, string, string)> GetIdInfo()
        {
            return Task.FromResult(self.mAccount.GetIdInfo());
        }

        #endregion

        #region Login
        public Task Online(string sessionId, string clientIp)
        {
            self.gateSessionId = sessionId;
            self.Online(clientIp);
            return Task.CompletedTask;
        }

        public Task Offline()
        {
            self.Offline();
            return Task.CompletedTask;
        }

        public Task CheckOffline(string sessionId)
        {
            if (sessionId == self.gateSessionId)
            {
                self.Offline();
            }
            return Task.CompletedTask;
        }

        public Task<bool> IsOnine()
        {
            return Task.FromResult(self.isOnline);
        }

        public Task<string> clientIp()
        {
            return Task.FromResult(self.clientIp);
        }

        public Task<bool> IsAgent()
        {
            return Task.FromResult(self.IsAgent());
        }

        public Task<bool> IsAgentLeader()
        {
            return Task.FromResult(self.IsAgentLeader());
        }

        public Task<bool> IsAgentSecondLeader()
        {
            return Task.FromResult(self.IsAgentSecondLeader());
        }

        public Task<bool> IsPlayer()
        {
            return Task.FromResult(self.IsPlayer());
        }

        public Task EnterRoomState(EGameType gameType, ulong roomUuid, EPlayeModle playeModle)
        {
            self.EnterRoomState(gameType, roomUuid, playeModle);
            return Task.CompletedTask;
        }

        public Task<stPlayerStatus> EnterPlayState()
        {
            self.EnterPlayState();
            return Task.FromResult(self.GetPlayerStatus());
        }

        public Task ExitRaceState()
        {
            if (self.IsInRaceState())
            {
                self.EnterPlayState();
                self.mRace.RemoveRace(self.mRace.raceType, self.mRace.raceUuid);
                self.mRace.raceUuid = 0;
                self.mRace.raceType = default(ERaceType);

            }
            return Task.CompletedTask;
        }

        public Task EnterRaceState(ERaceType raceType, ulong raceUuid, EGameType gameType)
        {
            self.mRoom.SetGameType(gameType);
            self.Attribute.SetPlayState(EPlayerState.Race);
            self.mRace.raceUuid = raceUuid;
            self.mRace.raceType = raceType;
            return Task.CompletedTask;
        }

        public Task<bool> CheckAndEnterRaceState(ERaceType raceType, ulong raceUuid, EGameType gameType)
        {
            // 如果玩家不处于空闲状态则拒绝再次进入比赛状态
            if (!self.IsInPlayState())
            {
                return Task.FromResult(false);
            }
            self.mRoom.SetGameType(gameType);
            self.Attribute.SetPlayState(EPlayerState.Race);
            self.mRace.raceUuid = raceUuid;
            self.mRace.raceType = raceType;
            return Task.FromResult(true);
        }

        public Task SetRoomUuid(ulong roomUuid)
        {
            self.SetRoomUuid(roomUuid);
            return Task.CompletedTask;
        }

        public Task EnterMatchState(EGameType gameType, EPlayeModle playModle, uint matchId)
        {
            self.EnterMatchState(gameType);
            self.mRoom.SetMatchid(matchId);
            self.mRoom.SetPlayModle(playModle);
            return Task.CompletedTask;
        }

        public Task<bool> IsInRoomState()
        {
            return Task.FromResult(self.IsInRoomState());
        }

        public Task<bool> IsInPlayState()
        {
            return Task.FromResult(self.IsInPlayState());
        }

        public Task<bool> IsInMatchState()
        {
            return Task.FromResult(self.IsInMatchState());
        }

        public Task<bool> IsInRaceState()
        {
            return Task.FromResult(self.IsInRaceState());
        }

        #endregion
        #region RoleInfo

        public Task<stRoleItem> GetRoleInfo()
        {
            return Task.FromResult(self.GetRoleInfo());
        }

        public Task SetGateSessionId(string sessionId)
        {
            self.gateSessionId = sessionId;
            return Task.CompletedTask;
        }

        public Task<string> GateSessionId()
        {
            return Task.FromResult(self.gateSessionId);
        }

        #endregion

        #region dbsave

        public Task<stLoginCheckInfo> LoginCheckInfo()
        {
            var info = new stLoginCheckInfo();
            info.accountState = self.mAccount.GetAccountState();
            info.password = self.mAccount.GetPassword();
            info.isOnline = self.isOnline;
            info.sessionId = self.gateSessionId;
            info.playerData = self.GetPlayerData();
            info.status = self.GetPlayerStatus();
            info.isAgent = self.IsAgent();
            info.agentState = self.Agent.GetAgencyState();
            info.weixinInfo = self.mAccount.GetWeixinInfo();
            info.msgStreamId = self.Attribute.MsgStreamId;
            return Task.FromResult(info);
        }


        public Task<stUserData> GetstUserData()
        {
            return Task.FromResult(self.GetstUserData());
        }

        public Task<stPlayerEthereumTokenItem> GetEthereumTokenItem()
        {
            var itemInfo = new stPlayerEthereumTokenItem();
            itemInfo.playerId = self.GetAccountId();
            itemInfo.nickName = self.Attribute.NickName;
            itemInfo.recordTusd = self.Attribute.GetRecordTusd();
            itemInfo.ethereumAddr = self.Attribute.GetEthereumAddr();
            return Task.FromResult(itemInfo);
        }

        public Task<stAgentData> GetstAgentData()
        {
            return Task.FromResult(self.GetstAgentData());
        }

        public Task<stRoomRoleItem> GetRoomRoleItem()
        {
            var item = new stRoomRoleItem();
            item.playerId = self.GetAccountId();
            item.nickName = self.Attribute.NickName;
            item.weixinHeadImgUrl = self.mAccount.GetWeixinHeadImgUrl();
            item.gold = self.Attribute.GetTusd();
            item.sex = self.Attribute.Sex;
            item.isOffline = !self.isOnline;
            return Task.FromResult(item);
        }

        public Task<(long, string, string, string, EAgentLevel)> GetRmbRedPackageCashInfo()
        {
            var redPackageRmb = self.mActivity.redPackageRmb;
            var nickName = self.Attribute.NickName;
            var openId = self.mAccount.GetWeixinInfo().weixinOpenid;
            var ip = self.clientIp;
            var agentLevel = self.Agent.GetAgentLevel();
            return Task.FromResult((redPackageRmb, nickName, openId, ip, agentLevel));
        }

        public Task<Guid> GetMsgStreamId()
        {
            return Task.FromResult(self.Attribute.MsgStreamId);
        }
        public void SendMsgToClient(ProtoBody msg)
        {
            SendMsgToClientInner((ProtoMsg)msg);
        }
        private async void SendMsgToClientInner(ProtoMsg msg)
        {
            if (self.isOnline)
            {
                await stream.OnNextAsync(msg);
            }
        }
        public Task SendMsgToPlayer(ProtoMsg msg)
        {
            SendMsgToClientInner(msg);
            return Task.CompletedTask;
        }

        public Task<EPlayeModle> GetPlayerRoomPlayeModule()
        {
            return Task.FromResult(self.mRoom.GetPlayModle());
        }
        #endregion

        #region Activity
        public const int NeedStar = 3;
        public const int NeedPos = 5;
        public Task RmbRedPackageCash(long count)
        {
            self.mActivity.RmbRedPackageCash(count);
            return Task.CompletedTask;
        }

        public Task AddRmbRedPackage(long count)
        {
            self.mActivity.allRedPackageRmb += count;
            self.mActivity.redPackageRmb += count;
            return Task.CompletedTask;
        }

        public Task<long> GetRedPackageRmb()
        {
            return Task.FromResult(self.mActivity.redPackageRmb);
        }


        public Task<long> GetAllRedPackageRmb()
        {
            return Task.FromResult(self.mActivity.allRedPackageRmb);
        }

        public Task<List<RmbRedPackageNtfItem>> GetRmbNtfItems()
        {
            var lst = self.mActivity.lstNtfItems.ToList();
            self.mActivity.lstNtfItems.Clear();
            return Task.FromResult(lst);
        }

        public Task AddRmbNtfItem(bool bInvitor, long awardCount, string nickName)
        {
            var item = new RmbRedPackageNtfItem();
            item.bInvitor = bInvitor;
            item.awardCount = awardCount;
            item.nickName = nickName;
            self.mActivity.lstNtfItems.Add(item);
            return Task.CompletedTask;
        }
        public Task RmbRedPackageExchangeUsdt(long count)
        {
            self.mActivity.RmbRedPackageCash(count);
            return Task.CompletedTask;
        }

        #endregion

        #region 代理

        public Task CreateAgent(EAgentLevel agentLevel, string phone, string name, string area)
        {
            self.Agent.CreateAgent(agentLevel, phone, name, area);
            return Task.CompletedTask;
        }

        public Task Impower()
        {
            self.Agent.Impower();
            return Task.CompletedTask;
        }

        public Task StopPower()
        {
            self.Agent.StopPower();
            return Task.CompletedTask;
        }

        public Task<EAgencyState> GetAgencyState()
        {
            return Task.FromResult(self.Agent.GetAgencyState());
        }

        public Task SetAgentLevel(EAgentLevel agentLevel)
        {
            self.Agent.SetAgentLevel(agentLevel);
            return Task.CompletedTask;
        }

        public Task<EAgentLevel> GetAgentLevel()
        {
            return Task.FromResult(self.Agent.GetAgentLevel());
        }

        public Task<double> GetDirectlyPercent()
        {
            var percent = StaticData.StaticDataMgr.GetInstance().rechargeProportion.GetDirectlyPercent(self.Agent.GetAgentLevel());
            return Task.FromResult(percent);
        }

        public Task<double> GetIntervalPercent()
        {
            var percent = StaticData.StaticDataMgr.GetInstance().rechargeProportion.GetIntervalPercent(self.Agent.GetAgentLevel());
            return Task.FromResult(percent);
        }

        public Task<double> GetThreePercent()
        {
            var percent = StaticData.StaticDataMgr.GetInstance().rechargeProportion.GetThreePercent(self.Agent.GetAgentLevel());
            return Task.FromResult(percent);
        }

        public Task<double> GetTeamPercent()
        {
            var percent = StaticData.StaticDataMgr.GetInstance().rechargeProportion.GetTeamPercent(self.Agent.GetAgentLevel());
            return Task.FromResult(percent);
        }

        public Task ChangeBaseInfo(string phone, string name, string area)
        {
            self.Agent.ChangeBaseInfo(phone, name, area);
            return Task.CompletedTask;
        }

        public Task<DateTime> GetCreatTime()
        {
            return Task.FromResult(self.Agent.GetCreatTime());
        }

        public Task<string> GetPhone()
        {
            return Task.FromResult(self.Agent.GetPhone());
        }

        public Task<string> GetName()
        {
            return Task.FromResult(self.Agent.GetName());
        }

        public Task<string> GetArea()
        {
            return Task.FromResult(self.Agent.GetArea());
        }

        public Task SetPublicOpenId(string publicOpenId)
        {
            self.Agent.SetPublicOpenId(publicOpenId);
            return Task.CompletedTask;
        }

        public Task<string> GetPublicOpenId()
        {
            return Task.FromResult(self.Agent.GetPublicOpenId());
        }

        public Task<(EAgencyState, EAgentLevel)> GetAgentData()
        {
            return Task.FromResult(self.Agent.GetAgentData());
        }

        public Task<stPerformanceItem> GetCurrentWeekPerforMance()
        {
            return Task.FromResult(self.Agent.GetCurrentWeekPerforMance());
        }

        public Task<List<stPerformanceItem>> GetEveryWeekDatas(int startIntDate, int endIntDate)
        {
            return Task.FromResult(self.Agent.GetEveryWeekDatas(startIntDate, endIntDate));
        }

        public Task<UpgradeCondition> GetUpLevelInfo()
        {
            return Task.FromResult(self.Agent.GetUpLevelInfo());
        }

        public Task ClearUpLevelInfo()
        {
            self.Agent.ClearUpLevelInfo();
            return Task.CompletedTask;
        }

        public Task SetUpAgentLevel(EAgentLevel upAgentLevel)
        {
            self.Agent.SetUpAgentLevel(upAgentLevel);
            return Task.CompletedTask;
        }

        public Task<int> GetAgentTotalRegisterCount()
        {
            return Task.FromResult(self.Agent.GetAgentTotalRegisterCount());
        }

        public Task<string> GetAgentStrLevel()
        {
            return Task.FromResult(self.Agent.GetAgentStrLevel());
        }

        // 添加充值明细
        public Task AddRechargeRecord(string rechargeRecord)
        {
            self.Agent.AddRechargeRecord(rechargeRecord);
            return Task.CompletedTask;
        }

        public Task<List<string>> GetLstRechargeRecords()
        {
            return Task.FromResult(self.Agent.GetLstRechargeRecords());
        }

        // 记录链上归集记录
        public Task AddChainCollectRecord(string collectUuid)
        {
            self.Agent.AddChainCollectRecord(collectUuid);
            return Task.CompletedTask;
        }

        // 记录链上提现记录
        public Task AddChainCashRecord(string cashUuid)
        {
            self.Agent.AddChainCashRecord(cashUuid);
            return Task.CompletedTask;
        }

        // 获取链上归集记录
        public Task<List<string>> GetChainCollectRecords()
        {
            return Task.FromResult(self.Agent.GetChainCollectRecords());
        }

        // 获取链上提现记录
        public Task<List<string>> GetChainCashRecords()
        {
            return Task.FromResult(self.Agent.GetChainCashRecords());
        }

        // 下级代理拿三
        public Task ThreeRecordPlayerCount()
        {
            self.Agent.ThreeRecordPlayerCount();
            return Task.CompletedTask;
        }

        // 直推统计
        public Task DirectRecordPlayerCount()
        {
            self.Agent.DirectRecordPlayerCount();
            return Task.CompletedTask;
        }

        // 团队拿3统计
        public Task TeamRecordPlayerCount()
        {
            self.Agent.TeamRecordPlayerCount();
            return Task.CompletedTask;
        }

        public Task<double> GetAllRedPackageGold()
        {
            return Task.FromResult(self.Agent.GetAllRedPackageGold());
        }
        public Task RecordRedPackageGold(double gold)
        {
            self.Agent.RecordRedPackageGold(gold);
            return Task.CompletedTask;
        }

        public Task<List<string>> GetLstRebateRecords()
        {
            return Task.FromResult(self.Agent.GetLstRebateRecords());
        }

        public Task<(bool, EAgentLevel)> CheckCanUpLevel(int threeCount)
        {
            if (self.Agent.GetUpLevelInfo().GetbUpLevel())
            {
                return Task.FromResult((false, default(EAgentLevel)));
            }
            bool bCan = false;
            if (self.IsAgentSecondLeader())
            {
                return Task.FromResult((false, default(EAgentLevel)));
            }
            var newLv = self.Agent.GetAgentLevel() + 1;
            var config = StaticData.StaticDataMgr.GetInstance().rechargeProportion.GetConfig(newLv);
            if(config == null)
            {
                return Task.FromResult((false, default(EAgentLevel)));
            }
            bCan = threeCount >= config.f_peoplecondition;
            var bUp = false;
            if (bCan)
            {
                bUp = true;
                self.Agent.SetUpAgentLevel(newLv);
            }
            return Task.FromResult((bUp, newLv));
        }

        #endregion

        #region 玩家属性
        public Task SetWeixinInfo(string nickName, ERoleSex sex, stWeixinInfo weixinInfo)
        {
            if (!self.Attribute.bChangeName)
            {
                self.Attribute.SetNickName(nickName);
            }
            self.Attribute.Sex = sex;
            self.mAccount.SetWeixinInfo(weixinInfo);

            GrainFactory.GetGrain<INickNameRecord>(0).RecordNickName(self.GetAccountId(), nickName);
            return Task.CompletedTask;
        }

        public Task<string> GetNickName()
        {
            return Task.FromResult(self.Attribute.NickName);
        }

        public Task ChangeNickName(string nickName)
        {
            self.Attribute.SetNickName(nickName);
            self.Attribute.bChangeName = true;

            GrainFactory.GetGrain<INickNameRecord>(0).RecordNickName(self.GetAccountId(), nickName);
            return Task.CompletedTask;
        }
        
        public Task<ERoleSex> GetSex()
        {
            return Task.FromResult(self.Attribute.Sex);
        }

        public Task SetPlayState(EPlayerState playState)
        {
            self.Attribute.SetPlayState(playState);
            return Task.CompletedTask;
        }

        public Task<EPlayerState> GetPlayState()
        {
            return Task.FromResult(self.Attribute.GetPlayState());
        }

        public Task<DateTime> GetOfflineTime()
        {
            return Task.FromResult(self.Attribute.offlineTime);
        }
        #endregion

        #region 金币
        public Task RecordGoldChange(double gold, ETusdChangeType eventType)
        {
            self.Attribute.RecordGoldChange(this.GrainFactory, gold, eventType);
            return Task.CompletedTask;
        }

        public Task AddTusd(double tusd, ETusdChangeType changeType)
        {
            self.Attribute.AddTusd(this.GrainFactory, tusd, changeType);
            return Task.CompletedTask;
        }

        public Task<bool> CheckDelTusd(double tusd, ETusdChangeType changeType)
        {
            var ret = self.Attribute.CheckDelTusd(this.GrainFactory, tusd, changeType);
            return Task.FromResult(ret);
        }

        public Task CorrectRobotCurrency(double minCurrency, double maxCurrency, ETusdChangeType addType, ETusdChangeType delType)
        {
            var nowCurr = self.Attribute.GetTusd();
            var randomCurr = Utility.RandomHelp.RandomDouble(minCurrency, maxCurrency);
            if (nowCurr > randomCurr)
            {
                var delCurr = nowCurr - randomCurr;
                self.Attribute.CheckDelTusd(this.GrainFactory, delCurr, delType);
                return Task.CompletedTask;
            }
            else if (nowCurr < randomCurr)
            {
                var addCurr = randomCurr - nowCurr;
                self.Attribute.AddTusd(this.GrainFactory, addCurr, addType);
                return Task.CompletedTask;
            }
            return Task.CompletedTask;
        }

        public Task<double> GetTusd()
        {
            return Task.FromResult(self.Attribute.GetTusd());
        }

        public Task<bool> HasEnoughTusd(double needTusd)
        {
            return Task.FromResult(self.Attribute.HasEnoughTusd(needTusd));
        }

        public Task<List<string>> GetlstTusdChangeRecords()
        {
            return Task.FromResult(self.Attribute.GetlstTusdChangeRecords());
        }

        public Task<List<string>> GetlstCurrencyChangeOutRecords()
        {
            return Task.FromResult(self.Attribute.GetlstCurrencyChangeOutRecords());
        }

        public Task<List<string>> GetlstCurrencyChangeInsertRecords()
        {
            return Task.FromResult(self.Attribute.GetlstCurrencyChangeInsertRecords());
        }

        public Task SetlstCurrencyChangeOutRecords(List<string> lst)
        {
            self.Attribute.SetlstCurrencyChangeOutRecords(lst);
            return Task.CompletedTask;
        }

        public Task SetlstCurrencyChangeInsertRecords(List<string> lst)
        {
            self.Attribute.SetlstCurrencyChangeInsertRecords(lst);
            return Task.CompletedTask;
        }
        #endregion

        #region 签到时间
        public Task RecordSignTime()
        {
            self.Attribute.LastSignTime = DateTime.Now;
            return Task.CompletedTask;
        }

        public Task<DateTime> GetLastSignTime()
        {
            return Task.FromResult(self.Attribute.LastSignTime);
        }
        #endregion

        #region 以太坊转账相关
        public Task SetEthereumAddr(string ethereumAddr)
        {
            self.Attribute.SetEthereumAddr(ethereumAddr);
            return Task.CompletedTask;
        }

        public Task<string> GetEthereumAddr()
        {
            return Task.FromResult(self.Attribute.GetEthereumAddr());
        }

        public Task SetRecordTusd(double tusd)
        {
            self.Attribute.SetRecordTusd(tusd);
            return Task.CompletedTask;
        }

        public Task AddRecordTusd(double tusd)
        {
            self.Attribute.AddRecordTusd(tusd);
            return Task.CompletedTask;
        }

        public Task DelRecordTusd(double tusd)
        {
            self.Attribute.DelRecordTusd(tusd);
            return Task.CompletedTask;
        }

        public Task<double> GetRecordTusd()
        {
            return Task.FromResult(self.Attribute.GetRecordTusd());
        }
        #endregion

        #region 道具
        public Task<List<stItemInfo>> GetItems()
        {
            return Task.FromResult(self.Attribute.lstItems);
        }
        public Task<bool> HasEnoughItem(uint ItemId, int count)
        {
            var ret = self.Attribute.HasEnoughItem(ItemId, count);
            return Task.FromResult(ret);
        }

        public Task<bool> RemoveItem(uint ItemId, int count)
        {
            var ret = self.Attribute.RemoveItem(ItemId, count);
            var ntf = new PlayerItemsChangeNtf();
            ntf.lstItems = self.Attribute.lstItems;
            SendMsgToClient(ntf);
            return Task.FromResult(ret);
        }

        public Task AddItem(uint ItemId, int count)
        {
            self.Attribute.AddItem(ItemId, count);
            var ntf = new PlayerItemsChangeNtf();
            ntf.lstItems = self.Attribute.lstItems;
            SendMsgToClient(ntf);
            return Task.CompletedTask;
        }

        public Task AddItems(List<uint> lstItemIds, int count)
        {
            foreach (var itemId in lstItemIds)
            {
                self.Attribute.AddItem(itemId, count);
            }
            var ntf = new PlayerItemsChangeNtf();
            ntf.lstItems = self.Attribute.lstItems;
            SendMsgToClient(ntf);
            return Task.CompletedTask;
        }
        #endregion

        #region 玩法记录接口

        public Task RecordPlayGame(EGameName gameName)
        {
            self.Attribute.RecordPlayGame(gameName);
            return Task.CompletedTask;
        }

        public Task<List<EGameName>> GetGameRecordLst()
        {
            return Task.FromResult(self.Attribute.GetGameRecordLst());
        }

        #endregion

        #region 收货地址相关
        public Task SetConsigneeInfo(string name, string phoneNum, string address)
        {
            self.Attribute.SetConsigneeInfo(name, phoneNum, address);
            return Task.CompletedTask;
        }

        public Task<(string, string, string)> GetConsigneeInfo()
        {
            return Task.FromResult(self.Attribute.GetConsigneeInfo());
        }
        #endregion

        #region 获取上次玩家在线时间
        public Task<DateTime> GetLastOnLineTime()
        {
            return Task.FromResult(self.Attribute.onlineTime);
        }
        #endregion

        #region 评论

        public Task<bool> AddCommentUuid(ulong commentUuid)
        {
            return Task.FromResult(self.mComment.AddCommentUuid(commentUuid));
        }

        public Task<List<ulong>> GetCommentUuidLst()
        {
            return Task.FromResult(self.mComment.GetCommentUuidLst());
        }

        #endregion

        #region lc
        public Task<int> GetCounter(ECounterType id)
        {
            return Task.FromResult(self.Counter.GetCounter(id));
        }

        public Task<bool> AddCounterDay(ECounterType id, int num)
        {
            return Task.FromResult(self.Counter.AddCounterDay(id, num));
        }

        public Task<bool> AddCounterWeek(ECounterType id, int num)
        {
            return Task.FromResult(self.Counter.AddCounterWeek(id, num));
        }

        public Task<bool> AddCounterMonth(ECounterType id, int num)
        {
            return Task.FromResult(self.Counter.AddCounterMonth(id, num));
        }

        #endregion

        #region Guild
        public Task AddGuild(ulong guildUuid)
        {
            if (self.mGuild.lstGuilds.Contains(guildUuid))
            {
                return Task.CompletedTask;
            }
            self.mGuild.lstGuilds.Add(guildUuid);
            return Task.CompletedTask;
        }

        public Task AddBigVGuild(ulong guildUuid)
        {
            if (self.mGuild.lstBigVGuilds.Contains(guildUuid))
            {
                return Task.CompletedTask;
            }
            self.mGuild.lstBigVGuilds.Add(guildUuid);
            return Task.CompletedTask;
        }

        public Task<List<ulong>> GetGuilds()
        {
            return Task.FromResult(self.mGuild.lstGuilds);
        }

        public Task RemoveGuild(ulong guildUuid)
        {
            self.mGuild.lstGuilds.Remove(guildUuid);
            return Task.CompletedTask;
        }

        public Task<bool> IsJoinedOfficialGuild()
        {
            return Task.FromResult(self.mGuild.bJoinedOfficialGuild);
        }

        public Task RecordJoinedOfficialGuild()
        {
            self.mGuild.bJoinedOfficialGuild = true;
            return Task.CompletedTask;
        }

        public Task<(string, string, bool, DateTime)> GetMemberInfo()
        {
            return Task.FromResult((self.Attribute.NickName, self.mAccount.GetWeixinHeadImgUrl(),
                self.isOnline, self.Attribute.offlineTime));
        }

        public Task<List<string>> GetRedPacketRecordLst(ulong guildUuid)
        {
            return Task.FromResult(self.mGuild.GetRedPacketRecordLst(guildUuid));
        }

        public Task RemoveRedPacketRecord(string redPacketId)
        {
            self.mGuild.RemoveRedPacketRecord(redPacketId);
            return Task.CompletedTask;
        }

        public Task RecordRedPacket(ulong guildUuid, string redPacketUuid)
        {
            self.mGuild.RecordRedPacket(guildUuid, redPacketUuid);
            return Task.CompletedTask;
        }

        public Task<bool> IsBigV()
        {
            return Task.FromResult(self.mGuild.bBigV);
        }

        public Task SetBigV(bool bValue, string bigVGuildPrefix)
        {
            self.mGuild.bBigV = bValue;
            self.mGuild.bigVGuildPrefix = bigVGuildPrefix;
            return Task.CompletedTask;
        }

        public Task<bool> IsNeedBigvGuildSign()
        {
            return Task.FromResult(self.mGuild.bNeedBigvGuildSign);
        }

        public Task SetNeedBigvGuildSign(bool bValue)
        {
            self.mGuild.bNeedBigvGuildSign = bValue;
            return Task.CompletedTask;
        }

        public Task<List<ulong>> GetBigVGuilds()
        {
            return Task.FromResult(self.mGuild.lstBigVGuilds);
        }

        public Task<string> GenerateBigVGuildName()
        {
            return Task.FromResult(self.mGuild.GenerateBigVGuildName());
        }

        #endregion

        #region 邀请
        public Task<List<ulong>> GetInviteRoles()
        {
            return Task.FromResult(self.mInvite.GetInviteRoles());
        }

        public Task<ulong> GetInviteSelfRoleId()
        {
            return Task.FromResult(self.mInvite.GetInviteSelfRoleId());
        }

        public async Task<List<ulong>> GetInviteUpPlayers()
        {
            var lst = new List<ulong>();
            for (var roleid = self.mInvite.GetInviteSelfRoleId(); roleid != 0 && roleid != self.GetAccountId() && !lst.Contains(roleid);
                roleid = await GrainFactory.GetGrain<IPlayerInviteGrain>(roleid.ToString()).GetInviteSelfRoleId())
            {
                lst.Add(roleid);
            }
            return lst;
        }

        public Task SetInviteSelfRoleId(ulong inviteSelfRoleId)
        {
            self.mInvite.SetInviteSelfRoleId(inviteSelfRoleId);
            return Task.CompletedTask;
        }

        public Task AddAwardInfo(AwardInfo awardInfo)
        {
            self.mInvite.AddAwardInfo(awardInfo);
            return Task.CompletedTask;
        }

        public Task<List<AwardInfo>> GetAwardLst()
        {
            return Task.FromResult(self.mInvite.GetAwardLst());
        }

        public Task AddDirectGold(double gold)
        {
            self.mInvite.AddDirectGold(gold);
            self.Agent.RecordRedPackageGold(gold);
            return Task.CompletedTask;
        }

        public Task DirectlyRolePlayHandler(ulong playerId)
        {
            var awardInfo = self.mInvite.GetAwardInfoById(playerId);
            if (awardInfo != null)
            {
                awardInfo.bPlayFirst = true;
                self.mInvite.SetAwardInfo(awardInfo);
            }
            return Task.CompletedTask;
        }
        #endregion

        #region 个人扫雷
        public Task<int> GetFreeWinCount()
        {
            return Task.FromResult(self.mMine.freeWinCount);
        }

        public Task<int> AddFreeWinCount()
        {
            self.mMine.freeWinCount++;
            return Task.FromResult(self.mMine.freeWinCount);
        }

        public Task<bool> IsInviterRecvRmbRedPackage()
        {
            return Task.FromResult(self.mMine.bFreeRedPackageRmb);
        }

        public Task SetInviterRecvRmbRedPackage()
        {
            self.mMine.bFreeRedPackageRmb = true;
            return Task.CompletedTask;
        }
        #endregion

        #region 个人Msg

        public Task<bool> HasUnReadMsg()
        {
            var ret = self.mMsg.HasUnReadMsg();
            return Task.FromResult(ret);
        }

        public Task AddPersonalMsg(MsgItem item)
        {
            self.mMsg.AddMsg(item);
            return Task.CompletedTask;
        }

        public Task<DateTime> GetLastRefreshTime()
        {
            return Task.FromResult(self.mMsg.lastFreshTime);
        }

        public Task<MsgItem> FindMsg(string msgUuid)
        {
            MsgItem res = null;
            var resInner = self.mMsg.msgs.Find(x => x.item.msguuid == msgUuid);
            if (resInner != null)
            {
                res = resInner.item;
            }
            return Task.FromResult(res);
        }

        public Task<List<(MsgItem, bool)>> GetMsgStates()
        {
            List<(MsgItem, bool)> resLst = new List<(MsgItem, bool)>();
            foreach (var item in self.mMsg.msgs)
            {
                resLst.Add((item.item, item.bDrawAttach));
            }
            return Task.FromResult(resLst);
        }

        public Task AddRefreshMsgs(List<MsgItem> msgs)
        {
            foreach (var msg in msgs)
            {
                self.mMsg.AddMsg(msg);
            }
            self.mMsg.lastFreshTime = DateTime.Now;
            self.mMsg.msgs.RemoveAll(item => item.item.delTime < DateTime.Now);
            return Task.CompletedTask;
        }

        public Task<List<stMsgData>> GetMsgDatas()
        {
            return Task.FromResult(self.mMsg.GetMsgDatas());
        }

        public Task<stMsgDetailData> GetMsgDetailData(string msguuid)
        {
            var data = new stMsgDetailData();
            var resInner = self.mMsg.msgs.Find(item => item.item.msguuid == msguuid);
            if (resInner != null)
            {
                resInner.bRead = true;
                data.msgUuid = resInner.item.msguuid;
                data.name = resInner.item.name;
                data.content = resInner.item.content;
                data.mailAttch = resInner.item.mailAttach;
                data.dateTime = resInner.item.dateTime;
                data.bDrawAttach = resInner.bDrawAttach;
            }

            return Task.FromResult(data);
        }

        public Task ReadAllMsg()
        {
            self.mMsg.ReadAllMsg();
            return Task.CompletedTask;
        }

        public Task<bool> IsAttachAlreadyDraw(string msgUuid)
        {
            return Task.FromResult(self.mMsg.IsAttachAlreadyDraw(msgUuid));
        }

        public Task DrawAttach(string msgUuid)
        {
            self.mMsg.DrawAttach(msgUuid);
            return Task.CompletedTask;
        }

        public Task<bool> IsHasUndrawAttachMail()
        {
            return Task.FromResult(self.mMsg.IsHasUndrawAttachMail());
        }
        #endregion

        #region 缺神
        public Task<Protocols.MJQueShen.PlayerGameBuffInfo> GetPlayerQueShenBuffInfo(uint matchId)
        {
            return Task.FromResult(self.playerQueShen.GetPlayerBuffInfo(matchId));
        }
        public Task UpdatePlayerQueShenAccumulatedValue(uint matchId, double value, bool isClear)
        {
            self.playerQueShen.UpdatePlayerAccumulatedValue(matchId, value, isClear);
            return Task.CompletedTask;
        }
        public Task UpdatePlayerQueShenBuffState(uint matchId, Protocols.MJQueShen.EPlayerGameBuff playerBuff)
        {
            self.playerQueShen.UpdatePlayerBuffState(matchId, playerBuff);
            return Task.CompletedTask;
        }
        #endregion

        #region Race

        public Task AddRaceItem(ERaceType raceType, ulong raceUuid, uint raceId)
        {
            stRoleRaceItem item = new stRoleRaceItem();
            item.raceUuid = raceUuid;
            item.raceType = raceType;
            item.raceId = raceId;
            self.mRace.lstRaceItems.RemoveAll(x => x.raceType == raceType && x.raceUuid == raceUuid);
            self.mRace.lstRaceItems.Add(item);
            return Task.CompletedTask;
        }

        public Task RemoveRaceItem(ERaceType raceType, ulong raceUuid)
        {
            self.mRace.RemoveRace(raceType, raceUuid);
            return Task.CompletedTask;
        }

        public Task<bool> ContainsRace(ERaceType raceType, ulong raceUuid)
        {
            var item = self.mRace.lstRaceItems.Find(x => x.raceType == raceType && x.raceUuid == raceUuid);
            if (item == null)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
            
        }

        public Task<List<stRoleRaceItem>> GetRaceItems()
        {
            return Task.FromResult(self.mRace.lstRaceItems);
        }

        public Task<List<ulong>> GetSignRaces(ERaceType raceType)
        {
            var lstRes = self.mRace.lstRaceItems.Where(item => item.raceType == raceType)
                .Select(item => item.raceUuid).ToList();
            return Task.FromResult(lstRes);
        }

        public Task SetRaceNear(ERaceType raceType, ulong raceUuid, bool raceNear)
        {
            self.mRace.SetRaceNear(raceType, raceUuid, raceNear);
            return Task.CompletedTask;
        }

        public Task<(string, DateTime, ulong)> GetInvteRaceRoleInfo()
        {
            return Task.FromResult((self.Attribute.NickName, self.mAccount.GetCreateTime(), self.mInvite.GetInviteSelfRoleId()));
        }

        #endregion

        #region RankRace

        public Task RecordWinCount(EGameType gameType, bool bWin)
        {
            self.rankRace.RecordWinCount(gameType, bWin);
            return Task.CompletedTask;
        }

        public Task<int> GetConsecutiveWinCount(EGameType gameType)
        {
            return Task.FromResult(self.rankRace.GetConsecutiveWinCount(gameType));
        }

        public Task<double> GetWinRatio(EGameType gameType)
        {
            return Task.FromResult(self.rankRace.GetWinRatio(gameType));
        }

        public Task<bool> GetFirstPlay(EGameType gameType)
        {
            return Task.FromResult(self.rankRace.GetFirstPlay(gameType));
        }

        public Task<RankPosInfo> GetRankPos(int totalStar, EGameType gameType)
        {
            var resPos = new RankPosInfo();

            var bFirstPos = totalStar == 0 ? true : false;
            totalStar = bFirstPos ? totalStar : totalStar - 1;
            

            var type = totalStar / (NeedStar * NeedPos) + 1;
            resPos.type = type < (int)ERankPosType.King ? (ERankPosType)type : ERankPosType.King;
            var star = type < (int)ERankPosType.King ? totalStar % (NeedStar * NeedPos) : totalStar - NeedStar * NeedPos * (int)ERankPosType.SuperMaster;

            var pos = star / NeedStar + 1;
            resPos.position = pos;

            var resStar = bFirstPos ? star % NeedStar : star % NeedStar + 1;
            resPos.star = resStar;

            if(resStar == NeedStar)
            {
                var bChangeType = resPos.type != ERankPosType.King && resPos.position == NeedPos;
                resPos.upRaceNeedCount = bChangeType ? Constants.UP_RACE_TYPE_MIN_WIN_COUNT : Constants.UP_RACE_MIN_WIN_COUNT;
                resPos.upRaceCount = self.rankRace.GetUpRaceWinCount(gameType);
            }
            return Task.FromResult(resPos);
        }

        public async Task<int> GetRaceRankPos(EGameType gameType)
        {
            var rankInfo = await GrainFactory.GetGrain<IRank>(0).GetRankInfoByRoleIdAsync(gameType, EGameRankType.ERank, self.GetAccountId());
            if (rankInfo == null || rankInfo.score <= 0)
                return 0;
            var rankPos = GameHelp.GetRankPos((int)rankInfo.score);
            return ((int)rankPos.type - 1) * NeedPos + rankPos.position;
        }

        public Task SetUpRaceWinCount(EGameType gameType, int count, int oldCount)
        {
            self.rankRace.SetUpRaceWinCount(gameType, count, oldCount);
            return Task.CompletedTask;
        }

        public Task UseRecoverCard(EGameType gameType)
        {
            self.rankRace.UseRecoverCard(gameType);
            return Task.CompletedTask;
        }

        public Task CheckRankChange(EGameType gameType, bool bWin, RankPosInfo rankPosInfo)
        {
            var playerId = self.GetAccountId();
            logger.LogWarning($"[PlayerRankRaceGrain][CheckRankChange],playerId={playerId},start");
            if (rankPosInfo.BUpRace())
            {
                if (bWin)
                {
                    rankPosInfo.upRaceCount++;
                    if (rankPosInfo.upRaceCount >= rankPosInfo.upRaceNeedCount)
                    {
                        GrainFactory.GetGrain<IRank>(0).AddWinTimes(gameType, playerId, 1);
                        self.rankRace.SetUpRaceWinCount(gameType, 0, 0);
                    }
                    else
                    {
                        self.rankRace.SetUpRaceWinCount(gameType, rankPosInfo.upRaceCount, 0);
                    }
                }
                else
                {
                    self.rankRace.SetUpRaceWinCount(gameType, 0, rankPosInfo.upRaceCount);
                    GrainFactory.GetGrain<IRank>(0).DelWinTimes(gameType, playerId, 1);
                }
            }
            else
            {
                if (bWin)
                {
                    GrainFactory.GetGrain<IRank>(0).AddWinTimes(gameType, playerId, 1);
                }
                else
                {
                    GrainFactory.GetGrain<IRank>(0).DelWinTimes(gameType, playerId, 1);
                }
            }
            logger.LogWarning($"[PlayerRankRaceGrain][CheckRankChange],playerId={playerId},finish");
            return Task.CompletedTask;
        }

        #endregion

        #region 扫雷

        // 记录玩家所抢的红包信息
        public Task AddPlayerRobRedpacketRecord(uint matchId, stDeminingRedpacketItem record)
        {
            self.redpacketDemining.AddPlayerRobRedpacketRecord(matchId, record);
            return Task.CompletedTask;
        }

        // 获取玩家所抢的红包信息
        public Task<List<stDeminingRedpacketItem>> GetPlayerRobRedpacketRecord(uint matchId)
        {
            return Task.FromResult(self.redpacketDemining.GetPlayerRobRedpacketRecord(matchId));
        }

        // 记录玩家收到的红包信息
        public Task RecordPlayerRobInfo(uint matchId, ulong robRoleid, string robRoleName, string robRoleHead, int robCount, int eludeMineCount, double robCurrency)
        {
            self.redpacketDemining.RecordPlayerRobInfo(matchId, robRoleid, robRoleName, robRoleHead, robCount, eludeMineCount, robCurrency);
            return Task.CompletedTask;
        }

        // 获取玩家收到的红包信息
        public Task<AllRedpacketRobRecord> GetPlayerRobInfo(uint matchId)
        {
            return Task.FromResult(self.redpacketDemining.GetPlayerRobInfo(matchId));
        }

        // 记录玩家发出的红包偏好
        public Task RecordPlayerOutPreference(uint matchId, ulong outRoleid, double currencyCount, int autoOutCount, int mineCode)
        {
            self.redpacketDemining.RecordPlayerOutPreference(matchId, outRoleid, currencyCount, autoOutCount, mineCode);
            return Task.CompletedTask;
        }

        // 获取玩家发出的红包偏好
        public Task<PlayerOutRedpacketPreference> GetPlayerOutPreference(uint matchId)
        {
            return Task.FromResult(self.redpacketDemining.GetPlayerOutPreference(matchId));
        }

        // 获取玩家BUFF信息
        public Task<PlayerBuffInfo> GetPlayerBuffInfo(uint roomMatchId)
        {
            return Task.FromResult(self.redpacketDemining.GetPlayerBuffInfo(roomMatchId));
        }

        // 记录玩家抢红包BUFF时获得的金币
        public Task RecordRobBuffRobGetGold(uint roomMatchId, double change, bool isReset)
        {
            self.redpacketDemining.RecordRobBuffRobGetGold(roomMatchId, change, isReset);
            return Task.CompletedTask;
        }

        // 记录发红包BUFF时获得的金币
        public Task RecordSendBuffSendGetGold(uint roomMatchId, double change, bool isReset)
        {
            self.redpacketDemining.RecordSendBuffSendGetGold(roomMatchId, change, isReset);
            return Task.CompletedTask;
        }

        // 设置玩家中雷的概率
        public Task SetPlayerGetMinePercent(uint roomMatchId, int percent)
        {
            self.redpacketDemining.SetPlayerGetMinePercent(roomMatchId, percent);
            return Task.CompletedTask;
        }

        // 记录玩家获得的抢红包buff
        public Task SetPlayerRobBuff(uint roomMatchId, ESystemBankerPlayerBuffType robBuff)
        {
            self.redpacketDemining.SetPlayerRobBuff(roomMatchId, robBuff);
            return Task.CompletedTask;
        }

        // 记录玩家发红包buff
        public Task SetPlayerSendBuff(uint roomMatchId, EPlayerBankerPlayerBuffType sendBuff)
        {

            self.redpacketDemining.SetPlayerSendBuff(roomMatchId, sendBuff);
            return Task.CompletedTask;
        }

        // 记录玩家抢红包BUFF使用过次数
        public Task RecordRobTakeEffectCount(uint roomMatchId, int change, bool isReset)
        {
            self.redpacketDemining.RecordRobTakeEffectCount(roomMatchId, change, isReset);
            return Task.CompletedTask;
        }

        // 记录发出BUFF生效过次数
        public Task RecordSendTakeEffectCount(uint roomMatchId, int change, bool isReset)
        {
            self.redpacketDemining.RecordSendTakeEffectCount(roomMatchId, change, isReset);
            return Task.CompletedTask;
        }
        #endregion

        #region Room
        public Task<ulong> GetRoomUuid()
        {
            return Task.FromResult(self.mRoom.GetRoomUuid());
        }

        public Task<uint> GetMatchid()
        {
            return Task.FromResult(self.mRoom.GetMatchid());
        }

        public Task SetMatchid(uint matchid)
        {
            self.mRoom.SetMatchid(matchid);
            return Task.CompletedTask;
        }

        public Task<EPlayeModle> GetEPlayModle()
        {
            return Task.FromResult(self.mRoom.GetPlayModle());
        }


        #endregion

        #region Vip

        public Task AddVipMonth(int month)
        {
            self.mVip.AddVipMonth(month);
            return Task.CompletedTask;
        }

        public Task AddVipMonthAndLevel(int month, int level)
        {
            self.mVip.AddVipMonthAndLevel(month, level);
            return Task.CompletedTask;
        }

        public Task<bool> IsVip()
        {
            var ret = self.mVip.IsVip();
            return Task.FromResult(ret);
        }

        public Task RecvItem()
        {
            self.mVip.ItemRecvTime = DateTime.Now.ToDate();
            self.mVip.NotifyVipInfo();
            return Task.CompletedTask;
        }

        public Task<stVipInfo> GetVipInfo()
        {
            return Task.FromResult(self.mVip.GetVipInfo());
        }

        public Task CheckVipExp()
        {
            self.mVip.CheckVipExp();
            return Task.CompletedTask;
        }

        #endregion

        #region 血流
        public Task<Protocols.MJXueLiu.PlayerGameBuffInfo> GetPlayerXueLiuBuffInfo(uint matchId)
        {
            return Task.FromResult(self.playerXueLiu.GetPlayerBuffInfo(matchId));
        }
        public Task UpdatePlayerXueLiuAccumulatedValue(uint matchId, double value, bool isClear)
        {
            self.playerXueLiu.UpdatePlayerAccumulatedValue(matchId, value, isClear);
            return Task.CompletedTask;
        }
        public Task UpdatePlayerXueLiuBuffState(uint matchId, Protocols.MJXueLiu.EPlayerGameBuff playerBuff)
        {
            self.playerXueLiu.UpdatePlayerBuffState(matchId, playerBuff);
            return Task.CompletedTask;
        }

        #endregion
    }
}
