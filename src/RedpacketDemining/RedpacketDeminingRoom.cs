/*
 * Runs one room of a red packet mine game, in which the room's roles (robots and players) grab red
 * packets and the last cent digit of each share decides whether that grabber hit the sender's
 * mine. FirstInit loads the match config, seats two groups of robots and starts the first round.
 * From then on, OnTick moves the room between the WaitRob and Settle states. In WaitRob, robots
 * join the grab at random, and the round settles once every share is taken or the countdown ends.
 * Settling splits the packet, moves currency through the player attribute grains, feeds the award
 * pool and system water events, and refills the packet queue. All round state lives in roundInfo
 * and waitRobRedpacketList, so these calls assume one caller at a time.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;
using GameLibCore;
using Protocols;
using Protocols.RedpacketDemining;
using ProtoBuf;
using StaticData;
using Utility;

#endregion

namespace RedpacketDemining
{
    /// <summary>
    /// Serialized with protobuf. Only the members tagged ProtoMember are persisted, so IsClose and
    /// the computed properties are rebuilt or lost across a round trip.
    /// </summary>
    [ProtoContract]
    public class RedpacketDeminingRoom
    {
        /// <summary>
        /// Room identity, sent to clients in GetRoomInfo and in the robot-leave event. IsNull
        /// treats 0 as an unset room.
        /// </summary>
        [ProtoMember(1)]
        public ulong roomUuid { get; set; }

        /// <summary>
        /// Holds both robots and real players. Broadcasts, grabbing and robot selection all read
        /// this list, and RemoveRole is the only shown path that shrinks it.
        /// </summary>
        [ProtoMember(2)] public List<RedpacketDeminingRole> lstRoles = new List<RedpacketDeminingRole>(); //本房间负责的用户
        [ProtoMember(3)] public RoomRoundInfo roundInfo = new RoomRoundInfo(); //对局信息
        [ProtoMember(4)] public RoomConfig config = new RoomConfig(); //房间配置

        /// <summary>
        /// Queue of packets waiting to be grabbed. StartNewRound takes the first entry, and
        /// SettleOneRound removes it only after the round is paid out. HandlerSendRedpacket appends
        /// to the queue, and HandlerCancelRedpacketSend removes from it.
        /// </summary>
        [ProtoMember(5)]
        public List<stDeminingRedpacketItem> waitRobRedpacketList = new List<stDeminingRedpacketItem>(); //等待抢的红包列表

        /// <summary>
        /// Jackpot. It grows by the JackpotBackPercent cut on every winning share and winning
        /// banker, and it shrinks only when CheckWealthGodComeIn pays out its JackpotAwardPercent
        /// share.
        /// </summary>
        [ProtoMember(6)] public double awardPoolValue = 0; //奖池值
        /// <summary>
        /// Not a ProtoMember, so this flag resets to false whenever the room is deserialized.
        /// </summary>
        public bool IsClose = false;

        private void RoomClose()
        {
            this.IsClose = true;
        }

        /// <summary>
        /// The order matters. The config must exist before robots join, and robots must be seated
        /// before StartNewRound, because an empty queue makes it ask the seated robots to send
        /// packets.
        /// </summary>
        public void FirstInit(List<stRoomRoleItem> fewMoneyRobotLst, List<stRoomRoleItem> muchMoneyRobotLst,
            uint matchId)
        {
            InitRoomConfig(matchId);
            FirstRobotsJoinRoom(fewMoneyRobotLst, muchMoneyRobotLst);
            // Not awaited. The first round runs in the background, and FirstInit returns as soon
            // as that task reaches its first await.
            Task t = StartNewRound();
        }

        /// <summary>
        /// Copies one match row from static data into config. The scale is the multiplier used for
        /// the mine penalty, and redpacketCount is the number of shares per packet.
        /// </summary>
        private void InitRoomConfig(uint matchId)
        {
            t_redpacketdemining redpacketDeminingStaticData =
                StaticDataMgr.GetInstance().redpacketdeminingConfig.GetConfig(matchId);
            // If the match is missing, only a warning is logged. config keeps its defaults,
            // including matchId, so later settlement works with those defaults.
            if (redpacketDeminingStaticData != null)
            {
                this.config.matchId = matchId;
                this.config.scale = redpacketDeminingStaticData.f_scale;
                this.config.redpacketCount = redpacketDeminingStaticData.f_sendcount;
                this.config.minRedpacketCount = redpacketDeminingStaticData.f_sendminvalue;
                this.config.maxRedpacketCount = redpacketDeminingStaticData.f_sendmaxvalue;
            }
            else
                Log.LogSys.Warn($"红包扫雷找不到该场次,matchId={matchId}");
        }

        //开局两组机器人加入房间
        private void FirstRobotsJoinRoom(List<stRoomRoleItem> fewMoneyRobotLst, List<stRoomRoleItem> muchMoneyRobotLst)
        {
            // The first list joins with robotType 1 and the second with robotType 2.
            // CheckRobotLeave and KickOutRobot manage the two groups separately by this number.
            foreach (stRoomRoleItem roomRoleItem in fewMoneyRobotLst)
            {
                this.AddRole(roomRoleItem.playerId, roomRoleItem.nickName, roomRoleItem.weixinHeadImgUrl,
                    roomRoleItem.gold,
                    roomRoleItem.sex, roomRoleItem.bInRobotHome, 1);
            }

            foreach (stRoomRoleItem roomRoleItem in muchMoneyRobotLst)
            {
                this.AddRole(roomRoleItem.playerId, roomRoleItem.nickName, roomRoleItem.weixinHeadImgUrl,
                    roomRoleItem.gold,
                    roomRoleItem.sex, roomRoleItem.bInRobotHome, 2);
            }
        }

        /// <summary>
        /// Tells every other role in the room that this player went offline. The player is not
        /// removed, so they still count for grabs and broadcasts.
        /// </summary>
        public void OnRoleOffline(ulong playerId)
        {
            var roomRoleOnlineOfflineNtf = new RoomRoleOnlineOfflineNtf();
            roomRoleOnlineOfflineNtf.roleid = playerId;
            roomRoleOnlineOfflineNtf.bOnline = false;
            roomRoleOnlineOfflineNtf.clientIp = "";
            this.SendRoomMsgEx(playerId, roomRoleOnlineOfflineNtf);
        }

        /// <summary>
        /// Sends the same notification as OnRoleOffline with bOnline set and the client address
        /// filled in. The player who came back is left out of the broadcast.
        /// </summary>
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            var roomRoleOnlineOfflineNtf = new RoomRoleOnlineOfflineNtf();
            roomRoleOnlineOfflineNtf.roleid = playerId;
            roomRoleOnlineOfflineNtf.bOnline = true;
            roomRoleOnlineOfflineNtf.clientIp = clientIp;
            this.SendRoomMsgEx(playerId, roomRoleOnlineOfflineNtf);

            //重新上线发送房间消息
            RedpacketDeminingRole currentRole = GetRole(playerId);
            if (currentRole == null)
            {
                return;
            }
        }


        /// <summary>
        /// A room counts as empty exactly when its uuid is 0. No other field is checked.
        /// </summary>
        public bool IsNull()
        {
            if (this.roomUuid == 0)
            {
                return true;
            }

            return false;
        }


        #region 角色

        /// <summary>
        /// Appends a new role without checking for an existing roleid, so adding the same id twice
        /// gives GetRole's first match precedence.
        /// </summary>
        public RedpacketDeminingRole AddRole(ulong roleid, string nickname, string weixinHeadImgUrl, double gold,
            ERoleSex sex, bool bRobot, int robotType)
        {
            RedpacketDeminingRole item = new RedpacketDeminingRole();
            item.roleid = roleid;
            item.nickName = nickname;
            item.weixinHeadImgUrl = weixinHeadImgUrl;
            item.roleSex = sex;
            item.playerCurrency = gold;
            item.bRobot = bRobot;
            item.robotType = robotType;
            this.lstRoles.Add(item);
            return item;
        }

        //获取房间信息
        public async Task<Protocols.RedpacketDemining.RoomInfo> GetRoomInfo(ulong selfRoleId)
        {
            // Builds a full snapshot for one client: state, countdown, the queued packets, the
            // pool and the packet currently being grabbed with its grabbers.
            Protocols.RedpacketDemining.RoomInfo roomInfo = new Protocols.RedpacketDemining.RoomInfo();

            roomInfo.roomUuid = this.roomUuid;
            roomInfo.roomConfig = this.config;
            roomInfo.roomType = ERoomType.redpacketDemining;
            roomInfo.roomPlayState = this.roundInfo.roomPlayState;
            roomInfo.remainSecond = this.RemainSecond;
            // The requesting role must be in lstRoles, since GetRole returns null for unknown ids.
            // The current sender id is passed on so the role info can tell whether this role is
            // the banker.
            roomInfo.selfInfo =
                await this.GetRole(selfRoleId).GetRoomRoleInfo(this.roundInfo.currentRobRedPacket.senderPlayerId,
                    this.config.matchId);
            roomInfo.redpacketWaitList.AddRange(this.waitRobRedpacketList);
            roomInfo.roomAwardPoolValue = this.awardPoolValue;

            //当前已抢红包

            roomInfo.currentRedpacketInfo.currentRobRedpacket = this.roundInfo.currentRobRedPacket;
            // Shares still open: for example, a packet with totalCount 5 and 3 grabbers so far
            // reports 2.
            roomInfo.currentRedpacketInfo.remainCount =
                this.roundInfo.currentRobRedPacket.totalCount - this.roundInfo.robRoleLst.Count;
            roomInfo.currentRedpacketInfo.robLstRoles.AddRange(GetCurrentRobRoleInfo());
            return roomInfo;
        }

        public stDeminingRedpacketItem GetCurrentRobRedpacket()
        {
            return this.roundInfo.currentRobRedPacket;
        }

        /// <summary>
        /// Asks each role's per-player grain in turn for its record in this match. Roles with no
        /// grabs are dropped, and the rest are sorted so the most frequent grabbers come first.
        /// </summary>
        public async Task<List<AllRedpacketRobRecord>> GetRoomRoleRobInfo()
        {
            List<AllRedpacketRobRecord> playerRobInfoLst = new List<AllRedpacketRobRecord>();
            foreach (var role in this.lstRoles)
            {
                IPlayerRedpacketDeminingGrain playerRedpacketDemining =
                    GrainHelp.GrainFactory.GetGrain<IPlayerRedpacketDeminingGrain>(role.roleid.ToString());
                AllRedpacketRobRecord robInfo = await playerRedpacketDemining.GetPlayerRobInfo(this.config.matchId);
                if (robInfo.robCount > 0)
                    playerRobInfoLst.Add(robInfo);
            }

            // OrderByDescending is a stable sort, so roles with equal counts keep their order from
            // lstRoles.
            playerRobInfoLst = playerRobInfoLst.OrderByDescending(item => item.robCount).ToList();

            return playerRobInfoLst;
        }


        /// <summary>
        /// Projects the current round's grabbers, in the order they grabbed, into client role
        /// entries.
        /// </summary>
        public List<stRoomRoleInfo> GetCurrentRobRoleInfo()
        {
            List<stRoomRoleInfo> lst = new List<stRoomRoleInfo>();
            foreach (var item in this.roundInfo.robRoleLst)
            {
                stRoomRoleInfo info = new stRoomRoleInfo();
                info.roleid = item.roleid;
                info.nickName = item.nickName;
                info.weixinHeadImgUrl = item.weixinHeadImgUrl;
                info.currency = item.playerCurrency;
                // A grabber is flagged as banker when they are the sender of the packet being
                // grabbed, which is possible because senders can grab their own packet.
                info.isBanker = info.roleid == this.roundInfo.currentRobRedPacket.senderPlayerId;
                lst.Add(info);
            }

            return lst;
        }

        /// <summary>
        /// Linear search by id that returns the first match. Callers treat null as "not in this
        /// room".
        /// </summary>
        public RedpacketDeminingRole GetRole(ulong roleid)
        {
            foreach (var item in this.lstRoles)
            {
                if (item.roleid == roleid)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void RemoveRole(ulong roleid)
        {
            RedpacketDeminingRole item = GetRole(roleid);
            if (item == null)
            {
                return;
            }

            // The role is removed from the list before HandleLeaveRoom runs, so any broadcast made
            // during that call no longer reaches the leaving role.
            this.lstRoles.Remove(item);
            item.HandleLeaveRoom();
        }


        #endregion

        #region 通讯发送

        /// <summary>
        /// Both properties filter lstRoles on bRobot and return fresh lists, so callers may shuffle
        /// or modify the result without touching room state.
        /// </summary>
        public List<ulong> RobotIds
        {
            get { return this.lstRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList(); }
        }

        public List<RedpacketDeminingRole> lstRobots
        {
            get { return this.lstRoles.Where(item => item.bRobot).ToList(); }
        }


        /// <summary>
        /// Sends to every role, robots included. Each role's SendMsgToClient decides what to do
        /// with the message.
        /// </summary>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var item in this.lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Same broadcast as SendRoomMsg, but it skips the role with the given id.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (var item in this.lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }

                item.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// True when the id is among the grabbers of the current round. The list is reset by
        /// roundInfo.Clear at the start of each round.
        /// </summary>
        public bool PlayerIsRobedCurPacket(ulong robId)
        {
            foreach (var item in this.roundInfo.robRoleLst)
            {
                if (item.roleid == robId) return true;
            }

            return false;
        }


        #endregion


        #region 计时器

        #region 计时器状态

        /// <summary>
        /// Both state properties just compare roomPlayState. Any other state makes OnTick do
        /// nothing and makes RemainSecond report 0.
        /// </summary>
        public bool IsSettleState
        {
            get
            {
                if (this.roundInfo.roomPlayState != ERoomPlayState.Settle)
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
                if (this.roundInfo.roomPlayState != ERoomPlayState.WaitRob)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        /// <summary>
        /// Drives the round state machine. In WaitRob it may add robot grabs and then settles on
        /// timeout. In Settle it starts the next round once the countdown ends.
        /// </summary>
        public void OnTick()
        {
            if (this.IsWaitSelectState) //等待抢红包阶段
            {
                CheckWaitRobState();
            }
            else if (this.IsSettleState) //结算阶段
            {
                CheckSettleState();
            }
        }

        /// <summary>
        /// Settle lasts 3 seconds and WaitRob lasts 4, both counted from roundInfo.stateStartTime.
        /// Any other state uses 0 seconds and so returns 0 right away.
        /// </summary>
        public int RemainSecond //1=表示刚刚好结束 0=表示已经超时了
        {
            get
            {
                long interval = 0;

                if (this.IsSettleState)
                {
                    interval = 3;
                }
                else if (this.IsWaitSelectState)
                {
                    interval = 4;
                }

                DateTime endTime = roundInfo.stateStartTime.AddSeconds(interval);
                if (DateTime.Now < endTime)
                {
                    // The cast truncates. In WaitRob, 1.5 s after the start the end is 2.5 s away
                    // and this returns 2. In the final second it already returns 0.
                    return (int) (endTime - DateTime.Now).TotalSeconds;
                }

                return 0;
            }
        }

        //倒计时是否到
        bool IsCountDownFinish
        {
            // Because RemainSecond truncates, this turns true while up to one second of the state
            // is still left, not only after the end time has passed.
            get
            {
                if (this.RemainSecond == 0)
                {
                    return true;
                }

                return false;
            }
        }

        //检查等待抢入状态
        private void CheckWaitRobState()
        {
            // On each WaitRob tick, there is a 30% chance that 1 to 3 robots join the grab. This
            // happens before the timeout check, so a tick can both fill seats and then settle.
            RobotAutoRobPacket(30, 1, 3);
            if (!IsCountDownFinish)
            {
                return;
            }

            // Not awaited. If these robot grabs already filled every share, HandlerRobRedpacket
            // has started a settlement too.
            Task t = SettleOneRound();
        }

        //检查是否能进入下一轮
        private void CheckSettleState()
        {
            if (!IsCountDownFinish)
            {
                return;
            }

            // Not awaited. StartNewRound clears roundInfo first, which leaves the Settle state.
            Task t = StartNewRound();
        }

        #endregion


        #region 游戏逻辑

        #region 机器人，彩神降临抢红包

        //添加机器人抢红包
        private void RobotAutoRobPacket(int percent, int minRob, int maxRob)
        {
            // With percent 30, about 3 ticks in 10 add robots. Passing false lets the grab settle
            // the round at once if it fills the last share.
            if (RandomHelp.IsHit(percent))
            {
                int count = RandomHelp.RandomInt(minRob, maxRob);
                SetRobotRobPacket(count, false);
            }
        }

        #endregion

        #region 开局结算

        //开始新一局
        public async Task StartNewRound()
        {
            // Clears the previous round first. When nothing is queued, robots are asked to send
            // packets before the queue is checked again.
            this.roundInfo.Clear();
            if (this.waitRobRedpacketList.Count <= 0)
            {
                await CheckRobotSendRedpacket();
            }

            //开始处理红包
            if (this.waitRobRedpacketList.Count > 0)
            {
                roundInfo.roomPlayState = ERoomPlayState.WaitRob;
                // Takes the first queued packet but leaves it in the queue. It stays there until
                // SettleOneRound removes it by uuid.
                roundInfo.currentRobRedPacket = GetNextRobRedpacket();
                var sendPlayerGrain =
                    GrainHelp.GrainFactory.GetGrain<IPlayerGrain>(
                        roundInfo.currentRobRedPacket.senderPlayerId.ToString());
                // The sender's head image comes from the sender's player grain, not from lstRoles,
                // so it still resolves if the sender has left the room.
                var sendRoleInfo = await sendPlayerGrain.GetRoleInfo();
                SendRoundStartNtf(sendRoleInfo.weixinHeadImgUrl);
            }
        }

        /// <summary>
        /// Announces the new packet to the whole room. It carries the countdown, the sender's
        /// image, the total, the share count and the mine digit, so clients know the mine code
        /// before grabbing.
        /// </summary>
        public void SendRoundStartNtf(string bankerHead)
        {
            //发送枪墙抢红包通知
            var redpacketDeminingStartRobRedpacketNtf =
                new RedpacketDeminingStartRobRedpacketNtf();
            redpacketDeminingStartRobRedpacketNtf.bankerRedpctInfo.remainTime = RemainSecond;
            redpacketDeminingStartRobRedpacketNtf.bankerRedpctInfo.bankerHead = bankerHead;
            redpacketDeminingStartRobRedpacketNtf.bankerRedpctInfo.currencytCount =
                roundInfo.currentRobRedPacket.totalCurrency;
            redpacketDeminingStartRobRedpacketNtf.bankerRedpctInfo.redpacketCount =
                roundInfo.currentRobRedPacket.totalCount;
            redpacketDeminingStartRobRedpacketNtf.bankerRedpctInfo.mineCode =
                roundInfo.currentRobRedPacket.mineCode;
            SendRoomMsg(redpacketDeminingStartRobRedpacketNtf);
        }


        /// <summary>
        /// Settles the current packet. Shares are paid to each grabber, the banker's net is worked
        /// out, the jackpot event is rolled, the packet is removed from the queue and robots
        /// restock it. It is reached either from the WaitRob timeout or from the grab that fills
        /// the last share.
        /// </summary>
        public async Task SettleOneRound()
        {
            //抢包完毕则结算奖励
            CheckPacketRobState();
            // The state is set before the count check. So even when settlement is abandoned below,
            // the room still leaves WaitRob and starts a new round after 3 seconds.
            this.roundInfo.roomPlayState = ERoomPlayState.Settle;

            // If robots could not fill every share, nothing is paid and the packet is not removed
            // from the queue.
            if (roundInfo.robRoleLst.Count != config.redpacketCount)
            {
                Log.LogSys.Warn(
                    $"红包扫雷结算红包数与玩家数不符,matchId={config.matchId},红包数={config.redpacketCount},玩家数={this.roundInfo.robRoleLst.Count}");
                return;
            }

            //拆分红包
            stDeminingRedpacketItem currentItem = this.roundInfo.currentRobRedPacket;
            currentItem.isRob = true;
            double mineValue = 0;
            double luckyKingValue = 0;
            // The returned list holds the non-mine shares in shuffled order, followed by the mine
            // shares in shuffled order. luckyKingValue receives the largest share.
            List<double> packetLst = SplitRedpacket(ref mineValue, ref luckyKingValue);

            //随机处理,让出雷不固定
            var robRoleLst = this.roundInfo.robRoleLst;
            // The grabbers are shuffled so that who gets which share, and so who lands on a mine
            // share, is random.
            robRoleLst.Random();

            double sendPlayerMineValue = 0;
            double sendPlayerRobValue = 0;
            //结算每个人的抢包结果
            RedpacketDeminingRobRedpacketSettleNtf ntf =
                new RedpacketDeminingRobRedpacketSettleNtf();
            for (int i = 0; i < config.redpacketCount; i++)
            {
                double realValue = 0;
                stRedpacketSettleItem settleItem = new stRedpacketSettleItem();
                settleItem.roleId = robRoleLst[i].roleid;
                settleItem.robRedpacketValue = packetLst[i];
                // The mine test uses the cent digit of the share. With mineCode 3, a share of 1.23
                // gives 123 % 10 = 3, which is a hit. Rounding after multiplying by 100 keeps
                // floating point error from changing the digit.
                if ((int) Math.Round(packetLst[i] * 100) % 10 == currentItem.mineCode)
                {
                    settleItem.isGetMine = true;
                    // A hit pays the share minus the sender's total times the scale. For example,
                    // with total 10 and scale 1.5, a share of 1.23 nets 1.23 - 15 = -13.77.
                    realValue = packetLst[i] - currentItem.totalCurrency * currentItem.scale;
                }
                else
                    realValue = packetLst[i];

                // This is an exact comparison with the largest share, so if two shares tie for the
                // maximum, both are flagged as lucky king.
                if (packetLst[i] == luckyKingValue)
                    settleItem.isLuckyKing = true;

                // This count feeds CheckRobotLeave, which may remove robots that reach 10.
                AddPlayerRobCount(robRoleLst[i].roleid, 1);

                //发送红包如果是自己,抢了红包之后加上,否则再抢
                if (robRoleLst[i].roleid != currentItem.senderPlayerId)
                {
                    // Other grabbers' results are applied to balances now, and their losses are
                    // capped to their balance. The sender's own share is not applied here, because
                    // it is folded into the banker total in GetBankerActualIncome.
                    realValue = await this.GetRobPlayerActualIncome(robRoleLst[i], realValue, currentItem);
                }
                else
                {
                    // The sender's own share, which is negative if they hit their own mine, is
                    // kept for the banker calculation.
                    sendPlayerRobValue = realValue;
                }

                // The banker collects every negative result, including the sender's own, as mine
                // income. For other players these are the values after the balance cap.
                if (realValue < 0)
                    sendPlayerMineValue += -realValue;

                //填充结算值
                settleItem.playerActualIncome = realValue;
                ntf.settleList.Add(settleItem);

                //添加记录
                RecordRedpacketRobbed(robRoleLst[i], settleItem, currentItem);
            }

            // Pays or charges the banker. It also overwrites the sender's playerActualIncome in
            // the settle list, so the notification built below carries the final banker figure.
            ntf.bankerGoldChange = await GetBankerActualIncome(sendPlayerMineValue, sendPlayerRobValue, currentItem,
                ntf.settleList);
            ntf.roomAwardPoolValue = this.awardPoolValue;

            // Not awaited, and it shuffles the same robRoleLst again. That is safe here only
            // because the loop above is finished with the order.
            var taskCaiShenDaoLai = this.CheckWealthGodComeIn(robRoleLst);
            //移除红包,更新红包列表
            RemoveRedpacketById(currentItem.redpacketUuid);
            UpdateWaitRobRedpacketList();
            //发送结算通知
            SendRoomMsg(ntf);
            // Robots may be kicked before the restock, so CheckRobotSendRedpacket picks its
            // senders from the robots that remain.
            CheckRobotLeave();
            //下发红包
            await CheckRobotSendRedpacket();
        }

        /// <summary>
        /// Turns a non-banker grabber's raw result into what they really get and applies it. Robots
        /// only produce system water events, while players have their balance changed through the
        /// attribute grain.
        /// </summary>
        private async Task<double> GetRobPlayerActualIncome(RedpacketDeminingRole robRole, double realValue,
            stDeminingRedpacketItem currentItem)
        {
            var playerRobAttribute = GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(robRole.roleid.ToString());

            //机器人计算水池
            if (robRole.bRobot)
            {
                // A losing robot reports the negative amount to the system water. A robot result
                // of exactly 0 causes no event.
                if (realValue < 0)
                {
                    //机器人赔钱,获得水池抽水
                    var waterTask = SystemBackWater(realValue);
                }
                else if (realValue > 0)
                {
                    //机器人赢钱,计算水池
                    double robBackWater = realValue *
                                          StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                              .BackWaterPercent;
                    // For example, a robot win of 2.00 with a BackWaterPercent of 0.05 and a
                    // JackpotBackPercent of 0.02 gives back water 0.10 and a pool cut of 0.04, so
                    // the robot nets 1.86.
                    double awardPoolBack = realValue *
                                           StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                               .JackpotBackPercent;
                    realValue -= robBackWater;
                    realValue -= awardPoolBack;
                    this.AddAwardPoolValue(awardPoolBack);
                    // The water event gets the win minus the pool cut (1.96 in the example above),
                    // while the returned value is the net 1.86.
                    var waterTask = this.SystemBackWater(realValue + robBackWater);
                }
            }
            else
            {
                //玩家计算水池
                if (realValue < 0)
                {
                    //玩家输钱取现有值
                    double playerGold = await playerRobAttribute.GetTusd();
                    // A player's loss is capped at their current balance. For example, a -13.77
                    // result with a balance of 5 becomes -5, and that capped figure also reaches
                    // the banker as mine income.
                    if (playerGold < -realValue)
                        realValue = -playerGold;
                    // The deduction is not awaited, so the balance read above and this debit are
                    // not atomic.
                    var delTask = playerRobAttribute.CheckDelTusd(-realValue, ETusdChangeType.redpacketDeminingItemCost);
                }
                else if (realValue > 0)
                {
                    //玩家赢钱
                    double robBackWater = realValue *
                                          StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                              .BackWaterPercent;
                    double awardPoolBack = realValue *
                                           StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                               .JackpotBackPercent;
                    realValue -= robBackWater;
                    realValue -= awardPoolBack;
                    this.AddAwardPoolValue(awardPoolBack);
                    // The player is credited the net win, and the back water is reported
                    // separately as a rebate event.
                    await PlayerGoldChange(robRole.roleid, realValue, ETusdChangeType.redpacketDeminingItemCost);
                    // The negative back water is passed in and RecordPlayerGoldChange flips the
                    // sign, so the event carries a positive amount.
                    var gainTask = RecordPlayerGoldChange(robRole.roleid, -robBackWater,
                        ETusdChangeType.redpacketDeminingCostBackWater);
                }
            }

            return realValue;
        }

        /// <summary>
        /// Adds a history entry to the packet itself, which later goes to every grabber through
        /// AddPlayerRobRedpacketRecord, and updates the grabber's per-match stats.
        /// </summary>
        private void RecordRedpacketRobbed(RedpacketDeminingRole robRole, stRedpacketSettleItem settleItem,
            stDeminingRedpacketItem currentItem)
        {
            //发送记录记录
            stRedpacketRobRecordItem robRecordItem = new stRedpacketRobRecordItem();
            robRecordItem.robRoleid = robRole.roleid;
            robRecordItem.robRoleName = robRole.nickName;
            robRecordItem.robRoleHead = robRole.weixinHeadImgUrl;
            robRecordItem.robCurrency = settleItem.robRedpacketValue;
            robRecordItem.isGetMine = settleItem.isGetMine;
            robRecordItem.isLuckyKing = settleItem.isLuckyKing;
            currentItem.robRecordList.Add(robRecordItem);

            //添加抢红包胜利数
            var playerRedpacketDemining =
                GrainHelp.GrainFactory.GetGrain<IPlayerRedpacketDeminingGrain>(robRole.roleid.ToString());
            // Records one grab and counts it as a win only when no mine was hit. The raw share
            // value is stored, not the actual income.
            var taskSaveCount = playerRedpacketDemining.RecordPlayerRobInfo(this.config.matchId, robRole.roleid,
                robRole.nickName, robRole.weixinHeadImgUrl, 1, settleItem.isGetMine ? 0 : 1,
                settleItem.robRedpacketValue);
        }

        /// <summary>
        /// Works out and applies the sender's (banker's) result, then records the settled packet
        /// for every grabber.
        /// </summary>
        private async Task<double> GetBankerActualIncome(double sendPlayerMineValue, double sendPlayerRobValue,
            stDeminingRedpacketItem currentItem, List<stRedpacketSettleItem> settleList)
        {
            var playerGrain = GrainHelp.GrainFactory.GetGrain<IPlayerGrain>(currentItem.senderPlayerId.ToString());

            // For example, with total 10, mine income 13.77 and an own share of 0, the banker is
            // up 3.77. With no mines hit and an own share of 2, the banker is down 8.
            double bankerValue = sendPlayerMineValue + sendPlayerRobValue - currentItem.totalCurrency;
            //发送红包赢钱
            if (currentItem.isSystemPacket) //机器人发红包
            {
                // A robot banker that does not come out ahead changes nothing here. Its stake was
                // already reported as negative water when it sent the packet.
                if (bankerValue > 0)
                {
                    double awardPoolBack = bankerValue *
                                           StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                               .JackpotBackPercent;
                    bankerValue -= awardPoolBack;
                    this.AddAwardPoolValue(awardPoolBack);
                    // On a robot win the water event gets the gross amount collected (mine income
                    // plus own share), not the net after the pool cut.
                    var waterTask = this.SystemBackWater(sendPlayerMineValue + sendPlayerRobValue);
                }
            }
            else //玩家发红包
            {
                if (bankerValue > 0)
                {
                    double backWater = bankerValue *
                                       StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                           .BackWaterPercent;
                    double awardPoolBack = bankerValue *
                                           StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                               .JackpotBackPercent;
                    bankerValue -= backWater;
                    bankerValue -= awardPoolBack;
                    this.AddAwardPoolValue(awardPoolBack);
                    // The stake was already debited in HandlerSendRedpacket, so the credit is the
                    // net result plus the total. In the 3.77 example, with 5% back water and a 2%
                    // pool cut, the banker gets 3.5061 + 10.
                    await this.PlayerGoldChange(currentItem.senderPlayerId, bankerValue + currentItem.totalCurrency,
                        ETusdChangeType.redpacketDeminingItemCost);
                    var gainTask = RecordPlayerGoldChange(currentItem.senderPlayerId, -backWater,
                        ETusdChangeType.redpacketDeminingCostBackWater);
                }
                else
                {
                    // When the banker does not come out ahead, the credit is what they got back,
                    // which is their own share plus mine income. If they got nothing back it is 0,
                    // and PlayerGoldChange skips it.
                    await this.PlayerGoldChange(currentItem.senderPlayerId, bankerValue + currentItem.totalCurrency,
                        ETusdChangeType.redpacketDeminingItemCost);
                }
            }

            //设置红包发送人最终的实际奖励
            foreach (stRedpacketSettleItem item in settleList)
            {
                // The sender's entry in the settle list is replaced by the banker result, so a
                // sender who also grabbed sees one combined figure.
                if (item.roleId == currentItem.senderPlayerId)
                    item.playerActualIncome = bankerValue;
            }

            //记录积分,历史记录(记录红包发出的积分,根据发出的积分设置预期)
            foreach (stRedpacketSettleItem item in settleList)
            {
                var playerRedpacketDemining =
                    GrainHelp.GrainFactory.GetGrain<IPlayerRedpacketDeminingGrain>(item.roleId.ToString());
                // Each grabber's grain stores the packet, including its robRecordList filled
                // during settlement. These calls are not awaited.
                var savePreferenceTask = playerRedpacketDemining.AddPlayerRobRedpacketRecord(config.matchId,
                    currentItem);
            }

            return bankerValue;
        }

        #endregion


        #region 玩家行为

        //下发红包入规则
        private void CheckPacketRobState() //结算时进入校验
        {
            // Called at settlement so that any open shares are filled by robots. Passing true
            // stops HandlerRobRedpacket from starting a second settlement while this one is still
            // running.
            if (this.roundInfo.robRoleLst.Count < this.config.redpacketCount)
            {
                int needRob = this.config.redpacketCount - this.roundInfo.robRoleLst.Count;
                SetRobotRobPacket(needRob, true); //最后一次抢要阻塞直到抢完才算结束
            }
        }

        //设置机器人抢红包
        private void SetRobotRobPacket(int needRob, bool isLast)
        {
            //得到可供抢红包的机器人数量
            var listRobots = this.lstRobots.Where(item => !roundInfo.robRoleLst.Contains(item)).ToList();
            // The shortage is only logged. The loop below then fills as many shares as there are
            // free robots, and SettleOneRound's count check abandons the round if that is not
            // enough.
            if (listRobots.Count < needRob)
            {
                Log.LogSys.Warn($"机器人抢红包数量不足:,sendCount={listRobots.Count}");
            }

            // Rebuilds the same list of robots that are not yet grabbing, then shuffles it so the
            // robots that join are picked at random.
            listRobots = this.lstRobots.Where(item => !roundInfo.robRoleLst.Contains(item)).ToList();
            listRobots.Random();
            // Stops at needRob or when the free robots run out, whichever comes first.
            for (int i = 0; i < needRob && i < listRobots.Count; i++)
            {
                HandlerRobRedpacket(listRobots[i].roleid, isLast);
            }
        }

        //检查彩神降临
        private async Task CheckWealthGodComeIn(List<RedpacketDeminingRole> robRoleLst)
        {
            //不能为机器人
            var lstRobots = robRoleLst.Where(item => item.bRobot).ToList();
            // The roll happens only if at least one grabber is a robot. The winner is then drawn
            // from all grabbers, players included.
            if (lstRobots.Count > 0)
            {
                // The configured chance is scaled to a range of 10000. For example, 0.05 becomes
                // 500, so draws 1 to 500 hit.
                int percent = (int) (StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig.WealthGodComePercent *
                                     10000);

                //命中概率
                if (RandomHelp.RandomInt(1, 10000) <= percent)
                {
                    var ntf = new RedpacketDeminingCaiShenJiangLinNtf();
                    double jackPot = awardPoolValue *
                                     StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                         .JackpotAwardPercent;
                    // The jackpot share is taken from the pool before the winner is known, so the
                    // pool drops whichever role wins.
                    this.RemovePoolValue(jackPot);

                    // After shuffling, the first grabber wins.
                    robRoleLst.Random();
                    //机器人抢中最后积分
                    if (robRoleLst.First().bRobot)
                    {
                        // A robot winner's whole jackpot share goes to system water, and the room
                        // is notified with the gross amount.
                        var waterTask = this.SystemBackWater(jackPot);
                        ntf.awardRoleId = robRoleLst.First().roleid;
                    }
                    else //玩家抢中
                    {
                        double backWater = jackPot *
                                           StaticDataMgr.GetInstance().xmlData.redpacketDeminingConfig
                                               .BackWaterPercent;
                        // A player winner gets the share minus back water. The notification shows
                        // the net amount, and the back water is sent as a rebate event.
                        jackPot -= backWater;
                        //添加剩余积分
                        await PlayerGoldChange(robRoleLst.First().roleid, jackPot,
                            ETusdChangeType.redpacketDeminingItemCost);
                        ntf.awardRoleId = robRoleLst.First().roleid;
                        //添加返水记录
                        var gainTask = RecordPlayerGoldChange(robRoleLst.First().roleid, -backWater,
                            ETusdChangeType.redpacketDeminingCostBackWater);
                    }

                    ntf.awardValue = jackPot;
                    this.SendRoomMsg(ntf);
                }
            }
        }

        #endregion


        #region 游戏API

        #region 游戏功能函数

        //玩家金额变动
        private async Task PlayerGoldChange(ulong roleId, double changeScore, ETusdChangeType changeType)
        {
            // A zero change does nothing. Gains are added without a balance read, and losses are
            // capped to the current balance, so the debit never asks for more than the player
            // holds.
            if (changeScore == 0)
                return;

            var playerAttribute = GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(roleId.ToString());
            if (changeScore > 0)
            {
                // Not awaited. The caller continues before the credit is applied.
                var addTask = playerAttribute.AddTusd(changeScore, changeType);
            }
            else
            {
                //玩家金额不够
                double playerGold = await playerAttribute.GetTusd();
                // For example, a -8 change with a balance of 3 becomes -3, so CheckDelTusd is
                // asked for 3.
                if (playerGold < -changeScore)
                    changeScore = -playerGold;
                var delTask = playerAttribute.CheckDelTusd(-changeScore, changeType);
            }
        }

        /// <summary>
        /// Raises a rebate event only for the back water change type. Other types do nothing, and
        /// the returned task is completed at once even though the event send is not awaited.
        /// </summary>
        private Task RecordPlayerGoldChange(ulong roleId, double changeScore, ETusdChangeType changeType)
        {
            var playerAttribute =
                GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(roleId.ToString());
            if (changeType == ETusdChangeType.redpacketDeminingCostBackWater) //玩家返水增加红包三倍洗流量
            {
                EventRoleGoldThreeRebate evnet = new EventRoleGoldThreeRebate();
                evnet.roleid = roleId;
                // Callers pass the back water as a negative number, so negating it gives the
                // positive rebate amount.
                evnet.money = -changeScore;
                var sendTask = GrainHelp.GrainFactory.GetGrain<IEventSender>(0).SendEvent(evnet);
            }

            return Task.CompletedTask;
        }

        //水池返水
        private Task SystemBackWater(double gold)
        {
            // Reports a system water change for robot play. Positive amounts are robot gains, and
            // negative ones are robot stakes or losses. The send is not awaited.
            var eventSystemBackWaterGold = new EventSystemBackWaterGold();
            eventSystemBackWaterGold.gold = gold;
            eventSystemBackWaterGold.type = Protocols.gm.EBackWaterType.红包扫雷机器人;
            var sendTask = GrainHelp.GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventSystemBackWaterGold);
            return Task.CompletedTask;
        }

        //拆分红包
        private List<double> SplitRedpacket(ref double mineValue, ref double luckyValue)
        {
            // Splits the current packet into redpacketCount shares worked out in whole cents. It
            // reports the last mine share found through mineValue and the largest share through
            // luckyValue.
            stDeminingRedpacketItem currentItem = this.roundInfo.currentRobRedPacket;
            //标记雷
            int mineCode = currentItem.mineCode;
            //总个数
            int sendCount = config.redpacketCount;
            //计算权重
            List<int> probabilityList = new List<int>();
            //红包总额,因为权重要处理封法,所以将单位变为分
            int remainValue = (int) (currentItem.totalCurrency * 100);

            // Each draw is between 1 and half of what is left, so the shares tend to shrink. For
            // example, with 1000 cents and 3 shares, the first draw is up to 500, say 403, and the
            // next is up to 298, say 125.
            int surplusRed = remainValue;
            for (int i = 0; i < sendCount - 1; i++)
            {
                //最小0.01的红包,因为前面是乘以100,则最小结果为1
                int pro = RandomHelp.RandomInt(1, surplusRed / 2);
                surplusRed -= pro;
                probabilityList.Add(pro);
            }

            // The last share takes whatever is left, so the shares add up exactly to the total in
            // cents. In the example above that is 1000 - 528 = 472.
            int lastProbability = remainValue - probabilityList.Sum();
            probabilityList.Add(lastProbability);
            //转化单位
            List<double> normalLst = new List<double>();
            List<double> mineLst = new List<double>();
            //计算权重对应的红包值
            for (int i = 0; i < probabilityList.Count; i++)
            {
                // A share is a mine when its cent digit equals the mine code. In the example with
                // mine code 3, the 403 share (4.03) is the mine, and 4.72 is the lucky value.
                double packetValue = probabilityList[i] / 100.0;
                //雷
                if (probabilityList[i] % 10 == mineCode)
                {
                    mineValue = packetValue;
                    mineLst.Add(packetValue);
                }
                else
                    normalLst.Add(packetValue);

                //幸运红包
                if (luckyValue < packetValue)
                    luckyValue = packetValue;
            }

            // The non-mine shares come first and the mine shares last, each group shuffled, which
            // gives [1.25, 4.72] then [4.03] in the example. SettleOneRound shuffles the grabbers
            // so this order does not fix who hits a mine.
            normalLst.Random();
            mineLst.Random();
            normalLst.AddRange(mineLst);

            return normalLst;
        }

        #endregion

        #region 红包下发

        /// <summary>
        /// Counts grabs on the role, not mines hit. Roles that have left are ignored.
        /// </summary>
        private void AddPlayerRobCount(ulong roleId, int count)
        {
            RedpacketDeminingRole item = this.GetRole(roleId);
            if (item != null)
                item.playerRobCount += count;
        }

        //检查需要机器人下发的红包数目
        private async Task CheckRobotSendRedpacket()
        {
            // Keeps the queue stocked with robot packets. When fewer than minKeepSendCount robot
            // packets are waiting, random robots send batches until a freshly rolled target count
            // is reached.
            RedpacketDeminingAISendPacketSettingInfo redpacketDeminingSettingInfo =
                new RedpacketDeminingAISendPacketSettingInfo();
            List<stDeminingRedpacketItem> sendPacketList = this.waitRobRedpacketList
                .Where(item => item.isSystemPacket).ToList();

            //需要下发
            if (sendPacketList.Count < redpacketDeminingSettingInfo.minKeepSendCount)
            {
                // Copies the current robots as the pool of senders. A sender is drawn at random
                // for each batch, so one robot can send several batches.
                List<RedpacketDeminingRole> sendRobotList = new List<RedpacketDeminingRole>();
                sendRobotList.AddRange(this.lstRobots);
                //需要发送的机器人个数
                int leftNeedSend = redpacketDeminingSettingInfo.GetRandomKeepCount() - sendPacketList.Count;
                // The last batch can overshoot the target. For example, with a target of 5 and
                // batches of 3, six packets are added.
                while (leftNeedSend > 0)
                {
                    //当前这次发送个数
                    int sendCount = redpacketDeminingSettingInfo.GetRandomSendCount();
                    await this.HandlerSendRedpacket(sendRobotList.RandomOne().roleid,
                        redpacketDeminingSettingInfo.GetRandomSendValue(),
                        sendCount,
                        redpacketDeminingSettingInfo.GetRandomMineCode());
                    leftNeedSend -= sendCount;
                }
            }
        }

        //处理机器人抢红包
        public void HandlerRobRedpacket(ulong robRoleId, bool isLastAutoRob = false)
        {
            //当次轮空则不抢
            if (this.roundInfo.robRoleLst.Count == this.config.redpacketCount)
                return;

            // Ignores grabs once every share is taken, from unknown roles and from roles already
            // grabbing. The first accepted grab is announced to the whole room.
            RedpacketDeminingRole role = this.GetRole(robRoleId);
            if (role != null)
            {
                if (this.roundInfo.robRoleLst.Contains(role))
                    return;
                this.roundInfo.robRoleLst.Add(role);

                //发送抢红包通知
                RedpacketDeminingRobRedpacketNtf robRedpacketNtf =
                    new RedpacketDeminingRobRedpacketNtf();
                robRedpacketNtf.roomRoleInfo.weixinHeadImgUrl = role.weixinHeadImgUrl;
                robRedpacketNtf.roomRoleInfo.roleid = role.roleid;
                robRedpacketNtf.roomRoleInfo.nickName = role.nickName;
                robRedpacketNtf.roomRoleInfo.isBanker = role.roleid == roundInfo.currentRobRedPacket.senderPlayerId;
                    SendRoomMsg(robRedpacketNtf);

                //抢完红包即刻结算
                if (this.roundInfo.robRoleLst.Count == this.config.redpacketCount && !isLastAutoRob)
                {
                    // The grab that fills the last share settles at once without waiting for the
                    // countdown, unless it came from the fill-in at settlement itself.
                    Task t = this.SettleOneRound();
                }
            }
        }

        //机器人发送红包
        public async Task HandlerSendRedpacket(ulong playerId, double redpacketValue, int sendCount, int mineCode)
        {
            // Queues sendCount packets of redpacketValue each from one role in the room. Robots
            // pay through a water event, and players must have the whole amount or nothing is
            // queued.
            RedpacketDeminingRole sendRole = this.GetRole(playerId);
            if (sendRole == null)
                return;

            if (sendCount <= 0 || !(redpacketValue > 0))
                return;

            //发送红包消息通知
            List<stDeminingRedpacketItem> sendList = new List<stDeminingRedpacketItem>();
            // Each packet gets a new GUID as its id. That id is what RemoveRedpacketById and
            // cancellation match on.
            for (int i = 0; i < sendCount; i++)
            {
                stDeminingRedpacketItem redpacketItem = new stDeminingRedpacketItem();
                string packetId = Guid.NewGuid().ToString();
                redpacketItem.redpacketUuid = packetId;
                redpacketItem.senderPlayerId = playerId;
                redpacketItem.sendPlayerName = sendRole.nickName;
                redpacketItem.sendPlayerHead = sendRole.weixinHeadImgUrl;
                redpacketItem.totalCurrency = redpacketValue;
                // The share count comes from the room config, not from the caller, so every packet
                // in this room splits into the same number of shares.
                redpacketItem.totalCount = config.redpacketCount;
                redpacketItem.mineCode = mineCode;
                redpacketItem.scale = config.scale;
                redpacketItem.isSystemPacket = sendRole.bRobot;
                sendList.Add(redpacketItem);
            }

            // The total stake is checked and charged once for the whole batch. For example, 3
            // packets of 10 cost 30.
            double gold = redpacketValue * sendCount;
            //发送人金额校验
            if (sendRole.bRobot)
            {
                // A robot's stake is reported as negative water. The robot's playerCurrency is not
                // reduced.
                var waterTask = this.SystemBackWater(-gold);
            }
            else
            {
                var playerAttribute =
                    GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString());
                double playerCurrency = await playerAttribute.GetTusd();
                // An underfunded player sends nothing, and no packets are built into the queue.
                if (playerCurrency < gold)
                    return;

                //扣发送人积分
                var delTask = playerAttribute.CheckDelTusd(gold, ETusdChangeType.redpacketDeminingItemCost);
                // The cached playerCurrency in the room is lowered alongside the grain debit,
                // which is not awaited.
                sendRole.playerCurrency -= gold;
                //记录玩家卷入记录
                var playerRedpacketDemining =
                    GrainHelp.GrainFactory.GetGrain<IPlayerRedpacketDeminingGrain>(playerId.ToString());
                var removeBuff = playerRedpacketDemining.RecordPlayerOutPreference(this.config.matchId,
                    playerId, redpacketValue, sendCount, mineCode);
            }

            AddRobRedpacketLst(sendList);
            UpdateWaitRobRedpacketList();
        }

        //机器人或玩家取消发送红包
        public void HandlerCancelRedpacketSend(ulong playerId, List<string> cancelList)
        {
            // Only real players in the room can cancel. Robot packets are never withdrawn here.
            RedpacketDeminingRole sendRole = this.GetRole(playerId);
            if (sendRole == null)
                return;

            // Robot senders are rejected before any refund is worked out.
            if (sendRole.bRobot)
                return;

            //发送人退回积分
            var playerAttribute = GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString());
            double backCurrency = 0;
            List<string> removeList = new List<string>();
            // The packet currently being grabbed cannot be cancelled, because its uuid is excluded
            // below.
            string currentRobUuid = this.roundInfo.currentRobRedPacket?.redpacketUuid;
            List<stDeminingRedpacketItem> lstSend = this.GetPlayerSendRedpacketLst(playerId);
            foreach (var item in lstSend)
            {
                // Only the caller's own queued packets are considered, and each uuid is refunded
                // once even if it is listed twice in cancelList.
                if (cancelList.Contains(item.redpacketUuid) && item.redpacketUuid != currentRobUuid &&
                    !removeList.Contains(item.redpacketUuid))
                {
                    backCurrency += item.totalCurrency;
                    removeList.Add(item.redpacketUuid);
                }
            }

            // The refund is the sum of the cancelled packets' totals, and it is issued even when
            // nothing matched (an AddTusd of 0).
            var backTask = playerAttribute.AddTusd(backCurrency, ETusdChangeType.redpacketDeminingItemCost);

            RemoveRedpacketById(removeList);
            UpdateWaitRobRedpacketList();
        }

        //更新待抢红包列表
        private void UpdateWaitRobRedpacketList()
        {
            //发送红包列表
            var redpacketDeminingRedpacketUpdateNtf = new RedpacketDeminingRedpacketUpdateNtf();
            // Sends the whole queue, not a change list, so clients can replace their list
            // entirely.
            redpacketDeminingRedpacketUpdateNtf.redpacketList.AddRange(this.waitRobRedpacketList);
            SendRoomMsg(redpacketDeminingRedpacketUpdateNtf);
        }

        #endregion

        #region 用户踢出

        /// <summary>
        /// Runs after each settlement, checking the two robot groups on their own.
        /// </summary>
        public void CheckRobotLeave()
        {
            CheckNoSeatRobot1Leave();
            CheckNoSeatRobot2Leave();
        }

        private void CheckNoSeatRobot1Leave()
        {
            // The limit of 10 counts grabs from AddPlayerRobCount. With a 50% chance, every type 1
            // robot at that limit leaves. Otherwise, if more than 20 type 1 robots are present, 4
            // random ones leave.
            var noSeatRobotLst = this.lstRoles.Where(item => item.bRobot && item.robotType == 1).ToList();
            List<ulong> moreMineRobotRoleIds =
                noSeatRobotLst.Where(item => item.playerRobCount >= 10).Select(item => item.roleid).ToList();
            // The random roll is made first. So even when no robot is at the limit, the roll still
            // happens and the size-based removal only runs when it fails or the list is empty.
            if (RandomHelp.IsHit(50) && moreMineRobotRoleIds.Count > 0)
            {
                this.KickOutRobot(moreMineRobotRoleIds, 1);
            }
            else if (noSeatRobotLst.Count > 20)
            {
                // The count is over 20 in this branch, so taking the first 4 after the shuffle
                // removes 4 random robots.
                noSeatRobotLst.Random();
                List<ulong> removeRoleIds = new List<ulong>();
                if (noSeatRobotLst.Count > 3)
                    removeRoleIds = noSeatRobotLst.GetRange(0, 4).Select(item => item.roleid).ToList();
                else
                    removeRoleIds = noSeatRobotLst.Select(item => item.roleid).ToList();
                if (removeRoleIds.Count > 0)
                    this.KickOutRobot(removeRoleIds, 1);
            }
        }

        private void CheckNoSeatRobot2Leave()
        {
            // Uses the same rules as the type 1 check, applied to the robots that joined with
            // robotType 2.
            var noSeatRobotLst = this.lstRoles.Where(item => item.bRobot && item.robotType == 2).ToList();
            List<ulong> moreMineRobotRoleIds =
                noSeatRobotLst.Where(item => item.playerRobCount >= 10).Select(item => item.roleid).ToList();

            if (RandomHelp.IsHit(50) && moreMineRobotRoleIds.Count > 0)
            {
                this.KickOutRobot(moreMineRobotRoleIds, 2);
            }
            else if (noSeatRobotLst.Count > 20)
            {
                noSeatRobotLst.Random();
                List<ulong> removeRoleIds = new List<ulong>();
                if (noSeatRobotLst.Count > 4)
                    removeRoleIds = noSeatRobotLst.GetRange(0, 4).Select(item => item.roleid).ToList();
                else
                    removeRoleIds = noSeatRobotLst.Select(item => item.roleid).ToList();
                if (removeRoleIds.Count > 0)
                    this.KickOutRobot(removeRoleIds, 2);
            }
        }

        //通知服务器离开机器人
        public void KickOutRobot(List<ulong> lstRoleIds, int robotType)
        {
            // Each robot is removed through the normal leave path before the event is built. That
            // way currentCount reflects the robots of this type that remain.
            foreach (ulong roleId in lstRoleIds)
            {
                this.OnClientLeaveRoom(roleId);
            }

            //发送通知
            EventRedpacketDeminingRobotLeaveRoom robotLeaveEvent = new EventRedpacketDeminingRobotLeaveRoom();
            robotLeaveEvent.lstRoleIds.AddRange(lstRoleIds);
            robotLeaveEvent.roomUuid = this.roomUuid;
            robotLeaveEvent.robotType = robotType;
            // Reports how many robots of this type remain, so the center grain can decide how many
            // to send back.
            robotLeaveEvent.currentCount = this.lstRobots.Where(item => item.robotType == robotType).ToList().Count;
            robotLeaveEvent.roomMatchId = this.config.matchId;
            GrainHelp.GrainFactory.GetGrain<IRedpacketDeminingCenter>(0)
                .HandleEventRedpacketDeminingRobotLeaveRoom(robotLeaveEvent);
        }

        /// <summary>
        /// Removes the role. An unknown id does nothing.
        /// </summary>
        public void OnClientLeaveRoom(ulong playerId)
        {
            this.RemoveRole(playerId);
        }

        #endregion


        #region 获取队列

        public List<stDeminingRedpacketItem> GetPlayerSendRedpacketLst(ulong playerId)
        {
            // Returns the caller's packets still in the queue, which includes the one being
            // grabbed, passed through Copy.
            return this.waitRobRedpacketList.Where(item => item.senderPlayerId == playerId).ToList()
                .Copy();
        }

        //得到下一个抢的红包
        private stDeminingRedpacketItem GetNextRobRedpacket()
        {
            // Returns the head of the queue. When the queue is empty it returns a blank item, so
            // callers never get null.
            stDeminingRedpacketItem sendItem = new stDeminingRedpacketItem();
            if (this.waitRobRedpacketList.Count > 0)
                sendItem = this.waitRobRedpacketList.First();

            return sendItem;
        }

        /// <summary>
        /// No limits are enforced. The pool value is changed directly by the given amount.
        /// </summary>
        private void AddAwardPoolValue(double addValue)
        {
            this.awardPoolValue += addValue;
        }

        private void RemovePoolValue(double removeValue)
        {
            this.awardPoolValue -= removeValue;
        }

        //移除已抢红包
        public void RemoveRedpacketById(string packetId)
        {
            // Removes the packet only when exactly one queued packet has this uuid.
            var waitItem = this.waitRobRedpacketList.Where(item => item.redpacketUuid == packetId).ToList();
            if (waitItem.Count == 1)
                this.waitRobRedpacketList.Remove(waitItem.First());
        }

        //批量移除已抢红包
        public void RemoveRedpacketById(List<string> packetId)
        {
            // Removes every queued packet whose uuid is listed. Unknown uuids are ignored.
            var waitItem = this.waitRobRedpacketList.Where(item => packetId.Contains(item.redpacketUuid))
                .ToList();
            foreach (var item in waitItem)
            {
                if (this.waitRobRedpacketList.Contains(item))
                    this.waitRobRedpacketList.Remove(item);
            }
        }

        //添加抢红包队列
        private void AddRobRedpacketLst(List<stDeminingRedpacketItem> addList)
        {
            // New packets go to the back of the queue, so they are grabbed after everything
            // already waiting.
            this.waitRobRedpacketList.AddRange(addList);
        }

        #endregion

        #endregion

        #endregion
    }
}
