using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Event;
using GameLib;
using HelpAsset;
using HelpAsset.Hundred;
using Log;
using Orleans;
using Protocols;
using Protocols.HundredCattle;
using ServerLib;
using StaticData;
using Utility;
using ERoomPlayState = Protocols.HundredCattle.ERoomPlayState;

namespace HundredCattle
{
    public class HundredCattleRoom
    {
        public List<HundredCattleRole> lstRoles = new List<HundredCattleRole>();

        public ulong roomUuid { get; set; }

        public RoomLastRoundInfo lastRoundInfo = new RoomLastRoundInfo();

        public RoomRoundInfo roundInfo = new RoomRoundInfo();
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();

        public List<ulong> lstNextRoundRobBakerRoleids = new List<ulong>();
        
        public List<LastDiceDetailInfo> lastDiceDetailInfoLst = new List<LastDiceDetailInfo>();

        private IGrainFactory GrainFactory;

        public HistoryInfo historyInfo = new HistoryInfo();
        
        public RoomConfig config = new RoomConfig();
        //开牌点池子
        public  List<int> AllKillMarkList = new List<int>();
        public bool IsClose = false;
        private bool bShowingDice = false;

        public HundredCattleRoom(IGrainFactory GrainFactory)
        {
            InitSeats();

            this.GrainFactory = GrainFactory;
        }
        private void RoomClose()
        {
            IsClose = true;
        }
        public void FirstInit(List<stRoomRoleItem> noSeatItems1, List<stRoomRoleItem> noSeatItems2, List<stRoomRoleItem> seatItems)
        {
            var cfg = StaticDataMgr.GetInstance().xmlData.hundredCattleConfig;
            config.maxPlayerCount = cfg.MaxPlayerCount;
            config.bankMinGold = cfg.BankMinGold;
            config.sitDownMinGold = cfg.SitDownMinGold;
           
            foreach (var item in noSeatItems1)
            {
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 1);
            }

            foreach (var item in noSeatItems2)
            {
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 2);
            }

