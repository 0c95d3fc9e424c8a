/*
 * Keeps parts of a player's saved state for an Orleans player grain, each a ProtoBuf contract
 * class holding a PlayerGrainState back-reference that has no ProtoMember and so is not
 * serialized. The red-packet part and the XueLiu part keep dictionaries keyed by match id whose
 * getters create and store an empty entry on a miss, so callers always get a live object whose
 * changes stay in the state. PlayerRoom holds the player's current room ids until ResetState
 * clears them. PlayerVip turns VIP date ranges into a level and experience by daily accounting in
 * CheckVipExp, then pushes the result to the client through the back-reference.
 */
using System;
using Utility;
using System.Collections.Generic;
using System.Linq;
using ServerLib;
using ProtoBuf;
using Orleans;
using Orleans.Runtime;
using Orleans.Concurrency;
using Orleans.Streams;
using AdventureGrainInterfaces;
using Protocols;

namespace AdventureGrains.PlayerGrain
{
    using RedpacketDemining = Protocols.RedpacketDemining;
    /// <summary>
    /// Stores one player's RedpacketDemining rob records, rob summaries, send preferences and buff
    /// state, each dictionary keyed by match or room-match id.
    /// </summary>
    [ProtoContract]
    public class PlayerRedpacketDemining
    {
        /// <summary>
        /// Back-reference to the owning state; without a ProtoMember attribute it is left out of
        /// serialization.
        /// </summary>
        private PlayerGrainState self = null;
        /// <summary>
        /// Per match id, the player's latest rob records, oldest first; AddPlayerRobRedpacketRecord
        /// keeps each list it appends to at 20 entries or fewer.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<uint, List<RedpacketDemining.stDeminingRedpacketItem>> robRedpacketRecordDic = new Dictionary<uint, List<RedpacketDemining.stDeminingRedpacketItem>>();
        /// <summary>
        /// Per match id, one running summary of the player's robs, built up by RecordPlayerRobInfo.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<uint, RedpacketDemining.AllRedpacketRobRecord> playerAllRobRecordDic = new Dictionary<uint, RedpacketDemining.AllRedpacketRobRecord>();
        /// <summary>
        /// Per match id, the latest send settings; RecordPlayerOutPreference overwrites them rather
        /// than accumulating.
        /// </summary>
        [ProtoMember(3)]
        public Dictionary<uint, RedpacketDemining.PlayerOutRedpacketPreference> playerOutPreferenceDic = new Dictionary<uint, RedpacketDemining.PlayerOutRedpacketPreference>();
        /// <summary>
        /// Per room-match id, the buff figures read and adjusted by the buff methods further down.
        /// </summary>
        [ProtoMember(4)]
        public Dictionary<uint, GameLib.PlayerBuffInfo> playerBuffInfoDic = new Dictionary<uint, GameLib.PlayerBuffInfo>();
        public PlayerRedpacketDemining(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// Appends the record and, once a list passes 20 entries, drops its first element, so the
        /// oldest record goes: the 21st add leaves records 2 to 21.
        /// </summary>
        public void AddPlayerRobRedpacketRecord(uint matchId, RedpacketDemining.stDeminingRedpacketItem record)
        {
            if (robRedpacketRecordDic.ContainsKey(matchId))
            {
                robRedpacketRecordDic[matchId].Add(record);
                if (robRedpacketRecordDic[matchId].Count > 20)
                {
                    robRedpacketRecordDic[matchId].Remove(robRedpacketRecordDic[matchId].First());
                }
            }
            else
            {
                // A new list holds just one record, so no trimming is needed on this path.
                List<RedpacketDemining.stDeminingRedpacketItem> playerRecord = new List<RedpacketDemining.stDeminingRedpacketItem>();
                playerRecord.Add(record);
                robRedpacketRecordDic.Add(matchId, playerRecord);
            }
        }

        /// <summary>
        /// On a miss an empty list is stored before it is returned, so items the caller adds to it
        /// are kept, and those are not trimmed to 20.
        /// </summary>
        public List<RedpacketDemining.stDeminingRedpacketItem> GetPlayerRobRedpacketRecord(uint matchId)
        {
            if (robRedpacketRecordDic.ContainsKey(matchId))
                return robRedpacketRecordDic[matchId];
            else
            {
                List<RedpacketDemining.stDeminingRedpacketItem> playerRecord = new List<RedpacketDemining.stDeminingRedpacketItem>();
                robRedpacketRecordDic.Add(matchId, playerRecord);
                return playerRecord;
            }
        }

        //记录手气明细
        public void RecordPlayerRobInfo(uint matchId, ulong robRoleid, string robRoleName, string robRoleHead, int robCount, int eludeMineCount, double robCurrency)
        {
            // Identity fields take the latest call's values; robCount is added only when exactly 1
            // is passed, eludeMineCount is always added, and currency only when positive. Example:
            // calls with (robCount 1, currency 2.5) then (robCount 0, currency -1) add one rob and
            // 2.5 currency in total.
            if (playerAllRobRecordDic.ContainsKey(matchId))
            {
                playerAllRobRecordDic[matchId].robRoleid = robRoleid;
                playerAllRobRecordDic[matchId].robRoleName = robRoleName;
                playerAllRobRecordDic[matchId].robRoleHead = robRoleHead;
                if (robCount == 1)
                    playerAllRobRecordDic[matchId].robCount += robCount;
                playerAllRobRecordDic[matchId].eludeMineCount += eludeMineCount;
                if (robCurrency > 0)
                    playerAllRobRecordDic[matchId].robCurrency += robCurrency;
            }
            else
            {
                // The first call for a match accumulates the same way onto a new record's initial
                // values before storing it.
                RedpacketDemining.AllRedpacketRobRecord robRecord = new RedpacketDemining.AllRedpacketRobRecord();
                robRecord.robRoleid = robRoleid;
                robRecord.robRoleName = robRoleName;
                robRecord.robRoleHead = robRoleHead;
                if (robCount == 1)
                    robRecord.robCount += robCount;
                robRecord.eludeMineCount += eludeMineCount;
                if (robCurrency > 0)
                    robRecord.robCurrency += robCurrency;
                playerAllRobRecordDic.Add(matchId, robRecord);
            }
        }

        /// <summary>
        /// Returns the stored summary, creating and storing an empty one on a miss; the object is
        /// shared with the dictionary, so changes to it persist.
        /// </summary>
        public RedpacketDemining.AllRedpacketRobRecord GetPlayerRobInfo(uint matchId)
        {
            if (playerAllRobRecordDic.ContainsKey(matchId))
                return playerAllRobRecordDic[matchId];
            else
            {
                RedpacketDemining.AllRedpacketRobRecord robRecord = new RedpacketDemining.AllRedpacketRobRecord();
                playerAllRobRecordDic.Add(matchId, robRecord);
                return robRecord;
            }
        }

        /// <summary>
        /// All four settings are replaced on each call, so only the most recent send preference per
        /// match is kept.
        /// </summary>
        public void RecordPlayerOutPreference(uint matchId, ulong outRoleid, double currencyCount, int autoOutCount, int mineCode)
        {
            if (playerOutPreferenceDic.ContainsKey(matchId))
            {
                playerOutPreferenceDic[matchId].outRoleid = outRoleid;
                playerOutPreferenceDic[matchId].currencyCount = currencyCount;
                playerOutPreferenceDic[matchId].autoOutCount = autoOutCount;
                playerOutPreferenceDic[matchId].mineCode = mineCode;
            }
            else
            {
                RedpacketDemining.PlayerOutRedpacketPreference outPreference =
                    new RedpacketDemining.PlayerOutRedpacketPreference();
                outPreference.outRoleid = outRoleid;
                outPreference.currencyCount = currencyCount;
                outPreference.autoOutCount = autoOutCount;
                outPreference.mineCode = mineCode;
                playerOutPreferenceDic.Add(matchId, outPreference);
            }
        }

        /// <summary>
        /// Same get-or-create rule as the other getters: a miss stores a new default preference and
        /// returns it.
        /// </summary>
        public RedpacketDemining.PlayerOutRedpacketPreference GetPlayerOutPreference(uint matchId)
        {
            if (playerOutPreferenceDic.ContainsKey(matchId))
            {
                return playerOutPreferenceDic[matchId];
            }
            else
            {
                RedpacketDemining.PlayerOutRedpacketPreference outPreference =
                    new RedpacketDemining.PlayerOutRedpacketPreference();
                playerOutPreferenceDic.Add(matchId, outPreference);
                return outPreference;
            }
        }

        /****************************玩家Buff影响信息**********************************/
        //增加抢包增益
        public GameLib.PlayerBuffInfo GetPlayerBuffInfo(uint roomMatchId)
        {
            // On a miss a default buff entry is stored and returned, so later Record and Set calls
            // on the same id work on that same object.
            if (playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                return playerBuffInfoDic[roomMatchId];
            }
            else
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
                return playerBuffinfo;
            }
        }

