/*
 * Holds a player's core attributes as protobuf-serialized state: nickname, sex, purse, play state,
 * item bag, recent games, consignee details, timestamps and record lists. AddTusd and CheckDelTusd
 * update the purse first. Using the new balance, they then notify the client via
 * self.SendMsgToClient, send an event to the IEventSender grain with key 0, and write a ledger
 * entry to the ICurrencyChangeRecord grain with key 0, whose uuid is also kept locally. recordTusd
 * is changed only by its own setters. Item methods work on self.Attribute.lstItems.
 */
using Event;
using Orleans;
using Protocols;
using Protocols.GameBox;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;
using AdventureGrainInterfaces;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerAttribute
    {
        PlayerGrainState self;

        public PlayerAttribute(PlayerGrainState self)
        {
            this.self = self;
        }

        #region ProtoMember
        /// <summary>
        /// ProtoMember numbers identify fields in stored data, so renumbering or reusing one stops
        /// saved players loading into the right field.
        /// </summary>
        [ProtoMember(1)]
        string nickName = string.Empty;
        [ProtoMember(2)]
        ERoleSex sex = ERoleSex.Man;
        [ProtoMember(3)] PlayerPurse purse = new PlayerPurse();//钱包
        [ProtoMember(4)] EPlayerState playState = 0;//玩家状态

        [ProtoMember(5)]
        public Guid MsgStreamId { get; set; } = Guid.Empty;//流推送的GuidID
        [ProtoMember(6)]
        public DateTime LastSignTime = DateTime.MinValue;//上一次签到的时间

        #region TUSD转账活动
        //转账记录
        [ProtoMember(7)]
        public List<string> lstTusdChangeRecords = new List<string>();
        [ProtoMember(8)]
        public bool bChangeName = false; //是否改过昵称
        #endregion

        [ProtoMember(9)]
        public DateTime offlineTime = DateTime.MinValue;  //角色掉线的时间
        [ProtoMember(10)]
        List<string> lstCurrencyChangeOutRecords = new List<string>();  //金币取出的记录uuid
        [ProtoMember(11)]
        List<string> lstCurrencyChangeInsertRecords = new List<string>();   //金币转入的记录uuid

        #region 背包相关 - 增加一个道具记录
        [ProtoMember(12)]
        public List<stItemInfo> lstItems = new List<stItemInfo>();
        #endregion

        #region 游戏记录
        [ProtoMember(13)]
        List<EGameName> gameRecordLst = new List<EGameName>();
        #endregion


        #region 收货资料
        [ProtoMember(14)]
        string consigneeName = string.Empty;//收件人姓名
        [ProtoMember(15)]
        string consigneePhoneNum = string.Empty;//电话
        [ProtoMember(16)]
        string consigneeAddress = string.Empty;//地址
        #endregion
        #region 角色登陆时间
        [ProtoMember(17)]
        public DateTime onlineTime = DateTime.MinValue;  //角色登陆时间
        #endregion
        #endregion

        /// <summary>
        /// 初始化（角色创建时候调用）
        /// </summary>
        public void FirstInit(string nickName, ERoleSex sex)
        {
            this.nickName = nickName;
            this.sex = sex;

            //添加道具
            AddItem(50001, 5);
            AddItem(50002, 5);
            AddItem(50003, 5);
            AddItem(50004, 5);
            AddItem(50005, 5);
            AddItem(50006, 5);
            AddItem(50007, 5);
            AddItem(60001, 5);

            //添加金币
            purse.tusd += 10d;
        }

        #region public
        public string NickName
        {
            get { return nickName; }
        }

        public void SetNickName(string nickName)
        {
            this.nickName = nickName;
        }

        public ERoleSex Sex
        {
            get { return sex; }
            set { sex = value; }
        }


        public void SetPlayState(EPlayerState playState)
        {
            this.playState = playState;
        }

        public EPlayerState GetPlayState()
        {
            return playState;
        }

        #endregion

        #region public
        /// <summary>
        /// Writes a ledger entry for a change already applied to the purse, without changing the
        /// purse. beforeTusd is the current balance minus gold, e.g. a balance of 6 after a change
        /// of -4 gives 10. The uuid goes into both the general list and the out list, whatever the
        /// sign of gold.
        /// </summary>
        public void RecordGoldChange(IGrainFactory grainFactory, double gold, ETusdChangeType eventType)
        {
            var record = new stTusdChangeEventItem();

            record.uuid = Guid.NewGuid().ToString();
            record.dateTime = DateTime.Now;
            record.playerId = self.GetAccountId();
            record.nickName = self.Attribute.nickName;
            record.eventType = eventType;
            record.changeTusd = gold;
            record.AfterTusd = purse.tusd;
            record.beforeTusd = record.AfterTusd - record.changeTusd;

            var grain = grainFactory.GetGrain<ICurrencyChangeRecord>(0);
            grain.HandleEventTusdChange(record);

            //记录到自己的状态里面(ID方便后续读出信息)
            lstTusdChangeRecords.Add(record.uuid);
            lstCurrencyChangeOutRecords.Add(record.uuid);
        }

        /// <summary>
        /// 增加金币
        /// </summary>
        /// <param name="tusd"></param>
        public void AddTusd(IGrainFactory GrainFactory, double tusd, ETusdChangeType changeType)
        {
            // Zero or negative amounts return at once, with no notice, event or record.
            if (tusd <= 0) return;//参数non-0

            //逻辑处理
            this.purse.tusd += tusd;

            //操作记录 - 当前TUSD操作记录
            var currencyChangeNtf = new PlayerCurrencyChangeNtf();
            // The purse is already updated here, so the notice, the event and the ledger entry all
            // carry the new balance.
            currencyChangeNtf.curCurrency = GetTusd();
            currencyChangeNtf.changeCurrency = tusd;
            self.SendMsgToClient(currencyChangeNtf);

            //发送获取游戏币事件 - 仅获得金币 - 排除邀请、提供的金币
            var evt = new Event.EventRoleAddGold
            {
                roleid = self.GetAccountId(),
                changeGold = tusd,
                currentGold = GetTusd(),
                bInvite = changeType == ETusdChangeType.InviteAward || changeType == ETusdChangeType.ActiveInviteAward ? true : false,
            };
            // The event marks InviteAward and ActiveInviteAward through bInvite; every other
            // change type sends false.
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);


            //记录TUSD总账
            var tusdRecord = new stTusdChangeEventItem();
            tusdRecord.uuid = Guid.NewGuid().ToString();
            tusdRecord.dateTime = System.DateTime.Now;
            tusdRecord.playerId = self.GetAccountId();
            tusdRecord.nickName = self.Attribute.nickName;
            tusdRecord.eventType = changeType;
            tusdRecord.changeTusd = tusd;
            tusdRecord.AfterTusd = this.purse.tusd;

            var grain = GrainFactory.GetGrain<ICurrencyChangeRecord>(0);
            grain.HandleEventTusdChange(tusdRecord);

            //记录到自己的状态里面(ID方便后续读出信息)
            lstTusdChangeRecords.Add(tusdRecord.uuid);
            // Income uuids go to the insert list, while CheckDelTusd and RecordGoldChange add to
            // the out list. All three also add to lstTusdChangeRecords.
            lstCurrencyChangeInsertRecords.Add(tusdRecord.uuid);


        }

        /// <summary>
        /// 减少金币
        /// </summary>
        /// <param name="tusd"></param>
        /// <returns></returns>
        public bool CheckDelTusd(IGrainFactory GrainFactory, double tusd, ETusdChangeType changeType)
        {
            // Returns false with nothing changed for a non-positive amount or a short balance. For
            // example, a balance of 5 with a request of 8 fails. A balance of 10 with a request of
            // 4 leaves 6, sends changeCurrency -4, and records changeTusd -4 with AfterTusd 6.
            if (tusd <= 0) return false;//负数

            if (purse.tusd < tusd) return false;//数量不足

            //逻辑处理
            this.purse.tusd -= tusd;

            //操作记录 - 当前TUSD操作记录 - 改变金额
            var currencyChangeNtf = new PlayerCurrencyChangeNtf();
            currencyChangeNtf.curCurrency = GetTusd();
            currencyChangeNtf.changeCurrency = (-tusd);
            self.SendMsgToClient(currencyChangeNtf);

            //发送事件
            var evt = new Event.EventRoleDelGold();
            // The event carries the amount as a positive changeGold; only the notice and the
            // ledger entry use the negative sign.
            evt.roleid = self.GetAccountId();
            evt.changeGold = tusd;
            evt.currentGold = GetTusd();
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);


            //记录TUSD总账
            var tusdRecord = new stTusdChangeEventItem();
            tusdRecord.uuid = Guid.NewGuid().ToString();
            tusdRecord.dateTime = System.DateTime.Now;
            tusdRecord.playerId = self.GetAccountId();
            tusdRecord.nickName = self.Attribute.nickName;
            tusdRecord.eventType = changeType;
            tusdRecord.changeTusd = -tusd;
            tusdRecord.AfterTusd = this.purse.tusd;

            var grain = GrainFactory.GetGrain<ICurrencyChangeRecord>(0);
            grain.HandleEventTusdChange(tusdRecord);

            //记录到自己的状态里面(ID方便后续读出信息)
            lstTusdChangeRecords.Add(tusdRecord.uuid);
            lstCurrencyChangeOutRecords.Add(tusdRecord.uuid);
            return true;
        }

        /// <summary>
        /// 获得TUSD数量
        /// </summary>
        /// <returns></returns>
        public double GetTusd()
        {
            return purse.tusd;
        }

        public bool HasEnoughTusd(double needTusd)
        {
            // An equal amount counts as enough, matching the purse.tusd < tusd refusal in
            // CheckDelTusd.
            return GetTusd() >= needTusd;
        }

        /// <summary>
        /// 设置以太坊地址
        /// </summary>
        /// <param name="ethereumAddr"></param>
        public void SetEthereumAddr(string ethereumAddr)
        {
            purse.ethereumAddr = ethereumAddr;
        }

        /// <summary>
        /// 获取以太坊地址
        /// </summary>
        public string GetEthereumAddr()
        {
            return purse.ethereumAddr;
        }

        /// <summary>
        /// 设置记录数量 - 展示的数量
        /// </summary>
        /// <param name="tusd"></param>
        public void SetRecordTusd(double tusd)
        {
            // recordTusd is a separate display figure. These four methods never touch tusd, and no
            // change to tusd updates recordTusd.
            purse.recordTusd = tusd;
        }

        /// <summary>
        /// 增加记录数量 - 展示的数量
        /// </summary>
        /// <param name="tusd"></param>
        public void AddRecordTusd(double tusd)
        {
            purse.recordTusd += tusd;
        }

        /// <summary>
        /// 展示数量
        /// </summary>
        /// <param name="tusd"></param>
        public void DelRecordTusd(double tusd)
        {
            purse.recordTusd -= tusd;
        }

        /// <summary>
        /// 获取记录数量 - 展示的数量
        /// </summary>
        /// <returns></returns>
        public double GetRecordTusd()
        {
            return purse.recordTusd;
        }

        public List<string> GetlstTusdChangeRecords()
        {
            // This returns the stored list itself, so changes by the caller alter the saved state;
            // GetGameRecordLst, by contrast, returns a copy.
            return lstTusdChangeRecords;
        }

        public List<string> GetlstCurrencyChangeOutRecords()
        {
            return lstCurrencyChangeOutRecords;
        }

        public List<string> GetlstCurrencyChangeInsertRecords()
        {
            return lstCurrencyChangeInsertRecords;
        }

        public void SetlstCurrencyChangeOutRecords(List<string> lst)
        {
            // This replaces the list reference outright, and the previous list is no longer held
            // here.
            lstCurrencyChangeOutRecords = lst;
        }

        public void SetlstCurrencyChangeInsertRecords(List<string> lst)
        {
            lstCurrencyChangeInsertRecords = lst;
        }
        #endregion

        #region 背包相关

        public bool HasEnoughItem(uint ItemId, int count)
        {
            // The first entry with a matching itemId is used. A missing item counts as not enough,
            // even for a zero or negative count.
            stItemInfo itemInfo = self.Attribute.lstItems.Find(x => x.itemId == ItemId);
            if (itemInfo == null)
            {
                return false;
            }

            return (itemInfo.count >= count);
        }

        public bool RemoveItem(uint ItemId, int count)
        {
            stItemInfo itemInfo = self.Attribute.lstItems.Find(x => x.itemId == ItemId);
            if (itemInfo == null)
            {
                return false;
            }

            if (itemInfo.count < count)
            {
                return false;
            }

            // An entry that drops to zero stays in the list with count 0.
            itemInfo.count -= count;
            return true;
        }

        public void AddItem(uint ItemId, int count)
        {
            stItemInfo itemInfo = self.Attribute.lstItems.Find(x => x.itemId == ItemId);
            if (itemInfo == null)
            {
                // A new entry starts from a fresh stItemInfo and then receives count; the sign of
                // count is not checked.
                stItemInfo tempItem = new stItemInfo();
                tempItem.itemId = ItemId;
                tempItem.count += count;
                self.Attribute.lstItems.Add(tempItem);
            }
            else
            {
                itemInfo.count += count;
            }
        }

        #endregion

        #region 游戏记录
        public void RecordPlayGame(EGameName gameName)
        {
            // Removing and then re-adding keeps one entry per game, ordered oldest to newest; e.g.
            // [A, B, C] after recording A becomes [B, C, A].
            if (gameRecordLst.Contains(gameName))
            {
                gameRecordLst.RemoveAll(x => x == gameName);
            }

            gameRecordLst.Add(gameName);
        }

        public List<EGameName> GetGameRecordLst()
        {
            return gameRecordLst.ToList();
        }
        #endregion

        #region 收货资料
        public void SetConsigneeInfo(string name, string phoneNum, string address)
        {
            consigneeName = name;
            consigneePhoneNum = phoneNum;
            consigneeAddress = address;
        }

        public (string name, string phoneNum, string address) GetConsigneeInfo()
        {
            return (consigneeName, consigneePhoneNum, consigneeAddress);
        }
        #endregion
    }
}
