/*
 * Holds one seat's state in an online landlord card room, serialized with protobuf, and runs that
 * seat's timers. The room calls Init first, then OnTick on each cycle. A seat stuck loading is
 * marked loaded after 15 seconds, and a seat whose turn timer runs out gets cards picked by
 * LandlordOnlineAI and played through the room. Gold, messages and rank updates go one of three
 * ways: bRobot seats skip gold and messages go to the robot object, bInRobotHome seats also raise
 * back-water events, and all other seats use their player grains.
 */
using Orleans;
using Protocols;
using Protocols.LandlordOnline;
using Protocols.gm;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureGrainInterfaces;
using HelpAsset.Landlord;
using Landlord;
using StaticData;
using Event;
using ServerLib;
using Log;

namespace LandlordPk
{
    [ProtoContract]
    public class LandlordOnlineRole
    {
        public LandlordOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Must run before any member that reads m_room, because m_room has no ProtoMember and is
        /// not restored by deserialization.
        /// </summary>
        public void Init(LandlordOnlineRoom room)
        {
            m_room = room;
            robot.Init(room,this);
        }
        
        private IGrainFactory GrainFactory;
        [ProtoMember(1)]
        public ulong roleid { get; set; }
        
        public int robotRaceRank
        {
            get
            {
                // Capped at 30; for example, a raceTotalPosition of 45 yields 30, and a role
                // unknown to the room yields 0.
                var roleInfo = m_room.GetExRole(roleid);
                if (roleInfo != null)
                {
                    return roleInfo.raceTotalPosition > 30 ? 30 : roleInfo.raceTotalPosition;
                }
                return 0;
            }
        }
        public bool CheckLandlordPercent()
        {
            // True when the draw from RandomDouble(100) falls under 50, so the chance is set by
            // this constant.
            double percent = 50;
            if (Utility.RandomHelp.RandomDouble(100) < percent)
            {
                return true;
            }
            return false;
        }
        [ProtoMember(2)]
        public string nickName = "";
        [ProtoMember(3)]
        public ESeatPosition direction = ESeatPosition.Other; //方位，E Same,N Opposite
        [ProtoMember(4)]
        private ERoomRoleState _roleState = ERoomRoleState.Nothing;
        public ERoomRoleState roleState
        {
            get { return _roleState; }
            set
            {
                // Every assignment restarts the countdown that RemainSecond and
                // ManagedRemainSecond measure, even when the same state is set again.
                _roleState = value;
                stateStartTime = DateTime.Now;
                LogSys.Warn($"roleState={roleState},stateStartTime={stateStartTime}");
            }
        }
        /// <summary>
        /// 是否出牌阶段
        /// </summary>
        public bool IsHandOutCard
        {
            get
            {
                return roleState == ERoomRoleState.HandOutCard;
            }
        }
        public bool IsLoadState
        {
            get
            {
                if (roleState != ERoomRoleState.Loading) return false;
                return true;
            }
        }
        public bool IsOverloadState
        {
            get
            {
                if (roleState != ERoomRoleState.Overload) return false;
                return true;
            }
        }
        /// <summary>
        /// 是否是玩牌阶段
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                // Result counts as playing too, so this stays true after the cards are settled.
                return roleState == ERoomRoleState.HandOutCard || roleState == ERoomRoleState.Result;
            }
        }
        public void OnTick()
        {
            // Both checks run on every tick, and robot.Update runs whatever the state is.
            if (IsHandOutCard)
            {
                CheckTickHandOut();
            }
            if (IsLoadState)
            {
                CheckTickLoading();
            }
            robot.Update();
        }

        public LandlordOnlineRoom m_room;

        
        /// <summary>
        /// 发完牌就开始记录 state
        /// </summary>
        [ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();
        /// <summary>
        /// Stored as local DateTime.Now, and every countdown is measured from it.
        /// </summary>
        [ProtoMember(6)]
        public DateTime stateStartTime = DateTime.MinValue;
        [ProtoMember(7)]
        public bool bRobot = false;
        [ProtoMember(8)]
        public LandlordOnlineRobot robot = new LandlordOnlineRobot();
        [ProtoMember(9)]
        public int raceTotalPosition = 0;
        [ProtoMember(10)]
        public bool bManaged = false; // 托管
        [ProtoMember(11)]
        public bool bFirst = false; // 是不是作为庄家第一次出牌
        [ProtoMember(12)]
        public bool bInRobotHome = false; // 真人走机器人流程
        public double CalChangeScore()
        {
            // A winner id of 0 means the round is undecided, so nobody's score changes.
            if (m_room.roundInfo.winRoleId == 0) return 0;
            if (isWin)
            {
                // Example: totalScales 4 and bottomGold 100 give +400 to the winner and -400 to
                // each other seat.
                return totalScales * m_room.config.bottomGold;
            }
            else
            {
                return -totalScales * m_room.config.bottomGold;
            }
        }
        public bool isWin
        {
            get
            {
                if (roleid == m_room.roundInfo.winRoleId) return true;
                return false;
            }
        }
        public int RemainSecond
        {
            get
            {
                long second = 0;
                // During hand-out, a lead player's first play (bFirst) gets FirstRemainSecond and
                // later turns get RemainSecond, both from static config.
                if (IsHandOutCard)
                {
                    if (this.bFirst)
                    {
                        second = StaticDataMgr.GetInstance().xmlData.landlordConfig.FirstRemainSecond;
                    }
                    else
                    {
                        second = StaticDataMgr.GetInstance().xmlData.landlordConfig.RemainSecond;
                    }
                }
                if (IsLoadState)
                {
                    // Fixed 15 seconds for loading; in every other state the limit is 0, so the
                    // result is 0.
                    second = 15; 
                }
                var endTime = stateStartTime.AddSeconds(second);
                if (System.DateTime.Now < endTime)
                {
                    // The cast drops the fraction, so 7.9 seconds left reports 7.
                    return (int)(endTime - System.DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        public async Task<double> DelGold(double delGold)
        {
            // Robot seats never change gold and report 0 deducted.
            if (bRobot)
            {
                LogSys.Warn("[二人斗地主机器人][DelGold],镜像机器人错误");
                return 0;
            }

            if (bInRobotHome)
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                var gold = await playerAttribute.GetTusd();
                // The deduction is capped at the balance; for example, a balance of 30 and a
                // request of 50 deduct and return 30.
                if (gold < delGold)
                {
                    delGold = gold;
                }
                // A failed deduction returns 0, and in the robot-home branch it also skips the
                // back-water event.
                if (!await playerAttribute.CheckDelTusd(delGold, ETusdChangeType.en_Change_Gold_Landlord))
                {
                    return 0;
                }
                var ev = new EventSystemBackWaterGold();
                // The event carries the deducted amount as a negative value.
                ev.gold = -delGold;
                ev.type = EBackWaterType.Act_RobotHomeLose;
                var ret = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                return delGold;
            }
            else
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                var gold = await playerAttribute.GetTusd();
                if (gold < delGold)
                {
                    delGold = gold;
                }
                if (!await playerAttribute.CheckDelTusd(delGold, ETusdChangeType.en_Change_Gold_Landlord))
                {
                    return 0;
                }
            }
            return delGold;
        }

        public int ManagedRemainSecond
        {
            get
            {
                long second = 0;
                if (IsHandOutCard)
                {
                    // Only the hand-out state has a managed countdown; otherwise the result is
                    // always 0.
                    second = StaticDataMgr.GetInstance().xmlData.landlordConfig.ManagedRemainSecond;
                }
                DateTime endTime = stateStartTime.AddSeconds(second);
                if (System.DateTime.Now < endTime)
                {
                    return (int)(endTime - System.DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }
        bool IsCountDownFinish
        {
            get
            {
                // Managed seats run on the managed timer in place of the normal turn timer.
                if (bManaged)
                {
                    if (ManagedRemainSecond == 0) return true;
                }
                else
                {
                    if (RemainSecond == 0) return true;
                }
                return false;
            }
        }

        void CheckTickLoading()
        {
            // Runs only while the state is Loading; once the 15 seconds are up, the room is told
            // this role finished loading.
            if (RemainSecond != 0)
            {
                return;
            }
            LogSys.Warn($"[CheckTickLoading],stateStartTime={stateStartTime},DateTime.Now={DateTime.Now}");
            m_room.OnClientLoadFinish(roleid);
        }

        public void AddGold(double gold)
        {
            // Robots never gain gold; other seats get AddTusd without awaiting it.
            if (bRobot)
            {
                LogSys.Warn("[二人斗地主机器人][AddGold],镜像机器人错误");
                return;
            }
            if (bInRobotHome)
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                playerAttribute.AddTusd(gold, ETusdChangeType.en_Change_Gold_Landlord);
                var ev = new EventSystemBackWaterGold();
                // The robot-home event carries the positive amount won, the reverse of the sign
                // DelGold uses.
                ev.gold = gold;
                ev.type = EBackWaterType.Act_RobotHomeLose;
                var ret = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                return;
            }
            else
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                playerAttribute.AddTusd(gold, ETusdChangeType.en_Change_Gold_Landlord);
                // The match-win event is sent only for a real gain, never for zero or negative
                // amounts.
                if (gold > 0)
                {
                    var ev = new EventWinGoldMatchGame();
                    ev.playerId = roleid;
                    var ret = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                }
            }
        }

        void CheckTickHandOut()
        {
            // Does nothing until the seat's current timer, managed or normal, reaches zero.
            if (!IsCountDownFinish)
            {
                return;
            }
            List<uint> lstCards = new List<uint>();
            bool bHandOut = false;
            // With no last play recorded, or with this seat's own play as the last, the seat leads
            // and must play; otherwise it may follow or pass.
            if (m_room.roundInfo.lastOutCardItem.roleid == 0 || m_room.roundInfo.lastOutCardItem.roleid == roleid)
            {
                stHandCard handCards = new stHandCard();
                // The stHandCard analysis comes from the room's GetExRole record for this id, and
                // the AI also gets this seat's own roundInfo.handCards.
                handCards.SetHandCards(m_room.GetExRole(roleid).roundInfo.handCards);
                lstCards = LandlordOnlineAI.HandOutCardActive(roundInfo.handCards.ToList(), handCards);

                if (!LandlordHelp.CanOutTheCards(lstCards))
                {
                    lstCards.Clear();
                }
                // When the lead choice is invalid or empty but cards remain, the first card in
                // hand is played so the turn still moves, and the hand is logged.
                if (lstCards.Count() == 0 && roundInfo.handCards.Count() > 0)
                {
                    lstCards.Add(roundInfo.handCards[0]);
                    string cards = "";
                    foreach (var card in roundInfo.handCards)
                    {
                        cards = cards + card + ",";
                    }
                    LogSys.Warn("AI判断牌型出错，handCard=" + cards);
                }   
            }
            else
            {
                stHandCard handCards = new stHandCard();
                handCards.SetHandCards(m_room.GetExRole(roleid).roundInfo.handCards);
                // May return an empty list, which becomes a pass.
                lstCards = LandlordOnlineAI.HandOutCardPressCard(roundInfo.handCards.ToList(), m_room.roundInfo.lastOutCardItem.lstCards.ToList(), handCards);
            }
            if (lstCards.Count() != 0)
            {
                bHandOut = true;
            }
            // The room applies the play first, then this seat alone gets the timer notice with the
            // chosen cards and their form.
            m_room.OnClientHandOutCard(roleid, lstCards, bHandOut);
            var msg = new LandlordTimerHandOutCardNtf();
            msg.bHandOut = bHandOut;
            msg.cardForm = LandlordHelp.GetCardFormType(lstCards);
            msg.lstCards = lstCards;
            SendMsgToClient(msg);
        }
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                // A new snapshot built on each read, with remainSecond and totalScales worked out
                // at that moment.
                stRoomRoleInfo ret = new stRoomRoleInfo();
                ret.roleid = roleid;
                ret.direction = direction;
                ret.roleState = roleState;
                ret.remainSecond = RemainSecond;
                ret.handCards = roundInfo.handCards;
                ret.bManaged = bManaged;
                ret.scales = roundInfo.scales;
                ret.totalScales = totalScales;
                return ret;
            }
        }
        public void SendMsgToClient(ProtoBody proto)
        {
            // Robot and robot-home seats get messages through the robot object; real players get
            // them through their player grain, without awaiting.
            if(bRobot || bInRobotHome)
            {
                robot.SendMsgToRobot(proto);
                return;
            }
            var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            player.SendMsgToPlayer(proto);
        }

        public void HandleLeaveRoom()
        {
            // Robots have no player grain to reset, so they return at once.
            if (bRobot) return;
            var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            player.EnterPlayState();
            // Only in gold-match rooms is a robot-home player handed back to the robot-home grain.
            if (m_room.config.bGoldMatch && bInRobotHome)
                GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobot(roleid);
        }

        public bool IsLandlord
        {
            get
            {
                return m_room.roundInfo.lordRoleId == roleid;
            }
        }

        public bool IsFarmer
        {
            get
            {
                // When lordRoleId is still 0, every seat counts as a farmer.
                return !IsLandlord;
            }
        }

        /// <summary>
        /// 要用总的获取
        /// </summary>
        public int totalScales
        {
            get
            {
                // 总倍数
                int totalScales = m_room.roundInfo.publicScales.totalScales * m_room.roundInfo.robScore;
                // Base value is the public bomb and spring multiplier times robScore.
                if (m_room.roundInfo.lordRoleId == 0)
                {
                    // 没有抢地主的玩家有一倍
                    totalScales *= roundInfo.scales;
                }
                else
                {
                    // Once a lord exists, every seat takes lordScales. The lord also takes
                    // peasantScales and a farmer takes its own scales. Example: public 2, robScore
                    // 3, lordScales 2, peasantScales 2 give the lord 24, and a farmer with scales
                    // 1 gets 12.
                    totalScales *= m_room.lordScales;
                    if (IsLandlord)
                    {
                        totalScales *= m_room.peasantScales;
                    }
                    else
                    {
                        totalScales *= roundInfo.scales;
                    }
                }
                return totalScales;
            }
        }

        public void NotifyTotalScales()
        {
            var ntf = new LandlordTotalScalesChangeNtf();
            ntf.totalScales = totalScales;
            SendMsgToClient(ntf);
        }

        public async Task SendSettleNtf()
        {
            // Gold-match and race rooms and robot seats just forward the shared settle info. Only
            // other seats update rank and streak data.
            if(m_room.config.bGoldMatch)
            {
                var settleNtf = new LandlordRoundSettleNtf();
                settleNtf.settleInfo = m_room.roundInfo.settleInfo;
                SendMsgToClient(settleNtf);
                return;
            }
            if (m_room.config.bRace || bRobot)
            {
                var settleNtf = new LandlordRoundSettleNtf();
                settleNtf.settleInfo = m_room.roundInfo.settleInfo;
                SendMsgToClient(settleNtf);
            }
            else
            {
                var settleInfo = m_room.roundInfo.settleInfo;
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());
                bool bWin = settleInfo.winRoleId == roleid;
                // The rank position is read before CheckRankChange so the promotion flag and the
                // fallback position show where the player stood before this result.
                var oldRankPos = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(Protocols.EGameType.Landlord_Race, roleid);
                await playerRankRace.CheckRankChange(Protocols.EGameType.Landlord_Race, bWin, oldRankPos);
                if(bWin)
                {
                    var ret = playerRankRace.RecordWinCount(EGameType.Landlord_Race, true);
                }
                else
                {
                    var ret = playerRankRace.RecordWinCount(EGameType.Landlord_Race, false);
                }
                var settleNtf = new LandlordRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;
                settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();
                // A loss during a promotion series keeps the old position; in every other case the
                // rank grain is queried again after the update.
                var selfRankPos = oldRankPos.BUpRace() && !bWin ? oldRankPos : await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(Protocols.EGameType.Landlord_Race, roleid); 
                settleNtf.selfRankPos = selfRankPos;
                settleNtf.winCount = await playerRankRace.GetConsecutiveWinCount(EGameType.Landlord_Race);
                settleNtf.currentRaceSeason = await GrainFactory.GetGrain<IRank>(0).CurrentRaceSeason();
                var ret2 = player.SendMsgToPlayer(settleNtf);
            }
        }
        /// <summary>
        /// 记录玩
        /// </summary>
        public void RecordGameStart()
        {
            // Only non-robot seats are counted, each reported as a one-role Landlord_Race Match
            // play event.
            if (bRobot) return;
            var playRoles = new EventPlayGameRoles();
            playRoles.gameType = EGameType.Landlord_Race;
            playRoles.setTotalRoles.Add(roleid);
            playRoles.playeModle = EPlayeModle.Match;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(playRoles);
        }
        public async Task<stRoleItem> GetRoleInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            var roleInfo = await player.GetRoleInfo();
            if (bRobot)
            {
                // Robot seats are forced to show as online, whatever the player grain reports.
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }

        public void NotifyNeedHandOutCardToAll()
        {
            var ntf = new LandlordNeedHandOutCardNtf();
            // bMust is set only when this seat leads; in the follow case it keeps its default and
            // the seat may pass.
            if (m_room.roundInfo.lastOutCardItem.roleid == 0) //连续出牌
            {
                ntf.bMust = true;//必须打牌
            }
            else 
            {
                if (m_room.roundInfo.lastOutCardItem.roleid == roleid)
                {
                    ntf.bMust = true;//必须打牌
                }
            }
            ntf.roleid = roleid;
            ntf.remainSecond = RemainSecond;
            // Broadcast to the whole room so every client sees whose turn it is and how long is
            // left.
            m_room.SendRoomMsg(ntf);
        }

    }
}