        //抢红包信息
        public void RecordRobBuffRobGetGold(uint roomMatchId, double change, bool isReset)
        {
            // Each buff updater first makes sure an entry exists; here isReset zeroes the rob gold
            // total and otherwise adds change. Example: +5 then -2 leaves 3, and a reset then
            // leaves 0.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            if (isReset)
                playerBuffInfoDic[roomMatchId].playerRobGetGold = 0;
            else
                playerBuffInfoDic[roomMatchId].playerRobGetGold += change;
        }

        //发包信息
        public void RecordSendBuffSendGetGold(uint roomMatchId, double change, bool isReset)
        {
            // Same pattern for the send gold total: reset sets 0, otherwise change is added, with
            // negative values lowering it.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            if (isReset)
                playerBuffInfoDic[roomMatchId].playerSendGetGold = 0;
            else
                playerBuffInfoDic[roomMatchId].playerSendGetGold += change;
        }

        //红包雷个数抢包信息
        public void SetPlayerGetMinePercent(uint roomMatchId, int percent)
        {
            // Overwrites the stored percentage for this room-match; no range check is done on
            // percent.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            playerBuffInfoDic[roomMatchId].getMinePercent = percent;
        }

        //抢包需要用到的系统庄家buff信息
        public void SetPlayerRobBuff(uint roomMatchId, GameLib.ESystemBankerPlayerBuffType robBuff)
        {
            // Replaces the stored system-banker buff for this room-match, creating the entry if
            // needed.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            playerBuffInfoDic[roomMatchId].systemBankerPlayerBuff = robBuff;
        }

