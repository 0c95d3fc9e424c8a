/*
 * Represents one seat at a QueShen mahjong table. It holds the seat's hand state and runs its
 * timeouts from the room's tick. The room must call Init before anything else. After that, OnTick
 * compares a countdown measured from stateStartTime and, at zero, acts for the seat: it takes a
 * hu, passes, discards or finishes loading. Rule queries copy the seat and room into
 * stCheckRoomItem/stCheckRoleItem snapshots through GetCheckRoomRoleInfo and pass them to
 * MJQueShenHelp. Messages go either to the robot or to the player grain, chosen by bRobot and
 * bInRobotHome. Gold goes through player attribute grains, and system-side wins and losses feed
 * the accumulated value that CalcPlayerBuffState turns into a win or lose buff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using ProtoBuf;
using Protocols;
using Protocols.MJQueShen;
using Protocols.gm;
using static Protocols.Majiang.DefMajiang;
using AdventureGrainInterfaces;
using Log;
using Protocols.Majiang;
using HelpAsset.MJQueShen;
using Event;
using AdventureGrainInterfaces.PlayerGrain;
using StaticData;
using Utility;
using GameLib;

namespace MJQueShen
{
    /// <summary>
    /// Serialized by protobuf-net. GrainFactory, m_room and playerBuff have no ProtoMember, so
    /// after deserialization they must be rebuilt through the constructor, Init and
    /// CalcPlayerBuffState.
    /// </summary>
    [ProtoContract]
    public class MJQueShenRole
    {
        /// <summary>
        /// Used for most grain calls. The buff-related calls in CalcPlayerBuffState, AddGold and
        /// DelGold go through GrainHelp.GrainFactory instead.
        /// </summary>
        private IGrainFactory GrainFactory;

        [ProtoMember(1)]
        public ulong roleid { get; set; }

        /// <summary>
        /// Set only by Init, yet read by nearly every member, so Init must run before OnTick, the
        /// property getters or any rule check.
        /// </summary>
        public MJQueShenRoom m_room;

        [ProtoMember(2)]
        public string nickName = "";

        [ProtoMember(3)]
        public EMajongDirection direction = EMajongDirection.majiang_none;

        /// <summary>
        /// Always write this through roleState, so that stateStartTime is reset along with it.
        /// </summary>
        [ProtoMember(4)]
        ERoomRoleState _roleState = ERoomRoleState.none;

        [ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();

        /// <summary>
        /// Start time of the current state. RemainSecond and ManagedRemainSecond count their waits
        /// from here.
        /// </summary>
        [ProtoMember(6)]
        public DateTime stateStartTime = DateTime.MinValue;

        [ProtoMember(8)]
        public bool bRobot = false;

        /// <summary>
        /// Bound to the room in Init and updated on every tick. It also receives this seat's
        /// messages when bRobot or bInRobotHome is set.
        /// </summary>
        [ProtoMember(9)]
        public MJQueShenRobot robot = new MJQueShenRobot();

        #region 比赛
        [ProtoMember(10)]
        public int raceTotalPosition = 0;
        #endregion

        [ProtoMember(11)]
        public bool bManaged = false;

        /// <summary>
        /// When set, SendMsgToClient redirects messages to the robot, AddGold and DelGold also book
        /// the amount as system back-water, and HandleLeaveRoom returns the robot in gold matches.
        /// </summary>
        [ProtoMember(12)]
        // 镜像机器人对应的真人
        public bool bInRobotHome = false;

        /// <summary>
        /// Not serialized. CalcPlayerBuffState sets it asynchronously, so it reads none until that
        /// task finishes or for non-gold matches.
        /// </summary>
        public EPlayerGameBuff playerBuff = EPlayerGameBuff.none;

        public MJQueShenRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        public void Init(MJQueShenRoom room)
        {
            m_room = room;
            robot.Init(room,this);

            // The task is not awaited, so Init returns before the buff is known.
            var task = CalcPlayerBuffState();
        }
        #region 机器人排名
        /// <summary>
        /// Race position capped at 30, so a position of 45 reads as 30. It is 0 when the room has
        /// no extra-role entry for this roleid.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                var role = m_room.GetExRole(roleid);
                if (role != null)
                {
                    return role.raceTotalPosition > 30 ? 30 : role.raceTotalPosition;
                }
                return 0;

            }

        }
        #endregion
        /// <summary>
        /// Runs only in gold matches. It fetches the global thresholds and this player's stored
        /// buff and accumulated value, moves the buff between none, win and lose, and mirrors the
        /// result in playerBuff. The accumulated value rises when AddGold pays the player from the
        /// system and falls when DelGold takes gold back, so a negative value means the player has
        /// lost to the system. Every transition writes 0 to the accumulated value with the true
        /// flag, unlike the incremental false calls elsewhere.
        /// </summary>
        public async Task CalcPlayerBuffState()
        {
            if (!m_room.config.bGoldMatch)
                return;
            var matchId = m_room.config.matchid;
            var buffOperantInfo = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetQueShenPlayerBuffOperantInfo(matchId);
            var queshenGrain = GrainHelp.GrainFactory.GetGrain<IPlayerQueShenGrain>(roleid.ToString());
            PlayerGameBuffInfo playerBuffInfo = await queshenGrain.GetPlayerQueShenBuffInfo(matchId);

            if (playerBuffInfo.playerBuff == EPlayerGameBuff.none)
            {
                // Example: with winBuffLine 100, an accumulated value of -120 grants the win buff;
                // -80 grants nothing; and +150 against a loseBuffLine of 120 grants the lose buff.
                if (playerBuffInfo.accumulatedVale <= -buffOperantInfo.winBuffLine)
                {
                    await queshenGrain.UpdatePlayerQueShenBuffState(matchId, EPlayerGameBuff.win);
                    await queshenGrain.UpdatePlayerQueShenAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.win;
                }
                else if (playerBuffInfo.accumulatedVale >= buffOperantInfo.loseBuffLine)
                {
                    await queshenGrain.UpdatePlayerQueShenBuffState(matchId, EPlayerGameBuff.lose);
                    await queshenGrain.UpdatePlayerQueShenAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.lose;
                }
            }
            else if (playerBuffInfo.playerBuff == EPlayerGameBuff.win)
            {
                playerBuff = EPlayerGameBuff.win;
                // The win buff stays until the player's gains since the buff began exceed
                // disabledWinBuffLine. Then it drops to none.
                if (playerBuffInfo.accumulatedVale > buffOperantInfo.disabledWinBuffLine)
                {
                    await queshenGrain.UpdatePlayerQueShenBuffState(matchId, EPlayerGameBuff.none);
                    await queshenGrain.UpdatePlayerQueShenAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.none;
                }
            }
            else if (playerBuffInfo.playerBuff == EPlayerGameBuff.lose)
            {
                playerBuff = EPlayerGameBuff.lose;
                // The lose buff stays until the player's losses since the buff began exceed
                // disabledLoseBuffLine.
                if (playerBuffInfo.accumulatedVale < -buffOperantInfo.disabledLoseBuffLine)
                {
                    await queshenGrain.UpdatePlayerQueShenBuffState(matchId, EPlayerGameBuff.none);
                    await queshenGrain.UpdatePlayerQueShenAccumulatedValue(matchId, 0, true);
                    playerBuff = EPlayerGameBuff.none;
                }
            }

        }


        public ERoomRoleState roleState
        {
            get
            {
                return _roleState;
            }
            set
            {
                // Any assignment restarts the countdown, even if the state does not change.
                _roleState = value;
                stateStartTime = DateTime.Now;
            }
        }
        public bool IsLoadState
        {
            get
            {
                if (roleState != ERoomRoleState.Loading)
                    return false;
                return true;
            }
        }
        public bool IsOverloadState
        {
            get
            {
                if (roleState != ERoomRoleState.Overload)
                    return false;
                return true;
            }
        }
        public bool IsPengGangHuReadyState
        {
            get
            {
                if (roleState != ERoomRoleState.PengGangHuReady)
                    return false;
                return true;
            }
        }
        public bool IsHandingOutState
        {
            get
            {
                if (roleState != ERoomRoleState.HandingOut)
                    return false;
                return true;
            }
        }


        
        /// <summary>
        /// Seconds left in the current state for a non-managed seat. PengGangHuReady and HandingOut
        /// use config waits; HandingOut uses TingWaitTime once the seat has declared ready. Loading
        /// uses a fixed 20, and every other state gets 0. The cast truncates: with OutCardWaitTime
        /// 15 and 10.4 s elapsed, 4.6 s remain and the result is 4. At 14.5 s elapsed the result is
        /// already 0, so a timeout fires with less than a second still left.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long sec = 0;
                if (IsPengGangHuReadyState)
                {
                    sec = StaticDataMgr.GetInstance().xmlData.mjQueShenConfig.PengGangEatWaitTime;
                }
                else if (IsHandingOutState)
                {
                    if(roundInfo.bAlreadyBaoTing)
                    {
                        sec = StaticDataMgr.GetInstance().xmlData.mjQueShenConfig.TingWaitTime;
                    }
                    else
                    {
                        sec = StaticDataMgr.GetInstance().xmlData.mjQueShenConfig.OutCardWaitTime;
                    }
                }else if(IsLoadState)
                {
                    // A fixed 20 seconds, not a config value.
                    sec = 20;
                }
                DateTime endTime = stateStartTime.AddSeconds(sec);
                if (DateTime.Now < endTime)
                {
                    return (int)(endTime - DateTime.Now).TotalSeconds;
                }

                return 0;

            }
        }

        /// <summary>
        /// The managed counterpart of RemainSecond, with the managed waits for peng/gang/eat and
        /// for discard. It has no Loading branch, so a managed seat in Loading gets 0 and
        /// CheckTickLoading finishes its load on the next tick.
        /// </summary>
        public int ManagedRemainSecond
        {
            get
            {
                long sec = 0;
                if (IsPengGangHuReadyState)
                {
                    sec = StaticDataMgr.GetInstance().xmlData.mjQueShenConfig.ManagedPengGangEatWaitTime;
                }
                else if (IsHandingOutState)
                {
                    if (roundInfo.bAlreadyBaoTing)
                    {
                        sec = StaticDataMgr.GetInstance().xmlData.mjQueShenConfig.TingWaitTime;
                    }
                    else
                    {
                        sec = StaticDataMgr.GetInstance().xmlData.mjQueShenConfig.ManagedOutCardWaitTime;
                    }
                }
                DateTime endTime = stateStartTime.AddSeconds(sec);
                if (DateTime.Now < endTime)
                {
                    return (int)(endTime - DateTime.Now).TotalSeconds;
                }

                return 0;

            }
        }
        /// <summary>
        /// The robot updates first. Then exactly one timeout check runs for the current state; all
        /// other states do nothing.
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
            }else if(IsLoadState)
            {
                CheckTickLoading();
            }
        }

        /// <summary>
        /// When the countdown reaches 0, the client is told its choice timed out. The seat then
        /// takes the hu automatically if one was offered, or else passes on every offered option.
        /// </summary>
        void CheckPengGangHu()
        {
            if(bManaged)
            {
                if(ManagedRemainSecond!= 0)
                {
                    return;
                }
            }
            else
            {
                if(RemainSecond != 0)
                {
                    return;
                }
            }

            var ntf = new MJQueShenTimerPengGangHuNtf();
            SendMsgToClient(ntf);

            // The readyItem read here is the one NotifyPengGangHuReady stored.
            if (roundInfo.readyItem.readyInfo.bHuPai)
            {
                m_room.OnClientHuCard(roleid);
            }
            else
            {
                OnPassWay();
            }
        }
        /// <summary>
        /// When the discard countdown reaches 0, a card is discarded for the seat.
        /// </summary>
        void CheckTickShowCard()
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
        /// When the load countdown reaches 0, the seat is reported to the room as loaded.
        /// </summary>
        void CheckTickLoading()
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
        /// Discards the most recently drawn card if it is still in hand. Otherwise, for example
        /// after a peng where nothing was drawn, it discards the highest card id in hand. The
        /// client is told which card before the room handles the discard.
        /// </summary>
        void TimerOutCard()
        {
            var nOutCard = roundInfo.lastNewCardId;
            if (!roundInfo.handCards.Contains(nOutCard))
            {
                nOutCard = roundInfo.handCards.Max();
            }

            

            var ntf = new MJQueShenTimerOutCardNtf();
            ntf.cardid = nOutCard;
            SendMsgToClient(ntf);

            m_room.HandleHandOutCard(this,nOutCard,false);
        }


        #region 获取牌局角色信息
        /// <summary>
        /// A full snapshot of the seat for the client. The lists are appended into new message
        /// lists, and show cards are deep-copied through GetShowCards.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo roleInfo = new stRoomRoleInfo();
                roleInfo.roleid = roleid;
                roleInfo.direction = direction;
                roleInfo.handCards.AddRange(roundInfo.handCards);
                roleInfo.showCards.AddRange(GetShowCards());
                roleInfo.poolCards.AddRange(roundInfo.poolCards);
                roleInfo.roleState = roleState;
                roleInfo.remainSecond = RemainSecond;
                roleInfo.lastNewCardId = roundInfo.lastNewCardId;
                roleInfo.pengGangHuReadyInfo = roundInfo.readyItem.readyInfo;
                roleInfo.bBaoTing = roundInfo.bAlreadyBaoTing;
                roleInfo.bRobot = bRobot;
                roleInfo.bShowBotton = roundInfo.bShowButton;
                return roleInfo;
            }
        }

        /// <summary>
        /// Builds new MingCardItem objects, so the returned melds do not share objects with
        /// roundInfo.showCards.
        /// </summary>
        public List<MingCardItem> GetShowCards()
        {
            List<MingCardItem> showCards = new List<MingCardItem>();
            foreach (var c in roundInfo.showCards)
            {
                MingCardItem card = new MingCardItem();
                card.cardType = c.cardType;
                card.mingType = c.mingType;
                card.roleId = c.roleId;
                card.showCards.AddRange(c.showCards);
                showCards.Add(card);
            }
            return showCards;
        }
        #endregion

        /// <summary>
        /// Robots and mirrored players receive messages through the robot controller. Everyone else
        /// receives them through their player grain.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                robot.SendMsgToRobot((ProtoMsg)proto);
            }
            else
            {
                if(bInRobotHome)
                {
                    //发给镜像的机器人
                    robot.SendMsgToRobot((ProtoMsg)proto);
                }
                else
                {
                    var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                    player.SendMsgToPlayer((ProtoMsg)proto);
                }

            }

        }

        /// <summary>
        /// Robots need nothing. A real player's grain is returned to play state, and in gold
        /// matches a mirrored player's robot goes back to the robot home.
        /// </summary>
        public void HandleLeaveRoom()
        {
            if (bRobot)
            {

            }
            else
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                player.EnterPlayState();

                if(m_room.config.bGoldMatch)
                {
                    if(bInRobotHome)
                        GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobot(roleid);
                }
            }
        }

        /// <summary>
        /// Only bRobot is checked, so mirrored (bInRobotHome) players also emit the play-game
        /// event.
        /// </summary>
        public void RecordGameStart()
        {
            if(bRobot)
            {

            }
            else
            {
                EventPlayGameRoles playGame = new EventPlayGameRoles();
                playGame.gameType = EGameType.GAME_TYPE_MJ_QUESHEN;
                playGame.playeModle = EPlayeModle.EPM_PERSONAL;
                playGame.setTotalRoles.Add(roleid);
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(playGame);
            }
        }

        /// <summary>
        /// The profile always comes from the player grain. Robots are then forced to read as
        /// online.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()
        {
            var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());

            var roleInfo = await player.GetRoleInfo();
            if (bRobot)
            {
                roleInfo.isOnline = true;
            }

            return roleInfo;

        }

        /// <summary>
        /// Resolved by the room from this seat's direction. It can be null.
        /// </summary>
        public MJQueShenRole nextRole
        {
            get
            {
                return m_room.NextDirectionRole(direction);
            }
        }


        #region 牌局胡牌相关
        /// <summary>
        /// Fills both snapshots for the help rules. The room part comes from m_room, and this
        /// seat's hand and melds are appended into the role's lists. bSelfTouch decides the hu
        /// card: the seat's last drawn card when true, or the room's last discarded card when
        /// false. bGangLaterTouchCard is true only for a self-drawn card when this seat made the
        /// last gang.
        /// </summary>
        public void GetCheckRoomRoleInfo(stCheckRoomItem room, stCheckRoleItem role, bool bSelfTouch)
        {
            m_room.GetCheckRoomInfo(room);

            role.handCards.AddRange(roundInfo.handCards);
            role.showCards.AddRange(roundInfo.showCards);

            role.AlreadyBaoTing = roundInfo.bAlreadyBaoTing;
            role.lstReadyTypes = roundInfo.lstReadyInfo;
            role.bBanker = IsBanker();
            role.touchCardCount = roundInfo.touchCardCount;
            role.outCardCount = roundInfo.outCardCount;
            role.direction = direction;
            role.bSelfTouch = bSelfTouch;
            role.bRobGangHu = IsRobGangHu();
            role.bGangLaterTouchCard = bSelfTouch && (m_room.roundInfo.lastGangRoleId == roleid);
            role.bTianReady = roundInfo.bTianReady;
            // Only the first other seat in lstRoles is used as the opponent hand.
            foreach (var item in m_room.lstRoles)
            {
                if (item.roleid != roleid)
                {
                    role.otherHandCards = item.roundInfo.handCards;
                    break;
                }
            }
            if (role.bSelfTouch)
                role.huCardid = roundInfo.lastNewCardId;
            else
                role.huCardid = m_room.roundInfo.lastHandCardInfo.cardid;

            role.passHuCount = roundInfo.passHuCount;
        }

        /// <summary>
        /// Only a hu on another seat's card that was offered with bRobGangHu set counts as robbing
        /// a gang.
        /// </summary>
        public bool IsRobGangHu()
        {
            if(roundInfo.readyItem.bSelfTouch || !roundInfo.readyItem.readyInfo.bHuPai)
            {
                return false;
            }
            return roundInfo.bRobGangHu;
        }

        public bool IsBanker()
        {
            return (roleid == m_room.roundInfo.bankerRoleId);
        }

        /// <summary>
        /// Each rule check below builds fresh snapshots with bSelfTouch false, so it judges the
        /// room's last discarded card rather than a drawn one.
        /// </summary>
        public bool CanPeng(EMJCardType cardType)
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);

            return MJQueShenHelp.CanPeng(role, cardType);
        }

        public bool CanMingGang(EMJCardType cardType)
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);

            return MJQueShenHelp.CanMingGang(role, cardType);
        }

        public bool CanHuOther(uint cardid)
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);

            // The card id is reduced to its type, because the help rule works on types.
            var cardType = HelpAsset.MJCardHelp.GetMJType(cardid);
            return MJQueShenHelp.CanHuThisCard(role, cardType);
        }

        public bool CanEat(EMJCardType cardType)
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);

            return MJQueShenHelp.CanEat(role, cardType);
        }

        /// <summary>
        /// Returns each possible chow as a list of card ids, in the form the help rule produces.
        /// </summary>
        public List<List<uint>> GetCanEatCards(EMJCardType cardType)
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, false);

            return MJQueShenHelp.GetCanEatCards(role, cardType);
        }
        #endregion

        /// <summary>
        /// The state is set before the notice is built, so remainSecond carries the full
        /// PengGangEatWaitTime. readyItem is stored last. CheckPengGangHu and OnPassWay read it
        /// later.
        /// </summary>
        public void NotifyPengGangHuReady(stRoleOperationItem readyItem)
        {
            roleState = ERoomRoleState.PengGangHuReady;

            MJQueShenPengHuCardNtf ntf = new MJQueShenPengHuCardNtf();
            ntf.readyInfo = readyItem.readyInfo;
            ntf.roleId = roleid;
            ntf.remainSecond = RemainSecond;
            m_room.SendRoomMsg(ntf);
            roundInfo.readyItem = readyItem;
        }

        /// <summary>
        /// A card id of 0 means no card was drawn. Nothing changes and nothing is sent.
        /// </summary>
        public void DrawOneCard(uint newcard)
        {
            if(newcard == 0)
            {
                return;
            }

            roundInfo.AddHandCard(newcard);
            roundInfo.lastNewCardId = newcard;
            roundInfo.touchCardCount ++;

            MJQueShenGetNewCardNtf ntf = new MJQueShenGetNewCardNtf();
            ntf.cardRoleId = roleid;
            ntf.cardid = newcard;
            // Sent to the whole room, not only to this seat.
            m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Runs after this seat gets a card, either by drawing or by peng/eat when bPengEat is
        /// true. It gathers the self-touch options: declaring ready, hu, concealed gang and added
        /// gang. With bPengEat the hu is skipped and the seat goes straight to HandingOut, so the
        /// ready and gang options found here are not offered.
        /// </summary>
        public void CheckSelfGangHuReady(bool bPengEat = false)
        {
            stRoleOperationItem item = new stRoleOperationItem();
            item.roleid = roleid;
            item.bSelfTouch = true;

            // Filled through this alias. IsPengGangHuReady reads the same object back through
            // item.
            var readyInfo = item.readyInfo;
            readyInfo.cardRoleId = roleid;
            readyInfo.cardid = roundInfo.lastNewCardId;


            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, true);

            if (MJQueShenHelp.HasReadyKou(role))
            {
                readyInfo.bReadyCard = true;
                // Ready cards are judged against the cards this seat has not yet seen.
                readyInfo.lstReadyCards = MJQueShenHelp.GetReadyInfos(role, m_room.GetRoleNotSeeCardids(roleid));
                readyInfo.lstNotSeeCardids = m_room.GetRoleNotSeeCardids(roleid);
            }
            if(!bPengEat)
            {
                if (MJQueShenHelp.CanHuCard(role))
                {
                    readyInfo.bHuPai = true;
                }
            }
            if(MJQueShenHelp.CanAnGang(role))
            {
                readyInfo.bGang = true;
                var types = MJQueShenHelp.GetCanAnGangTypes(role);
                foreach(var type in types)
                {
                    var gangItem = new GangCardItem();
                    gangItem.gangType = EGangCardType.menqing;
                    gangItem.cardType = type;
                    readyInfo.setGangCards.Add(gangItem);
                }
            }
            if (MJQueShenHelp.CanBuGang(role))
            {
                readyInfo.bGang = true;
                var types = MJQueShenHelp.GetBuGangTypes(role);
                foreach (var type in types)
                {
                    var gangItem = new GangCardItem();
                    gangItem.gangType = EGangCardType.buzhang;
                    gangItem.cardType = type;
                    readyInfo.setGangCards.Add(gangItem);
                }
            }
            // Any offered option makes the seat wait for a choice. With no options, the seat must
            // discard.
            if (IsPengGangHuReady(item) && !bPengEat)
            {
                NotifyPengGangHuReady(item);
            }
            else
            {
                NotifyNeedHandOutCard();
            }
        }

        public bool IsPengGangHuReady(stRoleOperationItem readyItem)
        {
            if(readyItem.readyInfo.bHuPai || readyItem.readyInfo.bReadyCard || readyItem.readyInfo.bGang)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting HandingOut restarts the timer, so playRemainSecond is the full discard or ready
        /// wait.
        /// </summary>
        public void NotifyNeedHandOutCard()
        {
            roleState = ERoomRoleState.HandingOut;
            MJQueShenNeedHandCardNtf ntf = new MJQueShenNeedHandCardNtf();
            ntf.cardRoleId = roleid;
            ntf.playRemainSecond = RemainSecond;
            m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Handles this seat declining its offered options. On a self-touch it just has to discard.
        /// On another seat's discard, the next seat with a pending operation on that card is
        /// prompted. If no seat is pending, play moves on: either the robbed gang is completed, or
        /// the seat after the discarder draws.
        /// </summary>
        public void OnPassWay()
        {
            roleState = ERoomRoleState.Playing;

            if (roundInfo.readyItem.readyInfo.bHuPai)
            {
                // Each passed hu doubles the count, for example 2 becomes 4.
                roundInfo.passHuCount = roundInfo.passHuCount * 2;
            }

            if (roundInfo.readyItem.bSelfTouch)
            {
                NotifyNeedHandOutCard();
            }
            else
            {
                roundInfo.bGangUpPao = false;

                // Other seats still have operations pending on the same discard. The first merged
                // item gets its prompt now.
                if (m_room.roundInfo.lastHandCardInfo.HasReadyItem())
                {
                    var readyItem = m_room.roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                    if (readyItem == null)
                    {
                        return;
                    }

                    var checkRole = m_room.GetRole(readyItem.roleid);
                    if (checkRole == null)
                    {
                        return;
                    }

                    checkRole.NotifyPengGangHuReady(readyItem);

                }
                else
                {
                    var checkRole = m_room.GetRole(m_room.roundInfo.lastHandCardInfo.roleid);
                    if (checkRole == null)
                    {
                        return;
                    }

                    //抢杠胡回滚
                    if (roundInfo.bRobGangHu)
                    {
                        roundInfo.bRobGangHu = false;

                        //直接杠，此次抢杠胡无效
                        m_room.roundInfo.RecordGangSettleItem(EGangCardType.buzhang, checkRole.roleid, 0, m_room.roundInfo.lastHandCardInfo.cardid);
                        m_room.DrawNewCard(checkRole.roleid);

                    }
                    else
                    {
                        // A normal pass. Play moves to the seat after the one who discarded.
                        var nextRole = checkRole.nextRole;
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
        /// Adds the taken card to the caller's list, so the list passed in is changed. Then it
        /// sorts and stores a chow meld that records the provider in roleId.
        /// </summary>
        public void AddEatCards(uint cardId,List<uint> lstCards,ulong otherId)
        {
            lstCards.Add(cardId);
            lstCards.Sort();
            MingCardItem card = new MingCardItem();
            card.mingType = EMingCardType.chi;
            card.showCards.AddRange(lstCards);
            card.cardType = HelpAsset.MJCardHelp.GetMJType(cardId);
            card.roleId = otherId;
            roundInfo.showCards.Add(card);
        }

        /// <summary>
        /// Returns the first two hand cards of the type. If fewer than two exist, it returns an
        /// empty list, never one card.
        /// </summary>
        public List<uint> GetPengCards(EMJCardType type)
        {
            List<uint> lstCards = new List<uint>();
            foreach (var c in roundInfo.handCards)
            {
                if (HelpAsset.MJCardHelp.GetMJType(c) == type)
                {
                    lstCards.Add(c);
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
        /// Stores the taken card first, then the two hand cards, with roleId set to the seat that
        /// discarded.
        /// </summary>
        public void AddPengCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem card = new MingCardItem();
            card.mingType = EMingCardType.peng;
            card.showCards.Add(cardid);
            card.showCards.AddRange(lstCards);
            card.cardType = HelpAsset.MJCardHelp.GetMJType(cardid);
            card.roleId = handRoleId;
            roundInfo.showCards.Add(card);
        }

        /// <summary>
        /// Fills readyItem.huCardInfo in place. bSelfTouch comes from the stored readyItem.
        /// </summary>
        public void GetHuCardInfo()
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role, roundInfo.readyItem.bSelfTouch);
            MJQueShenHelp.GetHuCardInfo(room, role, roundInfo.readyItem.huCardInfo);
        }

        /// <summary>
        /// Judged from the banker's meld count and discard count, together with whether this seat
        /// is the banker. It is false when the banker is missing.
        /// </summary>
        public bool IsTianReady()
        {
            var banker = m_room.GetRole(m_room.roundInfo.bankerRoleId);
            if(banker!= null)
            {
                return MJQueShenHelp.IsTianReadyCard(banker.roundInfo.showCards.Count, banker.roundInfo.outCardCount, IsBanker());
            }
            return false;
        }

        /// <summary>
        /// Every hand card of the type, with no limit on the count.
        /// </summary>
        public List<uint> GetGangCards(EMJCardType type)
        {
            List<uint> lstCards = new List<uint>();
            foreach (var c in roundInfo.handCards)
            {
                if (HelpAsset.MJCardHelp.GetMJType(c) == type)
                {
                    lstCards.Add(c);
                }
            }
            return lstCards;
        }

        public void AddMingGangCards(uint cardid, List<uint> lstCards, ulong handRoleId)
        {
            MingCardItem card = new MingCardItem();
            card.mingType = EMingCardType.minggang;
            card.showCards.Add(cardid);
            card.showCards.AddRange(lstCards);
            card.cardType = HelpAsset.MJCardHelp.GetMJType(cardid);
            card.roleId = handRoleId;
            roundInfo.showCards.Add(card);
        }

        /// <summary>
        /// A concealed gang records no providing seat. An empty list adds nothing.
        /// </summary>
        public void AddAnGangCards(List<uint> lstCards)
        {
            if(lstCards.Count == 0)
            {
                return;
            }
            MingCardItem card = new MingCardItem();
            card.mingType = EMingCardType.angang;
            card.showCards.AddRange(lstCards);
            card.cardType = HelpAsset.MJCardHelp.GetMJType(lstCards[0]);
            roundInfo.showCards.Add(card);
        }

        /// <summary>
        /// Only the first card is used. It joins every existing meld of the same type, and each
        /// such meld becomes a minggang.
        /// </summary>
        public void AddBuGangCards(List<uint> lstCards)
        {
            if (lstCards.Count == 0)
            {
                return;
            }
            EMJCardType type = HelpAsset.MJCardHelp.GetMJType(lstCards[0]);
            foreach (var c in roundInfo.showCards)
            {
                if(c.cardType == type)
                {
                    c.showCards.Add(lstCards[0]);
                    c.mingType = EMingCardType.minggang;
                }
            }
        }

        /// <summary>
        /// Uses the lighter overload. It is true when the hand has any ready card types.
        /// </summary>
        public bool CheckShowBotton()
        {
            stCheckRoomItem room = new stCheckRoomItem();
            stCheckRoleItem role = new stCheckRoleItem();
            GetCheckRoomRoleInfo(room, role);
            var readyTypes = MJQueShenHelp.GetReadyCardTypes(role);
            if (readyTypes.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 只检查手牌和碰杠
        /// </summary>
        /// <param name="room"></param>
        /// <param name="role"></param>
        public void GetCheckRoomRoleInfo(stCheckRoomItem room, stCheckRoleItem role)
        {
            room.config = m_room.config;
            // Assigns roundInfo's list objects directly, where the three-argument overload appends
            // into the role's own lists.
            role.handCards = roundInfo.handCards;
            role.showCards = roundInfo.showCards;
            role.AlreadyBaoTing = roundInfo.bAlreadyBaoTing;
            role.lstReadyTypes = roundInfo.lstReadyInfo;
        }

        /// <summary>
        /// Robots get no gold, only a warning. Mirrored players are credited and the amount is also
        /// booked as system back-water and as global QueShen gold. Real players are credited, a
        /// positive amount raises a win event, and isFromSystem adds the amount to the buff
        /// accumulated value. None of the grain calls are awaited.
        /// </summary>
        public void AddGold(double gold, bool isFromSystem)
        {
            if(bRobot)
            {
                Log.LogSys.Warn("[雀神机器人][AddGold],镜像机器人错误");
            }
            else if(bInRobotHome)
            {
                var playerAttribute = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerAttributeGrain>(roleid.ToString());
                playerAttribute.AddTusd(gold, ETusdChangeType.queshen_player_settle);

                EventSystemBackWaterGold ev = new EventSystemBackWaterGold();
                ev.gold = gold;
                ev.type = EBackWaterType.QueShen;
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                GrainFactory.GetGrain<IGlobalThingsGrain>(0).AddQueShenGold(gold);
            }
            else
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                playerAttribute.AddTusd(gold, ETusdChangeType.queshen_player_settle);

                if (gold > 0)
                {
                    //使用金币   模拟大赢家
                    EventWinGoldMatchGame ev1 = new EventWinGoldMatchGame();
                    ev1.playerId = roleid;
                    GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev1);
                }

                if (isFromSystem)
                {
                    //记录平台赚的钱
                    var queshenGrain = GrainHelp.GrainFactory.GetGrain<IPlayerQueShenGrain>(roleid.ToString());
                    var task = queshenGrain.UpdatePlayerQueShenAccumulatedValue(m_room.config.matchid, gold, false);
                }
            }

        }

        /// <summary>
        /// Deducts up to the player's balance and returns the amount actually taken. Example: a
        /// balance of 30 against a request of 50 deducts and returns 30. It returns 0 for robots or
        /// when CheckDelTusd refuses. For mirrored players the deduction is booked as negative
        /// back-water. For real players with isFromSystem it is subtracted from the accumulated
        /// value.
        /// </summary>
        public async Task<double> DelGold(double delGold, bool isFromSystem)
        {
            if (bRobot)
            {
                Log.LogSys.Warn("[雀神机器人][DelGold],镜像机器人错误");
                return 0;
            }
            if(bInRobotHome)
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                var gold = await playerAttribute.GetTusd();
                if (gold < delGold)
                {
                    delGold = gold;
                }
                if (!await playerAttribute.CheckDelTusd(delGold, ETusdChangeType.queshen_player_settle))
                {
                    return 0;
                }

                EventSystemBackWaterGold ev = new EventSystemBackWaterGold();
                ev.gold = -delGold;
                ev.type = EBackWaterType.QueShen;
                var task2 = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                var task3 = GrainFactory.GetGrain<IGlobalThingsGrain>(0).AddQueShenGold(-delGold);
            }
            else
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                var gold = await playerAttribute.GetTusd();
                if (gold < delGold)
                {
                    delGold = gold;
                }
                if (!await playerAttribute.CheckDelTusd(delGold, ETusdChangeType.queshen_player_settle))
                {
                    return 0;
                }

                if (isFromSystem)
                {
                    //记录平台赚的钱
                    var queshenGrain = GrainHelp.GrainFactory.GetGrain<IPlayerQueShenGrain>(roleid.ToString());
                    var task1 = queshenGrain.UpdatePlayerQueShenAccumulatedValue(m_room.config.matchid, -delGold, false);
                }
            }
            return delGold;
        }


        /// <summary>
        /// Maps each card type that would complete the hand to the number of cards of that type
        /// this seat has not seen. The types come from the stored ready list after declaring ready,
        /// or are computed from hand and melds otherwise. Example: waiting on types A and B with
        /// three unseen A cards and none of B gives {A:3, B:0}.
        /// </summary>
        public Dictionary< EMJCardType, int> GetMapReadyItem()
        {
            Dictionary<EMJCardType, int> result = new Dictionary<EMJCardType, int>();
            var types = new List<EMJCardType>();
            if(roundInfo.bAlreadyBaoTing)
            {
                //已经报听了，直接从读牌数据里面查
                types = roundInfo.lstReadyInfo.ToList();
            }
            else
            {
                stCheckRoomItem room = new stCheckRoomItem();
                stCheckRoleItem role = new stCheckRoleItem();
                GetCheckRoomRoleInfo(room, role);
                types = MJQueShenHelp.GetReadyCardTypes(role).ToList();
            }

            if(types.Count == 0)
            {
                return result;
            }
            foreach (var type in types)
            {
                // TryAdd collapses duplicate types in the list.
                result.TryAdd(type, 0);
            }


            var seeCards = m_room.GetRoleNotSeeCardids(roleid);
            //记录没见过的牌
            foreach (var cardid in seeCards)
            {
                var type = HelpAsset.MJCardHelp.GetMJType(cardid);
                if (result.ContainsKey(type))
                {
                    result[type]++;
                }
            }

            return result;
        }
    }
}
