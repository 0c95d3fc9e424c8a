/*
 * Runs the per-seat side of a Hundred Cattle room: each role either relays messages to a player
 * grain or, for robots, queues them for a local betting bot driven by the role's tick. The room
 * pushes notices through HundredCattleRole.SendMsgToClient, and HundredCattleRole.OnTick runs
 * HundredCattleRobot.Update, which drains the queue and may bet back into the room via
 * OnClientConfirmChip. Gold changes go to the player attribute grain for humans, while robots keep
 * gold locally and report a back-water event. RoleRoundInfo and RoomRoundInfo hold per-role and
 * per-room bets for the current round, and the room reads settle amounts from
 * RoomRoundInfo.mapSettleGold.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLib;
using Protocols.HundredCattle;
using Utility;
using System.Linq;
using Log;
namespace HundredCattle
{
    /// <summary>
    /// Bot for one robot seat. Init must be called, via HundredCattleRole.Init, before Update,
    /// because every step after the queue drain uses m_room and m_role.
    /// </summary>
    public class HundredCattleRobot
    {
        /// <summary>
        /// Inbox filled by SendMsgToRobot and emptied once per Update.
        /// </summary>
        List<ProtoMsg> lstMsg = new List<ProtoMsg>();
        HundredCattleRoom m_room;
        HundredCattleRole m_role;
        public int remainBankCount = 0;
        
        /// <summary>
        /// Set true at round start and false at settlement; CheckChip only bets while it is true.
        /// </summary>
        public bool canChip = false;
        /// <summary>
        /// Earliest time of the next betting attempt.
        /// </summary>
        public DateTime nextTime = DateTime.Now;
        public HundredCattleRobot()
        {

        }
        public void Init(HundredCattleRoom room, HundredCattleRole role)
        {
            this.m_room = room;
            this.m_role = role;
        }

        public void SendMsgToRobot(ProtoMsg msg)
        {
            lstMsg.Add(msg);
        }
        /// <summary>
        /// Any exception during a tick is logged, and the robot is made to leave the room, so a
        /// faulty bot drops out instead of failing the room's tick.
        /// </summary>
        public void Update()
        {
            try
            {
                InnerUpdate();
            }
            catch(Exception e)
            {
                LogSys.Warn("[HundredCattleRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }
        void InnerUpdate()
        {
            // Iterates over a snapshot, so handlers can touch lstMsg without breaking the
            // enumeration.
            foreach (var msg in lstMsg.ToList())
            {
                HandleMessage(msg);
            }
            // Clearing after the loop means each queued message is handled exactly once.
            lstMsg.Clear();
            CheckChip();
        }
        void HandleMessage(ProtoMsg msg)
        {
            // Only round start and round settle are acted on; all other message ids are dropped.
            if (msg.MsgId == (int)ProtoMsgId.ID_S2C_HundredCattle_RoundStart)
            {
                HandleHundredCattleRoundStartNtf(msg.protoBody as HundredCattleRoundStartNtf);
            }
            if (msg.MsgId == (int)ProtoMsgId.ID_S2C_HundredCattle_RoundSettle)
            {
                HandleHundredCattleRoundSettleNtf(msg.protoBody as HundredCattleRoundSettleNtf);
            }
        }
        void HandleHundredCattleRoundStartNtf(HundredCattleRoundStartNtf nft)
        {
            canChip = true;
            // The first bet is delayed by num tenths of a second, for example 25 gives 2.5
            // seconds.
            int num = RandomHelp.RandomInt(20, 39);
            this.nextTime = DateTime.Now.AddSeconds(num * 1.0 / 10);
        }
        /// <summary>
        /// Four gates in order: the round is open, the delay has passed, the room is in its
        /// wait-select state, and a random roll is no greater than 70.
        /// </summary>
        void CheckChip()
        {
            if(canChip == false)
            {
                return;
            }
            if(DateTime.Now < this.nextTime)
            {
                return;
            }
            if(m_room.IsWaitSelectState == false)
            {
                return;
            }
            int rate = RandomHelp.RandomInt(100);
            // A failed roll returns before nextTime is moved, so the next tick rolls again at
            // once.
            if(rate > 70)
            {
                return;
            }
            ConfirmChip();

             
            // After a bet, the next attempt waits num tenths of a second, for example 12.0 gives
            // 1.2 seconds.
            double num = RandomHelp.RandomDouble(5, 39);
            this.nextTime = DateTime.Now.AddSeconds(num  / 10);
        }
        void HandleHundredCattleRoundSettleNtf(HundredCattleRoundSettleNtf nft)
        {
            canChip = false;
        }

        /// <summary>
        /// Picks a weighted random chip value and area and submits it as if the robot had bet.
        /// </summary>
        public void ConfirmChip()
        {
            //筹码类型
            Random random = new Random();
            // Next(1, 101) yields 1 to 100, so the chips fall as 49 values for 0.1, 30 for 0.5, 15
            // for 5 and 6 for 20.
            int chipvalue = random.Next(1, 101);

            double ChipValue = 0;
            //筹码值
            if (chipvalue<50)
            {
                ChipValue = 0.1;
            }
            else if (chipvalue < 80)
            {
                ChipValue = 0.5f;
            }
            else if (chipvalue < 95)
            {
                ChipValue = 5f;
            }
            else 
            {
                ChipValue = 20f;
            }

            //这里发随机下注区域
            EDiceResultType eDtype = (EDiceResultType)0;
            // Areas split as 1 to 24 for TIAN, 25 to 49 for DI, 50 to 74 for XUAN and 75 to 100
            // for HUANG.
            int diceType = random.Next(1, 101);
            if (diceType < 25)
            {
                eDtype = EDiceResultType.E_DICE_RESULT_TIAN;
            }
            else if (diceType >= 25 && diceType<50)
            {
                eDtype = EDiceResultType.E_DICE_RESULT_DI;
            }
            else if (diceType >= 50 && diceType<75)
            {
                eDtype = EDiceResultType.E_DICE_RESULT_XUAN;
            }
            else 
            {
                eDtype = EDiceResultType.E_DICE_RESULT_HUANG;
            }

            //随机下注信息
            this.m_room.OnClientConfirmChip(m_role.roleid,ChipValue,eDtype);
        }
    }
    //角色每一轮信息
    public class RoleRoundInfo
    {
        /// <summary>
        /// Whether this role asked to be banker this round; ChangeGold clears it when the banker
        /// gold falls too low.
        /// </summary>
        public bool bRobBanker = false;            //是否主动抢庄
        /// <summary>
        /// This role's bets per area for the round, accumulated by AddBottomGold.
        /// </summary>
        public stGoldPool bottomGold = new stGoldPool();
        public bool bBottomChip = false;
        public bool XiaZhuang = false;   //下一局是否下庄

        public RoleRoundInfo()
        {
        }
        /// <summary>
        /// XiaZhuang is not reset here, so it survives across rounds.
        /// </summary>
        public void Clear()
        {
            bRobBanker = false;
            bottomGold.Clear();
            this.bBottomChip = false;
        }
        /// <summary>
        /// Adds to the pool that matches the area; any other area value, such as the invalid one,
        /// is ignored.
        /// </summary>
        public void AddBottomGold(EDiceResultType chipType, double gold)
        {
            if (chipType == EDiceResultType.E_DICE_RESULT_TIAN)
            {
                bottomGold.tianPoolGold += gold;
            }
            else if (chipType == EDiceResultType.E_DICE_RESULT_DI)
            {
                bottomGold.diPoolGold += gold;
            }
            else if (chipType == EDiceResultType.E_DICE_RESULT_XUAN)
            {
                bottomGold.xuanPoolGold += gold;
            }
            else if (chipType == EDiceResultType.E_DICE_RESULT_HUANG)
            {
                bottomGold.huangPoolGold += gold;
            }
        }
    }
    /// <summary>
    /// Serializable carry-over of the banker flags from the previous round.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class RoleLastRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public bool bRobBanker = false;
        [ProtoBuf.ProtoMember(2)]
        public bool XiaZhuang = false;   //下一局是否下庄
        public RoleLastRoundInfo()
        {
        }
    }
    //角色数据
    public class HundredCattleRole
    {
        Orleans.IGrainFactory GrainFactory;
        public HundredCattleRoom m_room;

        /// <summary>
        /// The grain factory is the only route to player, robot-home, message-center and event
        /// grains.
        /// </summary>
        public HundredCattleRole(Orleans.IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }
        /// <summary>
        /// Also wires the embedded robot to this room and role, which Update needs.
        /// </summary>
        public void Init(HundredCattleRoom room)
        {
            this.m_room = room;
            robot.Init(room, this);
        }
        public UInt64 roleid { get; set; }
        public string nickName = "";
        public string weixinHeadImgUrl = "";
        public ESeatPosition seat = ESeatPosition.E_SEAT_POSITION_INVALID;
        /// <summary>
        /// Last-round carry-over; nothing in these classes writes it.
        /// </summary>
        public RoleLastRoundInfo lastRoundInfo = new RoleLastRoundInfo();                 //上局信息
        public RoleRoundInfo roundInfo = new RoleRoundInfo();

        public bool bRobot = false;                 //是否机器人
        /// <summary>
        /// Always created, but it only receives messages when bRobot is true.
        /// </summary>
        public HundredCattleRobot robot = new HundredCattleRobot();
        public UInt32 buffLevel = 0;

        /// <summary>
        /// Stake record for repeating bets; it is not read or written here.
        /// </summary>
        public stGoldPool continueBetGold = new stGoldPool();         //连续投注
        /// <summary>
        /// Gold this role has put toward being banker; ChangeGold keeps it no higher than gold.
        /// </summary>
        public double ropGold = 0;             //已抢庄的金币
        public double gold = 0;
        public Protocols.ERoleSex sex = 0;
        /// <summary>
        /// Runs the robot tick even for human roles; with an empty inbox and canChip false, that
        /// does nothing.
        /// </summary>
        public void OnTick()
        {
            robot.Update();
        }
        public int robotType = 0;
        /// <summary>
        /// Builds a new info object on every read from the current fields.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo info = new stRoomRoleInfo();
                info.roleid = roleid;
                info.direction = seat;
                info.bottomGold = roundInfo.bottomGold;
                info.bRobBanker = roundInfo.bRobBanker;
                info.ropGold = ropGold;
                info.nickName = nickName;
                info.weixinHeadImgUrl = weixinHeadImgUrl;
                info.gold = this.gold;
                info.sex = sex;
                return info;
            }
        }
        //发送给玩家
        public void SendMsgToClient(Protocols.ProtoBody proto)
        {
            // Robots get the message queued in their own inbox; humans get it through the player
            // grain keyed by the role id as text.
            if (this.bRobot)
            {
                robot.SendMsgToRobot((GameLib.ProtoMsg)proto);
            }
            else
            {
                var playerGrain = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(this.roleid.ToString());
                // The returned task is not awaited, so this returns before delivery finishes.
                playerGrain.SendMsgToPlayer((GameLib.ProtoMsg)proto);
            }
        }

        /// <summary>
        /// Robots go back to the robot pool grain with id 0; humans are told to return to the play
        /// state.
        /// </summary>
        public void HandleLeaveRoom()
        {

            if (this.bRobot)
            {
                var roleids=new List<UInt64>();
                roleids.Add(roleid);
                var robotHomeGrain = GrainFactory.GetGrain<AdventureGrainInterfaces.IRobotHomeGrain>(0);
                robotHomeGrain.ReturnRobots(roleids);
            }
            else
            {
                var playerGrain = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(this.roleid.ToString());
                playerGrain.EnterPlayState();
            }
        }

        /// <summary>
        /// Reuses the room's settle object, copies the shared round results from ntfCopy and then
        /// fills in the per-player fields before sending.
        /// </summary>
        public void SendSettleNtf(HundredCattleRoundSettleNtf ntfCopy)
        {
            HundredCattleRoundSettleNtf nft = m_room.GetSettleNtf();
            nft.diceInfo = ntfCopy.diceInfo;
            nft.maxWinRoleItem = ntfCopy.maxWinRoleItem;
            nft.maxWinGold = ntfCopy.maxWinGold;
            nft.lastDiceDetailInfoLst = ntfCopy.lastDiceDetailInfoLst;
            nft.bankerWinGold = ntfCopy.bankerWinGold;
            nft.mapRoles = ntfCopy.mapRoles;
            nft.historyInfo = ntfCopy.historyInfo;
            nft.selfRoleid = roleid;

            // With no settle entry for this role, selfWinGold keeps whatever GetSettleNtf
            // returned.
            if (m_room.roundInfo.mapSettleGold.ContainsKey(this.roleid))
            {
                nft.selfWinGold = m_room.roundInfo.mapSettleGold[this.roleid];
            }
            SendMsgToClient(nft);

            // A win above 1000 triggers a broadcast notice, and f2 formats it to two decimals, so
            // 1234.5 reads 1234.50USDT.
            if (nft.selfWinGold > 1000)
            {
                var eNotice = Protocols.ENoticeType.ENT_MaiZiZhuCheng;
                var str1 = this.nickName;
                var str2 = "百人牛牛";
                var str3 = nft.selfWinGold.ToString("f2") + "USDT";
                var task = GrainFactory.GetGrain<AdventureGrainInterfaces.IMsgCenter>(0).SendNotice(eNotice, str1, str2, str3, "");
            }
        }

        /// <summary>
        /// Applies a gold delta and returns the delta actually applied, which may be smaller than
        /// asked for a loss.
        /// </summary>
        public async Task<double> ChangeGold(double gold,Protocols.ETusdChangeType eTusdChangeType,bool bBankChange=false)
        {
            if (this.bRobot)
            {
                // Robot losses are clamped to the balance: with 30 gold and a change of -50, gold
                // becomes -30 and the balance ends at 0.
                if(gold < 0)
                {
                    if(this.gold < -gold)
                    {
                        gold = -this.gold;
                    }
                }
                var e = new Event.EventSystemBackWaterGold();
                e.gold = gold;
                e.type = Protocols.gm.EBackWaterType.百人牛牛机器人;

                // The event send is not awaited; the local balance is updated right away.
                var tTask = GrainFactory.GetGrain<AdventureGrainInterfaces.IEventSender>(0).SendEvent(e);
                this.gold += gold;
            }
            else
            {
                var playerAttribute = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerAttributeGrain>(this.roleid.ToString());
                if (gold >= 0)
                {
                    var task1 = playerAttribute.AddTusd(gold, eTusdChangeType);
                }
                else
                {
                    var enough = await playerAttribute.HasEnoughTusd(-gold);
                    // If the player cannot cover the loss, the whole current balance is taken
                    // instead.
                    var loseGold = enough ? -gold : await playerAttribute.GetTusd();
                    var task2 = playerAttribute.CheckDelTusd(loseGold, eTusdChangeType);
                    gold = -loseGold;
                }
                
                // The local gold is then reread from the grain, not computed here.
                this.gold = await playerAttribute.GetTusd();
            }

            // Unless the change is a banker settlement, the banker stake is cut to the new
            // balance; for example, a stake of 500 and a balance of 300 gives a stake of 300.
            if (this.gold < ropGold && !bBankChange)
            {
                ropGold = this.gold;
                // Below the configured minimum, the role loses its banker bid, auto-rob and its
                // place in the room's next-round banker list.
                if (ropGold < StaticData.StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold)
                {
                    roundInfo.bRobBanker = false;
                    isAutoRob = false;
                    m_room.DelNextRoundRobBankerRoleid(this.roleid);
                }
            }
            return gold;
        }
        public bool isAutoRob = false;
        public int joinRoundCount = 0;

        /// <summary>
        /// Only human, non-zero changes are recorded; the grain call is not awaited.
        /// </summary>
        public void RecordGoldChange(double gold,Protocols.ETusdChangeType type)
        {
            if (bRobot)
            {
                return;
            }
            if(gold == 0)
            {
                return;
            }
            var playerAttribute = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerAttributeGrain>(roleid.ToString());
            playerAttribute.RecordGoldChange(gold, type);
        }

        public async Task<Protocols.stRoleItem> GetRoleInfo()
        {
            var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(this.roleid.ToString());
            var roleInfo =await player.GetRoleInfo();
            // Robots are always reported online, whatever the player grain returned.
            if (this.bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }
    }

    /// <summary>
    /// One bet entry: who bet, on which area and how much.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class stBottomChipItem
    {
        [ProtoBuf.ProtoMember(1)]
        public UInt64 roleid = 0;            //下注角色
        [ProtoBuf.ProtoMember(2)]
        public EDiceResultType diceType = EDiceResultType.E_DICE_RESULT_INVALID;       //下注选项
        [ProtoBuf.ProtoMember(3)]
        public double bottomGold = 0;         //下注金额

    }

    [ProtoBuf.ProtoContract]
    public class RoomLastRoundInfo                                       //上一轮信息
    {
        [ProtoBuf.ProtoMember(1)]
        public UInt64 bankerId = 0;             //庄家
    }

    [ProtoBuf.ProtoContract]
    public class RoomRoundInfo
    {
        /// <summary>
        /// Stamped by the roomPlayState setter; the room can measure the time spent in a state from
        /// it.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public DateTime stateStartTime = DateTime.MinValue;              //当前句开始时间

        /// <summary>
        /// Serialized as a field, so loading it does not go through the setter and leaves
        /// stateStartTime as loaded.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        private ERoomPlayState _playState;
        [ProtoBuf.ProtoMember(3)]
        public UInt64 bankerId = 0;             //庄家
        [ProtoBuf.ProtoMember(4)]
        public stGoldPool goldPool = new stGoldPool();             //下注信息
        [ProtoBuf.ProtoMember(5)]
        public List<stBottomChipItem> lstBottomChips = new List<stBottomChipItem>();         //下注记录
        [ProtoBuf.ProtoMember(6)]
        public stDiceInfo diceSettleInfo = new stDiceInfo();          //开牌信息
        [ProtoBuf.ProtoMember(7)]
        public Dictionary<UInt64, double> mapSettleGold = new Dictionary<UInt64, double>();    //结算信息
        [ProtoBuf.ProtoMember(8)]
        public double bankerChangeGold = 0;          //庄家赚取的金币,不能用roleItem.奖励金币表示，因为可能下庄，而数组仍在
        [ProtoBuf.ProtoMember(9)]
        public List<UInt32> poolCards = new List<UInt32>(); //开奖用的15张牌
        /// <summary>
        /// bankerId and poolCards are kept; setting _playState directly leaves stateStartTime at
        /// MinValue instead of now.
        /// </summary>
        public void Clear()
        {
            this.stateStartTime = DateTime.MinValue;
            this._playState = ERoomPlayState.ROOM_STATE_INVALID;
            this.goldPool.Clear();
            this.lstBottomChips.Clear();
            this.diceSettleInfo.Clear();
            this.mapSettleGold.Clear();
            this.bankerChangeGold = 0;
        }
        public ERoomPlayState roomPlayState
        {
            get
            { return _playState; }
            // Every assignment restarts the state timer, even when the state is set to its current
            // value.
            set
            {
                _playState = value;
                stateStartTime = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Room-wide total per area, the counterpart of RoleRoundInfo.AddBottomGold; unknown areas
        /// are ignored.
        /// </summary>
        public void AddGoldPool(EDiceResultType selectType, double gold)
        {
            if(selectType == EDiceResultType.E_DICE_RESULT_TIAN)
            {
                this.goldPool.tianPoolGold += gold;
            }
            else if(selectType == EDiceResultType.E_DICE_RESULT_DI)
            {
                this.goldPool.diPoolGold += gold;
            }
            else if(selectType == EDiceResultType.E_DICE_RESULT_XUAN)
            {
                this.goldPool.xuanPoolGold += gold;
            }
            else if(selectType == EDiceResultType.E_DICE_RESULT_HUANG)
            {
                this.goldPool.huangPoolGold += gold;
            }
        }
    }
    

}