        //发包需要用到的系统庄家buff信息
        public void SetPlayerSendBuff(uint roomMatchId, GameLib.EPlayerBankerPlayerBuffType sendBuff)
        {
            // Replaces the stored player-banker buff for this room-match, creating the entry if
            // needed.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            playerBuffInfoDic[roomMatchId].playerBankerPlayerBuff = sendBuff;
        }


        //生效次数
        public void RecordRobTakeEffectCount(uint roomMatchId, int change, bool isReset)
        {
            // Counter for rob effects: reset sets it to 0, otherwise change is added.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            if (isReset)
                playerBuffInfoDic[roomMatchId].robTakeEffectCount = 0;
            else
                playerBuffInfoDic[roomMatchId].robTakeEffectCount += change;
        }

        //发包生效次数
        public void RecordSendTakeEffectCount(uint roomMatchId, int change, bool isReset)
        {
            // Counter for send effects, updated the same way as the rob counter.
            if (!playerBuffInfoDic.ContainsKey(roomMatchId))
            {
                GameLib.PlayerBuffInfo playerBuffinfo = new GameLib.PlayerBuffInfo();
                playerBuffInfoDic.Add(roomMatchId, playerBuffinfo);
            }
            if (isReset)
                playerBuffInfoDic[roomMatchId].sendTakeEffectCount = 0;
            else
                playerBuffInfoDic[roomMatchId].sendTakeEffectCount += change;
        }
    }

    //写入字段时  需将字段添加到PlayerGrainState中的playerroom接口
    [ProtoContract]
    public class PlayerRoom
    {
        /// <summary>
        /// Back-reference to the owning state; not serialized.
        /// </summary>
        private PlayerGrainState self = null;

        /// <summary>
        /// The four private fields are ProtoMembers, so they are saved even though code reaches
        /// them only through the getters and setters.
        /// </summary>
        [ProtoMember(1)]
        private ulong roomUuid = 0;

        [ProtoMember(2)]
        private uint matchid = 0;

        [ProtoMember(3)]
        private EGameType gameType = default(EGameType);

