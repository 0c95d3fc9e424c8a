/*
 * Runs one two-player landlord card room whose roles, round info, seat pool and config are
 * serialized with protobuf. A round starts only once every role has finished loading: gold matches
 * charge a fee, round state is reset, a landlord is chosen, each role is dealt 17 cards, the start
 * notice is broadcast and the landlord gets the first turn. Each client play updates the bomb or
 * spring multipliers and either passes the turn to the other role or, when a hand empties, calls
 * Settle. Settle is also reached when a role leaves or, outside races, drops while not playing. It
 * computes scores, builds the settlement info, notifies clients, sends a race event, moves gold
 * and finally sets IsClose, which the hosting grain polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;
using HelpAsset.Landlord;
using Landlord;
using Orleans;
using Protocols;
using Protocols.LandlordOnline;
using ServerLib;
using StaticData;
using Utility;

namespace LandlordPk
{
    [ProtoBuf.ProtoContract]
    public class LandlordOnlineRoom
    {

        /// <summary>
        /// IsNull treats 0 as an unset room; the grain assigns the id before FirstInit.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public ulong roomUuid { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public List<LandlordOnlineRole> lstRoles = new List<LandlordOnlineRole>();

        [ProtoBuf.ProtoMember(3)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();

        // 下一局座位房间流水号，随机，从小到大排序
        [ProtoBuf.ProtoMember(4)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();

        [ProtoBuf.ProtoMember(5)]
        public RoomConfig config = new RoomConfig();

        /// <summary>
        /// Used to reach player attribute grains, for balance reads and fee or gold changes, and
        /// the event sender grain under key 0.
        /// </summary>
        private readonly IGrainFactory GrainFactory;

        /// <summary>
        /// Set only by RoomClose at the end of Settle; the grain's timer checks it once a second to
        /// deactivate.
        /// </summary>
        public bool IsClose = false;

        private Dictionary<int, int> mapHandCounts = new Dictionary<int, int>();


        void RoomClose()
        {
            IsClose = true;
        }

        /// <summary>
        /// The seat pool is filled here, before any AddRole call takes a seat from it.
        /// </summary>
        public LandlordOnlineRoom(IGrainFactory GrainFactory)
        {
            InitSeats();
            this.GrainFactory = GrainFactory;
        }

        //第一次创建玩家
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems, RoomConfig config)
        {
            foreach (var item in lstPlayerItems)
            {
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition, item.bInRobotHome);
            }

            this.config = config;
        }

        //获取之后初始化玩家
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                LandlordOnlineRole role = GetRole(item.playerId);
                if (role == null)
                    continue;

                if (item.isOffline)
                {
                    role.bManaged = true;
                    //客户端离线后回来了
                    OnClientLoadFinish(item.playerId);
                }
            }
        }

        /// <summary>
        /// Two seats exist, so two roles make the room full.
        /// </summary>
        public bool IsRoomFull() { return lstRoles.Count >= 2; }


        /// <summary>
        /// Each role's info is awaited one after another; TryAdd keeps the first entry if two roles
        /// share a roleid.
        /// </summary>
        public async Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (LandlordOnlineRole role in lstRoles)
            {
                stRoleItem item = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, item);
            }

            return mapResults;
        }

        /// <summary>
        /// The offline notice goes out before the role lookup, so the others are told even when the
        /// id is not seated here.
        /// </summary>
        public void OnRoleOffline(ulong playerId)
        {
            //通知所有其他人，我离线了
            RoomRoleOnlineOfflineNtf ntfSelf = new RoomRoleOnlineOfflineNtf();
            ntfSelf.roleid = playerId;
            ntfSelf.bOnline = false;
            ntfSelf.clientIp = "";
            SendRoomMsgEx(playerId, ntfSelf);

            LandlordOnlineRole role = GetRole(playerId);
            if (role == null) return;

            //1-比赛 2-金币
            if (config.bRace)
            {
                //比赛中，玩家离线
                if (role.IsLoadState)
                {
                    //让进行加载操作
                    OnClientLoadFinish(role.roleid);
                }
                role.bManaged = true;
            }
            else
            {
                //1-空闲 2-加载战斗 3-继续战斗 4-出牌中 5-等叫牌 6-结算中
                if (!role.IsPlaying)
                {
                    // A non-race role that drops while not playing ends the game at once, and its
                    // opponent is taken as winner.
                    HandleLeaveRoom(playerId);
                }
                else
                {
                    role.bManaged = true;
                }
            }
        }

        /// <summary>
        /// Coming back only clears management; the role's state is left as it was, so play resumes
        /// from where it stood.
        /// </summary>
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            //通知所有其他人，我上线了
            RoomRoleOnlineOfflineNtf ntfSelf = new RoomRoleOnlineOfflineNtf();
            ntfSelf.roleid = playerId;
            ntfSelf.bOnline = true;
            ntfSelf.clientIp = clientIp;
            SendRoomMsgEx(playerId, ntfSelf);


            //比赛中，如果断线了，进行了托管，然后又进来了，只要进行取消托管即可
            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return;

            if (role.bManaged)
            {
                role.bManaged = false;
            }
        }


        public void OnTick()
        {
            // A copied list is iterated, so the loop is not disturbed if a role's tick changes
            // lstRoles.
            foreach (LandlordOnlineRole role in lstRoles.ToList())
            {
                role.OnTick();
            }
        }


        public bool IsNull()
        {
            if (this.roomUuid == 0)
                return true;


            return false;
        }


        public List<ulong> RoomRoleIds => this.lstRoles.Select(item => item.roleid).ToList();

        /// <summary>
        /// The leaver always loses; with no other role seated the winner id is 0.
        /// </summary>
        public void HandleLeaveRoom(ulong roleid)
        {
            //结算
            roundInfo.settleInfo.winRoleId = GetWinnerId(roleid);
            Settle();
        }


        /// <summary>
        /// Returns the first role whose id differs, e.g. roles 11 and 22 with leaver 11 give 22; 0
        /// when no other role exists.
        /// </summary>
        public ulong GetWinnerId(ulong leaveRoleId)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == leaveRoleId)
                    continue;
                return item.roleid;
            }

            return 0;
        }

        /// <summary>
        /// Called for every role at the end of Settle; race rooms skip it and keep their roles.
        /// </summary>
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            if (config.bRace)
            {
                return;
            }

            LandlordOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }

        /// <summary>
        /// Builds the client snapshot; bSettle is derived from a non-zero winRoleId, so it reads
        /// false right after InitNewRound resets roundInfo.
        /// </summary>
        public RoomInfo GetRoomInfo()
        {
            RoomInfo info = new RoomInfo();
            info.roomUuid = this.roomUuid;

            foreach (LandlordOnlineRole role in lstRoles)
            {
                stRoomRoleInfo item = role.roomRoleInfo;
                info.mapRoles.TryAdd(item.roleid, item);
            }


            info.config = config;
            info.lastOutCardItem = roundInfo.lastOutCardItem;

            info.lordRoleId = roundInfo.lordRoleId;


            info.bSettle = roundInfo.settleInfo.winRoleId != 0;
            info.settleInfo = roundInfo.settleInfo;

            return info;
        }


        public LandlordOnlineRole GetRole(ulong roleid)
        {
            foreach (LandlordOnlineRole role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                   return role; 
                }
            }

            return null;
        }
        
        // 得到另一家
        public LandlordOnlineRole GetExRole(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role;
                }
            }

            return null;
        }

        public ulong GetExRoleid(ulong roleid)
        {
            foreach (LandlordOnlineRole role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role.roleid;
                }
            }

            return 0;
        }

        //游戏中没死的人
        public List<LandlordOnlineRole> playRoles
        {
            get { return lstRoles.Where(role => role.IsPlaying).ToList(); }
        }

        /// <summary>
        /// Init(this) links the role to the room before its fields are set; if no seat is left the
        /// role is created but never added.
        /// </summary>
        public void AddRole(ulong roleid, string nickname, bool bRobot, int raceTotalPosition, bool bInRobotHome)
        {
            LandlordOnlineRole role = new LandlordOnlineRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.RoomRoleStateFree;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            role.bInRobotHome = bInRobotHome;

            ESeatPosition seat = GetOneSeat();
            if (seat == ESeatPosition.SeatPositionNull)
                return;

            role.direction = seat;


            lstRoles.Add(role);
        }


        /// <summary>
        /// 0 while no landlord is found, as before the first round picks one.
        /// </summary>
        public int lordScales
        {
            get
            {
                if (lordRole == null) return 0;
                return lordRole.roundInfo.scales;
            }
        }

        /// <summary>
        /// Sums the scales of every role that is not the landlord.
        /// </summary>
        public int peasantScales
        {
            get
            {
                int scales = 0;
                foreach (LandlordOnlineRole role in lstRoles)
                {
                    if (!role.IsLandlord)
                    {
                        scales += role.roundInfo.scales;
                    }
                }

                return scales;
            }
        }

        public void RefreshAllRoleTotalScales()
        {
            foreach (LandlordOnlineRole role in lstRoles)
            {
                role.NotifyTotalScales();
            }
        }

        /// <summary>
        /// 初始化座位
        /// </summary>
        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.SeatPositionLeft);
            poolSeats.Add(ESeatPosition.SeatPositionRight);
        }

        /// <summary>
        /// The pool is sorted before each take, so the lowest enum value is handed out first even
        /// after ReturnSeat appends out of order.
        /// </summary>
        public ESeatPosition GetOneSeat()
        {
            if (poolSeats.Count < 1)
            {
                return ESeatPosition.SeatPositionNull;
            }

            poolSeats.Sort();

            ESeatPosition seat = poolSeats[0];
            poolSeats.Remove(seat);
            return seat;
        }

        public void ReturnSeat(ESeatPosition seat)
        {
            poolSeats.Add(seat);
        }

        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (LandlordOnlineRole role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }

        //除了自己之外的广播
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (LandlordOnlineRole role in lstRoles)
            {
                if (role.roleid == roleid)
                    continue;

                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// 结算
        /// </summary>
        /// <returns></returns>
        public async void Settle()
        {
            //这个状态一定要在进行其他操作之前设置
            //否则之前的扣卡心跳包来了，会找比赛服，从而重新调用方法导致死循环
            ChangeRoleStateToSettle();

            //先准备好结算信息
            await SettleCalScore();

            GetRoundSettleInfo();

            //通知结算
            await SendSettleNtf();

            RaceSettle();

            await GoldSettle();


            // RoomRoleIds is a copied list, so leaving roles cannot disturb this loop.
            foreach (var roleid in RoomRoleIds)
            {
                HandleLeaveRoomInternal(roleid);
            }

            RoomClose();
        }


        /// <summary>
        /// In gold matches the loser's loss is capped at their current balance and the winner
        /// receives exactly that amount. Example: loser score -500 with balance 300 gives loser
        /// -300 and winner +300. A zero score counts as neither side; with no loser, delGold stays
        /// 0 and the winner is set to 0.
        /// </summary>
        private async Task SettleCalScore()
        {
            foreach (LandlordOnlineRole role in this.lstRoles)
            {
                role.roundInfo.score = role.CalChangeScore();
            }

            //1-比赛 2-金币场
            if (config.bGoldMatch)
            {
                LandlordOnlineRole loseRole = null;
                LandlordOnlineRole winRole = null;
                foreach (var role in lstRoles)
                {
                    if (role.roundInfo.score < 0)
                    {
                        loseRole = role;
                    }
                    else if (role.roundInfo.score > 0)
                    {
                        winRole = role;
                    }
                }

                double delGold = 0;
                if (loseRole != null)
                {
                    delGold = -loseRole.roundInfo.score;
                    var grain = GrainFactory.GetGrain<IPlayerAttributeGrain>(loseRole.roleid.ToString());
                    double curGold = await grain.GetTusd();
                    if (curGold < delGold)
                    {
                        delGold = curGold;
                    }

                    loseRole.roundInfo.score = -delGold;
                }

                if (winRole != null)
                {
                    winRole.roundInfo.score = delGold;
                }
            }
        }

        //玩家的金币变动后，在此结算
        private async Task GoldSettle()
        {
            if (!config.bGoldMatch)
            {
                return;
            }

            foreach (var thisRole in lstRoles)
            {
                if (thisRole.roundInfo.score > 0)
                {
                    thisRole.AddGold(thisRole.roundInfo.score);
                }
                else
                {
                    var loseGold = await thisRole.DelGold(-thisRole.roundInfo.score);
                }
            }
        }

        /// <summary>
        /// Appends one remaining-cards record and one settle entry per role; spring flags are
        /// filled only for gold matches.
        /// </summary>
        private void GetRoundSettleInfo()
        {
            foreach (LandlordOnlineRole role in this.lstRoles)
            {
                //本轮剩余手牌
                stRoleCardItem roleCardItem = new stRoleCardItem();
                roleCardItem.RecordCard(role.roleid, role.roundInfo.handCards.ToList());
                roundInfo.settleInfo.remainCardLst.Add(roleCardItem);

                stRoleSettleInfo item = new stRoleSettleInfo();
                item.roleid = role.roleid;
                item.nickName = role.nickName;
                item.bottomScore = config.bottomGold;
                item.changeGT = role.roundInfo.score;
                item.totalScales = roundInfo.publicScales.totalScales;
                item.bLandlord = role.IsLandlord;
                item.handCards = role.roundInfo.handCards;
                roundInfo.settleInfo.lstSettleRoles.Add(item);
            }

            roundInfo.settleInfo.lordRoleId = roundInfo.lordRoleId;

            // 1-比赛 2-金币
            if (config.bGoldMatch)
            {
                roundInfo.settleInfo.bSpring = this.isSpring;
                roundInfo.settleInfo.bRSpring = this.isRSpring;
            }
        }

        /// <summary>
        /// Resolved from lordRoleId on each read, so it is null until InitLandlord has chosen a
        /// landlord.
        /// </summary>
        public LandlordOnlineRole lordRole
        {
            get
            {
                LandlordOnlineRole role = GetRole(roundInfo.lordRoleId);
                return role;
            }
        }


        //春天：地主牌打空，农民一手牌都没出
        public bool isSpring
        {
            // True only when the landlord has emptied their hand and no role counted as farmer has
            // played even once.
            get
            {
                if (this.lordRole == null) return false;

                if (this.lordRole.roundInfo.handCards.Count != 0)
                {
                    return false;
                }

                foreach (var role in lstRoles)
                {
                    if (role.IsFarmer)
                    {
                        if (role.roundInfo.handOutCardTimes >= 1)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        //反春：地主只出一手牌，农民牌打空
        public bool isRSpring
        {
            // True when the landlord played at most one hand and at least one farmer has emptied
            // theirs.
            get
            {
                if (this.lordRole == null) return false;

                if (this.lordRole.roundInfo.handOutCardTimes >= 2)
                {
                    return false;
                }

                foreach (var role in lstRoles)
                {
                    if (role.IsFarmer)
                    {
                        if (role.roundInfo.handCards.Count == 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        private async Task SendSettleNtf()
        {
            // Settlement notices are awaited one role at a time, over a copy of the list.
            foreach (LandlordOnlineRole role in lstRoles.ToList())
            {
                await role.SendSettleNtf();
            }
        }

        private void RaceSettle()
        {
            //比赛逻辑处理
            if (!config.bRace)
                return;


            // Each player's win flag comes from settleInfo.winRoleId, which every path into Settle
            // sets beforehand.
            EventRaceRoundSettle racePkSettle = new EventRaceRoundSettle();
            racePkSettle.raceType = config.raceType;
            racePkSettle.raceUuid = config.raceUuid;
            racePkSettle.roomUuid = roomUuid;

            foreach (var role in lstRoles)
            {
                EventRaceRoundSettle.PlayerInfo info = new EventRaceRoundSettle.PlayerInfo();
                info.playerid = role.roleid;
                info.bWin = role.roleid == roundInfo.settleInfo.winRoleId;
                racePkSettle.playerInfoLst.Add(info);
            }
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(racePkSettle);
        }


        /// <summary>
        /// Passes the turn: the given role gets the playing state and every other role waits,
        /// whether or not the given role is the landlord.
        /// </summary>
        public void ChangeRoleState(ulong putCardRoleid)
        {
            foreach (LandlordOnlineRole role in this.lstRoles)
            {
                if (role.roleid == putCardRoleid)
                {
                    role.roleState = ERoomRoleState.RoomRoleStateLordHandCard;
                }
                else
                {
                    role.roleState = ERoomRoleState.RoomRoleStateWaitLordHandCard;
                }
            }
        }

        /// <summary>
        /// 有玩家死亡，结算阶段
        /// </summary>
        public void ChangeRoleStateToSettle()
        {
            foreach (LandlordOnlineRole role in this.lstRoles)
            {
                role.roleState = ERoomRoleState.RoomRoleStateSettle;
            }
        }

        /// <summary>
        /// 处理来自客户端的出牌请求
        /// </summary>
        /// <param name="lstCards"></param>
        /// <param name="bHandOut"></param>
        public void OnClientHandOutCard(ulong playerId, List<uint> lstCards, bool bHandOut)
        {
            // 牌型变化
            ECardFormType handOutType = LandlordHelp.GetCardFormType(lstCards);
            if (handOutType == ECardFormType.CardFormTypeBomb ||
                                    handOutType == ECardFormType.CardFormTypeKingBomb)
            {
                roundInfo.publicScales.bombScales *= 2;
                // 重新计算倍数
                RefreshAllRoleTotalScales();
            }

            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return;

            if (role.bFirst) role.bFirst = false;
            LandlordOnlineRole exRole = GetExRole(playerId);
            if (exRole == null)
                return;

            //广播该玩家的出牌状态
            LandlordHandOutCardNtf handOutNtf = new LandlordHandOutCardNtf();
            handOutNtf.roleid = playerId;
            handOutNtf.bHandOut = bHandOut;
            handOutNtf.cardForm = handOutType;
            handOutNtf.lstCards = lstCards;
            SendRoomMsgEx(playerId, handOutNtf);


            // A pass hands the turn over without recording cards, so lastOutCardItem still holds
            // the previous play that the next player must beat.
            if (bHandOut)
            {
                role.roundInfo.handOutCardTimes++;
                role.roundInfo.RemoveHandCards(lstCards);
                //有的人的牌一定要出光
                if (role.roundInfo.handCards.Count == 0)
                {
                    //下面可能是派奖环节
                    if (isSpring ||  isRSpring)
                    {
                        // The spring doubling happens before Settle, so settlement and the
                        // refreshed totals include it.
                        this.roundInfo.publicScales.springScales *= 2;
                        // 重新计算倍数
                        RefreshAllRoleTotalScales();
                    }

                    // The final cards are recorded before Settle so the room snapshot shows the
                    // winning play.
                    roundInfo.lastOutCardItem.RecordCard(playerId, lstCards);
                    roundInfo.winRoleId = playerId;
                    roundInfo.settleInfo.winRoleId = playerId;
                    Settle();
                }
                else
                {
                    roundInfo.lastOutCardItem.RecordCard(playerId, lstCards);
                    ChangeRoleState(exRole.roleid);
                    exRole.NotifyNeedHandOutCardToAll();
                }
            }
            else
            {
                ChangeRoleState(exRole.roleid);
                exRole.NotifyNeedHandOutCardToAll();
            }
        }




        /// <summary>
        /// 客户端下载好了所有资源
        /// </summary>
        /// <param name="playerId"></param>
        public void OnClientLoadFinish(ulong playerId)
        {
            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return;

            Log.LogSys.Warn($"[OnClientLoadFinish],playerId={playerId},nickName={role.nickName}");
            //保护加载战斗状态
            if (!role.IsLoadState) return;


            role.roleState = ERoomRoleState.RoomRoleStateOverLoad;


            LandlordOverLoadNtf ntf = new LandlordOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);


            if (IsAllRoleOverLoad)
            {
                Log.LogSys.Warn($"[OnClientLoadFinish],IsAllRoleOverLoad");
                StartNewRound();
            }
        }

        /// <summary>
        /// Needs every seated role to have loaded; on an empty list All returns true.
        /// </summary>
        public bool IsAllRoleOverLoad
        {
            get { return lstRoles.All(role => role.IsOverloadState); }
        }


        /// <summary>
        /// 玩家主动要求离开房间
        /// </summary>
        /// <param name="playerId"></param>
        public void OnClientLeaveRoom(ulong playerId)
        {
            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return;


            //离开通知
            LandlordLeaveRoomNtf ntf = new LandlordLeaveRoomNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);
            HandleLeaveRoom(role.roleid);
        }

        /// <summary>
        /// The fee is taken first; InitNewRound must run before the notices because GetRoomInfo and
        /// SendNeedOutCardNtf read the new roundInfo and landlord.
        /// </summary>
        public void StartNewRound()
        {
            DelRoomCost();

            InitNewRound();
            SendRoundStartNtf();
            SendNeedOutCardNtf();


            RecordGameStart();
        }

        /// <summary>
        /// Fee per human role is bottomGold times f_backwater percent, e.g. bottomGold 100 and
        /// f_backwater 5 give 5; robots pay nothing, and a missing match config skips the fee
        /// entirely.
        /// </summary>
        private void DelRoomCost()
        {
            if (!config.bGoldMatch)
            {
                return;
            }

            t_match cfg = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
            if (cfg == null)
                return;


            //押注一次
            double backWater = cfg.f_backwater * 1f / 100f;
            double delGold = config.bottomGold * backWater;

            foreach (var role in lstRoles)
            {
                if (role.bRobot)
                    continue;
                var playerAttr = GrainFactory.GetGrain<IPlayerAttributeGrain>(role.roleid.ToString());
                playerAttr.CheckDelTusd(delGold, ETusdChangeType.MatchFee);

                //com_match_fee消息触发活动
                var h = new EventRoleGoldThreeRebate();
                h.roleid = role.roleid;
                h.money = delGold;
                GrainFactory.GetGrain<IEventSender>(0)
                    .SendEvent(h);
            }
        }

        /// <summary>
        /// 先把17张牌获得
        /// </summary>
        /// <param name="randomCards"></param>
        /// <returns></returns>
        private List<uint> Get17Cards(List<uint> randomCards)
        {
            List<uint> handCards = randomCards.GetRange(0, 17);
            randomCards.RemoveRange(0, 17);
            return handCards;
        }


        /// <summary>
        /// Card ids run from 1 to 54 before being passed through Random.
        /// </summary>
        private List<uint> RandomCards()
        {
            //获得一副洗乱的牌
            List<uint> cards = new List<uint>();
            for (uint i = 1; i <= 54; i++)
            {
                cards.Add(i);
            }


            return cards.Random();
        }

        /// <summary>
        /// 初始化下一把
        /// </summary>
        private void InitNewRound()
        {
            roundInfo = new RoomRoundInfo();
            foreach (LandlordOnlineRole role in lstRoles)
            {
                role.roundInfo = new RoleRoundInfo();
            }

            //随机发牌
            InitLandlord();
            InitCards();
        }

        private void Test()
        {

        }

        //牌初始化
        private bool InitCards()
        {
            List<uint> randomCards = RandomCards();
            double robot_score = 0;
            double role_score = 0;
            bool bRobot = false;

            foreach (LandlordOnlineRole role in lstRoles)
            {
                List<uint> list17 = Get17Cards(randomCards);
                //排序
                role.roundInfo.SetHandCards(list17);

                role.roleState = (role.roleid == roundInfo.lordRoleId)? ERoomRoleState.RoomRoleStateLordHandCard : ERoomRoleState.RoomRoleStateWaitLordHandCard;

                if (role.bRobot)
                {
                    bRobot = true;
                    robot_score = HandCardHelp.CalCardFormsScore(role.roundInfo.handCards.ToList());
                    
                }
                else
                {
                    role_score = HandCardHelp.CalCardFormsScore(role.roundInfo.handCards.ToList());
                }

            }

            if (!bRobot)
            {
                return true;
            }

            if (robot_score > role_score)
            {
                return true;
            }

            if (lstRoles.Count != 2) return false;

            List<uint> swap = lstRoles[0].roundInfo.handCards;
            lstRoles[0].roundInfo.SetHandCards(lstRoles[1].roundInfo.handCards);
            lstRoles[1].roundInfo.SetHandCards(swap);

            return true;
        }

        /// <summary>
        /// 确定地主
        /// </summary>
        private void InitLandlord()
        {
            if (lstRoles.Count < 2) return;

            if (lstRoles[0].CheckLandlordPercent())
            {
                roundInfo.lordRoleId = lstRoles[0].roleid;
                lstRoles[0].bFirst = true;
            }
            else
            {
                roundInfo.lordRoleId = lstRoles[1].roleid;
                lstRoles[1].bFirst = true;
            }
        }

        /// <summary>
        /// 在开始的时候通知玩家
        /// </summary>
        public void SendRoundStartNtf()
        {
            Log.LogSys.Warn($"[SendRoundStartNtf],step1");
            LandlordRoundStartNtf ntf = new LandlordRoundStartNtf();
            ntf.roomInfo = GetRoomInfo();
            SendRoomMsg(ntf);
        }

        //重要函数，主要用来通知某个人可以出牌了
        private void SendNeedOutCardNtf()
        {
            LandlordOnlineRole role = GetRole(roundInfo.lordRoleId);
            if (role == null)
                return;

            ChangeRoleState(role.roleid);
            role.NotifyNeedHandOutCardToAll();
        }

        /// <summary>
        /// 记录游戏开始
        /// </summary>
        private void RecordGameStart()
        {
            foreach (LandlordOnlineRole role in lstRoles)
            {
                role.RecordGameStart();
            }

            var host = GrainFactory.GetGrain<IEventSender>(0);

            EventGameStartSuccess evt = new EventGameStartSuccess
            {
                gameType = EGameType.LandlordOnline
            };
            host.SendEvent(evt);
        }


        public bool RoleIsPlaying(ulong playerId)
        {
            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return false;

            return role.IsPlaying;
        }

        public bool RoleIsHandOutCardState(ulong playerId)
        {
            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return false;

            return role.IsHandOutCard;
        }

        /// <summary>
        /// Each requested card is checked against the hand on its own; an empty list returns true.
        /// </summary>
        public bool RoleHasHandCard(ulong playerId, List<uint> lstCards)
        {
            LandlordOnlineRole role = GetRole(playerId);
            if (role == null)
                return false;

            foreach (uint val in lstCards)
            {
                if (!role.roundInfo.HasHandCard(val))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A play is free when nothing has been recorded yet (roleid 0) or the last play was the
        /// player's own; otherwise it must beat lastOutCardItem, e.g. after the opponent plays, a
        /// pair must beat their pair.
        /// </summary>
        public bool RoleCanHandCard(ulong playerId, List<uint> lstCards)
        {
            //判断牌型上的逻辑是否满足
            if (roundInfo.lastOutCardItem.roleid !=0 &&
                roundInfo.lastOutCardItem.roleid != playerId &&!
                LandlordHelp.IsGreaterCards(lstCards, roundInfo.lastOutCardItem.lstCards))
            {
                return false;
            }

            return true;
        }
    }
}
