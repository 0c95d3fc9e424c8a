/*
 * Models one seat in a three-player landlord card room: its phase, countdown, hand and score
 * multipliers, plus the actions taken for it when its timer runs out. Each state change goes
 * through the roleState setter, which stamps stateStartTime, and RemainSecond or
 * ManagedRemainSecond measures the countdown from that stamp. OnTick checks the current phase and,
 * once the countdown reaches zero, submits a default move back to the room through its OnClient
 * methods. Messages go either to the attached robot or to the player grain, and gold moves through
 * the player attribute grain. Init must run before the room-dependent members are used.
 */
namespace ThreeLandlord
{
    using AdventureGrainInterfaces;
    using AdventureGrainInterfaces.PlayerGrain;
    using AIConfig;
    using Event;
    using HelpAsset.ThreeLandlord;
    using Log;
    using Orleans;
    using Protocols;
    using Protocols.ThreeLandlord;
    using Protocols.gm;
    using ProtoBuf;
    using StaticData;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Utility;

    /// <summary>
    /// Only members tagged ProtoMember are serialized, so GrainFactory and m_room are not, and
    /// m_room has to be set again through Init.
    /// </summary>
    [ProtoContract]
    public class ThreeLandlordRole
    {
        private IGrainFactory GrainFactory;

        /// <summary>
        /// Owning room, used for shared round data, seat order, broadcasts and reporting this
        /// seat's moves.
        /// </summary>
        public ThreeLandlordRoom m_room;

        /// <summary>
        /// Thresholds for CalCallLordScore2: a SumValue below 10 calls zero, 10 to 14 calls one, 15
        /// to 19 calls two, and 20 or more calls three.
        /// </summary>
        private const int score_1_value = 10;

        private const int score_2_value = 15;

        private const int score_3_value = 20;

        [ProtoMember(2)]
        public string nickName = "";

        [ProtoMember(3)]
        private ERoomRoleState _roleState;