        [ProtoMember(4)]
        private EPlayeModle playModle = default(EPlayeModle);

        public PlayerRoom(PlayerGrainState self)
        {
            this.self = self;
        }

        public void SetRoomUuid(ulong roomUuid)
        {
            this.roomUuid = roomUuid;
        }

        public ulong GetRoomUuid()
        {
            return roomUuid;
        }

        public void SetMatchid(uint matchid)
        {
            this.matchid = matchid;
        }

        public uint GetMatchid()
        {
            return matchid;
        }

        public void SetGameType(EGameType gameType)
        {
            this.gameType = gameType;
        }

        public EGameType GetGameType()
        {
            return gameType;
        }

        public void SetPlayModle(EPlayeModle playModle)
        {
            this.playModle = playModle;
        }

        public EPlayeModle GetPlayModle()
        {
            return playModle;
        }

        /// <summary>
        /// Restores every field to its initial value, so a reset object reads and serializes like a
        /// newly built one.
        /// </summary>
        public void ResetState()
        {
            roomUuid = 0;
            matchid = 0;
            gameType = default(EGameType);
            playModle = default(EPlayeModle);
        }
    }

    //vip相关内容
    [ProtoContract]
    public class PlayerVip
    {
        /// <summary>
        /// Back-reference that NotifyVipInfo sends through; not serialized.
        /// </summary>
        private PlayerGrainState self = null;

        // 用于标记vip生效的时间段
        [ProtoMember(1)]
        public List<DateRange> lstVipDateRanges = new List<DateRange>();

        // vip等级
        [ProtoMember(2)]
        public uint vipLevel = 1;

        // vip经验
        [ProtoMember(3)]
        public long vipExp = 0;

        // 玩家vip礼包领取时间
        [ProtoMember(4)]
        public Date ItemRecvTime = Date.MinValue;

        // 最后一次vip信息变化时间
        [ProtoMember(5)]
        public Date lastChangeExpDate = Date.MinValue;

