/*
 * Represents one seat in an MJXueLiu room: its protobuf-serialized round state, its per-state
 * countdowns, and the actions taken for it when a countdown runs out. The room calls Init once and
 * then OnTick repeatedly. OnTick advances the robot and, depending on roleState, auto-passes,
 * auto-discards, finishes loading, submits the exchange or picks the que suit once RemainSecond
 * (or ManagedRemainSecond when bManaged) reaches zero. Rule checks build a
 * stCheckRoomItem/stCheckRoleItem snapshot through GetCheckRoomRoleInfo and hand it to
 * MJXueLiuHelp. Messages leave through SendMsgToClient, and gold moves through AddGold/DelGold
 * against the player attribute grains.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;
using HelpAsset;
using HelpAsset.MJXueLiu;
using Orleans;
using ProtoBuf;
using Protocols;
using Protocols.gm;
using Protocols.Majiang;
using Protocols.MJXueLiu;
using StaticData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace MJXueLiu
{
    /// <summary>
    /// ProtoMember numbers 1 to 11 fix the serialized layout. GrainFactory, m_room and playerBuff
    /// carry no ProtoMember, so they come only from the constructor, Init and CalcPlayerBuffState.
    /// </summary>
    [ProtoContract]
    public class MJXueLiuRole
    {
        /// <summary>
        /// Used for the player, attribute, event, robot-home and global grains. IPlayerXueLiuGrain
        /// is instead reached through GrainHelp.GrainFactory.
        /// </summary>
        private IGrainFactory GrainFactory;
        [ProtoMember(1)]
        public ulong roleid { set; get; }
        [ProtoMember(2)]
        public string nickName = "";
        [ProtoMember(3)]
        public EMajongDirection direction = EMajongDirection.EMJDIR_NONE;
        /// <summary>
        /// Assigned by Init. Almost every member dereferences it, including robotRaceRank,
        /// nextRole, the timers and every rule check, so Init must run before any of them.
        /// </summary>
        public MJXueLiuRoom m_room = null;
        [ProtoMember(4)]
        private ERoomRoleState _roleState = ERoomRoleState.Invalid;
        [ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();
        /// <summary>
        /// Base time for every countdown. While it is still MinValue, adding the wait still lands
        /// far in the past, so RemainSecond returns 0.
        /// </summary>
        [ProtoMember(6)]
        public DateTime stateStartTime = DateTime.MinValue;
        /// <summary>
        /// Robot seats get their messages through robot. They are skipped by HandleLeaveRoom and
        /// RecordGameStart, refused by AddGold and DelGold, and reported online by GetRoleInfo.
        /// </summary>
        [ProtoMember(7)]
        public bool bRobot = false;
        [ProtoMember(8)]
        public MJXueLiuRobot robot = new MJXueLiuRobot();
        /// <summary>
        /// Read through robotRaceRank, which caps it at 30.
        /// </summary>
        [ProtoMember(9)]
        public int raceTotalPosition = 0;
        /// <summary>
        /// When set, the peng/gang/hu, discard and loading timers use ManagedRemainSecond instead
        /// of RemainSecond. The exchange and que timers do not.
        /// </summary>
        [ProtoMember(10)]
        public bool bManaged = false;
        /// <summary>
        /// A seat in the robot home gets its messages through robot. Its gold changes also feed the
        /// backwater event and the global XueLiu gold instead of the accumulated value. In gold
        /// matches it is handed back to IRobotHomeGrain on leave.
        /// </summary>
        [ProtoMember(11)]
        public bool bInRobotHome = false;
        /// <summary>
        /// Set only by CalcPlayerBuffState.
        /// </summary>
        public EPlayerGameBuff playerBuff = EPlayerGameBuff.None;
        public MJXueLiuRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }
        /// <summary>
        /// CalcPlayerBuffState is started without being awaited. playerBuff can therefore still be
        /// None when Init returns, and it changes once the grain calls complete.
        /// </summary>
        public void Init(MJXueLiuRoom room)
        {
            m_room = room;
            robot.Init(room, this);
            CalcPlayerBuffState();
        }
        /// <summary>
        /// Looks the seat up through m_room.GetExRole rather than using this instance. The result
        /// is capped at 30: for example, 42 gives 30. It is 0 when no such role exists.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                MJXueLiuRole role = m_room.GetExRole(roleid);
                if (role != null)
                {
                    return role.raceTotalPosition > 30 ? 30 : role.raceTotalPosition;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Runs only for gold matches. It reads the match thresholds and this player's stored buff,
        /// moves the buff between None, WinBuff and LoseBuff, writes the new state back, and writes
        /// 0 to the accumulated value on every transition. AddGold adds system gold to that value
        /// and DelGold subtracts it, so a player who keeps losing to the system drifts negative.
        /// </summary>
        public async Task CalcPlayerBuffState()
        {
            if (!m_room.config.bGoldMatch)
            {
                return;
            }
            uint matchId = m_room.config.matchid;
            stXueLiuPlayerBuffOperantInfo buffOperantInfo = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetXueLiuPlayerBuffOperantInfo(matchId);
            IPlayerXueLiuGrain xueliuGrain = GrainHelp.GrainFactory.GetGrain<IPlayerXueLiuGrain>(roleid.ToString());
            PlayerGameBuffInfo playerBuffInfo = await xueliuGrain.GetPlayerXueLiuBuffInfo(matchId);
            // From None: with winBuffLine 100, an accumulated value of -120 satisfies -120 <= -100
            // and gives WinBuff. A value at or above loseBuffLine gives LoseBuff instead. Anything
            // in between stays None.
            if (playerBuffInfo.playerBuff == EPlayerGameBuff.None)
            {
                if (playerBuffInfo.accumulatedVale <= -buffOperantInfo.winBuffLine)
                {
                    await xueliuGrain.UpdatePlayerXueLiuBuffState(matchId, EPlayerGameBuff.WinBuff);
                    await xueliuGrain.UpdatePlayerXueLiuAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.WinBuff;
                }
                else if (playerBuffInfo.accumulatedVale >= buffOperantInfo.loseBuffLine)
                {
                    await xueliuGrain.UpdatePlayerXueLiuBuffState(matchId, EPlayerGameBuff.LoseBuff);
                    await xueliuGrain.UpdatePlayerXueLiuAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.LoseBuff;
                }
            }
            else if (playerBuffInfo.playerBuff == EPlayerGameBuff.WinBuff)
            {
                playerBuff = EPlayerGameBuff.WinBuff;
                if (playerBuffInfo.accumulatedVale > buffOperantInfo.disabledWinBuffLine)
                {
                    await xueliuGrain.UpdatePlayerXueLiuBuffState(matchId, EPlayerGameBuff.None);
                    await xueliuGrain.UpdatePlayerXueLiuAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.None;

                }
            }
            else if (playerBuffInfo.playerBuff == EPlayerGameBuff.LoseBuff)
            {
                playerBuff = EPlayerGameBuff.LoseBuff;
                if (playerBuffInfo.accumulatedVale < -buffOperantInfo.disabledLoseBuffLine)
                {
                    await xueliuGrain.UpdatePlayerXueLiuBuffState(matchId, EPlayerGameBuff.None);
                    await xueliuGrain.UpdatePlayerXueLiuAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.None;
                }
            }
        }
        /// <summary>
        /// The setter restamps stateStartTime even when the same state is assigned again, which
        /// restarts that state's countdown.
        /// </summary>
        public ERoomRoleState roleState
        {
            set
            {
                _roleState = value;
                stateStartTime = DateTime.Now;
            }
            get
            {

                return _roleState;
            }
        }
        public bool IsLoadState
        {
            get { return roleState == ERoomRoleState.Loading; }
        }
        public bool IsOverloadState
        {
            get { return roleState == ERoomRoleState.LoadOver; }
        }

        public bool IsPengGangHuReadyState
        {
            get { return roleState == ERoomRoleState.PengGangHuReady; }
        }
        public bool IsHandingOutState
        {
            get { return roleState == ERoomRoleState.NeedHandOutCard; }
        }
        public bool IsNeedExchangeCardState
        {
            get { return roleState == ERoomRoleState.NeedSelectCard; }
        }
        public bool IsNeedDingQueState
        {
            get { return roleState == ERoomRoleState.NeedSelectQue; }
        }
        /// <summary>
        /// Picks the wait for the current state from mjXueLiuConfig, or 20 for loading, or 0 for
        /// states without a timer. It then returns the whole seconds left until stateStartTime plus
        /// that wait. Example: with OutCardWaitTime 15 and 9.4 s elapsed, 5.6 s remain and 5 is
        /// returned. The cast truncates, so less than one second left already reads as 0 and
        /// triggers the timeout.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long gamewaitSecond = 0;
                if (IsPengGangHuReadyState)
                {
                    // A seat that has already hu'd and is offered hu again waits only 1 s. With
                    // truncation, this reads 0 on the first tick after any time has passed.
                    if (roundInfo.bHasHu && roundInfo.readyItem.readyInfo.bHuPai)
                        gamewaitSecond = 1;//自由动作超时自动pass

                    else
                        gamewaitSecond = StaticDataMgr.GetInstance().xmlData.mjXueLiuConfig.PengGangEatWaitTime;
                }
                else if (IsHandingOutState)
                {
                    // After this seat has hu'd, discards use TingWaitTime instead of
                    // OutCardWaitTime.
                    if (roundInfo.bHasHu)
                    {
                        gamewaitSecond = StaticDataMgr.GetInstance().xmlData.mjXueLiuConfig.TingWaitTime;
                    }
                    else
                    {
                        gamewaitSecond = StaticDataMgr.GetInstance().xmlData.mjXueLiuConfig.OutCardWaitTime;
                    }
                }
                else if (IsLoadState)
                {
                    gamewaitSecond = 20;
                }
                else if (IsNeedExchangeCardState)
                {
                    gamewaitSecond = StaticDataMgr.GetInstance().xmlData.mjXueLiuConfig.ExchangeCardTime;

                }
                else if (IsNeedDingQueState)
                {
                    gamewaitSecond = StaticDataMgr.GetInstance().xmlData.mjXueLiuConfig.DingQueTime;
                }
                // States not matched above leave the wait at 0, so they read 0 immediately.
                DateTime handoutdeadtime = stateStartTime.AddSeconds(gamewaitSecond);
                if (DateTime.Now < handoutdeadtime)
                {
                    return (int)(handoutdeadtime - DateTime.Now).TotalSeconds;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Managed seats wait 1 s for peng/gang/hu and for discards, and 0 for everything else.
        /// Because the cast truncates, 1 - elapsed drops below 1 as soon as any time passes, so a
        /// managed seat in effect acts on the next tick after entering the state.
        /// </summary>
        public int ManagedRemainSecond
        {
            get
            {
                long gamewaitSecond = 0;
                if (IsPengGangHuReadyState)
                {
                    if (roundInfo.bHasHu && roundInfo.readyItem.readyInfo.bHuPai)
                        gamewaitSecond = 1;
                    else
                        gamewaitSecond = 1;
                }
                else if (IsHandingOutState)
                {
                    gamewaitSecond = 1;
                }
                DateTime handoutdeadtime = stateStartTime.AddSeconds(gamewaitSecond);
                if (DateTime.Now < handoutdeadtime)
                {
                    return (int)(handoutdeadtime - DateTime.Now).TotalSeconds;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// robot.Update runs on every tick regardless of state. Then at most one timeout handler
        /// runs. States without a handler, such as Playing or LoadOver, do nothing here.
        /// </summary>
        public void OnTick()
        {
            robot.Update();
            if (IsPengGangHuReadyState)
            {
                CheckPengGangHu();
            }
            else if (IsHandingOutState)
            {
                CheckTickShowCard();
            }
            else if (IsLoadState)
            {
                CheckTickLoading();
            }
            else if (IsNeedExchangeCardState)
            {
                CheckTickExchangeCard();
            }
            else if (IsNeedDingQueState)
            {
                CheckTickDingQue();
            }


        }
        /// <summary>
        /// On timeout the state is moved to Playing first, so later ticks do not act again. This
        /// seat is then told the timer fired. If hu was offered, it is taken automatically through
        /// the room; otherwise the offer is passed.
        /// </summary>
        private void CheckPengGangHu()
        {
            if (bManaged)
            {
                if (ManagedRemainSecond != 0)
                {
                    return;
                }
            }
            else
            {
                if (RemainSecond != 0)
                {
                    return;
                }
            }
            roleState = ERoomRoleState.Playing;
            MJXueLiuTimerPengGangHuNtf ntf = new MJXueLiuTimerPengGangHuNtf();
            SendMsgToClient(ntf);
            if (roundInfo.readyItem.readyInfo.bHuPai)
                m_room.OnClientHuCard(roleid);
            else
                OnPassWay();

        }
        /// <summary>
        /// On timeout the seat discards automatically through TimerOutCard.
        /// </summary>
        private void CheckTickShowCard()
        {
            if (bManaged)
            {
                if (ManagedRemainSecond != 0)
                {
                    return;
                }
            }
            else
            {
                if (RemainSecond != 0)
                {
                    return;
                }
            }
            TimerOutCard();
        }
        /// <summary>
        /// Does not change roleState itself. Unless OnClientLoadFinish moves the seat out of
        /// Loading, the call repeats on every later tick.
        /// </summary>
        private void CheckTickLoading()
        {
            if (bManaged)
            {
                if (ManagedRemainSecond != 0)
                {
                    return;
                }
            }
            else
            {
                if (RemainSecond != 0)
                {
                    return;
                }
            }
            m_room.OnClientLoadFinish(roleid);
        }
        /// <summary>
        /// Discards the last drawn card if it is still in hand, otherwise the highest card id. Max
        /// needs a non-empty hand and throws InvalidOperationException on an empty one.
        /// </summary>
        private void TimerOutCard()
        {
            uint cardid = roundInfo.lastNewCardId;
            if (!roundInfo.handCards.Contains(cardid))
            {
                cardid = roundInfo.handCards.Max();
            }
            MJXueLiuTimerOutCardNtf response = new MJXueLiuTimerOutCardNtf();
            response.cardid = cardid;
            SendMsgToClient(response);
            m_room.HandleHandOutCard(this, cardid, false);

        }
        /// <summary>
        /// Uses RemainSecond even for managed seats. On timeout it submits the list that
        /// NotifyNeedExchangeCard stored.
        /// </summary>
        private void CheckTickExchangeCard()
        {
            if (RemainSecond != 0)
            {
                return;
            }

            m_room.OnClientExchangeCard(roleid, roundInfo.recommendOutExchangeCardList);
        }
        /// <summary>
        /// On timeout it submits the suit that NotifyNeedDingQue stored as recommended.
        /// </summary>
        private void CheckTickDingQue()
        {
            if (RemainSecond != 0)
            {
                return;
            }

            m_room.OnClientDingQue(roleid, roundInfo.recommendQueCardType);
        }
        /// <summary>
        /// Builds a new snapshot on each read. Hand, pool and shown cards are copied, with melds
        /// deep-copied by GetShowCards. huCardList and the ready info are assigned by reference,
        /// and remainSecond reflects the moment of the read.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo info = new stRoomRoleInfo();
                info.roleid = roleid;
                info.direction = direction;
                info.handCards.AddRange(roundInfo.handCards);
                info.showCards.AddRange(GetShowCards());
                info.poolCards.AddRange(roundInfo.poolCards);
                info.roleState = roleState;
                info.remainSecond = RemainSecond;
                info.lastNewCardId = roundInfo.lastNewCardId;
                info.pengGangHuReadyInfo = roundInfo.readyItem.readyInfo;
                info.bBaoTing = roundInfo.bHasHu;
                info.bRobot = bRobot;
                info.bShowBotton = roundInfo.bShowButton;
                info.queCardType = roundInfo.queCardType;
                info.isGameOver = roundInfo.isGameOver;
                info.huCardList = roundInfo.huCardList;
                info.recommendExchangeCardList.AddRange(roundInfo.recommendOutExchangeCardList);
                info.recommendQueType = roundInfo.recommendQueCardType;
                info.isCollocation = this.bManaged;
                return info;
            }

        }
        /// <summary>
        /// Copies each meld and its card list, so changes made to the result do not reach
        /// roundInfo.showCards.
        /// </summary>
        public List<MingCardItem> GetShowCards()
        {
            List<MingCardItem> newItems = new List<MingCardItem>();
            foreach (MingCardItem item in roundInfo.showCards)
            {
                MingCardItem temItem = new MingCardItem();
                temItem.cardType = item.cardType;
                temItem.mingType = item.mingType;
                temItem.roleId = item.roleId;
                temItem.showCards.AddRange(item.showCards);
                newItems.Add(temItem);
            }
            return newItems;
        }
        /// <summary>
        /// Robot seats and robot-home seats both go to robot.SendMsgToRobot. Everyone else goes to
        /// the player grain without awaiting it. The proto must be a GameLib.ProtoMsg, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot == true)
            {
                robot.SendMsgToRobot((GameLib.ProtoMsg)proto);
                return;
            }


            if (bInRobotHome == true)
            {
                robot.SendMsgToRobot((GameLib.ProtoMsg)proto);
                return;
            }

            IPlayerGrain grain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            grain.SendMsgToPlayer((GameLib.ProtoMsg)proto);
        }

        /// <summary>
        /// Robots return at once. Other seats are put back into play state, and in gold matches a
        /// robot-home seat is returned to the robot home. Any exception is logged as a warning and
        /// not rethrown. Callers cannot await this method.
        /// </summary>
        public async void HandleLeaveRoom()
        {
            if (bRobot == true)
            {
                return;
            }

            try
            {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            await player.EnterPlayState();
            if (m_room.config.bGoldMatch)
            {
                if (bInRobotHome == true)
                {
                    await GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobot(roleid);
                }
            }
            }
            catch (Exception ex)
            {
                Log.LogSys.Warn("[血流][HandleLeaveRoom] " + ex.ToString());
            }
        }
        /// <summary>
        /// Robots are skipped. Each call sends one event carrying only this roleid, and it is not
        /// awaited.
        /// </summary>
        public void RecordGameStart()
        {
            if (bRobot == true)
            {
                return;
            }
            EventPlayGameRoles xueLiuOverEvent = new EventPlayGameRoles();
            xueLiuOverEvent.gameType = EGameType.XueLiu;
            xueLiuOverEvent.playeModle = EPlayeModle.National;
            xueLiuOverEvent.setTotalRoles.Add(roleid);
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(xueLiuOverEvent);

        }
        /// <summary>
        /// Robots always report as online, whatever the player grain says.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            stRoleItem roleInfo = await player.GetRoleInfo();
            if (bRobot == true)
            {
                roleInfo.isOnline = true;

            }
            return roleInfo;
        }
        /// <summary>
        /// May be null when the room has no seat for the next direction; OnPassWay checks for this.
        /// </summary>
        public MJXueLiuRole nextRole
        {
            get
            {
                return m_room.NextDirectionRole(direction);
            }
        }
        /// <summary>
        /// Fills a rule-check snapshot. The room part comes from m_room. Hand cards and melds are
        /// appended into the role's lists, while ready types and otherHandCards are shared by
        /// reference. bGangLaterTouchCard holds only for a self-draw by the seat that made the last
        /// gang.
        /// </summary>
        public void GetCheckRoomRoleInfo(stCheckRoomItem room, stCheckRoleItem role, bool bSelfTouch)
        {
            m_room.GetCheckRoomInfo(room);
            role.handCards.AddRange(roundInfo.handCards);
            role.showCards.AddRange(roundInfo.showCards);
            role.bHasHu = roundInfo.bHasHu;
            role.lstReadyTypes = roundInfo.lstReadyInfo;
            role.bBanker = IsBanker();
            role.touchCardCount = roundInfo.touchCardCount;
            role.outCardCount = roundInfo.outCardCount;
            role.direction = direction;
            role.bSelfTouch = bSelfTouch;
            role.bRobGangHu = IsRobGangHu();
            role.bGangLaterTouchCard = (bSelfTouch && m_room.roundInfo.lastGangRoleId == roleid);
            role.bTianReady = roundInfo.bTianReady;
            role.bGangShangPao = roundInfo.bGangUpPao;
            role.bHaiDiLao = roundInfo.bSeaBedTakeMoon;
            role.queCardType = roundInfo.queCardType;
            // otherHandCards takes the hand of the first other seat in lstRoles order only.
            foreach (MJXueLiuRole item in m_room.lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }

                role.otherHandCards = item.roundInfo.handCards;
                break;
            }
            // On a self-draw the hu card is the card just drawn; otherwise it is the card last
            // discarded in the room.
            if (role.bSelfTouch)
                role.huCardid = roundInfo.lastNewCardId;
            else
                role.huCardid = m_room.roundInfo.lastHandCardInfo.cardid;

        }
        /// <summary>
        /// True only when this seat answers another seat's card and hu is offered; then the stored
        /// rob-gang flag decides.
        /// </summary>
        public bool IsRobGangHu()
        {
            if (roundInfo.readyItem.bSelfTouch || !roundInfo.readyItem.readyInfo.bHuPai)
            {
                return false;
            }
            return roundInfo.bRobGangHu;
        }
        public bool IsBanker()
        {
            return roleid == m_room.roundInfo.bankerRoleId;
        }
        /// <summary>
        /// A card in this seat's que suit can never be pung'd. Otherwise the snapshot is built as
        /// not self-drawn and checked by the helper.
        /// </summary>
        public bool CanPeng(EMJCardType cardType)
        {
            if(MJCardHelp.GetEMahjongCard(cardType) == roundInfo.queCardType)
            {
                return false;
            }
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);
            return MJXueLiuHelp.CanPeng(role, cardType);
        }
        /// <summary>
        /// Same que-suit rejection as CanPeng, then the open-gang rule check.
        /// </summary>
        public bool CanMingGang(EMJCardType cardType)
        {
            if (MJCardHelp.GetEMahjongCard(cardType) == roundInfo.queCardType)
            {
                return false;
            }
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);
            return MJXueLiuHelp.CanMingGang(role, cardType);
        }
        /// <summary>
        /// Converts the card id to its type, rejects the que suit, then asks the helper whether
        /// that type completes a hu.
        /// </summary>
        public bool CanHuOther(uint cardid)
        {
            EMJCardType cardType = MJCardHelp.GetMJType(cardid);
            if (MJCardHelp.GetEMahjongCard(cardType) == roundInfo.queCardType)
            {
                return false;
            }
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);
            return MJXueLiuHelp.CanHuThisCard(role, cardType);
        }
        /// <summary>
        /// Unlike the other Can methods, this one applies no que-suit check before the helper.
        /// </summary>
        public bool CanEat(EMJCardType cardType)
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);
            return MJXueLiuHelp.CanEat(role, cardType);
        }
        /// <summary>
        /// Setting the state first restarts the countdown that remainSecond reports. The offer is
        /// broadcast to the whole room. readyItem is stored last, and CheckPengGangHu and OnPassWay
        /// read it afterwards.
        /// </summary>
        public void NotifyPengGangHuReady(stRoleOperationItem readyItem)
        {
            roleState = ERoomRoleState.PengGangHuReady;
            MJXueLiuPengHuCardNtf ntf = new MJXueLiuPengHuCardNtf();
            ntf.readyInfo = readyItem.readyInfo;
            ntf.roleId = roleid;
            ntf.remainSecond = RemainSecond;
            m_room.SendRoomMsg(ntf);
            roundInfo.readyItem = readyItem;
        }
        /// <summary>
        /// Card id 0 is treated as no card and ignored. Otherwise the card joins the hand, becomes
        /// lastNewCardId, increments touchCardCount and is announced to the room.
        /// </summary>
        public void DrawOneCard(uint newcard)
        {
            if (newcard == 0)
            {
                return;
            }
            roundInfo.AddHandCard(newcard);
            roundInfo.lastNewCardId = newcard;
            roundInfo.touchCardCount++;
            MJXueLiuGetNewCardNtf ntf = new MJXueLiuGetNewCardNtf();
            ntf.cardRoleId = roleid;
            ntf.cardid = newcard;
            m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Builds the self-draw offer for this seat. Fields set on readyInfo are read back through
        /// readyItem.readyInfo, so both must be the same object. bPengEat suppresses the hu check
        /// and forces a discard even when a gang is possible.
        /// </summary>
        public void CheckSelfGangHuReady(bool bPengEat = false)
        {
            stRoleOperationItem readyItem = new stRoleOperationItem();
            readyItem.roleid = roleid;
            readyItem.bSelfTouch = true;
            stPengGangHuReadyInfo readyInfo = readyItem.readyInfo;
            readyInfo.cardRoleId = roleid;
            readyInfo.cardid = roundInfo.lastNewCardId;
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, true);
            // Ready cards are computed against the cards this seat has not seen and are also
            // copied into the stored readyItem. An empty list clears bReadyCard.
            if(MJXueLiuHelp.HasReadyKou(role))
            {
                readyInfo.bReadyCard = true;
                readyInfo.lstReadyCards = MJXueLiuHelp.GetReadyInfos(role, room, m_room.GetRoleNotSeeCardids(roleid));
                readyInfo.lstNotSeeCardids = m_room.GetRoleNotSeeCardids(roleid);
                roundInfo.readyItem.readyInfo.lstReadyCards = readyInfo.lstReadyCards;
                if(readyInfo.lstReadyCards.Count == 0)
                {
                    readyInfo.bReadyCard = false;//只有三门手上剩余一张牌时出现
                }
            }
            if (!bPengEat)
            {
                if (MJXueLiuHelp.CanHuCard(role))
                {
                    readyInfo.bHuPai = true;
                }
            }
            // Concealed gangs in the que suit are dropped. bGang is set only if a candidate
            // remains.
            if ( MJXueLiuHelp.CanAnGang(role))
            {
                HashSet<EMJCardType> gangTypes = MJXueLiuHelp.GetCanAnGangTypes(role);
                foreach(EMJCardType cardType in gangTypes)
                {
                    if(MJCardHelp.GetEMahjongCard(cardType) == roundInfo.queCardType)
                    {
                        continue;
                    }
                    GangCardItem item = new GangCardItem();
                    item.gangType = EGangCardType.AnGang;
                    item.cardType = cardType;
                    readyInfo.setGangCards.Add(item);
                }
                if (readyInfo.setGangCards.Count > 0)
                    readyInfo.bGang = true;
            }
            // Added gangs get the same que-suit filter. Their candidates go into the same set as
            // concealed gangs.
            if ( MJXueLiuHelp.CanBuGang(role))
            {
                HashSet<EMJCardType> gangTypes = MJXueLiuHelp.GetBuGangTypes(role);
                foreach (EMJCardType cardType in gangTypes)
                {
                    if (MJCardHelp.GetEMahjongCard(cardType) == roundInfo.queCardType)
                    {
                        continue;
                    }
                    GangCardItem item = new GangCardItem();
                    item.gangType = EGangCardType.BuGang;
                    item.cardType = cardType;
                    readyInfo.setGangCards.Add(item);
                }
                if (readyInfo.setGangCards.Count > 0)
                    readyInfo.bGang = true;
            }

            // A gang or hu option makes the seat wait for a choice. Otherwise it is sent straight
            // to discarding with the ready cards, which are empty when there is no ting.
            if (IsPengGangHuReady(readyItem) && !bPengEat)//能过的话，就等待玩家操作
            {
                NotifyPengGangHuReady(readyItem);
            }
            else//不能过的话，就自动推送给对应玩家
            {
                NotifyNeedHandOutCard(readyInfo.lstReadyCards);
            }
        }
        /// <summary>
        /// Only hu or gang makes an offer worth waiting on; a ready-card hint alone does not.
        /// </summary>
        public bool IsPengGangHuReady(stRoleOperationItem readyItem)
        {
            if (readyItem.readyInfo.bHuPai || readyItem.readyInfo.bGang)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The state is set first, so playRemainSecond reflects the discard or ting wait. The
        /// notice is broadcast to the whole room.
        /// </summary>
        public void NotifyNeedHandOutCard(List<ReadyInfo> readyInfoList)
        {
            roleState = ERoomRoleState.NeedHandOutCard;
            MJXueLiuNeedHandCardNtf ntf = new MJXueLiuNeedHandCardNtf();
            ntf.cardRoleId = roleid;
            ntf.playRemainSecond = RemainSecond;
            ntf.lstReadyInfo.AddRange(readyInfoList);
            m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Continues play after this seat passes or times out. When a hu was passed while the room
        /// has several hu, only huRoleCount grows and play does not move on. A self-draw pass
        /// returns the seat to discarding. A pass on another seat's discard first hands any
        /// remaining merged offer to its seat, and otherwise lets the next seat draw.
        /// </summary>
        public void OnPassWay()
        {
            roleState = ERoomRoleState.Playing;
            if (roundInfo.readyItem.readyInfo.bHuPai)
            {
                if (m_room.IsMulitHu())
                {
                    m_room.roundInfo.huRoleCount++;//一炮多响不在继续下家
                    return;
                }
            }
            if (roundInfo.readyItem.bSelfTouch)
            {
                NotifyNeedHandOutCard(roundInfo.readyItem.readyInfo.lstReadyCards);
            }
            else//否则继续摸牌
            {
                // Past this point the pass concerned another seat's discard, whose owner is
                // lastHandCardInfo.roleid.
                roundInfo.bGangUpPao = false;
                if ( m_room.roundInfo.lastHandCardInfo.HasReadyItem())
                {
                    stRoleOperationItem item = m_room.roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                    if(item == null)
                    {
                        return;
                    }
                    MJXueLiuRole role = m_room.GetRole(item.roleid);
                    if (role == null)
                    {
                        return;
                    }
                    role.NotifyPengGangHuReady(item);
                }
                else
                {
                    MJXueLiuRole role = m_room.GetRole(m_room.roundInfo.lastHandCardInfo.roleid);
                    if (role == null)
                    {
                        return;
                    }
                    // If this seat's rob-gang chance is passed and nobody else claims it, the
                    // discarder's added gang is settled and that seat draws its replacement card.
                    // The flag is cleared first so this happens once.
                    if(roundInfo.bRobGangHu)//如果是抢杠胡， 没有其他玩家杠，那么记录相应的杠
                    {
                        roundInfo.bRobGangHu = false;
                        m_room.roundInfo.RecordGangSettleItem(EGangCardType.BuGang, role.roleid, 0, m_room.roundInfo.lastHandCardInfo.cardid);
                        m_room.DrawNewCard(role.roleid);
                    }
                    else
                    { 
                        // Ordinary case: the seat after the discarder draws.
                        MJXueLiuRole nextRole = role.nextRole;
                        if (nextRole == null)
                        {
                            return;
                        }
                        m_room.DrawNewCard(nextRole.roleid);
                    }
                }
            }
        }

        /// <summary>
        /// Modifies the caller's lstCards by adding the taken card and sorting. The meld's type
        /// comes from the taken card, and roleId records the seat it was taken from.
        /// </summary>
        public void AddEatCards(uint cardId, List<uint> lstCards, ulong otherId)
        {
            lstCards.Add(cardId);
            lstCards.Sort();
            MingCardItem item = new MingCardItem();
            item.mingType = EMingCardType.Eat;
            item.showCards.AddRange(lstCards);
            item.cardType = MJCardHelp.GetMJType(cardId);
            item.roleId = otherId;
            roundInfo.showCards.Add(item);
        }
        /// <summary>
        /// Returns the first two hand cards of the type in hand order. With fewer than two matches
        /// the partial list is cleared, so one match yields an empty list.
        /// </summary>
        public List<uint> GetPengCards(EMJCardType type)
        {
            List<uint> lstCards = new List<uint>();
            foreach (uint item in roundInfo.handCards)
            {
                if (MJCardHelp.GetMJType(item) == type)
                {
                    lstCards.Add(item);
                    if (lstCards.Count == 2)
                    {
                        return lstCards;
                    }
                }
            }
            lstCards.Clear();
            return lstCards;
        }
        /// <summary>
        /// Only appends the meld, with the taken card first, then the two hand cards; handCards is
        /// left alone.
        /// </summary>
        public void AddPengCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem item = new MingCardItem();
            item.mingType = EMingCardType.Peng;
            item.showCards.Add(cardid);
            item.showCards.AddRange(lstCards);
            item.cardType = MJCardHelp.GetMJType(cardid);
            item.roleId = handRoleId;
            roundInfo.showCards.Add(item);
        }
        public void GetHuCardInfo()
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, roundInfo.readyItem.bSelfTouch);
            MJXueLiuHelp.GetHuCardInfo(room, role, roundInfo.readyItem.huCardInfo,false);
        }
        /// <summary>
        /// False when the banker is not found. Otherwise the banker's meld and discard counts, plus
        /// whether this seat is the banker, decide.
        /// </summary>
        public bool IsTianReady()
        {
            MJXueLiuRole bankerrole = m_room.GetRole(m_room.roundInfo.bankerRoleId);
            if (bankerrole != null)
            {
                return MJXueLiuHelp.IsTianReadyCard(bankerrole.roundInfo.showCards.Count, bankerrole.roundInfo.outCardCount, IsBanker());
            }
            return false;
        }

        /// <summary>
        /// Returns every hand card of the type, with no cap, unlike GetPengCards.
        /// </summary>
        public List<uint> GetGangCards(EMJCardType type)
        {
            List<uint> lstCards = new List<uint>();
            foreach (uint item in roundInfo.handCards)
            {
                if (MJCardHelp.GetMJType(item) == type)
                {
                    lstCards.Add(item);
                }
            }
            return lstCards;
        }
        /// <summary>
        /// Same layout as AddPengCards: taken card first, then the hand cards, tagged with the seat
        /// that supplied the card.
        /// </summary>
        public void AddMingGangCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem item = new MingCardItem();
            item.mingType = EMingCardType.MingGang;
            item.showCards.Add(cardid);
            item.showCards.AddRange(lstCards);
            item.cardType = MJCardHelp.GetMJType(cardid);
            item.roleId = handRoleId;
            roundInfo.showCards.Add(item);
        }
        /// <summary>
        /// An empty list is ignored. The meld type comes from the first card, and no roleId is set
        /// because no other seat is involved.
        /// </summary>
        public void AddAnGangCards(List<uint> lstCards)
        {
            if (lstCards.Count == 0)
            {
                return;
            }
            MingCardItem item = new MingCardItem();
            item.mingType = EMingCardType.AnGang;
            item.showCards.AddRange(lstCards);
            item.cardType = MJCardHelp.GetMJType(lstCards[0]);
            roundInfo.showCards.Add(item);
        }
        /// <summary>
        /// Only the first card is used. It is appended to every meld whose cardType matches, and
        /// each such meld becomes MingGang.
        /// </summary>
        public void AddBuGangCards(List<uint> lstCards)
        {
            if (lstCards.Count == 0)
            {
                return;
            }
            EMJCardType temType = MJCardHelp.GetMJType(lstCards[0]);
            foreach (MingCardItem item in roundInfo.showCards)
            {
                if (item.cardType == temType)
                {
                    item.showCards.Add(lstCards[0]);
                    item.mingType = EMingCardType.MingGang;

                }
            }
        }
        /// <summary>
        /// When any ting type exists, the types are stored and the flag stays set; otherwise both
        /// are reset. lstReadyInfo gets a new list from ToList, so earlier snapshots keep the old
        /// one.
        /// </summary>
        public bool CheckShowBotton()
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role);
            HashSet<EMJCardType>  readyCardTypes= MJXueLiuHelp.GetReadyCardTypes(role);
            if(readyCardTypes.Count!=0)
            {
                roundInfo.bAlreadyBaoTing = true;
                roundInfo.lstReadyInfo = readyCardTypes.ToList<EMJCardType>();
                return true;//只需要判断一次，就一直显示，一直有听牌
            }
            roundInfo.bAlreadyBaoTing = false;
            roundInfo.lstReadyInfo.Clear();
            return false;
        }
        /// <summary>
        /// Lighter snapshot: the room gets only config, and the role shares roundInfo's lists by
        /// reference rather than copying them.
        /// </summary>
        public void GetCheckRoomRoleInfo(stCheckRoomItem room, stCheckRoleItem role)
        {
            room.config = m_room.config;
            role.handCards = roundInfo.handCards;
            role.showCards = roundInfo.showCards;
            role.bHasHu = roundInfo.bHasHu;
            role.lstReadyTypes = roundInfo.lstReadyInfo;
        }

        /// <summary>
        /// Robots only log a warning. Robot-home seats gain tusd and also feed the backwater event
        /// and the global XueLiu gold with the same amount. Other seats gain tusd, and system gold
        /// is also added to the accumulated value that CalcPlayerBuffState reads. No grain call
        /// here is awaited.
        /// </summary>
        public void AddGold(double gold, bool isFromSystem)
        {
            if(bRobot)
            {
                Log.LogSys.Warn("[血流机器人][AddGold],镜像机器人错误");
                return;
            }
            if (bInRobotHome == true)
            {
                IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                playerAttribute.AddTusd(gold, ETusdChangeType.VictoryXueLiu);

                EventSystemBackWaterGold ev = new EventSystemBackWaterGold();
                ev.gold = gold;//后台传入负数
                ev.type = EBackWaterType.Xueliu;
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);

                GrainFactory.GetGrain<IGlobalThingsGrain>(0).AddXueLiuGold(gold);
                return;

            }

            IPlayerAttributeGrain playerAttrib = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
            playerAttrib.AddTusd(gold, ETusdChangeType.VictoryXueLiu);


            //血战到底为正数，但是系统赢钱为负数，在一次血流掉落为0
            if (isFromSystem == true)
            {
                IPlayerXueLiuGrain xueliuGrain = GrainHelp.GrainFactory.GetGrain<IPlayerXueLiuGrain>(roleid.ToString());
                xueliuGrain.UpdatePlayerXueLiuAccumulatedValue(m_room.config.matchid, gold, false);//发送到服务器的是负数，所以当前为加上传入的值
            }

        }
        /// <summary>
        /// Returns the amount actually removed. The request is clamped to current tusd: asking 500
        /// with 320 held removes and returns 320. Robots, and a failed CheckDelTusd, return 0. A
        /// robot-home seat reports the negated amount to the backwater event and the global gold. A
        /// system loss for other seats lowers the accumulated value by that amount. The last three
        /// grain calls are not awaited.
        /// </summary>
        public async Task<double> DelGold(double delGold, bool isFromSystem)
        {
            if (bRobot == true)
            {
                Log.LogSys.Warn("[血流机器人][DelGold],镜像机器人错误");
                return 0;
            }
            if (bInRobotHome == true)
            {
                IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());

                double curGold = await playerAttribute.GetTusd();

                if (curGold < delGold)
                    delGold = curGold;

                if (!await playerAttribute.CheckDelTusd(delGold, ETusdChangeType.VictoryXueLiu))
                    return 0;

                EventSystemBackWaterGold ev = new EventSystemBackWaterGold();
                ev.gold = -delGold;//后台传入负数
                ev.type = EBackWaterType.Xueliu;
                var t2= GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);

                var t3= GrainFactory.GetGrain<IGlobalThingsGrain>(0).AddXueLiuGold(-delGold);

                return delGold;
            }
            IPlayerAttributeGrain playerAttrib = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());

            {
                double curGold = await playerAttrib.GetTusd();

                if (curGold < delGold)
                    delGold = curGold;
            }
            {
                if (!await playerAttrib.CheckDelTusd(delGold, ETusdChangeType.VictoryXueLiu))
                    return 0;
            }
            //血战到底为正数，但是系统赢钱为负数
            if (isFromSystem == true)
            {
                IPlayerXueLiuGrain xueliuGrain = GrainHelp.GrainFactory.GetGrain<IPlayerXueLiuGrain>(roleid.ToString());
                var t1= xueliuGrain.UpdatePlayerXueLiuAccumulatedValue(m_room.config.matchid, -delGold, false);//发送到服务器的是负数，所以当前为加上传入的值
            }

            return delGold;
        }
        /// <summary>
        /// Returns an empty list without ting types. Otherwise it returns one item per ting option
        /// from the helper, each counted against the cards this seat has not seen.
        /// </summary>
        public List<ReadyItem> GetMapReadyItem()
        {
            List<ReadyItem> items = new List<ReadyItem>();
            List<EMJCardType> lstReadyedCard = new List<EMJCardType>();
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role);
            lstReadyedCard = MJXueLiuHelp.GetReadyCardTypes(role).ToList();
            if (lstReadyedCard.Count == 0)
            {
                return items;
            }
            items.AddRange(MJXueLiuHelp.GetReadyItemsByTingKou(role, room, lstReadyedCard));
            List<uint> lstNotSeeidCards =  m_room.GetRoleNotSeeCardids(roleid);
            foreach(ReadyItem item in items)
            {
                item.cardCount = MJXueLiuHelp.GetReadyItemCardCount(item.cardType, lstNotSeeidCards);
            }
            return items;
        }
        /// <summary>
        /// The recommendation is stored before the countdown starts, because CheckTickExchangeCard
        /// submits it on timeout. The notice goes only to this seat.
        /// </summary>
        public void NotifyNeedExchangeCard()
        {
            roleState = ERoomRoleState.NeedSelectCard;
            roundInfo.recommendOutExchangeCardList = GetRecommendOutCards();
            MJXueLiuNeedExchangeCardsNtf ntf = new MJXueLiuNeedExchangeCardsNtf();
            ntf.remainTime = RemainSecond;
            ntf.recommendCardList.AddRange(roundInfo.recommendOutExchangeCardList);
            SendMsgToClient(ntf);
        }
        /// <summary>
        /// Groups the hand by its three suits, each dictionary holding exactly one key. Suits with
        /// fewer than three cards are dropped, and the rest are ordered by ascending count.
        /// Example: Multi 5, Tiao 3, Tong 6 gives Tiao first.
        /// </summary>
        private List<uint> GetRecommendOutCards()
        {
            Dictionary<EMahjongCard, List<uint>> mapDic1 = new Dictionary<EMahjongCard, List<uint>>();
            Dictionary<EMahjongCard, List<uint>> mapDic2 = new Dictionary<EMahjongCard, List<uint>>();
            Dictionary<EMahjongCard, List<uint>> mapDic3 = new Dictionary<EMahjongCard, List<uint>>();
            GetMahjogCardDic(EMahjongCard.Multi, mapDic1);
            GetMahjogCardDic(EMahjongCard.Tiao, mapDic2);
            GetMahjogCardDic(EMahjongCard.Tong, mapDic3);
            List<Dictionary<EMahjongCard, List<uint>>> cardList = new List<Dictionary<EMahjongCard, List<uint>>>();
            if (mapDic1.Values != null && mapDic1.Values.ElementAt(0).Count > 2)
                cardList.Add(mapDic1);
            if (mapDic2.Values != null && mapDic2.Values.ElementAt(0).Count > 2)
                cardList.Add(mapDic2);
            if (mapDic3.Values != null && mapDic3.Values.ElementAt(0).Count > 2)
                cardList.Add(mapDic3);
            if (cardList.Count > 1)
            {
                cardList.Sort((a, b) => {
                    if (a.Values.ElementAt(0).Count > b.Values.ElementAt(0).Count)
                        return 1;
                    return -1;
                });
            }
            return GetRecomendCard(cardList);
        }

        /// <summary>
        /// With no suit of three or more cards, it logs a warning and returns an empty list.
        /// Otherwise it sorts the first suit's ids in place and takes the lowest three.
        /// </summary>
        private List<uint> GetRecomendCard(List<Dictionary<EMahjongCard, List<uint>>> list)
        {
            List<uint> cardIdList = new List<uint>();
            if (list == null || list.Count == 0)
            {
                Log.LogSys.Warn("获取推荐换出牌时出错!!");
                return cardIdList;
            }
            int count = 0;
            Dictionary<EMahjongCard, List<uint>> dic = list[0];
            dic.Values.ElementAt(0).Sort();
            foreach (uint id in dic.Values.ElementAt(0))
            {
                cardIdList.Add(id);
                count++;
                if (count == 3)
                    break;
            }
            return cardIdList;
        }
        
        /// <summary>
        /// Adds exactly one key. Dictionary.Add throws on a duplicate key, so each dictionary
        /// passed in must be empty.
        /// </summary>
        private void GetMahjogCardDic(EMahjongCard cardtype, Dictionary<EMahjongCard, List<uint>> dic)
        {
            List<uint> cardIdList = new List<uint>();
            foreach (uint id in roundInfo.handCards)
            {
                if (MJCardHelp.GetEMahjongCard(MJCardHelp.GetMJType(id)) == cardtype)
                {
                    cardIdList.Add(id);
                }
            }
            dic.Add(cardtype, cardIdList);
        }
        /// <summary>
        /// The recommended suit is stored before the countdown starts, because CheckTickDingQue
        /// submits it on timeout. The notice goes only to this seat.
        /// </summary>
        public void NotifyNeedDingQue()
        {
            roleState = ERoomRoleState.NeedSelectQue;
            roundInfo.recommendQueCardType = GetRecommendDingQue();
            MJXueLiuNeedDingQueNtf ntf = new MJXueLiuNeedDingQueNtf();
            ntf.remainTime = RemainSecond;
            ntf.queType = roundInfo.recommendQueCardType;
            SendMsgToClient(ntf);
        }

        public EMahjongCard GetRecommendDingQue()
        {
            EMahjongCard queCard = EMahjongCard.None;
            GetRecommendCardtype(ref queCard);
            return queCard;
        }

        /// <summary>
        /// Recommends the suit with the fewest hand cards, with ties favoring Multi, then Tiao,
        /// then Tong. Example: Multi 4, Tiao 4, Tong 5 sorts to 4, 4, 5, and the first value
        /// matches ct1, giving Multi. The list always holds three counts.
        /// </summary>
        public void GetRecommendCardtype(ref EMahjongCard recommendCard)
        {
            Dictionary<EMahjongCard, List<uint>> mapDic1 = new Dictionary<EMahjongCard, List<uint>>();
            Dictionary<EMahjongCard, List<uint>> mapDic2 = new Dictionary<EMahjongCard, List<uint>>();
            Dictionary<EMahjongCard, List<uint>> mapDic3 = new Dictionary<EMahjongCard, List<uint>>();
            GetMahjogCardDic(EMahjongCard.Multi, mapDic1);
            GetMahjogCardDic(EMahjongCard.Tiao, mapDic2);
            GetMahjogCardDic(EMahjongCard.Tong, mapDic3);
            List<int> listCardCount = new List<int>();
            int ct1 = mapDic1.Values.ElementAt(0).Count;
            int ct2 = mapDic2.Values.ElementAt(0).Count;
            int ct3 = mapDic3.Values.ElementAt(0).Count;
            listCardCount.Add(ct1);
            listCardCount.Add(ct2);
            listCardCount.Add(ct3);
            listCardCount.Sort();
            if (listCardCount.Count > 0)
            {
                if (listCardCount[0] == ct1)
                    recommendCard = EMahjongCard.Multi;
                else if (listCardCount[0] == ct2)
                    recommendCard = EMahjongCard.Tiao;
                else if (listCardCount[0] == ct3)
                    recommendCard = EMahjongCard.Tong;
            }
            else
                recommendCard = EMahjongCard.Multi;
        }
    }
}