        [ProtoMember(4)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();

        [ProtoMember(5)]
        public DateTime stateStartTime = DateTime.MinValue;

        [ProtoMember(6)]
        public ESeatPosition direction = ESeatPosition.Up;

        [ProtoMember(7)]
        public bool bRobot = false;

        /// <summary>
        /// Receives this seat's messages when bRobot or bInRobotHome is set, and is updated on
        /// every OnTick.
        /// </summary>
        [ProtoMember(8)]
        public ThreeLandlordOnlineRobot robot = new ThreeLandlordOnlineRobot();

        [ProtoMember(9)]
        public bool isOffline = false;

        /// <summary>
        /// When set, the hand-out timeout uses ManagedRemainSecond from config instead of the fixed
        /// 15 seconds.
        /// </summary>
        [ProtoMember(10)]
        public bool bManaged = false;

        /// <summary>
        /// Marks a player seated through the robot home: its messages go to the robot, its gold
        /// changes raise back-water events, and in a gold match it is returned to the robot home
        /// grain on leaving.
        /// </summary>
        [ProtoMember(11)]
        public bool bInRobotHome = false;

        public ThreeLandlordRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Must be called before OnTick, the Notify methods or any scoring member, since they all
        /// dereference m_room; it also hands the room and this seat to the robot.
        /// </summary>
        public void Init(ThreeLandlordRoom room)
        {
            this.m_room = room;
            this.robot.Init(room, this);
        }

        [ProtoMember(1)]
        public ulong roleid { get; set; }

        /// <summary>
        /// Every assignment restarts the countdown, even when the new state equals the old one.
        /// </summary>
        public ERoomRoleState roleState
        {
            get
            {
                return this._roleState;
            }
            set
            {
                this._roleState = value;
                this.stateStartTime = DateTime.Now;
            }
        }

        public bool IsLoadState
        {
            get
            {
                return this.roleState == ERoomRoleState.LoadingData;
            }
        }
        public bool IsOverloadState
        {
            get
            {
                return this.roleState == ERoomRoleState.DataReady;
            }
        }

        public bool IsCallLandlordState
        {
            get
            {
                return this.roleState == ERoomRoleState.MustCallLandlrod;
            }
        }

        public bool IsRobLandlordState
        {
            get
            {
                return this.roleState == ERoomRoleState.MustRobLandlrod;
            }
        }

        public bool IsDoubleScaleState
        {
            get
            {
                return this.roleState == ERoomRoleState.ShowDoubleScale;
            }
        }

        public bool IsInHandOutState
        {
            get
            {
                return this.roleState == ERoomRoleState.MustHandOutCard;
            }
        }

        public bool IsSettleState
        {
            get
            {
                return this.roleState == ERoomRoleState.Settle;
            }
        }

        /// <summary>
        /// True only while fewer than 2 dismiss attempts were made and the state is at or after
        /// MustCallLandlrod in enum order; for example, dismissTimes 2 gives false in any state.
        /// </summary>
        public bool IsInCanDismissState
        {
            get
            {
                if (this.roundInfo.dismissTimes < 2)
                {
                    return this.roleState >= ERoomRoleState.MustCallLandlrod;
                }
                return false;
            }
        }

        /// <summary>
        /// The checks run in sequence on the live state, so a check whose room callback moves this
        /// seat into a new state lets the later checks see it; the setter has just reset the timer,
        /// so they normally find time remaining and return.
        /// </summary>
        public void OnTick()
        {
            if (this.IsLoadState)
            {
                this.CheckTickLoading();
            }
            if (this.IsInHandOutState)
            {
                this.CheckTickHandOut();
            }
            if (this.IsCallLandlordState)
            {
                this.CheckTickCallLandlord();
            }
            if (this.IsRobLandlordState)
            {
                this.CheckTickRobLandlord();
            }
            if (this.IsDoubleScaleState)
            {
                this.CheckTickDoubleScale();
            }
            this.robot.Update();
        }

        /// <summary>
        /// After the 20-second loading window, the client is treated as having finished loading.
        /// </summary>
        private void CheckTickLoading()
        {
            if (this.RemainSecond > 0)
            {
                return;
            }
            this.m_room.OnClientLoadFinish(this.roleid);
        }

        /// <summary>
        /// The timeout is ManagedRemainSecond when managed and RemainSecond (15 seconds) otherwise,
        /// and after it this seat plays for the player.
        /// </summary>
        private void CheckTickHandOut()
        {
            if (this.bManaged)
            {
                if (this.ManagedRemainSecond > 0)
                {
                    return;
                }
            }
            else if (this.RemainSecond > 0)
            {
                return;
            }
            List<uint> lstOut = new List<uint>();
            // Leading: no one has played yet (roleid 0) or the last play was this seat's own, so
            // any form may be played.
            if (this.m_room.roundInfo.lastOutCardItem.roleid == 0 || this.m_room.roundInfo.lastOutCardItem.roleid == this.roleid)
            {
                List<stCardFormInfo> lstForms = HandCardHelp.AnalyzeHandCards(this.roundInfo.handCards.ToList<uint>());
                // OrderBy is stable, so the form with the lowest maxCardType is chosen and ties
                // keep the order AnalyzeHandCards returned.
                lstForms = lstForms.OrderBy(item => item.maxCardType).ToList();
                if (lstForms.Count > 0)
                {
                    lstOut = lstForms[0].lstCards.ToList<uint>();
                }
            }
            else
            {
                // Following: HasGreaterCards fills lstCards with cards that beat the last play; an
                // empty list means this seat passes.
                List<uint> lstCards = new List<uint>();
                ThreeLandlordHelp.HasGreaterCards(this.roundInfo.handCards.ToList<uint>(), this.m_room.roundInfo.lastOutCardItem.lstCards, ref lstCards);
                if (lstCards.Count != 0)
                {
                    lstOut.AddRange(lstCards);
                }
            }
            // The chosen cards go to this seat's client first, and then the room applies the move;
            // an empty lstOut is reported as a pass.
            bool bHandOut = lstOut.Count != 0;
            ThreeLandlordTimerHandOutNtf ntf = new ThreeLandlordTimerHandOutNtf();
            ntf.bHandOut = bHandOut;
            ntf.lstCards = lstOut;
            this.SendMsgToClient(ntf);
            this.m_room.OnClientHandOutCards(this.roleid, bHandOut, lstOut);
        }

        /// <summary>
        /// After 10 seconds the seat declines to call, with score zero.
        /// </summary>
        private void CheckTickCallLandlord() 
        {
            if (this.RemainSecond > 0)
            {
                return;
            }
            ThreeLandlordTimerCallLandlordNtf ntf = new ThreeLandlordTimerCallLandlordNtf();
            ntf.bCall = false;
            this.SendMsgToClient(ntf);
            this.m_room.OnClientCallLandlord(this.roleid, false, EScoreType.zero);
        }

        /// <summary>
        /// After 10 seconds the seat declines to double; unlike the call and rob timeouts, no timer
        /// notification is sent to the client.
        /// </summary>
        private void CheckTickDoubleScale()
        {
            if (this.RemainSecond > 0)
            {
                return;
            }
            this.m_room.OnClientDoubleScales(this.roleid, false);
        }

        /// <summary>
        /// After 10 seconds the seat declines to rob, with score zero.
        /// </summary>
        private void CheckTickRobLandlord() 
        {
            if (this.RemainSecond > 0)
            {
                return;
            }
            ThreeLandlordTimerRobLandlordNtf ntf = new ThreeLandlordTimerRobLandlordNtf();
            ntf.bRob = false;
            this.SendMsgToClient(ntf);
            this.m_room.OnClientRobLandlord(this.roleid, false, EScoreType.zero);
        }

        /// <summary>
        /// Per-state window lengths are 20 s loading, 10 s call, rob and double, and 15 s hand-out;
        /// any other state has 0 and so always returns 0.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long TotalTime = 0L;
                if (this.IsLoadState)
                {
                    TotalTime = 20L;
                }
                if (this.IsCallLandlordState)
                {
                    TotalTime = 10L;
                }
                if (this.IsRobLandlordState)
                {
                    TotalTime = 10L;
                }
                if (this.IsDoubleScaleState)
                {
                    TotalTime = 10L;
                }
                if (this.IsInHandOutState)
                {
                    TotalTime = 15L;
                }
                DateTime MustEndDT = this.stateStartTime.AddSeconds((double)TotalTime);
                if (DateTime.Now < MustEndDT)
                {
                    // The cast truncates, so 14.7 s left returns 14, and under 1 s left returns 0,
                    // which already counts as expired for the CheckTick methods.
                    return (int)(MustEndDT - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Only the hand-out state has a non-zero window, read from landlordConfig; every other
        /// state returns 0.
        /// </summary>
        public int ManagedRemainSecond
        {
            get
            {
                long TotalTime = 0L;
                if (this.IsInHandOutState)
                {
                    TotalTime = StaticDataMgr.GetInstance().xmlData.landlordConfig.ManagedRemainSecond;//托管出牌等的时间
                }
                DateTime MustEndDT = this.stateStartTime.AddSeconds((double)TotalTime);
                if (DateTime.Now < MustEndDT)
                {
                    return (int)(MustEndDT - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Builds a new snapshot on each read, copying the hand into a new list and computing the
        /// current countdown and total multiplier.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo room = new stRoomRoleInfo();
                room.roleid = this.roleid;
                room.direction = this.direction;
                room.roleState = this.roleState;
                room.remainSecond = this.RemainSecond;
                room.handCards = this.roundInfo.handCards.ToList<uint>();
                room.scales = this.roundInfo.scales;
                room.totalScales = this.totalScales;
                return room;
            }
        }      

        /// <summary>
        /// Robot seats and robot-home seats both go to the robot; otherwise the player grain keyed
        /// by the roleid string is used, and its task is not awaited.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (this.bRobot)
            {
                this.robot.SendMsgToRobot(proto);
            }
            else if (this.bInRobotHome)
            {
                this.robot.SendMsgToRobot(proto);
            }
            else
            {
                IPlayerGrain player = this.GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString(), null);
                player.SendMsgToPlayer(proto);
            }
        }

        /// <summary>
        /// Robot seats do nothing. Players are switched back through EnterPlayState, and in a gold
        /// match a robot-home seat is also handed back to robot home grain 0.
        /// </summary>
        public async Task HandleLeaveRoom()
        {//处理离开房间，改变状态.
            if (bRobot)
            {
                return;
            }
            IPlayerGrain player = this.GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString(), null);
            await player.EnterPlayState();
            if (this.m_room.config.bGoldMatch)
            {
                //人机
                if (this.bInRobotHome)
                {
                    await GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobot(this.roleid);
                }
            }
        }

        /// <summary>
        /// Raises a gold landlord, gold-match play event holding only this role; robot seats are
        /// skipped, and the send is not awaited.
        /// </summary>
        public void RecordGameStart()
        {
            if (this.bRobot)
            {
                return;
            }
            EventPlayGameRoles ev = new EventPlayGameRoles();
            ev.gameType = EGameType.GoldLandlord;
            ev.playeModle = EPlayeModle.GoldMatch;
            ev.setTotalRoles.Add(this.roleid);
            var eventSenderGrain = this.GrainFactory.GetGrain<IEventSender>(0);
            eventSenderGrain.SendEvent(ev);
        }

        /// <summary>
        /// The player grain is queried for robot seats too, and a robot is always reported as
        /// online.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()//得到角色昵称，头像
        {
            IPlayerGrain player = this.GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString(), null);
            stRoleItem roleInfo = await player.GetRoleInfo();
            if (this.bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }

        /// <summary>
        /// The state is set first so that remainSceond reads the fresh 10-second window, truncated
        /// as in RemainSecond, and the notice is broadcast to the whole room.
        /// </summary>
        public void NotifyCallLandlord()
        {
            this.roleState = ERoomRoleState.MustCallLandlrod;
            ThreeLandlordNeedCallLandlordNtf ntf = new ThreeLandlordNeedCallLandlordNtf();
            ntf.roleId = this.roleid;
            ntf.remainSceond = this.RemainSecond;
            this.m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// minScore tells the clients the lowest rob score to offer; it defaults to zero, and the
        /// notice is broadcast to the room.
        /// </summary>
        public void NotifyRobLandlord(EScoreType minScore = EScoreType.zero)
        {
            this.roleState = ERoomRoleState.MustRobLandlrod;
            ThreeLandlordNeedRobLandlordNtf ntf = new ThreeLandlordNeedRobLandlordNtf();
            ntf.roleId = this.roleid;
            ntf.minScore = minScore;
            ntf.remainSecond = this.RemainSecond;
            this.m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Unlike the call and rob notices, this one goes only to this seat's own client.
        /// </summary>
        public void NotifyDoubleScales()
        {
            this.roleState = ERoomRoleState.ShowDoubleScale;
            ThreeLandlordShowDoubleScalesNtf ntf = new ThreeLandlordShowDoubleScalesNtf();
            ntf.remainSecond = this.RemainSecond;
            this.SendMsgToClient(ntf);
        }

        /// <summary>
        /// The room resolves the next seat from this seat's direction.
        /// </summary>
        public ThreeLandlordRole NextRole
        {
            get
            {
                return this.m_room.NextRole(this.direction);
            }
        }

        public bool IsLandlord
        {
            get
            {
                return this.m_room.roundInfo.lordRoleId == this.roleid;
            }
        }

        /// <summary>
        /// True when the seat after this one is the landlord.
        /// </summary>
        public bool IsLandLordUp//判断是否地主上家
        {
            get
            {
                return this.NextRole.IsLandlord;
            }
        }

        /// <summary>
        /// Gold change for the round: 0 when no winner is recorded, otherwise plus or minus
        /// totalScales times bottomGold; for example 4 times 100 gives +400 to a winner and -400 to
        /// a loser.
        /// </summary>
        public double CalChangeScore()
        {
            if (this.m_room.roundInfo.winRoleId == 0)
            {
                return 0;
            }
            else if (this.isWin)
            {
                return this.totalScales * this.m_room.config.bottomGold;
            }
            else
            {
                return -this.totalScales * this.m_room.config.bottomGold;
            }
        }

        /// <summary>
        /// The winner always wins, and a non-landlord who did not win shares the win only with a
        /// winning non-landlord; the landlord never shares a farmer's win, and an unknown winner id
        /// gives false.
        /// </summary>
        public bool isWin
        {
            get
            {
                if (this.roleid == this.m_room.roundInfo.winRoleId)
                {
                    return true;
                }
                else
                {
                    ThreeLandlordRole role = this.m_room.GetRole(this.m_room.roundInfo.winRoleId);
                    if (role == null)
                    {
                        return false;
                    }
                    else if (role.IsLandlord)
                    {
                        return false;
                    }
                    else if (this.IsLandlord)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        public bool IsFarmer
        {
            get
            {
                return !this.IsLandlord;
            }
        }

        /// <summary>
        /// Public scales times robScore, then times this seat's own scales before a landlord is
        /// chosen; after that, times lordScales and then peasantScales for the landlord or the
        /// seat's own scales for a farmer. For example public 2, rob 3, lord 2, own 2 gives 24 to a
        /// farmer; with peasantScales 4 the landlord gets 48.
        /// </summary>
        public int totalScales
        {
            get
            {
                int value = this.m_room.roundInfo.publicScales.totalScales * this.m_room.roundInfo.robScore;
                if (this.m_room.roundInfo.lordRoleId == 0)
                {
                    value *= this.roundInfo.scales;
                }
                else
                {
                    value *= this.m_room.lordScales;
                    if (this.IsLandlord)
                    {
                        value *= this.m_room.peasantScales;
                    }
                    else
                    {
                        value *= this.roundInfo.scales;
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Sent only to this seat, with totalScales computed as described above.
        /// </summary>
        public void NotifyTotalScales()
        {
            ThreeLandlordTotalScalesChangeNtf ntf = new ThreeLandlordTotalScalesChangeNtf();
            ntf.totalScales = this.totalScales;
            this.SendMsgToClient(ntf);
        }

        /// <summary>
        /// bMust is set when leading, that is, when no card has been played yet or the last play
        /// was this seat's own; otherwise it keeps its default.
        /// </summary>
        public void NotifyNeedHandOutCard()
        {
            this.roleState = ERoomRoleState.MustHandOutCard;
            ThreeLandlordNeedHandOutCardNtf ntf = new ThreeLandlordNeedHandOutCardNtf();
            if (this.m_room.roundInfo.lastOutCardItem.roleid == 0)
            {
                ntf.bMust = true;
            }
            else
            {
                if (this.m_room.roundInfo.lastOutCardItem.roleid == this.roleid)
                {
                    ntf.bMust = true;
                }
            }
            ntf.roleid = this.roleid;
            ntf.remainSecond = this.RemainSecond;
            // A lead also gets tip cards, chosen the same way as the timed auto-play lead.
            if (ntf.bMust)
            {//如果要出牌
                List<stCardFormInfo> lstForms = HandCardHelp.AnalyzeHandCards(this.roundInfo.handCards.ToList<uint>());
                lstForms = lstForms.OrderBy(item => item.maxCardType).ToList();
                if (lstForms.Count > 0)
                {
                    ntf.tipCards = lstForms[0].lstCards.ToList<uint>();
                }
            }
            this.m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Sends only to this seat the per-number-type card counts that the room computes for this
        /// role.
        /// </summary>
        public void NotifyRemainCardInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            ThreeLandlordGetRemainCardInfoNtf ntf = new ThreeLandlordGetRemainCardInfoNtf();
            ntf.NumberTypeCountDic = this.m_room.GetNumTypeCountInfo(this.roleid);
            SendMsgToClient(ntf);
        }

        /// <summary>
        /// A mirror robot only logs a warning. A robot-home seat is credited and raises a
        /// back-water event and a global total update of the same sign. A player is credited and,
        /// for positive gold only, raises a gold-match win event. None of these grain calls is
        /// awaited.
        /// </summary>
        public void AddGold(double gold)
        {
            if (bRobot)
            {
                LogSys.Warn("[三人斗地主机器人][AddGold],镜像机器人错误");
            }
            else if (this.bInRobotHome)
            {
                IPlayerAttributeGrain playerAttribute = this.GrainFactory.GetGrain<IPlayerAttributeGrain>(this.roleid.ToString(), null);
                playerAttribute.AddTusd(gold, ETusdChangeType.ThreeLandlord);
                EventSystemBackWaterGold ev = new EventSystemBackWaterGold();
                ev.gold = gold;
                ev.type = EBackWaterType.GoldLandlord;
                var eventSenderGrain = this.GrainFactory.GetGrain<IEventSender>(0);
                eventSenderGrain.SendEvent(ev);
                var globalThingsGrain = this.GrainFactory.GetGrain<IGlobalThingsGrain>(0);
                globalThingsGrain.AddThreeLandlordGold(gold);
            }
            else
            {
                IPlayerAttributeGrain playerAttribute = this.GrainFactory.GetGrain<IPlayerAttributeGrain>(this.roleid.ToString(), null);
                playerAttribute.AddTusd(gold, ETusdChangeType.ThreeLandlord);
                if (gold > 0)
                {
                    EventWinGoldMatchGame ev = new EventWinGoldMatchGame();
                    ev.playerId = this.roleid;
                    var eventSenderGrain = this.GrainFactory.GetGrain<IEventSender>(0);
                    eventSenderGrain.SendEvent(ev);
                }
            }
        }

        /// <summary>
        /// Returns the amount actually deducted: the request is capped at the balance, so a balance
        /// of 30 against a request of 50 deducts 30 and returns 30, and a failed CheckDelTusd
        /// returns 0.
        /// </summary>
        public async Task<double> DelGold(double delGold)
        {
            if (bRobot)
            {
                LogSys.Warn("[三人斗地主机器人][DelGold],镜像机器人错误");
                return 0;
            }
            else if (this.bInRobotHome)
            {
                IPlayerAttributeGrain playerAttribute = this.GrainFactory.GetGrain<IPlayerAttributeGrain>(this.roleid.ToString(), null);
                
                double gold = await playerAttribute.GetTusd();//余额
                if (gold < delGold)
                {
                    delGold = gold;
                }
                Task<bool> dbTask = playerAttribute.CheckDelTusd(delGold, ETusdChangeType.ThreeLandlord);
                if (!await dbTask)
                {
                    return 0;
                }
                // Back-water and global totals get the negative amount only after the deduction
                // succeeded; their tasks are started but not awaited.
                EventSystemBackWaterGold ev = new EventSystemBackWaterGold();
                ev.gold = -delGold;
                ev.type = EBackWaterType.GoldLandlord;
                Task eventTask = this.GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                Task globalTask = this.GrainFactory.GetGrain<IGlobalThingsGrain>(0).AddThreeLandlordGold(-delGold);
                return delGold;
            }
            else
            {                            
                IPlayerAttributeGrain playerAttribute = this.GrainFactory.GetGrain<IPlayerAttributeGrain>(this.roleid.ToString(), null);
               
                double gold = await playerAttribute.GetTusd();//余额
                if (gold < delGold)
                {
                    delGold = gold;
                }
                var dbTask = playerAttribute.CheckDelTusd(delGold, ETusdChangeType.ThreeLandlord);
                if (!await dbTask)
                {
                    return 0;
                }
            }
            return delGold;
        }
        /// <summary>
        /// Compares this hand plus the bottom cards against the next seat's and the following
        /// seat's hands. For example 16 against 10 and 12 fails the 1.5 test (16 &gt; 18 is false)
        /// but passes the 1.2 test (16 &gt; 14.4), so it returns two.
        /// </summary>
        public EScoreType CalCallLordScore()
        {
            double handScore = HandCardHelp.CalCardFormsScore(this.roundInfo.handCards);
            double totalScore = HandCardHelp.CalCardFormsScore(this.roundInfo.handCards.AddCollection<uint>(this.m_room.roundInfo.bottomCards));
            double leftScore = HandCardHelp.CalCardFormsScore(this.NextRole.roundInfo.handCards);
            double rightScore = HandCardHelp.CalCardFormsScore(this.NextRole.NextRole.roundInfo.handCards);
            if((totalScore > leftScore * 1.5) && (totalScore > rightScore * 1.5))
            {
                return EScoreType.three;
            }
            else if ((totalScore > leftScore * 1.2) && (totalScore > rightScore * 1.2))
            {
                return EScoreType.two;
            }
            else if ((totalScore > leftScore) && (totalScore > rightScore))
            {
                return EScoreType.one;
            }
            return EScoreType.zero;
        }

        /// <summary>
        /// Uses only this seat's hand value from the AI helper. callCount is reset beforehand so
        /// the log shows the evaluation count and elapsed time, and SumValue is mapped through the
        /// score constants.
        /// </summary>
        public EScoreType CalCallLordScore2()
        {
            AIHandCardRole selfInfo = new AIHandCardRole();
            selfInfo.SetHandCards(this.roundInfo.handCards.ToList<uint>());//填充手牌数据
            LogSys.Warn($"[叫分斗地主牌的价值1],roomInfo.self.nHandCardCount={selfInfo.HandCardCount}");
            selfInfo.callCount = 0;
            DateTime kStart = DateTime.Now;
            HandCardValue kHandCardValue = selfInfo.GetHandCardValue();//获取牌的分值
            TimeSpan kConSpan = DateTime.Now - kStart;
            LogSys.Warn($"[叫分斗地主牌的价值2],roomInfo.self.nHandCardCount={selfInfo.HandCardCount},callCount={selfInfo.callCount},消耗时间={kConSpan.TotalSeconds}秒");
            int value = kHandCardValue.SumValue;
            LogSys.Warn($"[叫分斗地主牌的价值],SumValue={value}");
            if (value < score_1_value)
            {
                return EScoreType.zero;
            }
            else if(value < score_2_value)
            {
                return EScoreType.one;
            }
            else if (value < score_3_value)
            {
                return EScoreType.two;
            }
            else
            {
                return EScoreType.three;
            }
        }

        /// <summary>
        /// Asks the AI for cards that beat the current play using the room's view for this role;
        /// any card missing from the hand is logged but still returned.
        /// </summary>
        public List<uint> GetPressOutCards()
        {
            AIRoomInfo roomInfo = this.m_room.GetGameInfo(this.roleid);
            roomInfo.self.callCount = 0;
            LogSys.Warn($"[开始压牌][牌的价值],roomInfo.self.nHandCardCount={roomInfo.self.HandCardCount}");
            DateTime kStart = DateTime.Now;
            List<uint> lstCanCall = LandlordHelp.HandOutCardPressCard(roomInfo);
            TimeSpan kConSpan = DateTime.Now - kStart;
            LogSys.Warn($"[压牌][牌的价值],roomInfo.self.nHandCardCount={roomInfo.self.HandCardCount},callCount={roomInfo.self.callCount},消耗时间={kConSpan.TotalSeconds}秒");
            foreach(uint cardId in lstCanCall)
            {              
                if (!this.roundInfo.handCards.Contains(cardId))
                {
                    LogSys.Warn($"[压牌][牌的价值],要出的牌在手牌中不存在,cardId={cardId}");
                }
            }
            return lstCanCall;
        }

        /// <summary>
        /// The AI picks a lead as value counts per number type, and these are turned into concrete
        /// card ids from this seat's hand.
        /// </summary>
        public List<uint> GetActiveOutCards()
        {
            AIRoomInfo roomInfo = this.m_room.GetGameInfo(this.roleid);
            roomInfo.self.callCount = 0;
            LogSys.Warn($"[开始主动出牌][牌的价值],roomInfo.self.nHandCardCount={roomInfo.self.HandCardCount}");
            DateTime kStart = DateTime.Now;
            stValueCardsItem singleCards = LandlordHelp.HandOutCardsAcitve(roomInfo);
            Dictionary<ECardNumberType, int> kLstCanCall = new Dictionary<ECardNumberType, int>();
            kLstCanCall.SetValueCards(singleCards);
            List<uint> lstCanCall = roomInfo.self.GetCardIdsFromValues(kLstCanCall);
            TimeSpan kConSpan = DateTime.Now - kStart;
            LogSys.Warn($"[主动出牌][牌的价值],roomInfo.self.nHandCardCount={roomInfo.self.HandCardCount},callCount={roomInfo.self.callCount},消耗时间={kConSpan.TotalSeconds}秒");
            foreach (uint cardId in lstCanCall)
            {
                if (!this.roundInfo.handCards.Contains(cardId))
                {
                    LogSys.Warn($"[主动出牌][牌的价值],要出的牌在手牌中不存在,cardId={cardId}");
                }
            }
            return lstCanCall;
        }

        /// <summary>
        /// The landlord doubles only when its hand outscores both other hands combined and
        /// RandomHelp.IsHit(70) hits. A farmer doubles when its hand outscores the landlord's hand,
        /// or otherwise when RandomHelp.IsHit(20) hits.
        /// </summary>
        public bool CalIsDouble()
        {
            if (this.IsLandlord)
            {
                double handScore = HandCardHelp.CalCardFormsScore(this.roundInfo.handCards);
                double leftScore = HandCardHelp.CalCardFormsScore(this.NextRole.roundInfo.handCards);
                double rightScore = HandCardHelp.CalCardFormsScore(this.NextRole.NextRole.roundInfo.handCards);
                if(handScore > leftScore + rightScore)
                {
                    if (RandomHelp.IsHit(70))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            double myScore = HandCardHelp.CalCardFormsScore(this.roundInfo.handCards);
            double lordScore = HandCardHelp.CalCardFormsScore(this.m_room.lordRole.roundInfo.handCards);
            if(myScore > lordScore)
            {
                return true;
            }
            if(RandomHelp.IsHit(20))
            {
                return true;
            }
            return false;
        }
    }
}