            foreach (var item in seatItems)
            {
                var role = AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 3);
                SetRoleSeat(role);
            }

            //如果是百人牛牛玩法直接开始一局
            StartNewRound();
        }

        public bool IsRoomFull()
        {
            return lstRoles.Count >= 100;
        }
        
        public void OnRoleOffline(ulong playerId)
        {
            var retMsg = new RoomRoleOnlineOfflineNtf();
            retMsg.roleid = playerId;
            retMsg.bOnline = false;
            retMsg.clientIp = "";
            SendRoomMsgEx(playerId, retMsg);
            var role = GetRole(playerId);
            DelNextRoundRobBankerRoleid(playerId);
            if (SeatRoleIds.Contains(playerId))
            {
                ReturnSeat(role.seat);
                role.seat = 0;
                SendRefrshSeatRoleInfos();
            }
        }
        
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            var retMsg = new RoomRoleOnlineOfflineNtf();
            retMsg.roleid = playerId;
            retMsg.bOnline = true;
            retMsg.clientIp = clientIp;
            SendRoomMsgEx(playerId, retMsg);
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
        }
        
        public bool IsNull()
        {
            if (roomUuid == 0)
            {
                return true;
            }
            return false;
        }
        
        public HundredCattleRole AddRole(ulong roleid, string nickname, string weixinHeadImgUrl, double gold, ERoleSex sex, bool bRobot, int robotType)
        {
            var role = new HundredCattleRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.weixinHeadImgUrl = weixinHeadImgUrl;
            role.gold = gold;
            role.sex = sex;
            role.bRobot = bRobot;
            role.robotType = robotType;

            lstRoles.Add(role);
            return role;
        }

        
        public RoomInfo GetRoomInfo(ulong selfRoleId = 0)
        {
            var retMsg = new RoomInfo();
            retMsg.roomUuid = roomUuid;
            retMsg.roomConfig = config;
            retMsg.roomType = ERoomType.HundredCattle;
            retMsg.roomPlayState = roundInfo.roomPlayState;
            retMsg.lastDiceDeatilInfoLst.AddRange(lastDiceDetailInfoLst);
            retMsg.goldPool = roundInfo.goldPool;
            retMsg.remainSecond = RemainSecond;
            foreach (var item in SeatRoleIds)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                
                var info = role.roomRoleInfo;
                retMsg.mapRoles.TryAdd(role.seat, info);
            }

            HundredCattleRole selfRole = GetRole(selfRoleId);
            if (selfRole != null)
            {
                retMsg.selfInfo = selfRole.roomRoleInfo;
            }

            var bankerRole = GetRole(BankerId);
            if (bankerRole != null)
            {
                retMsg.bankerRole = bankerRole.roomRoleInfo;
            }

            return retMsg;
        }
        
        //获取所有位置玩家的信息，后端内部使用
        public async Task<Dictionary<ESeatPosition, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ESeatPosition, stRoleItem> mapResults = new Dictionary<ESeatPosition, stRoleItem>();
            foreach (var item in lstRoles)
            {
                var value = await item.GetRoleInfo();
                mapResults.TryAdd(item.seat, value);
            }
            return mapResults;
        }
        
        public HundredCattleRole GetRole(ulong roleid)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    return item;
                }
            }
            return null;
        }
        
        public void RemoveRole(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }

            lstRoles.Remove(role);
            
            ReturnSeat(role.seat);
            role.HandleLeaveRoom();
            SendRefrshSeatRoleInfos();
        }

        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.Seat1);
            poolSeats.Add(ESeatPosition.Seat2);
            poolSeats.Add(ESeatPosition.Seat3);
            poolSeats.Add(ESeatPosition.Seat4);
            poolSeats.Add(ESeatPosition.Seat5);
            poolSeats.Add(ESeatPosition.Seat6);
            poolSeats.Add(ESeatPosition.Seat7);
            poolSeats.Add(ESeatPosition.Seat8);
        }
        
        public void RemoveSeat(ESeatPosition seat)
        {
            if (seat == ESeatPosition.Null)
            {
                return;
            }
            poolSeats.Remove(seat);
        }
        
        public void ReturnSeat(ESeatPosition seat)
        {
            if (seat == ESeatPosition.Null)
            {
                return;
            }    
            poolSeats.Add(seat);
        }
        
        public bool HasSeat(ESeatPosition seat)
        {
            if (seat == ESeatPosition.Null)
                return false;
            
            return poolSeats.Contains(seat);
        }

        public ulong GetSeatHasRoleid(ESeatPosition seat)
        {
            foreach (var item1 in SeatRoleIds)
            {
                var role = GetRole(item1);
                if (role != null && role.seat == seat)
                {
                    return role.roleid;
                }
            }
            return 0;
        }

        public bool IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId)
        {
            var selfRole = GetRole(selfRoleId);
            if (selfRole == null)
            {
                return false;
            }
            var otherRole = GetRole(otherRoleId);
            if (otherRole == null)
            {
                return false;
            }

            if (selfRole.gold > otherRole.gold)
            {
                return true;
            }

            return false;
        }

        public List<ulong> NoSeatRoleIds
        {
            get
            {
                return lstRoles.Where(item => item.seat == ESeatPosition.Null).Select(item => item.roleid).ToList();
            }
        }
        
        public List<HundredCattleRole> NoSeatRoles
        {
            get
            {
                return lstRoles.Where(item => item.seat == ESeatPosition.Null).ToList();
            }
        }
        
        public List<ulong> SeatRoleIds
        {
            get
            {
                return lstRoles.Where(item => item.seat != ESeatPosition.Null).Select(item => item.roleid).ToList();
            }
        }
        
        public List<HundredCattleRole> SeatRoles
        {
            get
            {
                return lstRoles.Where(item => item.seat != ESeatPosition.Null).ToList();
            }
        }

        public List<HundredCattleRole> SeatRealRoles
        {
            get
            {
                return SeatRoles.Where(item => item.bRobot == false).ToList();
            }
        }
        
        public List<ulong> RobotIds
        {
            get
            {
                return lstRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList();
            }
        }    
        
        public List<HundredCattleRole> lstRobots
        {
            get
            {
                return lstRoles.Where(item => item.bRobot).ToList();
            }
        }
        
        public List<ulong> SeatRobotIds
        {
            get
            {
                return SeatRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList();
            }
        }
        
        public List<ulong> NoSeatRobotIds
        {
            get
            {
                return NoSeatRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList();
            }
        }

        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }

        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }
                item.SendMsgToClient(msg);
            }
        }

        public bool IsSettleState
        {
            get
            {
                if (roundInfo.roomPlayState != ERoomPlayState.SettleState)
                {
                    return false;
                }

                return true;
            }
        }
        
        public bool IsWaitSelectState
        {
            get
            {
                if (roundInfo.roomPlayState != ERoomPlayState.SelectState)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsRoleBottomChip(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            return role.roundInfo.bBottomChip;
        }
        
        public ulong BankerId
        {
            get
            {
                return roundInfo.bankerId;
            }
        }

        public void OnTick()
        {
            if (IsWaitSelectState)
            {
                CheckWatiSelectState();
            }
            else if (IsSettleState)
            {
                CheckSettleState();   
            }
            foreach (var item in lstRoles.ToList())
            {
                item.OnTick();
            }
        }
        
        public int RemainSecond
        {
            get
            {
                long addSecond = 0;
                if (IsSettleState)
                {
                    addSecond = 13;
                }
                else if (IsWaitSelectState)
                {
                    addSecond = 30;
                }
                var finishTime = roundInfo.stateStartTime.AddSeconds(addSecond);
                if (DateTime.Now < finishTime)
                {
                    return (int)(finishTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        private bool IsCountDownFinish
        {
            get
            {
                if (RemainSecond == 0)
                {
                    return true;
                }

                return false;
            }
        }
        
        private async void CheckWatiSelectState()
        {
            if (IsCountDownFinish == false || bShowingDice)
                return;
            
            bShowingDice = true;
            try
            {
                await HandShowDice(false);
            }
            finally
            {
                bShowingDice = false;
            }
            
            SettleOneRound();
        }
        
        private void CheckSettleState()
        {
            if (IsCountDownFinish == false)
            {
                return;
            }
            StartNewRound();
        }

        private void SendConfirmBankerNtf()
        {
            var retMsg = new HundredCattleConfirmBankerNtf();
            retMsg.roleid = roundInfo.bankerId;
            foreach (var item in lstNextRoundRobBakerRoleids)
            {
                stRoleItem roleItem = new stRoleItem();
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                var info = role.roomRoleInfo;
                retMsg.robRoles.Add(info);
            }

            var banker = GetRole(roundInfo.bankerId);
            if (banker != null)
            {
                retMsg.ropGold = banker.ropGold;
            }
            SendRoomMsg(retMsg);
        }
        
        public void RandomRobotBank()
        {
            List<ulong> lstRobots = new List<ulong>();
            foreach (var item in RobotIds)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }

                if (role.gold > StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold)
                {
                    lstRobots.Add(role.roleid);
                }
            }

            if (lstRobots.Count > 0)
            {
                roundInfo.bankerId = lstRobots.RandomOne();
                var role = GetRole(roundInfo.bankerId);
                if (role == null)
                {
                    return;
                }
                role.ropGold = role.gold;
                role.robot.remainBankCount = RandomHelp.RandomInt(5, 30);
                AddNextRoundRobBankerRoleid(role.roleid);
            }
        }

        public void HandSelectBanker()
        {
            HashSet<ulong> setRobRoleids = new HashSet<ulong>();
            foreach (var item in lstRoles)
            {
                if (item.lastRoundInfo.bRobBanker == false
                    && item.isAutoRob == false)
                {
                    continue;
                }
                if (item.gold < item.ropGold)
                {
                    continue;
                }
                if (item.ropGold < StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold)
                {
                    continue;
                }
                
                setRobRoleids.Add(item.roleid);
            }

            List<ulong> lstRanomRobRoleids = new List<ulong>();
            var lastBanker = GetRole(lastRoundInfo.bankerId);
            if (lastBanker != null)
            {
                //上局庄家金币足够继续上庄
                if (lastBanker.gold >= lastBanker.ropGold 
                    && lastBanker.ropGold >= StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold
                    && lastBanker.lastRoundInfo.XiaZhuang == false
                    && lastBanker.isAutoRob)
                {
                    if (lastBanker.bRobot)
                    {
                        if (lastBanker.robot.remainBankCount > 0 && lstNextRoundRobBakerRoleids.Count == 0)
                        {
                            AddNextRoundRobBankerRoleid(lastBanker.roleid);
                            lastBanker.robot.remainBankCount--;
                        }
                    }
                    else
                    {
                        AddNextRoundRobBankerRoleid(lastBanker.roleid);
                    }
                }
                lastBanker.roundInfo.XiaZhuang = false;
            }
            roundInfo.bankerId = 0;
            
            //随机出金额最大的玩家
            double maxRobGold = 0;
           
            foreach (var item in lstNextRoundRobBakerRoleids)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                if (role.gold < role.ropGold)
                {
                    continue;
                }
                if (role.ropGold > maxRobGold)
                {
                    maxRobGold = role.ropGold;
                    lstRanomRobRoleids.Clear();
                    lstRanomRobRoleids.Add(item);
                }else if(role.ropGold ==maxRobGold)
                {
                    lstRanomRobRoleids.Add(item);
                }
            }
            
            //金额最大的玩家里随机出一个
            if (lstRanomRobRoleids.Count > 0)
            {
                var index = RandomHelp.RandomInt(lstRanomRobRoleids.Count);
                roundInfo.bankerId = lstRanomRobRoleids[index];
            }
            
            if (roundInfo.bankerId == 0)
            {
                RandomRobotBank();
            }
            
            SendConfirmBankerNtf();
            lstNextRoundRobBakerRoleids.Clear();
        }
        
        public async void StartNewRound()
        {
            var globalThingsGrain = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
            var expect = await globalThingsGrain.GetHundredCattleRobotExpect();

            lastRoundInfo = new RoomLastRoundInfo();
            lastRoundInfo.bankerId = roundInfo.bankerId;
            roundInfo.Clear();
            foreach (var item in lstRoles)
            {
                item.lastRoundInfo = new RoleLastRoundInfo();
                item.lastRoundInfo.bRobBanker = item.roundInfo.bRobBanker;
                item.lastRoundInfo.XiaZhuang = item.roundInfo.XiaZhuang;
                item.roundInfo.Clear();
                item.joinRoundCount++;
            }
            
            roundInfo.roomPlayState = ERoomPlayState.SelectState;

            HandSelectBanker();
            
            SendRoundStartNtf();
            
            //庄家上庄踢出座位
            if (SeatRoleIds.Contains(roundInfo.bankerId))
            {
                ShangZhuangRemoveSeat(roundInfo.bankerId);
            }
            SendRefrshSeatRoleInfos();
        }
        
        public void SendRoundStartNtf()
        {
            var retMsg = new HundredCattleRoundStartNtf();
            retMsg.remainSecond = RemainSecond;
            SendRoomMsg(retMsg);
        }
        
        public  void SetAllKillMaskList()
        {
            AllKillMarkList.Clear();
            for (int i = 1; i < 1001; i++)
            {
                AllKillMarkList.Add(i);
            }
            AllKillMarkList.Random();
        }

        
        public  async Task HandShowDice(bool reSet = false)
        {
            //台面变化或reSet重洗时删除管理记录的一条记录
            if (reSet)
            {
                lastDiceDetailInfoLst.Remove(lastDiceDetailInfoLst.Last());
            }
           
            //发牌开始
            await RandomDice();
            
            AddEightDiceDetailInfo();
            return;
        }

        public async Task RandomDice()
        {
            await GetDice();
        }
        
        public async Task GetDice()
        {
            IGlobalThingsGrain globalManagerGrain = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
            EHundredCattleRobotExpect expect = await globalManagerGrain.GetHundredCattleRobotExpect();

            var banker = GetRole(BankerId);
            if (banker == null)
            {
                return;
            }
            EDiceResultType maxType = GetMaxType(banker.bRobot);
            bool isBig = false;
            EDiceResultType needType = GetNeedType(expect, maxType, banker.bRobot, ref isBig);
            roundInfo.poolCards = RandomCards();
            //获取对应的牌型和赢钱数量
            GetCattleCard(needType,isBig);

            WriteSelectAll();
        }

        public void WriteSelectAll()
        {
            WriteSelectOne(roundInfo.diceSettleInfo.zhuangCardInfo,roundInfo.diceSettleInfo.tianCardInfo,EDiceResultType.DiceSelectTian);
            WriteSelectOne(roundInfo.diceSettleInfo.zhuangCardInfo,roundInfo.diceSettleInfo.diCardInfo, EDiceResultType.DiceSelectDi);
            WriteSelectOne(roundInfo.diceSettleInfo.zhuangCardInfo,roundInfo.diceSettleInfo.xuanCardInfo, EDiceResultType.DiceSelectXuan);
            WriteSelectOne(roundInfo.diceSettleInfo.zhuangCardInfo,roundInfo.diceSettleInfo.huangCardInfo, EDiceResultType.DiceSelectHuang);
        }

        //计算庄家牌型剥皮数
        public ECompareResult WriteSelectOne(stCardInfo cardInfo1, stCardInfo cardInfo2, EDiceResultType type)
        {
            ECompareResult result = HundredCattleHelp.CommonCompareCard(cardInfo1.handcards, cardInfo2.handcards);
            if (result == ECompareResult.Win)
            {
                long peiShu = CalCardScore(cardInfo1.formType);
                roundInfo.diceSettleInfo.addPoolsWinOrLose(type, -(int) peiShu);
            }
            else if (result == ECompareResult.Lose)
            {
                long peiShu = CalCardScore(cardInfo2.formType);
                roundInfo.diceSettleInfo.addPoolsWinOrLose(type, (int) peiShu);
            }
            return result;
        }

        private long CalCardScore(ECardFormType formType)
        {
            long peiShu = 0;
            peiShu = GetScale1Score(formType);
            return peiShu;
        }

        private long GetScale1Score(ECardFormType formType)
        {
            if (formType== ECardFormType.Bomb)
            {
                return 5;
            }
            else if (formType == ECardFormType.GoldFlower)
            {
                return 5;
            }
            else if (formType == ECardFormType.FiveLittle)
            {
                return 5;
            }
            else if (formType == ECardFormType.FiveSmall)
            {
                return 5;
            }
            else if (formType == ECardFormType.Gourd)
            {
                return 5;
            }
            else if (formType == ECardFormType.SequenceFlower)
            {
                return 5;
            }
            else if (formType == ECardFormType.SequenceCard)
            {
                return 4;
            }
            else if (formType == ECardFormType.BULLBULL)
            {
                return 3;
            }
            else if (formType == ECardFormType.SilverBull)
            {
                return 2;
            }
            else if (formType == ECardFormType.GoldBull)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
        
        public static List<uint> RandomCards()
        {
            List<uint> cards = new List<uint>();
            for (uint i = 1; i <= 52; i++)
            {
                cards.Add(i);
            }

            cards.Random();
            return cards;
        }
        public EDiceResultType GetMaxType(bool robotBank)
        {
            Dictionary<EDiceResultType, double> dicGold = new Dictionary<EDiceResultType, double>();
            dicGold.Add(EDiceResultType.DiceSelectTian, 0);
            dicGold.Add(EDiceResultType.DiceSelectDi, 0);
            dicGold.Add(EDiceResultType.DiceSelectXuan, 0);
            dicGold.Add(EDiceResultType.DiceSelectHuang, 0);
            foreach (var item in roundInfo.lstBottomChips)
            {
               var role= GetRole(item.roleid);
               if (role == null)
               {
                   continue;
               }

               if (!role.bRobot)
               {
                   continue;
               }
               dicGold[item.diceType] += item.bottomGold;
            }
            
            EDiceResultType maxType = 0;
            double maxGold = 0;
            foreach (var item in dicGold)
            {
                if (item.Value > maxGold)
                {
                    maxType = item.Key;
                    maxGold = item.Value;
                }
            }
            return maxType;
        }

        public EDiceResultType GetNeedType(EHundredCattleRobotExpect expect, EDiceResultType maxType, bool robotBank,ref bool isbig)
        {
            if (expect == EHundredCattleRobotExpect.None)
            {
               if (robotBank)
                {
                    isbig = true;
                    return EDiceResultType.BankerIsBig;
                }
                else
                {
                    Log.LogSys.Warn("玩家为庄，下注最多的区域大于庄家");
                    isbig = true;
                    return maxType;
                }
            }
            else if (expect == EHundredCattleRobotExpect.RobotBankerCompetition)
            {
                if (robotBank)
                {
                    isbig = false;
                    return maxType;
                }
                else
                {
                    isbig = false;
                    return EDiceResultType.BankerIsBig;
                }
            }
            return EDiceResultType.None;
        }

        void GetCattleCard(EDiceResultType type,bool Isbig)
        {
            BuffHundredCattle buff = new BuffHundredCattle();
            List<uint> lastcards = new List<uint>();
            if (type != EDiceResultType.None)
            {
                if (type == EDiceResultType.BankerIsBig && Isbig == true)
                {
                    var item = new Dictionary<ECardFormType, uint>
                    {
                        {ECardFormType.Bomb, 1},
                        {ECardFormType.GoldFlower, 1},
                        {ECardFormType.FiveLittle, 2},
                        {ECardFormType.FiveSmall, 2},
                        {ECardFormType.Gourd, 2},
                        {ECardFormType.SequenceFlower, 2},
                        {ECardFormType.SequenceCard, 10},
                        {ECardFormType.BULLBULL, 30},
                        {ECardFormType.SilverBull, 25},
                        {ECardFormType.GoldBull, 25}
                    };
                    ECardFormType cardtype = buff.getBufferType(item);
                    buff.RandomBuffCards(cardtype, roundInfo.poolCards, roundInfo.diceSettleInfo.zhuangCardInfo.handcards);
                    roundInfo.diceSettleInfo.tianCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    roundInfo.diceSettleInfo.diCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    roundInfo.diceSettleInfo.xuanCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    roundInfo.diceSettleInfo.huangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.zhuangCardInfo);
                }else if (type == EDiceResultType.BankerIsBig && Isbig == false)
                {
                    var item = new Dictionary<ECardFormType, uint>
                    {
                        {ECardFormType.TenPoint, 60},
                        {ECardFormType.CommonCard, 30},
                        {ECardFormType.SameColour, 10},
                    };
                    ECardFormType cardtype = buff.getBufferType(item);
                    buff.RandomBuffCards(cardtype, roundInfo.poolCards, roundInfo.diceSettleInfo.zhuangCardInfo.handcards);
                    roundInfo.diceSettleInfo.tianCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    roundInfo.diceSettleInfo.diCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    roundInfo.diceSettleInfo.xuanCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    roundInfo.diceSettleInfo.huangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.zhuangCardInfo);
                }
                else
                {
                    //设置牌数
                    roundInfo.diceSettleInfo.zhuangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                   
                    //获取牌型
                    HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.zhuangCardInfo);
                    //匹配庄家牌型生成比总区域大的数量
                    var item = new Dictionary<ECardFormType, uint>();
                    //比庄家大的牌类型
                    if (Isbig)
                    {
                        int pro = (18 - (int) roundInfo.diceSettleInfo.zhuangCardInfo.formType)-1;
                        for (ECardFormType i = roundInfo.diceSettleInfo.zhuangCardInfo.formType+1; (int)i < 18; i++)
                        {
                            item.Add(i,(uint) (100/pro));
                        }
                    }
                    else
                    {
                        int pro = ((int) roundInfo.diceSettleInfo.zhuangCardInfo.formType -0) + 1;
                        for (ECardFormType i = roundInfo.diceSettleInfo.zhuangCardInfo.formType-1; (int)i >0; i--)
                        {
                            item.Add(i,(uint) (100/pro));
                        }
                    }

                    if (type == EDiceResultType.DiceSelectTian)
                    {
                        ECardFormType cardtype = buff.getBufferType(item);
                        buff.RandomBuffCards(cardtype, roundInfo.poolCards, roundInfo.diceSettleInfo.tianCardInfo.handcards);
                     
                        roundInfo.diceSettleInfo.diCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.xuanCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.huangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    }
                    else if (type == EDiceResultType.DiceSelectDi)
                    {
                        ECardFormType cardtype = buff.getBufferType(item);
                        buff.RandomBuffCards(cardtype, roundInfo.poolCards, roundInfo.diceSettleInfo.diCardInfo.handcards);
                       
                        roundInfo.diceSettleInfo.tianCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.xuanCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.huangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                    }
                    else if (type == EDiceResultType.DiceSelectXuan)
                    {
                      
                        ECardFormType cardtype = buff.getBufferType(item);
                        buff.RandomBuffCards(cardtype, roundInfo.poolCards, roundInfo.diceSettleInfo.xuanCardInfo.handcards);
                      
                        roundInfo.diceSettleInfo.tianCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.diCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.huangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        
                    }
                    else if (type == EDiceResultType.DiceSelectHuang)
                    {
                        ECardFormType cardtype = buff.getBufferType(item);
                        buff.RandomBuffCards(cardtype, roundInfo.poolCards, roundInfo.diceSettleInfo.huangCardInfo.handcards);
                        
                        roundInfo.diceSettleInfo.tianCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.diCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        roundInfo.diceSettleInfo.xuanCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                        
                    }
                    
                }
            }
            else
            {
                
                roundInfo.diceSettleInfo.zhuangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                roundInfo.diceSettleInfo.tianCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                roundInfo.diceSettleInfo.diCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                roundInfo.diceSettleInfo.xuanCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                roundInfo.diceSettleInfo.huangCardInfo.handcards = Get5Cards(roundInfo.poolCards);
                HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.zhuangCardInfo);
            }
            HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.tianCardInfo);
            HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.diCardInfo);
            HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.xuanCardInfo);
            HundredCattleHelp.GetFormType(roundInfo.diceSettleInfo.huangCardInfo);
        }
        
        public List<uint> Get5Cards( List<uint> poolCards)
        {
            List<uint> result = GetBuff5Cards(0, poolCards);
            poolCards.RemoveRange(result);
            return result;
        }
        
        private List<uint> GetBuff5Cards(uint buffLevel, List<uint> poolCards)
        {
            //将排序好的牌池进行发牌
            var result = poolCards.GetRange(0, 5);
            return result;
        }
        
        private void AddEightDiceDetailInfo()
        {
            LastDiceDetailInfo diceDetailInfo = new LastDiceDetailInfo();
            foreach (var item in roundInfo.diceSettleInfo.poolsWinOrLose)
            {
                if (item.Key == EDiceResultType.DiceSelectTian)
                {
                    if (item.Value > 0)
                    {
                        diceDetailInfo.tian = true;
                    }
                    else
                    {
                        diceDetailInfo.tian = false;
                    }
                }
                else if (item.Key == EDiceResultType.DiceSelectDi)
                {
                    if (item.Value > 0)
                    {
                        diceDetailInfo.di = true;
                    }
                    else
                    {
                        diceDetailInfo.di = false;
                    }
                }
                else if (item.Key == EDiceResultType.DiceSelectXuan)
                {
                    if (item.Value > 0)
                    {
                        diceDetailInfo.xuan = true;
                    }
                    else
                    {
                        diceDetailInfo.xuan = false;
                    }
                }
                else if (item.Key == EDiceResultType.DiceSelectHuang)
                {
                    if (item.Value > 0)
                    {
                        diceDetailInfo.huang = true;
                    }
                    else
                    {
                        diceDetailInfo.huang = false;
                    }
                }
            } 
            while(lastDiceDetailInfoLst.Count >= 8)
            {
                lastDiceDetailInfoLst.RemoveAt(0);
            }
            lastDiceDetailInfoLst.Add(diceDetailInfo);
        }

       
        public async void SettleOneRound()
        {
            roundInfo.roomPlayState = ERoomPlayState.SettleState;
           
            await GoldSettle();
            
            SendSettleNtf();
            
            HandKickSeatRole();
            
            CheckRobotLeave();
        }

        private void SendSettleNtf()
        {
            var item = GetSettleNtf();
            foreach  (var item1 in lstRoles.ToList())
            {
                item1.SendSettleNtf(item);
            }
        }
        
        public HundredCattleRoundSettleNtf GetSettleNtf()
        {
            var maxGoldRoleItem = new stRoomRoleInfo();
            var (maxRoleId, maxGold) = GetMaxWinRoleInfo();
            var maxRole = GetRole(maxRoleId);
            if(maxRole != null)
            {
                maxGoldRoleItem = maxRole.roomRoleInfo;
            }

            Dictionary<ESeatPosition, stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
            foreach (var seatRoleId in SeatRoleIds)
            {
                var role = GetRole(seatRoleId);
                if (role == null)
                {
                    continue;
                }
                var roleInfo = role.roomRoleInfo;
                if (roundInfo.mapSettleGold.ContainsKey(seatRoleId))
                {
                    roleInfo.changeGold = roundInfo.mapSettleGold[seatRoleId];
                }
                
                mapRoles.TryAdd(role.seat, roleInfo);
            }

            var msg = new HundredCattleRoundSettleNtf();
            msg.diceInfo = roundInfo.diceSettleInfo;
            msg.maxWinRoleItem = maxGoldRoleItem;
            msg.maxWinGold = maxGold;
            msg.lastDiceDetailInfoLst = lastDiceDetailInfoLst;
            msg.bankerWinGold = roundInfo.bankerChangeGold;
            msg.mapRoles = mapRoles;
            msg.historyInfo = historyInfo;
            return msg;
        }
        
        public (ulong, double) GetMaxWinRoleInfo()
        {
            var winGold = 0d;
            ulong roleId = 0;
            foreach (var item in roundInfo.mapSettleGold)
            {
                if (item.Value > winGold)
                {
                    winGold = item.Value;
                    roleId = item.Key;
                }
            }

            if (roundInfo.bankerChangeGold > winGold)
            {
                roleId = roundInfo.bankerId;
                winGold = roundInfo.bankerChangeGold;
            }

            return (roleId, winGold);
        }
        
        private async Task GoldSettle()
        {
            var mapSettleWinGoldBeiShu = new Dictionary<ulong, double>();
            var mapSettleLoseGoldBeiShu = new Dictionary<ulong, double>();
            var mapSettleGoldBeiShu = new Dictionary<ulong, double>();
            var mapSettleGoldChips = new Dictionary<ulong, double>();

            //计算各个玩家总结算金币原始值
            foreach (var item in roundInfo.lstBottomChips)
            {
                if (mapSettleGoldChips.ContainsKey(item.roleid)) mapSettleGoldChips[item.roleid] += item.bottomGold;
                else mapSettleGoldChips.Add(item.roleid, item.bottomGold);
                if (roundInfo.diceSettleInfo.poolsWinOrLose.ContainsKey(item.diceType))
                {
                    if (roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType] < 0)
                    {
                        if(mapSettleLoseGoldBeiShu.ContainsKey(item.roleid)) mapSettleLoseGoldBeiShu[item.roleid] += item.bottomGold * -roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType];
                        else mapSettleLoseGoldBeiShu.Add(item.roleid, item.bottomGold * -roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType]);
                        if(mapSettleGoldBeiShu.ContainsKey(item.roleid)) mapSettleGoldBeiShu[item.roleid] -= item.bottomGold * -roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType];
                        else mapSettleGoldBeiShu.Add(item.roleid, -item.bottomGold * -roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType]);
                        
                    }
                    else
                    {
                        if(mapSettleWinGoldBeiShu.ContainsKey(item.roleid)) mapSettleWinGoldBeiShu[item.roleid] += item.bottomGold * roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType];
                        else mapSettleWinGoldBeiShu.Add(item.roleid, item.bottomGold * roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType]);
                        if(mapSettleGoldBeiShu.ContainsKey(item.roleid)) mapSettleGoldBeiShu[item.roleid] += item.bottomGold * roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType];
                        else mapSettleGoldBeiShu.Add(item.roleid, item.bottomGold * roundInfo.diceSettleInfo.poolsWinOrLose[item.diceType]);
                    }
                }
            }

            //玩家押注的金额不能超过玩家自己的金额
            foreach (var item in mapSettleGoldBeiShu.ToList())
            {
                if (item.Value < 0)
                {
                    var loseRole = GetRole(item.Key);
                    if (loseRole == null)
                        continue;
                    if (loseRole.gold + mapSettleGoldChips[item.Key] < -item.Value)
                    {
                        mapSettleGoldBeiShu[item.Key] = -(loseRole.gold + mapSettleGoldChips[item.Key]);
                    }
                }
            }
            
            //计算庄家总结算金币原始值
            var bankerChangeGold = -mapSettleGoldBeiShu.Values.Sum();

            //结算庄家的金币
            var banker = GetRole(roundInfo.bankerId);

            //最终谁输谁赢的倍数，并清算输的玩家金币
            Dictionary<ulong, double> mapSettleGoldInfo = new Dictionary<ulong, double>();
            List<ulong> SettleRoleIds;
           
            
            if (banker != null && banker.ropGold + bankerChangeGold < 0)
            {
                //台面庄家抢庄剩余金额数
                Dictionary<ulong, double> mapSettleGoldBeiShuTopNoEnought = new Dictionary<ulong, double>();
                var bankerChange = await banker.ChangeGold(-banker.ropGold, ETusdChangeType.ChangeType_DICE_GAME, true);
                roundInfo.bankerChangeGold = bankerChange; //庄家输光金币
                
                //计算赢／输总和
                double loseSum = 0;
                double winSum = 0;
                foreach (var item in mapSettleGoldBeiShu)
                {
                    if (item.Value <= 0)
                    {
                        loseSum += -item.Value;
                    }
                    else
                    {
                        winSum += item.Value;
                    }
                }
                
                var ropAndLose = banker.ropGold + loseSum;
                banker.ropGold = 0;
                
                //输法：根据庄家实际抢庄金币和玩家赢比例动态给玩家钱 赢法：玩家赢多少给多少
                foreach (var item in mapSettleGoldBeiShu)
                {
                    if (item.Value <= 0)
                    {
                        mapSettleGoldBeiShuTopNoEnought.Add(item.Key, item.Value);    
                    }
                    else
                    {
                        mapSettleGoldBeiShuTopNoEnought.Add(item.Key, ropAndLose * (item.Value / winSum));
                    }
                }
                
                foreach (var item in mapSettleGoldBeiShuTopNoEnought)
                {
                    var role = GetRole(item.Key);
                    if (role == null)
                        continue;
                   await role.ChangeGold(item.Value + mapSettleGoldChips[item.Key], ETusdChangeType.ChangeType_DICE_GAME, false);
                }
                SettleRoleIds = mapSettleGoldBeiShuTopNoEnought.Keys.ToList();
                mapSettleGoldInfo = mapSettleGoldBeiShuTopNoEnought;
            }
            else
            {
                if (banker != null)
                {
                    var bankerChangeResult = await banker.ChangeGold(bankerChangeGold, ETusdChangeType.ChangeType_DICE_GAME, true);
                    roundInfo.bankerChangeGold = bankerChangeResult;
                }
                if (banker != null && roundInfo.bankerChangeGold > 0)
                {
                    var bankerBackWater = roundInfo.bankerChangeGold * StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BackWaterPercent;
                    roundInfo.bankerChangeGold -= bankerBackWater;
                    
                    //返点记录
                    if (!banker.bRobot)
                    {
                        await banker.ChangeGold(-bankerBackWater, ETusdChangeType.ChangeType_Rebate, true);
                        
                        var evt = new EventRoleGoldThreeRebate();
                        evt.roleid = BankerId;
                        evt.money = bankerBackWater;
                        var tasks = GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
                    }
                    else
                    {
                        banker.RecordGoldChange(-bankerBackWater, ETusdChangeType.ChangeType_Rebate);
                    }
                }
                
                foreach (var item in mapSettleGoldBeiShu)
                {
                    var role = GetRole(item.Key);
                    if (role == null)
                        continue;
                    await role.ChangeGold(item.Value + mapSettleGoldChips[item.Key], ETusdChangeType.ChangeType_DICE_GAME, false);
                }
                SettleRoleIds = mapSettleGoldBeiShu.Keys.ToList();
                mapSettleGoldInfo = mapSettleGoldBeiShu;
                
            }

            foreach (var item in SettleRoleIds)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                
                if (!mapSettleGoldInfo.ContainsKey(item))
                {
                    continue;
                }

                if (mapSettleGoldInfo[item] < 0)
                {
                    continue;
                }
                
                var backWaterGold = mapSettleGoldInfo[item] * StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BackWaterPercent;
                mapSettleGoldInfo[item] -= backWaterGold;
                
                //返点记录
                if (!role.bRobot)
                {
                    await role.ChangeGold(-backWaterGold, ETusdChangeType.ChangeType_Rebate, false);
                                        
                    var evt = new EventRoleGoldThreeRebate();
                    evt.roleid = item;
                    evt.money = backWaterGold;
                    var tasks = GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
                }
                else
                {
                    role.RecordGoldChange(-backWaterGold, ETusdChangeType.ChangeType_Rebate);
                }
            }
            
            roundInfo.mapSettleGold = mapSettleGoldInfo;
        }

        public void OnClientSitDown(ulong playerId, ESeatPosition seat)
        {
            if (HasSeat(seat) == false)
            {
                return;
            }

            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            ReturnSeat(role.seat);
            
            role.seat = seat;
            RemoveSeat(seat);
            
            SendRefrshSeatRoleInfos();
        }

        public (List<stRoomRoleInfo>, int) OnClientRobBanker(ulong playerId, double ropGold,bool isAutoRob)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return (new List<stRoomRoleInfo>(), 0);
            }
            role.ropGold = ropGold;
            role.isAutoRob = isAutoRob;
            if (role.roundInfo.bRobBanker == false)
            {
                role.roundInfo.bRobBanker = true;
                AddNextRoundRobBankerRoleid(role.roleid);
            }
            role.roundInfo.bRobBanker = false;
            var roleInfoLst = GetRoomRoleInfoLst(lstNextRoundRobBakerRoleids);
            var roleCount = lstNextRoundRobBakerRoleids.Count;
            
            var retMsg = new HundredCattleRobBankerNtf();
            retMsg.lstRobBankerRoles = roleInfoLst;
            retMsg.roleCount = roleCount;
            SendRoomMsgEx(playerId, retMsg);
            
            return (roleInfoLst, roleCount);
        }

        public async void OnClientConfirmChip(ulong playerId, double chip, EDiceResultType selectType)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            if (chip < 0 || role.gold < chip)
            {
                return;
            }
            //庄家不不用押注
            if (playerId == BankerId)
            {
                return;
            }

            if (BankGoldEnough(selectType, chip) == false)
            {
                return;
            }
            
            //扣除金额
            await role.ChangeGold(-chip, ETusdChangeType.ChangeType_Hundred_CATTLE, false);
            
            role.roundInfo.bBottomChip = true;
            role.roundInfo.AddBottomGold(selectType, chip);
            
            roundInfo.AddGoldPool(selectType, chip);
            
            RecordBottomChipItem(role.roleid, selectType, chip);
            //计算本次压注的总数
            stGoldPool bottomGold = new stGoldPool();
            if (selectType == EDiceResultType.DiceSelectTian)
            {
                bottomGold.tianPoolGold = chip;
            }else if (selectType== EDiceResultType.DiceSelectDi)
            {
                bottomGold.diPoolGold = chip;
            }else if (selectType== EDiceResultType.DiceSelectXuan)
            {
                bottomGold.xuanPoolGold = chip;
            }else if (selectType== EDiceResultType.DiceSelectHuang)
            {
                bottomGold.huangPoolGold = chip;
            }
            

            var retMsg = new HundredCattleConfirmChipNtf();
            retMsg.roleid = role.roleid;
            retMsg.bottomGold = role.roundInfo.bottomGold;
            retMsg.goldPool = roundInfo.goldPool;
            retMsg.thisBottomGold = bottomGold;
            retMsg.selfGold = role.gold;
            SendRoomMsg(retMsg);
        }

        public void OnClientUnderBanker(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            role.roundInfo.XiaZhuang = true;
        }
        
        public void OnClientLeaveRoom(ulong playerId)
        {
            DelNextRoundRobBankerRoleid(playerId);
            RemoveRole(playerId);
        }
        
        public void OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            var retMsg = new HundredCattleSpecialEffectsNtf();
            retMsg.roleid = role.roleid;
            retMsg.itemId = itemId;
            retMsg.objplayerID = objRoleId;
            SendRoomMsgEx(role.roleid, retMsg);
        }

        public void SendRefrshSeatRoleInfos()
        {
            var retMsg = new HundredCattleRefreshSeatNtf();
            foreach (var item in SeatRoleIds)
            {
                var role = GetRole(item);
                if (role != null)
                {
                    if (retMsg.mapRoles.ContainsKey(role.seat))
                    {
                        retMsg.mapRoles[role.seat] = role.roomRoleInfo;
                    }
                    else
                    {
                        retMsg.mapRoles.Add(role.seat, role.roomRoleInfo);
                    }
                }
            }

            SendRoomMsg(retMsg);
        }

        public void AddNextRoundRobBankerRoleid(ulong roleid)
        {
            if (lstNextRoundRobBakerRoleids.Contains(roleid) == false)
            {
                lstNextRoundRobBakerRoleids.Add(roleid);
            }
        }
        
        public void DelNextRoundRobBankerRoleid(ulong roleid)
        {
            if (lstNextRoundRobBakerRoleids.Contains(roleid))
            {
                lstNextRoundRobBakerRoleids.Remove(roleid);
            }
        }

        public List<stRoomRoleInfo> GetRoomRoleInfoLst(List<ulong> roleIdLst)
        {
            List<stRoomRoleInfo> lstResults = new List<stRoomRoleInfo>();
            foreach (var item in roleIdLst)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                lstResults.Add(role.roomRoleInfo);
            }
            
            return lstResults;
        }

        public bool BankGoldEnough(EDiceResultType selectType, double chip)
        {
            var banker = GetRole(BankerId);
            if (banker == null)
            {
                return false;
            }
            if (((roundInfo.goldPool.poolGoldSum() + chip)) * 3 > banker.ropGold)
            {
                LogSys.Info($"[HundredCattleRoom][BankGoldEnough],庄家抢庄金币不足下注的三倍,庄家抢庄金币,ropGold={banker.ropGold},chip={chip}");
                return false;
            }

            return true;
        }
        
        public void RecordBottomChipItem(ulong roleid, EDiceResultType chipType, double gold)
        {
            stBottomChipItem item = new stBottomChipItem();
            item.roleid = roleid;
            item.diceType = chipType;
            item.bottomGold = gold;
            roundInfo.lstBottomChips.Add(item);
        }
        
        private void HandKickSeatRole()
        {
            bool sendMsg = false;
            foreach (var item in SeatRealRoles)
            {
                if (item.gold < StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.SitDownMinGold)
                {
                    SystemKickOutSeat(item);
                    sendMsg = true;
                }
            }
            
            if (sendMsg)
            {
                SendRefrshSeatRoleInfos();
            }
        }

        public void RoleSitDownKickOut(ulong kickRoleid, ulong roleid)
        {
            var kickRole = GetRole(kickRoleid);
            if (kickRole == null)
            {
                return;
            }
            if (kickRole.bRobot)
            {
                KickOutRobot(kickRoleid, kickRole.robotType);    
            }
            else
            {
                ReturnSeat(kickRole.seat);
                kickRole.seat = ESeatPosition.Null;
                var ntf = new HundredCattleKickSeatNtf();
                ntf.roleid = roleid;
                ntf.outset = HundredCattleKickSeatNtf.outSet.ByRole;
                kickRole.SendMsgToClient(ntf);
            }
        }
        
        public void ShangZhuangRemoveSeat(ulong kickRoleid)
        {
            var kickRole = GetRole(kickRoleid);
            if (kickRole != null)
            {
                ReturnSeat(kickRole.seat);
                kickRole.seat = ESeatPosition.Null;
                var ntf = new HundredCattleKickSeatNtf();
                ntf.outset = HundredCattleKickSeatNtf.outSet.zhuangRemove;
                kickRole.SendMsgToClient(ntf);
            }
        }
        
        public void SystemKickOutSeat(HundredCattleRole seatRole)
        {
            if (seatRole.bRobot)
            {
                KickOutRobot(seatRole.roleid, seatRole.robotType);    
            }
            else
            {
                ReturnSeat(seatRole.seat);
                seatRole.seat = ESeatPosition.Null;
                var ntf = new HundredCattleKickSeatNtf();
                ntf.outset = HundredCattleKickSeatNtf.outSet.NoGold;
                seatRole.SendMsgToClient(ntf);
            }
        }

        public void CheckRobotLeave()
        {
            CheckNoSeatRobot1Leave();
            CheckNoSeatRobot2Leave();
            CheckSeatRobotLeave();
        }

        private void CheckNoSeatRobot1Leave()
        {
            var bankMinMoney = StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold;
            var noSeatRobots1 = lstRoles.Where(item => item.bRobot && item.robotType == 1).ToList();
            var temp = noSeatRobots1.Where(item => item.gold <= bankMinMoney*0.1).Select(item => item.roleid ).ToList();
            if (temp.Count > 0)
            {
                KickOutRobot(temp[0], 1);
            }
            else
            {
                //或度次数>10的机器人，50%下分条件
                temp = noSeatRobots1.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid ).ToList();
                if (RandomHelp.IsHit(50) && temp.Count > 0)
                {
                    KickOutRobot(temp, 1);
                }
                else if (noSeatRobots1.Count > 64)
                {
                    noSeatRobots1.Random();
                    List<ulong> kickIds = new List<ulong>();
                    if (noSeatRobots1.Count > 16)
                    {
                        kickIds = noSeatRobots1.GetRange(8, 16).Select(item => item.roleid).ToList();
                    }
                    else
                    {
                        kickIds = noSeatRobots1.Select(item => item.roleid).ToList();
                    }

                    if (kickIds.Count > 0)
                    {
                        KickOutRobot(kickIds, 1);
                    }
                }
            }
        }
        
        private void CheckNoSeatRobot2Leave()
        {
            var bankMinMoney = StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold;
            var lstNoSeatRobot = lstRoles.Where(item => item.bRobot && item.robotType == 2).ToList();
            var temp = lstNoSeatRobot.Where(item => item.gold <= bankMinMoney ).Select(item => item.roleid ).ToList();
            if (temp.Count > 0)
            {
                KickOutRobot(temp[0], 1);
            }
            else
            {
                //或度次数>10的机器人，50%下分条件
                temp = lstNoSeatRobot.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid ).ToList();
                if (RandomHelp.IsHit(50) && temp.Count > 0)
                {
                    KickOutRobot(temp, 2);
                }
                else if (lstNoSeatRobot.Count > 16)
                {
                    //随机下分
                    lstNoSeatRobot.Random();
                    List<ulong> kickIds = new List<ulong>();
                    if (lstNoSeatRobot.Count > 4)
                    {
                        kickIds = lstNoSeatRobot.GetRange(0, 4).Select(item => item.roleid).ToList();
                    }
                    else
                    {
                        kickIds = lstNoSeatRobot.Select(item => item.roleid).ToList();
                    }

                    if (kickIds.Count > 0)
                    {
                        KickOutRobot(kickIds, 4);
                    }
                }
            }
        }

        private void CheckSeatRobotLeave()
        {
            var bankMinMoney = StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold;
            //随机下分
            var lstNoSeatRobot = lstRoles.Where(item => item.bRobot && item.robotType == 3 && item.seat == ESeatPosition.Null).ToList();
            lstNoSeatRobot.RemoveAll(item => item.roleid == BankerId);
            if (lstNoSeatRobot.Count > 0)
            {
                KickOutRobot(lstNoSeatRobot.Select(item => item.roleid ).ToList(), 3);
            }
            else
            {
                lstNoSeatRobot = lstRoles.Where(item => item.bRobot && item.robotType == 3 && item.seat != ESeatPosition.Null).ToList();
                List<ulong> kickIds = new List<ulong>();
                kickIds = lstNoSeatRobot.Where(item => item.joinRoundCount > 10).Select(item => item.roleid).ToList();
                if (RandomHelp.IsHit(50) && kickIds.Count > 0)
                {
                    KickOutRobot(kickIds, 3);
                }else if (poolSeats.Count <= 2)
                {
                    if (lstNoSeatRobot.Count > 0)
                    {
                        KickOutRobot(lstNoSeatRobot[0].roleid, 3);
                    }
                }
            }
        }

        public async void KickOutRobot(List<ulong> lstRoleIds, int robotType)
        {
            foreach (var roleId in  lstRoleIds)
            {
                OnClientLeaveRoom(roleId);    
            }
            
            var ev = new EventHundredCattleRobotLeaveRoom();
            ev.lstRoleIds.AddRange(lstRoleIds);
            ev.roomUuid = roomUuid;
            ev.robotType = robotType;
            await GrainFactory.GetGrain<IHundredCattleCenter>(0).HandleEventHundredCattleRobotLeaveRoom(ev);
        }

        public async void KickOutRobot(ulong roleId, int robotType)
        {
            OnClientLeaveRoom(roleId);
            var ev = new EventHundredCattleRobotLeaveRoom();
            ev.lstRoleIds.Add(roleId);
            ev.roomUuid = roomUuid;
            ev.robotType = robotType;
            if (robotType == 1)
            {
                ev.currentCount = lstRobots.Where(item => item.robotType == 1).Count();
            }
            if (robotType == 2)
            {
                ev.currentCount = lstRobots.Where(item => item.robotType == 2).Count();
            }
            if (robotType == 3)
            {
                ev.currentCount = lstRobots.Where(item => item.robotType == 3).Count();
            }

            ev.seatRoleCount = lstRoles.Where(item => item.seat != ESeatPosition.Null).Count();
            await GrainFactory.GetGrain<IHundredCattleCenter>(0).HandleEventHundredCattleRobotLeaveRoom(ev);
        }

        public void SetRoleSeat(HundredCattleRole role)
        {
            if (poolSeats.Count <= 0)
            {
                return;
            }
            var seat = poolSeats.RandomOne();
            OnClientSitDown(role.roleid, seat);
        }

        public void CheckRobotFindSeat()
        {
            if (poolSeats.Count <= 0)
            {
                return;
            }

            //如果座位上已经有机器人，不找座位
            if (SeatRobotIds.Count() > 0)
            {
                return;
            }
            var minFind = 1;
            var maxFind = 3;
            maxFind = poolSeats.Count > maxFind ? maxFind : poolSeats.Count;
            maxFind = NoSeatRobotIds.Count() > maxFind ? maxFind : NoSeatRobotIds.Count();

            if (maxFind + 1 <= minFind)
            {
                return;
            }
            var randomValue = RandomHelp.RandomInt(minFind, maxFind);
            while (randomValue > 0)
            {
                var index = RandomHelp.RandomInt(NoSeatRobotIds.Count());
                OnClientSitDown(NoSeatRobotIds[index], poolSeats[0]);
                randomValue--;
            }
        }
    }
}