        /// <summary>
        /// The owning state must be passed here, since NotifyVipInfo sends through it.
        /// </summary>
        public PlayerVip(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// True only while the stored receive date equals today's local date, so it turns false on
        /// the next day with no reset step.
        /// </summary>
        public bool IsItemReceived()
        {
            return ItemRecvTime == System.DateTime.Now.ToDate();
        }

        /// <summary>
        /// True when any stored range contains today's local date.
        /// </summary>
        public bool IsVip()
        {
            Date now = System.DateTime.Now.ToDate();
            foreach (var item in lstVipDateRanges)
            {
                if (item.Contains(now))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks one given date against every range; CheckVipExp calls it once for each day it
        /// counts.
        /// </summary>
        private bool IsInVipDateRange(Date date)
        {
            foreach (var item in lstVipDateRanges)
            {
                if (item.Contains(date))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts VIP days left: the range holding today adds EndDate minus today, and each range
        /// starting later adds its full length, end minus start plus one; past ranges add nothing.
        /// Example: today is day 10 in a range ending day 13, plus a range of days 14 to 43, giving
        /// 3 + 30 = 33.
        /// </summary>
        private int VipRemainDateCount
        {
            get
            {
                int totalCount = 0;
                Date now = System.DateTime.Now.ToDate();
                foreach (var item in lstVipDateRanges)
                {
                    if (item.Contains(now))
                    {
                        int itemCount = item.EndDate - now;
                        totalCount += itemCount;
                    }
                    else if (now < item.StartDate)
                    {
                        int itemCount = item.EndDate - item.StartDate + 1;
                        totalCount += itemCount;
                    }
                }
                return totalCount;
            }
        }

        /// <summary>
        /// Builds the client view from current state; remainDateCount is filled only while VIP, and
        /// needVipExp only when a config row exists for the current level, otherwise both keep
        /// stVipInfo's defaults.
        /// </summary>
        public stVipInfo GetVipInfo()
        {
            stVipInfo vipInfo = new stVipInfo();
            vipInfo.bVip = IsVip();

            if (vipInfo.bVip)
            {
                vipInfo.remainDateCount = VipRemainDateCount;
            }

            vipInfo.vipLevel = vipLevel;
            vipInfo.currentVipExp = vipExp;
            vipInfo.bItemRecieved = IsItemReceived();

            VipConfigItem configItem = StaticData.StaticDataMgr.GetInstance().vipConfig.GetConfig(vipLevel);
            if (configItem != null)
            {
                vipInfo.needVipExp = configItem.f_exp;
            }
            return vipInfo;
        }

        /// <summary>
        /// Sends freshly built info through the owning state, so it reflects any change made just
        /// before the call.
        /// </summary>
        public void NotifyVipInfo()
        {
            // 通知客户端
            VipInfoChangeNtf notify = new VipInfoChangeNtf();
            notify.vipInfo = GetVipInfo();
            self.SendMsgToClient(notify);
        }

        /// <summary>
        /// When the player is VIP now, the new range starts the day after the last list entry ends,
        /// otherwise today, and each month counts as 30 days: month 2 gives EndDate = StartDate +
        /// 59. Experience is then settled and the client told.
        /// </summary>
        public void AddVipMonth(int month)
        {
            var item = new DateRange();
            if (IsVip())
            {
                item.StartDate = lstVipDateRanges[lstVipDateRanges.Count - 1].EndDate.AddDays(1);
            }
            else
            {
                item.StartDate = System.DateTime.Now.ToDate();
            }
            item.EndDate = item.StartDate.AddDays(month * 30 - 1);
            lstVipDateRanges.Add(item);

            CheckVipExp();
            NotifyVipInfo();
        }

        /// <summary>
        /// Extends VIP first; if the level is below the target, the f_exp of levels 1 to level-1 is
        /// summed and handed to CheckVipExp from level 1, which raises the level from that total,
        /// and the leftover is then cleared. Example: f_exp 100 and 200 with target 3 gives 300,
        /// reaching level 3 with 0 left. The day count adds nothing here, since the call inside
        /// AddVipMonth already moved lastChangeExpDate to yesterday.
        /// </summary>
        public void AddVipMonthAndLevel(int month, int level)
        {
            AddVipMonth(month);
            if (vipLevel >= level)
            {
                return;
            }

            int exp = 0;
            for (uint lvl = 1; lvl < level; ++lvl)
            {
                var vipConfigItem = StaticData.StaticDataMgr.GetInstance().vipConfig.GetConfig(lvl);
                // If a level below the target has no config row, the method stops, leaving level
                // and experience as AddVipMonth left them.
                if (vipConfigItem == null)
                {
                    return;
                }
                exp += vipConfigItem.f_exp;
            }
            vipExp = exp;
            vipLevel = 1;
            CheckVipExp();
            vipExp = 0;
        }

        /// <summary>
        /// Settles experience for each whole day since the last settlement, +1 for a day inside a
        /// VIP range and -1 otherwise, then re-derives level and experience from the total. Nothing
        /// happens when there are no ranges.
        /// </summary>
        public void CheckVipExp()
        {
            if (lstVipDateRanges.Count == 0)
            {
                return;
            }
            // Counting never starts before the day before the first range in the list, so earlier
            // days never cost experience.
            var freshStart = lstVipDateRanges[0].StartDate.AddDays(-1);
            if (lastChangeExpDate < freshStart)
            {
                lastChangeExpDate = freshStart;
            }

            int changeIncome = 0;
            var now = System.DateTime.Now.ToDate();
            // Runs from the day after the last settled day up to but not including today, so today
            // is settled on a later call.
            for (var dt = lastChangeExpDate.AddDays(1); dt < now; dt = dt.AddDays(1))
            {
                if (IsInVipDateRange(dt))
                {
                    changeIncome++;
                }
                else
                {
                    changeIncome--;
                }
            }

            // Marks yesterday as settled, so a second call on the same day adds nothing.
            lastChangeExpDate = now.AddDays(-1);
            long totalExp = vipExp + changeIncome;

            // The highest level is the largest key in the VIP config map.
            var maxLvl = StaticData.StaticDataMgr.GetInstance().vipConfig.mapItems.Keys.Max();
            // Level and in-level experience become one total by adding the f_exp of every level
            // below the current one.
            for (uint i = 1; i < vipLevel; ++i)
            {
                var vipConfigItem = StaticData.StaticDataMgr.GetInstance().vipConfig.GetConfig(i);
                if (vipConfigItem == null)
                {
                    return;
                }
                totalExp += vipConfigItem.f_exp;
            }

            // A total of zero or less puts the player back at level 1 with no experience.
            if (totalExp <= 0)
            {
                vipLevel = 1;
                vipExp = 0;
                return;
            }

            // Rebuilds from level 1: while experience covers the current level's f_exp, it is
            // spent and the level rises. Example: f_exp 10, 20, 30; level 2 with 5 exp and a
            // change of +3 gives 5 + 3 + 10 = 18, which becomes level 2 with 8.
            vipLevel = 1;
            vipExp = totalExp;

            while (true)
            {
                var vipConfigItem = StaticData.StaticDataMgr.GetInstance().vipConfig.GetConfig(vipLevel);
                if (vipConfigItem == null)
                {
                    // A missing config row for the current level stops the climb with the
                    // experience left as it is.
                    return;
                }
                // 等级没变
                if (vipExp < vipConfigItem.f_exp)
                {
                    return;
                }
                // 满级
                if (vipLevel == maxLvl)
                {
                    // At the highest configured level the experience is capped at that level's
                    // f_exp instead of rising further.
                    vipExp = vipConfigItem.f_exp;
                    return;
                }
                vipLevel++;
                vipExp -= vipConfigItem.f_exp;
            }
        }
    }

    //雪流线玩家是否获得增益buff
    [ProtoContract]
    public class PlayerXueLiu
    {
        /// <summary>
        /// Back-reference to the owning state; not serialized.
        /// </summary>
        private PlayerGrainState self = null;

        /// <summary>
        /// Per match id, the player's XueLiu buff state and accumulated value.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<uint, Protocols.MJXueLiu.PlayerGameBuffInfo> playerBuffInfoDic = new Dictionary<uint, Protocols.MJXueLiu.PlayerGameBuffInfo>();

        public PlayerXueLiu(PlayerGrainState self)
        {
            this.self = self;
        }

        //雪流线玩家增益信息
        public Protocols.MJXueLiu.PlayerGameBuffInfo GetPlayerBuffInfo(uint matchId)
        {
            // A miss stores and returns a default entry, so changes the caller makes to it
            // persist.
            if (playerBuffInfoDic.ContainsKey(matchId))
                return playerBuffInfoDic[matchId];
            else
            {
                Protocols.MJXueLiu.PlayerGameBuffInfo playerBuffinfo = new Protocols.MJXueLiu.PlayerGameBuffInfo();
                playerBuffInfoDic.Add(matchId, playerBuffinfo);
                return playerBuffinfo;
            }
        }

        /// <summary>
        /// isClear zeroes the accumulated value, otherwise value is added; for a match with no
        /// entry yet, clearing just stores a default entry. Example: +4 and +6 give 10, and a clear
        /// then gives 0.
        /// </summary>
        public void UpdatePlayerAccumulatedValue(uint matchId, double value, bool isClear)
        {
            if (playerBuffInfoDic.ContainsKey(matchId))
            {
                if (isClear)
                    playerBuffInfoDic[matchId].accumulatedVale = 0;
                else
                    playerBuffInfoDic[matchId].accumulatedVale += value;
            }
            else
            {
                Protocols.MJXueLiu.PlayerGameBuffInfo playerBuffinfo = new Protocols.MJXueLiu.PlayerGameBuffInfo();
                if (!isClear)
                    playerBuffinfo.accumulatedVale += value;
                playerBuffInfoDic.Add(matchId, playerBuffinfo);
            }
        }

        //切换玩家增益曲线状态
        public void UpdatePlayerBuffState(uint matchId, Protocols.MJXueLiu.EPlayerGameBuff playerBuff)
        {
            // Sets the buff state, creating the entry with only that state set when the match has
            // none.
            if (playerBuffInfoDic.ContainsKey(matchId))
                playerBuffInfoDic[matchId].playerBuff = playerBuff;
            else
            {
                Protocols.MJXueLiu.PlayerGameBuffInfo playerBuffinfo = new Protocols.MJXueLiu.PlayerGameBuffInfo();
                playerBuffinfo.playerBuff = playerBuff;
                playerBuffInfoDic.Add(matchId, playerBuffinfo);
            }
        }
    }
}
