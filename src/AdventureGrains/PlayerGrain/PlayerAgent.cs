/*
 * Keeps a player's agent profile and agent-side records as protobuf-serialized state:
 * authorisation state, level, registration details, upgrade progress, weekly performance keyed by
 * week start, and lists of recharge, rebate and chain-operation uuids. The owning PlayerGrainState
 * passed to the constructor is held in self, which is not a ProtoMember and is read only by
 * GetAgentTotalRegisterCount, through mInvite. Weekly counters all go through
 * GetCurrentWeekPerforMance, which creates the current week's entry on first use. List getters
 * hand out the stored lists themselves, so edits by callers change the kept state.
 */
using Event;
using StaticData;
using Orleans;
using Protocols;
using Protocols.gm;
using ProtoBuf;
using System;
using System.Collections.Generic;
using Utility;
using AdventureGrainInterfaces.PlayerGrain;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerAgent
    {
        PlayerGrainState self;

        public PlayerAgent(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// ProtoMember numbers identify fields in stored data, so changing or reusing a number
        /// stops saved agents loading back into the same field.
        /// </summary>
        [ProtoMember(1)]
        EAgencyState agencyState = EAgencyState.eAllow;  //代理员状态
        [ProtoMember(2)]
        EAgentLevel agentLevel = EAgentLevel.eNone;    //代理员等级
        [ProtoMember(3)]
        DateTime creatTime = DateTime.MinValue;         //授权时间
        [ProtoMember(4)]
        string phone = string.Empty;                    //注册时的手机
        [ProtoMember(5)]
        string name = string.Empty;                     //注册时的真实姓名
        [ProtoMember(6)]
        string area = string.Empty;                     //注册时的地区
        [ProtoMember(7)]
        string publicOpenId = string.Empty;             //绑定公众号的openid
        [ProtoMember(8)]
        UpgradeCondition upLevel = new UpgradeCondition(); //升级的充值和手下代理
        /// <summary>
        /// Keys are the date part of a week's first day, as built in GetCurrentWeekPerforMance, so
        /// each week has at most one entry.
        /// </summary>
        [ProtoMember(9)]
        Dictionary<DateTime, stPerformanceItem> mapWeekPerforMance = new Dictionary<DateTime, stPerformanceItem>(); //每周的成绩

        [ProtoMember(10)]
        List<string> lstRechargeRecords = new List<string>();//充值返利

        [ProtoMember(11)]
        public double rebateGold = 0d; //返利的金币数量

        [ProtoMember(12)]
        double allRedPackageGold = 0d; //累计红包

        [ProtoMember(13)]
        List<string> lstRebateRecords = new List<string>();//返利记录

        #region 链上金币代理的功能
        [ProtoMember(14)]
        List<string> lstChainCollectUuids = new List<string>();  //归集链上收款的uuid记录   一键归集的时候需要记录
        [ProtoMember(15)]
        List<string> lstChainCashUuids = new List<string>();    //卖出链上金币的uuid记录    一键支付的时候需要记录
        #endregion
        /// <summary>
        /// 创建代理员 - 一并做其他的设置
        /// </summary>
        public void CreateAgent(EAgentLevel agentLevel, string phone, string name, string area)
        {
            // This sets state back to eAllow and stamps creatTime with local time, so calling it
            // on an existing agent re-authorises it and resets that time. upLevel, the weekly data
            // and the record lists stay as they were.
            agencyState = EAgencyState.eAllow;
            creatTime = System.DateTime.Now;
            this.agentLevel = agentLevel;
            this.phone = phone;
            this.name = name;
            this.area = area;
        }

        /// <summary>
        /// 授权
        /// </summary>
        public void Impower()
        {
            agencyState = EAgencyState.eAllow;
        }

        public void StopPower()
        {
            // StopPower sets eNull, and Impower or CreateAgent set eAllow again.
            agencyState = EAgencyState.eNull;
        }

        public EAgencyState GetAgencyState()
        {
            return agencyState;
        }

        public void SetAgentLevel(EAgentLevel agentLevel)
        {
            this.agentLevel = agentLevel;
        }

        public EAgentLevel GetAgentLevel()
        {
            return agentLevel;
        }

        public void ChangeBaseInfo(string phone, string name, string area)
        {
            this.phone = phone;
            this.name = name;
            this.area = area;
        }

        public DateTime GetCreatTime()
        {
            return creatTime;
        }

        public string GetPhone()
        {
            return phone;
        }

        public string GetName()
        {
            return name;
        }

        public string GetArea()
        {
            return area;
        }

        public void SetPublicOpenId(string publicOpenId)
        {
            this.publicOpenId = publicOpenId;
        }

        public string GetPublicOpenId()
        {
            return publicOpenId;
        }

        public (EAgencyState, EAgentLevel) GetAgentData()
        {
            return (agencyState, agentLevel);
        }

        /// <summary>
        /// 获取本周的CACHE，不存在则新建
        /// </summary>
        /// <returns></returns>
        public stPerformanceItem GetCurrentWeekPerforMance()
        {
            // Taking only the date of the week's first day means every call within the same week,
            // at any hour, reaches one entry.
            var dateTime = DateTimeExtension.FirstDayOfWeek(System.DateTime.Now).Date; //开始时间

            //肯定记录了
            if (mapWeekPerforMance.ContainsKey(dateTime))
                return mapWeekPerforMance[dateTime];

            //新建 - 属性全部都初始化
            var stPerformanceItem = new stPerformanceItem();
            //设置时间
            var strTime = string.Format("{0:yyyy}年第{1}周（{2:MM/dd}-{3:MM/dd}）",
                dateTime, DateTimeExtension.WeekRangeOfYear(dateTime), dateTime, dateTime.AddDays(6));
            // The label shows the year, the week number from WeekRangeOfYear, and the span from
            // the first day to six days later.
            stPerformanceItem.date = strTime;
            mapWeekPerforMance[dateTime] = stPerformanceItem;

            return stPerformanceItem;
        }

        public List<stPerformanceItem> GetEveryWeekDatas(int startIntDate, int endIntDate)
        {
            List<stPerformanceItem> weeks = new List<stPerformanceItem>();
            //如果天数不匹配则返回全部
            if (startIntDate == 0 || endIntDate == 0)
            {
                // If either bound is 0, every stored week is returned in dictionary enumeration
                // order.
                foreach (var key in mapWeekPerforMance)
                {
                    var value = key.Value;
                    weeks.Add(value);
                }
                return weeks;
            }

            //根据天数返回 - 需要匹配
            foreach (var key in mapWeekPerforMance)
            {
                // Each week key goes through ToYMDString and is then parsed as an int, so
                // startIntDate and endIntDate must be numbers of the same form. Both bounds are
                // inclusive and are tested only against the week's first day.
                var weekDate = DateTimeExtension.ToYMDString(key.Key);
                //int类型的进行比较
                if (int.Parse(weekDate) >= startIntDate && int.Parse(weekDate) <= endIntDate)
                {
                    var value = key.Value;
                    weeks.Add(value);
                }

            }
            return weeks;
        }

        public UpgradeCondition GetUpLevelInfo()
        {
            return upLevel;
        }

        public void ClearUpLevelInfo()
        {
            upLevel.Clear();
        }

        public void SetUpAgentLevel(EAgentLevel upAgentLevel)
        {
            upLevel.SetUpAgentLevel(upAgentLevel);
        }

        public int GetAgentTotalRegisterCount()
        {
            // This counts the whole invite list held by the invite module, not just the current
            // week.
            int total = self.mInvite.GetInviteRoles().Count;
            return total;
        }

        public string GetAgentStrLevel()
        {
            string temp = "";
            //获取指定等级的description返还
            temp = StaticDataMgr.GetInstance().rechargeProportion.GetAgentStrLevel(agentLevel);

            return temp;
        }

        //记录详细的充值信息
        public void AddRechargeRecord(string rechargeRecord)
        {
            lstRechargeRecords.Add(rechargeRecord);
        }

        public List<string> GetLstRechargeRecords()
        {
            return lstRechargeRecords;
        }

        public void AddChainCollectRecord(string collectUuid)
        {
            lstChainCollectUuids.Add(collectUuid);
        }

        public List<string> GetChainCollectRecords()
        {
            return lstChainCollectUuids;
        }

        public void AddChainCashRecord(string cashUuid)
        {
            lstChainCashUuids.Add(cashUuid);
        }

        public List<string> GetChainCashRecords()
        {
            return lstChainCashUuids;
        }

        public void DirectRecordPlayerCount()
        {
            // The second call finds the entry the first call created, so both counters of the same
            // week rise by one. ThreeRecordPlayerCount bumps only threeInviteRoleCount.
            GetCurrentWeekPerforMance().inviteRoleCount++;
            GetCurrentWeekPerforMance().threeInviteRoleCount++;
        }

        public void ThreeRecordPlayerCount()
        {
            GetCurrentWeekPerforMance().threeInviteRoleCount++;
        }

        public void TeamRecordPlayerCount()
        {
            GetCurrentWeekPerforMance().teamInviteRoleCount++;
        }

        public List<string> GetLstRebateRecords() { return lstRebateRecords; }

        /// <summary>
        /// This only accumulates; nothing here lowers or resets the total.
        /// </summary>
        public void RecordRedPackageGold(double gold) { allRedPackageGold += gold; }

        public double GetAllRedPackageGold() { return allRedPackageGold; }

    }
}
