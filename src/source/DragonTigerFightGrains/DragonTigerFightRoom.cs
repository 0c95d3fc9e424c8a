/*
 * Runs one Dragon Tiger room in memory, holding its roles, the free-seat pool, the current and
 * previous round state and the recent results, and protobuf-net serializes the fields tagged
 * ProtoMember. FirstInit loads limits and the first roles and starts a round. From then on OnTick
 * drives a two-state cycle: WaitSelect lasts 30 seconds while players bet and bid for the bank,
 * then cards are dealt and GoldSettle pays out; Settle then lasts 13 seconds before StartNewRound
 * picks the next banker. Client handlers change that shared state and broadcast notices to room
 * members. Robot departures after each settlement are reported to the IDragonTigerCenter grain,
 * and the per-round expectation that can steer the deal comes from IGlobalThingsGrain.
 */
using GameLib;
using Log;
using Orleans;
using Orleans.Core;
using Protocols;
using Protocols.DragonTigerFight;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;
using AdventureGrainInterfaces;
using Event;
using StaticData;
using HelpAsset.DragonTigerFight;

namespace DragonTigerFight
{
    /// <summary>
    /// Only members tagged ProtoMember 1 to 8 go through protobuf-net serialization; GrainFactory,
    /// IsClose and bShowingCard stay in memory and start at their defaults on a fresh instance.
    /// </summary>
    [ProtoContract]
    public class DragonTigerFightRoom
    {
        /// <summary>
        /// Orleans grain factory used to reach the global things grain, the event sender and the
        /// Dragon Tiger center grain; AddRole hands the same factory to each new role.
        /// </summary>
        private IGrainFactory GrainFactory;
        /// <summary>
        /// Fills the free-seat pool with all eight seats before storing the factory; FirstInit
        /// refills it, so a room that runs FirstInit starts with every seat free.
        /// </summary>
        public DragonTigerFightRoom(IGrainFactory GrainFactory)
        {
            InitSeats();

            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Zero means no room has been assigned; IsNull tests for exactly that value.
        /// </summary>
        [ProtoMember(1)]
        public UInt64 roomUuid { get; set; }

        /// <summary>
        /// Every role in the room, seated or not, robot or real. Lookups by id scan it in order and
        /// return the first match, and the seat and robot views below are rebuilt from it on each
        /// access.
        /// </summary>
        [ProtoMember(2)]
        public List<DragonTigerFightRole> lstRoles = new List<DragonTigerFightRole>();

        /// <summary>
        /// Set only through RoomClose and not serialized.
        /// </summary>
        public bool IsClose = false;
        private void RoomClose()
        {
            IsClose = true;
        }

        /// <summary>
        /// Sets up a fresh room: resets the seat pool, copies limits from the static Dragon Tiger
        /// config into config, adds the three role groups, then starts the first round. The groups
        /// get robot types One, Two and Three, which the leave checks after each settlement treat
        /// differently; only the third group tries to sit, and each of those gets a seat only if
        /// one is free and its gold reaches SitDownMinGold.
        /// </summary>
        public void FirstInit(List<stRoomRoleItem> noSeatItems1, List<stRoomRoleItem> noSeatItems2, List<stRoomRoleItem> seatItems)
        {
            InitSeats();

            var staticRoomCfg = StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig;
            config.maxPlayerCount = staticRoomCfg.MaxPlayerCount;
            config.robotBaseGold = staticRoomCfg.RobotBaseGold;
            config.sitDownMinGold = staticRoomCfg.SitDownMinGold;
            config.robBankerMinGold = staticRoomCfg.BankMinGold;

            foreach (var item in noSeatItems1)
            {
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, eRobotType.One);
            }

            foreach (var item in noSeatItems2)
            {
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, eRobotType.Two);
            }

            foreach (var item in seatItems)
            {
                DragonTigerFightRole role = AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, eRobotType.Three);
                SetRoleSeat(role);
            }

            // StartNewRound comes last so banker selection and the round-start notice see every
            // role just added.
            StartNewRound();
        }

        /// <summary>
        /// Uses the fixed limit of 100 roles, counting robots and unseated roles alike.
        /// </summary>
        public bool IsRoomFull()
        {
            return lstRoles.Count >= 100;
        }

        /// <summary>
        /// The offline notice goes to everyone except the player. A seated player also gives up the
        /// seat, which returns to the free pool, and the room gets a seat refresh; the role itself
        /// stays in lstRoles until RemoveRole.
        /// </summary>
        public void OnRoleOffline(UInt64 playerId)
        {
            var msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = false;
            msg.clientIp = "";
            this.SendRoomMsgEx(playerId, msg);

            DragonTigerFightRole role = GetRole(playerId);
            if (role == null)
                return;

            if (SeatRoleIds.Contains(playerId))
            {
                ReturnSeat(role.seat);
                role.seat = ESeatPosition.None;
                SendRefrshSeatRoleInfos();
            }
        }

        /// <summary>
        /// Tells every other role that the player is back, with the client IP; a seat given up when
        /// going offline is not restored.
        /// </summary>
        public void OnRoleOnline(UInt64 playerId,string clientIp)
        {
            var msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = true;
            msg.clientIp = clientIp;
            this.SendRoomMsgEx(playerId, msg);

            DragonTigerFightRole role = GetRole(playerId);
            if (role == null)
                return;
        }

        /// <summary>
        /// A room whose roomUuid is still 0 counts as empty.
        /// </summary>
        public bool IsNull()
        {
            if (roomUuid == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Binds the new role to this room through Init before filling in its fields, then appends
        /// it without checking for an existing role with the same id; GetRole would keep returning
        /// the earlier one in that case.
        /// </summary>
        public DragonTigerFightRole AddRole(UInt64 roleid, string nickname, string weixinHeadImgUrl, double gold, Protocols.ERoleSex sex, Boolean bRobot,eRobotType robotType)
        {
            var role = new DragonTigerFightRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.weixinHeadImgUrl = weixinHeadImgUrl;
            role.gold = gold;
            role.sex = sex;
            role.bRobot = bRobot;
            role.robotType = robotType;
            lstRoles.Add(role);
            return role;
        }

        /// <summary>
        /// Builds the full snapshot a client needs to draw the room: state, countdown, pools, up to
        /// ten recent deals, history, seated roles keyed by seat, the caller's own info and the
        /// banker. selfRoleId defaults to 0, and selfInfo is left unset when no role matches it.
        /// </summary>
        public Protocols.DragonTigerFight.RoomInfo GetRoomInfo(UInt64 selfRoleId = 0)
        {
            Protocols.DragonTigerFight.RoomInfo roomInfo = new Protocols.DragonTigerFight.RoomInfo();
            roomInfo.roomUuid = roomUuid;
            roomInfo.roomConfig = config;
            roomInfo.roomType = Protocols.ERoomType.USD;
            roomInfo.roomPlayState = roundInfo.roomPlayState;

            roomInfo.lastCardDeatilInfoLst.AddRange(lastCardDetailInfoLst);

            roomInfo.goldPool = roundInfo.goldPool;

            roomInfo.remainSecond = RemainSecond;

            roomInfo.historyInfo = historyInfo;

            // TryAdd keeps the first role found for a seat if two roles ever report the same one.
            foreach (var seatRoleId in SeatRoleIds)
            {
                DragonTigerFightRole role = GetRole(seatRoleId);
                if (role == null)
                    continue;

                var item = role.roomRoleInfo;

                roomInfo.mapRoles.TryAdd(role.seat, item);
            }

            DragonTigerFightRole selfRole = GetRole(selfRoleId);
            if (selfRole != null)
            {
                roomInfo.selfInfo = selfRole.roomRoleInfo;
            }

            var bankerRole = GetRole(BankerId);
            if (bankerRole != null)
            {
                roomInfo.bankerRole = bankerRole.roomRoleInfo;
            }

            return roomInfo;
        }

        /// <summary>
        /// Awaits each role's info in turn. The map is keyed by seat, so every unseated role shares
        /// ESeatPosition.None and only the first of them is kept; TryAdd drops the rest without
        /// error.
        /// </summary>
        public async Task<Dictionary<ESeatPosition, Protocols.stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ESeatPosition, Protocols.stRoleItem> mapResults = new Dictionary<ESeatPosition, Protocols.stRoleItem>();
            foreach (var role in lstRoles)
            {
                Protocols.stRoleItem item = await role.GetRoleInfo();
                mapResults.TryAdd(role.seat, item);
            }

            return mapResults;
        }

        /// <summary>
        /// Linear scan returning null when no role has the id; callers treat null as nothing to do.
        /// </summary>
        public DragonTigerFightRole GetRole(UInt64 roleid)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// The seat goes back to the pool before HandleLeaveRoom runs, and the refresh is sent
        /// after removal, so the leaving role does not receive it. Unknown ids do nothing.
        /// </summary>
        public void RemoveRole(UInt64 roleid)
        {
            DragonTigerFightRole role = GetRole(roleid);
            if (role == null)
                return;

            lstRoles.Remove(role);
            ReturnSeat(role.seat);
            role.HandleLeaveRoom();
            SendRefrshSeatRoleInfos();
        }

        /// <summary>
        /// poolSeats holds free seats only: sitting removes a seat from it, and leaving or being
        /// kicked puts it back at the end.
        /// </summary>
        public void InitSeats()
        {
            poolSeats.Clear();
            poolSeats.Add(ESeatPosition.North);
            poolSeats.Add(ESeatPosition.NorthEast);
            poolSeats.Add(ESeatPosition.East);
            poolSeats.Add(ESeatPosition.SouthEast);
            poolSeats.Add(ESeatPosition.South);
            poolSeats.Add(ESeatPosition.SouthWeat);
            poolSeats.Add(ESeatPosition.West);
            poolSeats.Add(ESeatPosition.NorthWest);
        }

        public void RemoveSeat(ESeatPosition seat)
        {
            if (seat == ESeatPosition.None)
                return;
            poolSeats.Remove(seat);
        }

        /// <summary>
        /// None is ignored so unseated roles can call this freely. The seat is appended, so the
        /// pool order shifts as seats come and go, and CheckRobotFindSeat's use of poolSeats[0]
        /// follows that order.
        /// </summary>
        public void ReturnSeat(ESeatPosition seat)
        {
            if (seat == ESeatPosition.None)
                return;
            poolSeats.Add(seat);
        }

        /// <summary>
        /// True only for a real position that is currently free.
        /// </summary>
        public bool HasSeat(ESeatPosition seat)
        {
            if (seat == ESeatPosition.None) return false;
            return poolSeats.Contains(seat);
        }

        /// <summary>
        /// Returns the id of the role in seat, or 0 when it is empty; None never matches because
        /// SeatRoleIds holds only seated roles.
        /// </summary>
        public ulong GetSeatHasRoleid(ESeatPosition seat)
        {
            foreach (var seatRoleId in SeatRoleIds)
            {
                DragonTigerFightRole role = GetRole(seatRoleId);
                if (role != null)
                {
                    if (role.seat == seat)
                    {
                        return role.roleid;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// False when either role is missing; otherwise a strict gold comparison, so equal gold
        /// gives false.
        /// </summary>
        public Boolean IsBigSeatRoleGold(UInt64 selfRoleId, UInt64 otherRoleId)
        {
            var selfRole = GetRole(selfRoleId);
            if (selfRole == null)
                return false;
            var otherRole = GetRole(otherRoleId);
            if (otherRole == null)
                return false;

            return selfRole.gold > otherRole.gold;
        }

        /// <summary>
        /// These views build a new list from lstRoles on every access, so they always reflect
        /// current seats and can be held while lstRoles changes, but each access costs a full scan.
        /// </summary>
        public List<UInt64> NoSeatRoleIds
        {
            get
            {
                return lstRoles.Where(item => item.seat == ESeatPosition.None).Select(item => item.roleid).ToList();
            }
        }

        public List<DragonTigerFightRole> NoSeatRoles
        {
            get
            {
                return lstRoles.Where(item => item.seat == ESeatPosition.None).ToList();
            }
        }

        public List<UInt64> SeatRoleIds
        {
            get
            {
                return lstRoles.Where(item => item.seat != ESeatPosition.None).Select(item => item.roleid).ToList();
            }
        }

        public List<DragonTigerFightRole> SeatRoles
        {
            get
            {
                return lstRoles.Where(item => item.seat != ESeatPosition.None).ToList();
            }
        }

        /// <summary>
        /// Seated roles that are not robots; HandKickSeatRole checks only these.
        /// </summary>
        public List<DragonTigerFightRole> SeatRealRoles
        {
            get
            {
                return SeatRoles.Where(item => item.bRobot == false).ToList();
            }
        }

        public List<UInt64> RobotIds
        {
            get
            {
                return lstRoles.Where(item => item.bRobot == true).Select(item => item.roleid).ToList();
            }
        }

        public List<DragonTigerFightRole> lstRobots
        {
            get
            {
                return lstRoles.Where(item => item.bRobot == true).ToList();
            }
        }

        public List<UInt64> SeatRobotIds
        {
            get
            {
                return SeatRoles.Where(item => item.bRobot == true).Select(item => item.roleid).ToList();
            }
        }

        public List<UInt64> NoSeatRobotIds
        {
            get
            {
                return NoSeatRoles.Where(item => item.bRobot == true).Select(item => item.roleid).ToList();
            }
        }

        /// <summary>
        /// Sends msg to every role in the room, the acting role included.
        /// </summary>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Same as SendRoomMsg but skips roleid, for notices about that role's own action.
        /// </summary>
        public void SendRoomMsgEx(UInt64 roleid, ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                    continue;
                item.SendMsgToClient(msg);
            }
        }

        //是否在结算状态
        public Boolean IsSettleState
        {
            get
            {
                if (roundInfo.roomPlayState != ERoomPlayState.Settle)
                    return false;
                return true;
            }
        }

        //是否在等待玩家选牌状态
        public Boolean IsWaitSelectState
        {
            get
            {
                if (roundInfo.roomPlayState != ERoomPlayState.WaitSelect)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// False for unknown roles; otherwise whether the role placed any chip this round, a flag
        /// OnClientConfirmChip sets and StartNewRound clears by replacing the role's roundInfo.
        /// </summary>
        public bool IsRoleBottomChip(ulong playerId)
        {
            DragonTigerFightRole role = GetRole(playerId);
            if (role == null)
                return false;
            return role.roundInfo.bBottomChip;
        }

        /// <summary>
        /// Banker of the round in progress; 0 after selection means nobody could bank, and
        /// BankGoldEnough then refuses every chip.
        /// </summary>
        public ulong BankerId
        {
            get
            {
                return roundInfo.bankerId;
            }
        }

        /// <summary>
        /// State of the round in progress: play state and its start time, banker, bet pools, chip
        /// records, cards and settlement results. StartNewRound replaces it wholesale, so anything
        /// needed across rounds must be copied into lastRoundInfo first.
        /// </summary>
        [ProtoMember(3)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();

        /// <summary>
        /// Carries the previous banker id, which HandSelectBanker uses to decide whether that
        /// banker may continue.
        /// </summary>
        [ProtoMember(8)]
        public RoomLastRoundInfo lastRoundInfo = new RoomLastRoundInfo();

        //房间配置
        [ProtoMember(7)]
        public Protocols.DragonTigerFight.RoomConfig config = new Protocols.DragonTigerFight.RoomConfig();

        [ProtoMember(4)]
        public List<Protocols.DragonTigerFight.ESeatPosition> poolSeats = new List<ESeatPosition>();

        /// <summary>
        /// Most recent deals, oldest first, capped at ten by AddLatelyCardDetailInfo.
        /// </summary>
        [ProtoMember(5)]
        public List<Protocols.DragonTigerFight.LastCardDetailInfo> lastCardDetailInfoLst = new List<Protocols.DragonTigerFight.LastCardDetailInfo>();

        /// <summary>
        /// Running win counts per result, cleared once their total reaches 1000.
        /// </summary>
        [ProtoMember(6)]
        public Protocols.DragonTigerFight.HistoryInfo historyInfo = new Protocols.DragonTigerFight.HistoryInfo();

        /// <summary>
        /// Each call advances the round state machine by at most one step, then ticks every role.
        /// The role loop runs over a copy so that additions or removals during the loop cannot
        /// break enumeration, since changing a List inside foreach throws.
        /// </summary>
        public void OnTick()
        {
            if (IsWaitSelectState)
            {
                //等待状态检测倒计时
                CheckWatiSelectState();
            }
            else if (IsSettleState)
            {
                //结算状态时检测倒计时
                CheckSettleState();
            }

            foreach (var item in lstRoles.ToList())
            {
                item.OnTick();
            }
        }

        /// <summary>
        /// Seconds left in the current state, measured from roundInfo.stateStartTime: 13 for
        /// Settle, 30 for WaitSelect, 0 for any other state. The cast truncates, so 12.4 seconds
        /// into WaitSelect gives 17 (17.6 cut down), and 0.6 seconds left already gives 0.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                Int64 iTotalTime = 0;

                //结算时间13秒
                if (IsSettleState)
                    iTotalTime = 13;
                //准备时间
                else if (IsWaitSelectState)
                    iTotalTime = 30;

                DateTime endTime = roundInfo.stateStartTime.AddSeconds(iTotalTime);
                if (DateTime.Now < endTime)
                {
                    return (int)((endTime - DateTime.Now).TotalSeconds);
                }

                return 0;
            }
        }

        /// <summary>
        /// True once RemainSecond reaches 0, which because of truncation includes the last fraction
        /// of a second.
        /// </summary>
        private Boolean IsCountDownFinish
        {
            get
            {
                if (RemainSecond == 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Guards the deal-and-settle step: CheckWatiSelectState is started from OnTick without
        /// being awaited, so without this flag every tick during the awaited deal would start
        /// another deal.
        /// </summary>
        private bool bShowingCard = false;

        /// <summary>
        /// async void, so OnTick does not wait for it. After the WaitSelect countdown ends it deals
        /// once and clears the flag even if dealing throws; in that case the exception leaves after
        /// the finally, SettleOneRound is skipped, the room stays in WaitSelect and the next tick
        /// deals again.
        /// </summary>
        private async void CheckWatiSelectState()
        {
            if (IsCountDownFinish == false || bShowingCard)
                return;

            bShowingCard = true;
            try
            {
                await HandShowCard();
            }
            finally
            {
                bShowingCard = false;
            }
            SettleOneRound();
        }

        /// <summary>
        /// After the Settle countdown a new round starts; StartNewRound moves the state to
        /// WaitSelect, so this fires once per settlement.
        /// </summary>
        private void CheckSettleState()
        {
            if (IsCountDownFinish == false)
                return;
            StartNewRound();
        }

        /// <summary>
        /// The banker's room info is sent with ropGold filled in; with no banker the notice goes
        /// out without bankerInfo.
        /// </summary>
        private void SendConfirmBankerNtf()
        {
            DragonTigerFightConfirmBankerNtf msg = new DragonTigerFightConfirmBankerNtf();
            var role = GetRole(roundInfo.bankerId);
            if (role != null)
            {
                msg.bankerInfo = role.roomRoleInfo;
                msg.bankerInfo.ropGold = role.ropGold;
            }

            SendRoomMsg(msg);
        }

        /// <summary>
        /// Picks one robot at random among those whose gold is above BankMinGold, stakes all its
        /// gold as ropGold and sets remainBankCount from RandomHelp.RandomInt(5, 30), which
        /// HandSelectBanker decrements each round the robot keeps the bank uncontested. With no
        /// such robot bankerId stays as it was.
        /// </summary>
        public void RandomRobotBank()
        {
            List<ulong> robotList = new List<ulong>();
            foreach (var item in RobotIds)
            {
                DragonTigerFightRole role = GetRole(item);
                if (role == null)
                    continue;
                if (role.gold > StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.BankMinGold)
                {
                    robotList.Add(role.roleid);
                }
            }

            if (robotList.Count > 0)
            {
                roundInfo.bankerId = robotList.RandomOne();
                DragonTigerFightRole role = GetRole(roundInfo.bankerId);
                if (role == null)
                    return;
                role.ropGold = role.gold;
                role.robot.remainBankCount = RandomHelp.RandomInt(5, 30);
            }
        }

        /// <summary>
        /// Chooses this round's banker from last round's bids. A role qualifies when it bid or has
        /// auto-bid on, its gold covers its ropGold and ropGold exceeds BankMinGold. The previous
        /// banker who meets the same gold rules, did not give up the bank and has auto-bid on is
        /// added too: a real player always, a robot only while remainBankCount lasts and nobody
        /// else qualified. Highest ropGold wins, real players before robots, ties broken at random.
        /// </summary>
        public void HandSelectBanker()
        {
            var grabBankerList = new HashSet<ulong>();
            var realRoleList = new HashSet<ulong>();

            foreach (var item in lstRoles)
            {
                // lastRoundInfo.bRobBanker was copied by StartNewRound from the round just
                // finished, so this method must run after that copy.
                if ((item.lastRoundInfo.bRobBanker || item.isAutoRob) &&
                    item.gold >= item.ropGold &&
                    item.ropGold > StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.BankMinGold)
                {
                    grabBankerList.Add(item.roleid);
                    if (!item.bRobot)
                        realRoleList.Add(item.roleid);
                }
            }
            var maxRobbers = new List<ulong>();
            {
                var role = GetRole(lastRoundInfo.bankerId);
                if (role != null)
                {
                    // Example: a real previous banker with ropGold 5000, gold 6000 and auto-bid on
                    // who did not give up the bank joins any new bidders; a robot banker with
                    // remainBankCount 3 is kept only if nobody else qualified, and its count drops
                    // to 2.
                    if (role.gold >= role.ropGold && role.ropGold > StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.BankMinGold && role.lastRoundInfo.XiaZhuang == false && role.isAutoRob)
                    {
                        if (role.bRobot)
                        {
                            if (role.robot.remainBankCount > 0 && grabBankerList.Count() == 0)
                            {
                                grabBankerList.Add(role.roleid);
                                role.robot.remainBankCount--;
                            }
                        }
                        else
                        {
                            grabBankerList.Add(role.roleid);
                            realRoleList.Add(role.roleid);
                        }
                    }
                    // The give-up flag is cleared for the previous banker whether or not it
                    // qualified.
                    role.roundInfo.XiaZhuang = false;
                }
            }

            {
                // maxValue starts at 0, so the first qualifying stake sets it and equal stakes
                // collect together. Example: stakes 300, 500 and 500 leave two ids, one of which
                // is picked at random.
                double maxValue = 0;
                foreach (var itemRoleId in grabBankerList)
                {
                    var role = GetRole(itemRoleId);
                    if (role == null)
                        continue;
                    if (role.ropGold > maxValue)
                    {
                        maxValue = role.ropGold;
                        maxRobbers.Clear();
                        maxRobbers.Add(itemRoleId);
                    }
                    else if (role.ropGold == maxValue)
                    {
                        maxRobbers.Add(itemRoleId);
                    }
                }
            }

            var maxRealRobbers = new List<ulong>();
            {
                double maxValue = 0;
                foreach (var itemRoleId in realRoleList)
                {
                    var role = GetRole(itemRoleId);
                    if (role == null)
                        continue;
                    if (role.ropGold > maxValue)
                    {
                        maxValue = role.ropGold;
                        maxRealRobbers.Clear();
                        maxRealRobbers.Add(itemRoleId);
                    }
                    else if (role.ropGold == maxValue)
                    {
                        maxRealRobbers.Add(itemRoleId);
                    }
                }
            }

            //优先真人抢庄
            if (maxRealRobbers.Count > 0)
            {
                // Any qualifying real player beats every robot, even one with a larger ropGold.
                roundInfo.bankerId = maxRealRobbers.RandomOne();
            }
            else if (maxRobbers.Count > 0)
            {
                roundInfo.bankerId = maxRobbers.RandomOne();
            }

            // With no qualifier bankerId keeps the value the fresh roundInfo started with; when
            // that is 0 a robot is drawn, and if that also fails the round runs with no banker.
            if (roundInfo.bankerId == 0)
            {
                RandomRobotBank();
            }

            grabBankerList.Add(roundInfo.bankerId);

            SendConfirmBankerNtf();
        }

        /// <summary>
        /// Closes the finished round and opens the next. Order matters: the banker id and each
        /// role's bid and give-up flags are copied into the last-round records before roundInfo and
        /// each role's roundInfo are replaced, because HandSelectBanker reads those records.
        /// joinRoundCount feeds the ten-round rule in the robot leave checks.
        /// </summary>
        public void StartNewRound()
        {
            lastRoundInfo = new RoomLastRoundInfo();
            lastRoundInfo.bankerId = roundInfo.bankerId;
            roundInfo = new RoomRoundInfo();
           
            foreach (var item in lstRoles)
            {
                item.lastRoundInfo = new RoleLastRoundInfo();
                item.lastRoundInfo.bRobBanker = item.roundInfo.bRobBanker;
                item.lastRoundInfo.XiaZhuang = item.roundInfo.XiaZhuang;
                item.roundInfo = new RoleRoundInfo();
                item.joinRoundCount++;
            }
            //每轮更新预期
            var global = GrainFactory.GetGrain<IGlobalThingsGrain>(0);
            global.GetDragonTigerRobotExpect();
            // The state switches to WaitSelect before the notices, so RemainSecond in the
            // round-start notice uses the 30-second WaitSelect duration.
            roundInfo.roomPlayState = ERoomPlayState.WaitSelect;

            HandSelectBanker();
            
            SendRoundStartNtf();

            // A banker cannot keep a seat: it is freed and the banker gets a ShangZhuang kick
            // notice before the seat refresh goes out.
            if (SeatRoleIds.Contains(roundInfo.bankerId))
            {
                ShangZhuangRemoveSeat(roundInfo.bankerId);
            }

            SendRefrshSeatRoleInfos();
        }

        public void SendRoundStartNtf()
        {
            DragonTigerFightRoundStartNtf msg = new DragonTigerFightRoundStartNtf();
            msg.remainSecond = RemainSecond;
            SendRoomMsg(msg);
        }

        /// <summary>
        /// Deals the round's two cards, resolves the result and records it in the recent list and
        /// the history. With reSet true the newest recent entry is removed first so the new deal
        /// replaces it rather than adding another; Last() throws on an empty list.
        /// </summary>
        public async Task HandShowCard(bool reSet = false)
        {
            if (reSet) lastCardDetailInfoLst.Remove(lastCardDetailInfoLst.Last());
            await RandomCard();

            roundInfo.settleInfo.resultType = GetDragonTigerFightResultType(roundInfo.settleInfo.dragonCardNum, roundInfo.settleInfo.tigerCardNum);

            AddLatelyCardDetailInfo();
            AddHistoryInfo();
        }

        /// <summary>
        /// Cards are plain numbers; the same number on both sides yields None, which the deal loops
        /// reject. Equal ranks by DragonTigerFightHelp.CardNumber give HeAnd; otherwise the side
        /// with the larger raw card number wins.
        /// </summary>
        public EChipResultType GetDragonTigerFightResultType(UInt32 dragonCardNum,UInt32 tigerCardNum)
        {
            EChipResultType resultType = EChipResultType.None;

            if (dragonCardNum == tigerCardNum) return resultType;

            if (DragonTigerFightHelp.CardNumber(dragonCardNum) == DragonTigerFightHelp.CardNumber(tigerCardNum)) return EChipResultType.HeAnd;

            if (dragonCardNum > tigerCardNum) return EChipResultType.DragonWin;

            if (dragonCardNum < tigerCardNum) return EChipResultType.TigerWin;

            return resultType;
        }

        public async Task RandomCard()
        {
            await GetCard();           
        }

        /// <summary>
        /// Asks the global grain for the current expectation, then deals two distinct cards. A
        /// first deal that is a HeAnd is kept, so ties occur at their natural rate. Any other deal
        /// is discarded and the winner is chosen through GetNeedType: a forced dragon win, a forced
        /// tiger win, or on None a fresh random non-tie deal.
        /// </summary>
        public async Task GetCard()
        {
            var global = GrainFactory.GetGrain<IGlobalThingsGrain>(0);         
            var expect = await global.GetDragonTigerRobotExpect();

            // Every deal helper uses this redeal-until-valid pattern with no attempt limit; a None
            // result means both picks hit the same card.
            var cardOneNum = (UInt32)RandomHelp.RandomInt(1,52);
            var cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

            var info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);

            while (info == EChipResultType.None)
            {
                cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
                cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

                info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);
            }

            if (info == EChipResultType.HeAnd)
            {
                roundInfo.settleInfo.dragonCardNum = cardOneNum;
                roundInfo.settleInfo.tigerCardNum = cardTwoNum;
            }
            else
            {
                var needType = GetNeedType(expect);
                if (needType == EChipResultType.DragonWin) GetDragonCardBig();
                else if (needType == EChipResultType.TigerWin) GetTigerCardBig();
                else GetNoTieCard();
            }
        }

        /// <summary>
        /// Steers the result only when RandomHelp.RandomInt(100) is not above 75; otherwise None
        /// leaves the winner random. WinMax picks the side whose win leaves the banker the most,
        /// FailMax the least, and any other expectation steers nothing.
        /// </summary>
        public EChipResultType GetNeedType(EDragonTigerFightRobotExpect expect)
        {
            var rd = RandomHelp.RandomInt(100);
            if (rd > 75) return EChipResultType.None;

            if (expect == EDragonTigerFightRobotExpect.WinMax)
            {
                return GetSysWinMax();
            }
            else if (expect == EDragonTigerFightRobotExpect.FailMax)
            {
                return GetSysFailMax();
            }

            return EChipResultType.None;
        }

        /// <summary>
        /// Each value is the banker's net for a non-tie win by that side under GoldSettle's payout:
        /// the whole pool minus double that side's bets. Example: dragon 100, tiger 300, tie 50
        /// give valueDragon 250 and valueTiger -150, so DragonWin. Equal values return None.
        /// </summary>
        private EChipResultType GetSysWinMax()
        {
            var valueDragon = roundInfo.goldPool.dragonPoolGold + roundInfo.goldPool.tigerPoolGold + roundInfo.goldPool.tiePoolGold - roundInfo.goldPool.dragonPoolGold * 2;
            var valueTiger = roundInfo.goldPool.dragonPoolGold + roundInfo.goldPool.tigerPoolGold + roundInfo.goldPool.tiePoolGold - roundInfo.goldPool.tigerPoolGold * 2;

            if (valueDragon > valueTiger) return EChipResultType.DragonWin;
            else if (valueTiger > valueDragon) return EChipResultType.TigerWin;

            return EChipResultType.None;
        }

        /// <summary>
        /// Mirror of GetSysWinMax with the comparisons reversed, picking the side that gives the
        /// banker the smaller net; the pools in that example give TigerWin here.
        /// </summary>
        private EChipResultType GetSysFailMax()
        {
            var valueDragon = roundInfo.goldPool.dragonPoolGold + roundInfo.goldPool.tigerPoolGold + roundInfo.goldPool.tiePoolGold - roundInfo.goldPool.dragonPoolGold * 2;
            var valueTiger = roundInfo.goldPool.dragonPoolGold + roundInfo.goldPool.tigerPoolGold + roundInfo.goldPool.tiePoolGold - roundInfo.goldPool.tigerPoolGold * 2;

            if (valueDragon < valueTiger) return EChipResultType.DragonWin;
            else if (valueTiger < valueDragon) return EChipResultType.TigerWin;

            return EChipResultType.None;
        }

        /// <summary>
        /// Redeals until tiger strictly wins, then stores both cards in settleInfo.
        /// </summary>
        private void GetTigerCardBig()
        {
            var cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
            var cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

            var info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);

            while (info != EChipResultType.TigerWin)
            {
                cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
                cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

                info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);
            }

            roundInfo.settleInfo.dragonCardNum = cardOneNum;
            roundInfo.settleInfo.tigerCardNum = cardTwoNum;
        }

        /// <summary>
        /// Same redeal loop as GetTigerCardBig, ending on a dragon win.
        /// </summary>
        private void GetDragonCardBig()
        {
            var cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
            var cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

            var info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);

            while (info != EChipResultType.DragonWin)
            {
                cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
                cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

                info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);
            }

            roundInfo.settleInfo.dragonCardNum = cardOneNum;
            roundInfo.settleInfo.tigerCardNum = cardTwoNum;
        }


        private void GetTieCard()
        {
            var cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
            var cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

            var info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);

            while (info != EChipResultType.HeAnd)
            {
                cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
                cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

                info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);
            }

            roundInfo.settleInfo.dragonCardNum = cardOneNum;
            roundInfo.settleInfo.tigerCardNum = cardTwoNum;
        }

        /// <summary>
        /// Redeals until the result is a plain dragon or tiger win, excluding both HeAnd and the
        /// same-card None.
        /// </summary>
        private void GetNoTieCard()
        {
            var cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
            var cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

            var info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);

            while (info == EChipResultType.HeAnd || info == EChipResultType.None)
            {
                cardOneNum = (UInt32)RandomHelp.RandomInt(1, 52);
                cardTwoNum = (UInt32)RandomHelp.RandomInt(1, 52);

                info = GetDragonTigerFightResultType(cardOneNum, cardTwoNum);
            }

            roundInfo.settleInfo.dragonCardNum = cardOneNum;
            roundInfo.settleInfo.tigerCardNum = cardTwoNum;
        }

        private void GetRandomCard()
        {
            var dragonCardNum = (UInt32)RandomHelp.RandomInt(1, 52);
            var tigerCardNum = (UInt32)RandomHelp.RandomInt(1, 52);

            var info = GetDragonTigerFightResultType(dragonCardNum, tigerCardNum);

            while (info == EChipResultType.None)
            {
                dragonCardNum = (UInt32)RandomHelp.RandomInt(1, 52);
                tigerCardNum = (UInt32)RandomHelp.RandomInt(1, 52);

                info = GetDragonTigerFightResultType(dragonCardNum, tigerCardNum);
            }

            roundInfo.settleInfo.dragonCardNum = dragonCardNum;
            roundInfo.settleInfo.tigerCardNum = tigerCardNum;
        }

        /// <summary>
        /// Appends the settled deal and trims from the front, so an eleventh entry pushes out the
        /// oldest and at most ten remain.
        /// </summary>
        private void AddLatelyCardDetailInfo()
        {
            LastCardDetailInfo lastCardDetailInfo = new LastCardDetailInfo();
            lastCardDetailInfo.resultType = roundInfo.settleInfo.resultType;
            lastCardDetailInfo.dragonCard = roundInfo.settleInfo.dragonCardNum;
            lastCardDetailInfo.tigerCard = roundInfo.settleInfo.tigerCardNum;
            lastCardDetailInfoLst.Add(lastCardDetailInfo);
            while (lastCardDetailInfoLst.Count > 10)
            {
                lastCardDetailInfoLst.RemoveAt(0);
            }
        }

        /// <summary>
        /// History is cleared once it already holds 1000 rounds, then this round is added, so after
        /// a reset the counts restart at 1.
        /// </summary>
        public void AddHistoryInfo()
        {
            var resultType = roundInfo.settleInfo.resultType;
            if (historyInfo.tiger + historyInfo.dragon + historyInfo.equal >= 1000)
            {
                historyInfo.Clear();
            }
            historyInfo.AddRound(resultType);
        }

        /// <summary>
        /// async void started from CheckWatiSelectState. The state becomes Settle before the first
        /// await, so the next OnTick already runs the Settle countdown. Payouts finish before the
        /// notice is built from roundInfo.mapSettleGold, and seat kicks and robot departures run
        /// only after it is sent, so departing roles still receive it.
        /// </summary>
        public async void SettleOneRound()
        {
            roundInfo.roomPlayState = ERoomPlayState.Settle;

            await GoldSettle();
            SendSettleNtf();

            HandKickSeatRole();
            CheckRobotLeave();
        }

        /// <summary>
        /// One shared message goes to every role through the role's own SendSettleNtf, looping over
        /// a copy of lstRoles.
        /// </summary>
        private void SendSettleNtf()
        {
            DragonTigerFightRoundSettleNtf msg = GetSettleNtf();
            foreach (var role in lstRoles.ToList())
            {
                role.SendSettleNtf(msg);
            }
        }

        /// <summary>
        /// Reads what GoldSettle left: the top winner and amount from GetMaxWinRoleInfo, each
        /// seated role's net change after the rebate share, the banker's change, cards, recent
        /// deals and history. When nobody won, maxWinRoleItem stays an empty stRoomRoleInfo.
        /// </summary>
        public Protocols.DragonTigerFight.DragonTigerFightRoundSettleNtf GetSettleNtf()
        {
            Protocols.DragonTigerFight.stRoomRoleInfo roomRoleInfo = new Protocols.DragonTigerFight.stRoomRoleInfo();
            (UInt64 maxWinRoleId, double maxWinGold) = GetMaxWinRoleInfo();
            DragonTigerFightRole maxWinRole = GetRole(maxWinRoleId);
            if (maxWinRole != null)
            {
                roomRoleInfo = maxWinRole.roomRoleInfo;
            }
            Dictionary<ESeatPosition,Protocols.DragonTigerFight.stRoomRoleInfo> mapRoles = new Dictionary<ESeatPosition, Protocols.DragonTigerFight.stRoomRoleInfo>();
            foreach (var seatRoleId in SeatRoleIds)
            {
                DragonTigerFightRole role = GetRole(seatRoleId);
                if (role == null)
                    continue;

                var item = role.roomRoleInfo;
                if (roundInfo.mapSettleGold.ContainsKey(seatRoleId))
                {
                    item.changeGold = roundInfo.mapSettleGold[seatRoleId];
                }
                mapRoles.TryAdd(role.seat, item);
            }


            var msg = new Protocols.DragonTigerFight.DragonTigerFightRoundSettleNtf();
            msg.cardInfo = roundInfo.settleInfo;
            msg.maxWinRoleItem = roomRoleInfo;
            msg.maxWinGold = maxWinGold;

            msg.lastCardDetailInfoLst = lastCardDetailInfoLst;
            msg.bankerWinGold = roundInfo.bankerChangeGold;

            msg.mapRoles = mapRoles;
            msg.historyInfo = historyInfo;

            return msg;
        }

        /// <summary>
        /// Scans net results after rebate for the largest positive gain, then lets the banker
        /// replace it only with a strictly larger one. Example: players at +200 and +350 with the
        /// banker at +300 give that player and 350. With no positive result it returns (0, 0).
        /// </summary>
        public (UInt64, double) GetMaxWinRoleInfo()
        {
            double maxGold = 0;
            UInt64 maxRoleId = 0;
            foreach (var key in roundInfo.mapSettleGold)
            {
                var roleId = key.Key;
                var addGold = key.Value;
                if (addGold > maxGold)
                {
                    maxGold = addGold;
                    maxRoleId = roleId;
                }
            }

            if (roundInfo.bankerChangeGold > maxGold)
            {
                maxRoleId = roundInfo.bankerId;
                maxGold = roundInfo.bankerChangeGold;
            }

            return (maxRoleId, maxGold);
        }

        /// <summary>
        /// Chips were already taken from players when placed, so mapSettleWinGold holds what goes
        /// back to them and mapSettleGold their net. On a non-tie a losing chip nets minus its size
        /// and a winning chip returns double, netting plus its size. On HeAnd, chips on other sides
        /// return half and net minus half, while chips on HeAnd return eight times and net plus
        /// seven times. Example: 100 on dragon and 20 on HeAnd with a HeAnd result return 50 + 160
        /// = 210, net +90.
        /// </summary>
        private async Task GoldSettle()
        {
            Dictionary<ulong, double> mapSettleWinGold = new Dictionary<ulong, double>();
            Dictionary<ulong, double> mapSettleLoseGold = new Dictionary<ulong, double>();
            Dictionary<ulong, double> mapSettleGold = new Dictionary<ulong, double>();

            
            foreach (var item in roundInfo.lstBottomChips)
            {
                if (roundInfo.settleInfo.resultType == EChipResultType.HeAnd)
                {
                    if (item.chipType != roundInfo.settleInfo.resultType)
                    {
                        if (mapSettleWinGold.ContainsKey(item.roleid))
                            mapSettleWinGold[item.roleid] += item.bottomGold * 0.5;
                        else
                            mapSettleWinGold.Add(item.roleid, item.bottomGold * 0.5);

                        if (mapSettleLoseGold.ContainsKey(item.roleid))
                            mapSettleLoseGold[item.roleid] = item.bottomGold * 0.5;
                        else
                            mapSettleLoseGold.Add(item.roleid, item.bottomGold * 0.5);

                        if (mapSettleGold.ContainsKey(item.roleid))
                            mapSettleGold[item.roleid] += item.bottomGold * 0.5;
                        else
                            mapSettleGold.Add(item.roleid, item.bottomGold * 0.5);

                        // The two adjustments combine to a net of minus half the chip: plus half
                        // returned, then minus the whole chip.
                        if (mapSettleGold.ContainsKey(item.roleid)) mapSettleGold[item.roleid] -= item.bottomGold;
                        else mapSettleGold.Add(item.roleid, -item.bottomGold);
                    }
                    else
                    {
                        if (mapSettleWinGold.ContainsKey(item.roleid))
                            mapSettleWinGold[item.roleid] += item.bottomGold * 8;
                        else
                            mapSettleWinGold.Add(item.roleid, item.bottomGold * 8);

                        if (mapSettleGold.ContainsKey(item.roleid))
                            mapSettleGold[item.roleid] += item.bottomGold * 8;
                        else
                            mapSettleGold.Add(item.roleid, item.bottomGold * 8);

                        if (mapSettleGold.ContainsKey(item.roleid)) mapSettleGold[item.roleid] -= item.bottomGold;
                        else mapSettleGold.Add(item.roleid, -item.bottomGold);
                    }
                }
                else
                {
                    if (item.chipType != roundInfo.settleInfo.resultType)
                    {
                        if (mapSettleLoseGold.ContainsKey(item.roleid))
                            mapSettleLoseGold[item.roleid] += item.bottomGold;
                        else
                            mapSettleLoseGold.Add(item.roleid, item.bottomGold);

                        if (mapSettleGold.ContainsKey(item.roleid)) mapSettleGold[item.roleid] -= item.bottomGold;
                        else mapSettleGold.Add(item.roleid, -item.bottomGold);
                    }
                    else
                    {
                        if (mapSettleWinGold.ContainsKey(item.roleid))
                            mapSettleWinGold[item.roleid] += item.bottomGold * 2;
                        else
                            mapSettleWinGold.Add(item.roleid, item.bottomGold * 2);

                        if (mapSettleGold.ContainsKey(item.roleid))
                            mapSettleGold[item.roleid] += item.bottomGold;
                        else
                            mapSettleGold.Add(item.roleid, item.bottomGold);
                    }
                }
            }

            // The banker takes the opposite of the summed nets of roles still in the room,
            // skipping ids of roles that have left. roundInfo.bankerChangeGold keeps the amount
            // ChangeGold returns rather than the computed figure.
            double bankerChangeGold = 0;
            foreach (var item in mapSettleGold)
            {
                var role = GetRole(item.Key);
                if (role == null)
                    continue;

                bankerChangeGold += item.Value;
            }
            bankerChangeGold = - bankerChangeGold;
            var banker = GetRole(roundInfo.bankerId);
            if (banker != null)
            {
                var reBankerChangeGold = await banker.ChangeGold(bankerChangeGold, ETusdChangeType.DragonTigerFightSettle, true);
                roundInfo.bankerChangeGold = reBankerChangeGold;
            }

            // Only a positive banker result pays the BackWaterPercent share. A robot banker just
            // has the deduction recorded; a real banker is charged and a rebate event carrying the
            // amount is sent. Example: with a 0.05 share a 1000 gain becomes 950.
            if (banker != null && roundInfo.bankerChangeGold > 0)
            {
                double bankerBackWater = roundInfo.bankerChangeGold * StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.BackWaterPercent;
                roundInfo.bankerChangeGold -= bankerBackWater;
                if (banker.bRobot) banker.RecordGoldChange(-bankerBackWater, ETusdChangeType.DragonTigerFightBackWater);
                if (!banker.bRobot)
                {
                    var reBankerBackWater = banker.ChangeGold(-bankerBackWater, ETusdChangeType.DragonTigerFightBackWater, true);
                    EventRoleGoldThreeRebate ev = new EventRoleGoldThreeRebate();
                    ev.roleid = BankerId;
                    ev.money = bankerBackWater;
                    var revend = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                }
                
            }

            // Returns are paid after the banker is charged; entries of zero or less and roles that
            // have left are skipped.
            foreach (var item in mapSettleWinGold)
            {
                if (item.Value <= 0)
                    continue;
                var role = GetRole(item.Key);
                if (role == null)
                    continue;

                var outcome = role.ChangeGold(item.Value, ETusdChangeType.DragonTigerFightSettle, false);
            }

            var SettleRoleIds = mapSettleGold.Keys.ToList();

            // Each net gain above zero, for real players and robots alike, gives up the
            // BackWaterPercent share: robots only record it, real players are charged and trigger
            // a rebate event. Losses stay as they are. Example: with a 0.05 share a net +200
            // becomes +190 in mapSettleGold.
            foreach (var item in SettleRoleIds)
            {
                var role = GetRole(item);
                if (role == null) continue;
                if (mapSettleGold[item] < 0) continue;
                double backWaterGold = mapSettleGold[item] * StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.BackWaterPercent;
                mapSettleGold[item] -= backWaterGold;
                if (role.bRobot) role.RecordGoldChange(-backWaterGold, ETusdChangeType.DragonTigerFightBackWater);

                if (!role.bRobot)
                {
                    var rolebacktask = role.ChangeGold(-backWaterGold, ETusdChangeType.DragonTigerFightBackWater, false);

                    EventRoleGoldThreeRebate ev = new EventRoleGoldThreeRebate();
                    ev.roleid = item;
                    ev.money = backWaterGold;
                    var revend = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                }
                
            }

            // Net results after rebate replace the round's map, where GetSettleNtf and
            // GetMaxWinRoleInfo read them.
            roundInfo.mapSettleGold = mapSettleGold;
        }

        /// <summary>
        /// The chosen seat must be in the free pool. The player's old seat, if any, goes back
        /// before the new one is taken, so switching seats never drops a seat from the pool; every
        /// role then gets a seat refresh.
        /// </summary>
        public void OnClientSitDown(UInt64 playerId, ESeatPosition seat)
        {
            if (HasSeat(seat) == false)
                return;

            DragonTigerFightRole role = GetRole(playerId);
            if (role == null)
                return;

            ReturnSeat(role.seat);
            role.seat = seat;
            RemoveSeat(seat);

            SendRefrshSeatRoleInfos();
        }

        /// <summary>
        /// Accepts a chip only from a known role that is not the banker, positive and no larger
        /// than its gold, and only if the banker can cover it. The chip is taken from the player at
        /// once and recorded three ways: the role's own totals, the room pools read by GetSysWinMax
        /// and BankGoldEnough, and the chip list GoldSettle pays from. The broadcast shows this
        /// chip alone in thisBottomGold next to the running totals.
        /// </summary>
        public void OnClientConfirmChip(UInt64 playerId, double chip,EChipResultType selectType)
        {
            DragonTigerFightRole role = GetRole(playerId);
            if (role == null)
                return;

            if (chip <= 0 || role.gold < chip)
                return;

            if (playerId == BankerId) return;

            if (!BankGoldEnough(selectType, chip)) return;

            var task = role.ChangeGold(-chip, ETusdChangeType.DragonTigerFightChip, false);
            role.roundInfo.bBottomChip = true;
            role.roundInfo.AddBottomGold(selectType, chip);
            roundInfo.AddGoldPool(selectType, chip);
            RecordBottomChipItem(role.roleid, selectType, chip);

            var thisBottomGold = new stGoldPool();
            if (selectType == EChipResultType.DragonWin) thisBottomGold.dragonPoolGold = chip;
            else if (selectType == EChipResultType.TigerWin) thisBottomGold.tigerPoolGold = chip;
            else if (selectType == EChipResultType.HeAnd) thisBottomGold.tiePoolGold = chip;

            DragonTigerFightConfirmChipNtf msg = new DragonTigerFightConfirmChipNtf();
            msg.roleid = role.roleid;
            msg.bottomGold = role.roundInfo.bottomGold;
            msg.goldPool = roundInfo.goldPool;
            msg.thisBottomGold = thisBottomGold;
            msg.selfGold = role.gold;
            SendRoomMsg(msg);
        }

        public void OnClientLeaveRoom(UInt64 playerId)
        {
            RemoveRole(playerId);
        }

        /// <summary>
        /// Relays a client effect to every other role; senders not in the room are ignored and the
        /// target id is passed on as given.
        /// </summary>
        public void OnClientEffect(UInt64 playerId,UInt32 itemId,ulong objRoleId)
        {
            DragonTigerFightRole role = GetRole(playerId);
            if (role == null)
                return;
            DragonTigerFightSpecialEffectsNtf msg = new DragonTigerFightSpecialEffectsNtf();
            msg.sendRoleId = playerId;
            msg.itemId = itemId;
            msg.targetRoleId = objRoleId;
            SendRoomMsgEx(playerId, msg);
        }

        /// <summary>
        /// Caps chips by what the banker could pay; with no banker every chip fails. A dragon or
        /// tiger chip passes while that side's pool plus the chip stays within ropGold plus the
        /// other two pools: ropGold 1000, tiger 200, tie 0 and dragon 700 accept 500 (1200) but
        /// refuse 600 (1300). A HeAnd chip must keep the tie pool within one eighth of ropGold plus
        /// half of each other pool, so ropGold 800 with empty pools allows 100.
        /// </summary>
        public bool BankGoldEnough(EChipResultType selectType, double chip)
        {
            var bankerRole = GetRole(BankerId);
            if (bankerRole == null) return false;
            if (selectType == EChipResultType.DragonWin)
            {
                if (Math.Abs(roundInfo.goldPool.dragonPoolGold + chip) > bankerRole.ropGold + roundInfo.goldPool.tigerPoolGold + roundInfo.goldPool.tiePoolGold)
                {
                    LogSys.Info($"[DragonTigerFightRoom][BankGoldEnough],庄家抢庄金币不足,庄家抢庄金币,ropGold={bankerRole.ropGold},chip={chip},dragonPoolGold={roundInfo.goldPool.dragonPoolGold},tigerPoolGold={roundInfo.goldPool.tigerPoolGold},tiePoolGold={roundInfo.goldPool.tiePoolGold}");
                    return false;
                }
            }

            if (selectType == EChipResultType.TigerWin)
            {
                if (Math.Abs(roundInfo.goldPool.tigerPoolGold + chip) > bankerRole.ropGold + roundInfo.goldPool.dragonPoolGold + roundInfo.goldPool.tiePoolGold)
                {
                    LogSys.Info($"[DragonTigerFightRoom][BankGoldEnough],庄家抢庄金币不足,庄家抢庄金币,ropGold={bankerRole.ropGold},chip={chip},dragonPoolGold={roundInfo.goldPool.dragonPoolGold},tigerPoolGold={roundInfo.goldPool.tigerPoolGold},tiePoolGold={roundInfo.goldPool.tiePoolGold}");
                    return false;
                }
            }

            if (selectType == EChipResultType.HeAnd)
            {
                if (Math.Abs(roundInfo.goldPool.tiePoolGold + chip) > (bankerRole.ropGold + roundInfo.goldPool.dragonPoolGold / 2 + roundInfo.goldPool.tigerPoolGold / 2) / 8)
                {
                    LogSys.Info($"[DragonTigerFightRoom][BankGoldEnough],庄家抢庄金币不足,庄家抢庄金币,ropGold={bankerRole.ropGold},chip={chip},dragonPoolGold={roundInfo.goldPool.dragonPoolGold},tigerPoolGold={roundInfo.goldPool.tigerPoolGold},tiePoolGold={roundInfo.goldPool.tiePoolGold}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Records a bid for the next round: stake and auto-bid setting are stored on the role and
        /// bRobBanker is set for this round, which StartNewRound carries into the lastRoundInfo
        /// that HandSelectBanker reads. A repeat call only updates the stake and setting. Returns
        /// the current bidders' info and count and notifies everyone else; an unknown player gets
        /// an empty list and 0.
        /// </summary>
        public (List<stRoomRoleInfo>, Int32) OnClientRobBanker(UInt64 playerId,double ropGold,bool isAutoRob)
        {
            var playerRole = GetRole(playerId);
            if(playerRole == null)
            {
                return (new List<stRoomRoleInfo>(), 0);
            }

            playerRole.ropGold = ropGold;
            playerRole.isAutoRob = isAutoRob;
            if (playerRole.roundInfo.bRobBanker == false)
            {
                playerRole.roundInfo.bRobBanker = true;
            }

            List<ulong> nextRoundRobBankerLst = lstRoles.Where(item => item.roundInfo.bRobBanker).Select(item => item.roleid).ToList();
            List<Protocols.DragonTigerFight.stRoomRoleInfo> roleInfoLst = GetRoomRoleInfoLst(nextRoundRobBankerLst);
            Int32 roleCount = nextRoundRobBankerLst.Count;

            DragonTigerFightRobBankerNtf robBankerNtf = new DragonTigerFightRobBankerNtf();
            robBankerNtf.roleCount = roleCount;
            robBankerNtf.nextRoundRobBankerLst = roleInfoLst;
            SendRoomMsgEx(playerId, robBankerNtf);
            
            return (roleInfoLst, roleCount);
        }

        /// <summary>
        /// Marks this round's give-up and turns off auto-bid, so HandSelectBanker will not keep
        /// this role as banker next round; it stays a candidate only if it also bid this round.
        /// </summary>
        public void OnClientUnderBanker(UInt64 playerId)
        {
            var playerRole = GetRole(playerId);
            if (playerRole == null)
            {
                return;
            }
            playerRole.roundInfo.XiaZhuang = true;
            playerRole.isAutoRob = false;
        }

        /// <summary>
        /// Full seat map sent to every role; if two roles ever report one seat the later one wins,
        /// unlike the TryAdd in GetRoomInfo.
        /// </summary>
        public void SendRefrshSeatRoleInfos()
        {
            DragonTigerFightRefreshSeatNtf msg = new DragonTigerFightRefreshSeatNtf();
            foreach (var seatRoleId in SeatRoleIds)
            {
                DragonTigerFightRole role = GetRole(seatRoleId);
                if (role == null)
                    continue;

                var info = role.roomRoleInfo;
                if (msg.mapRoles.ContainsKey(role.seat))
                {
                    msg.mapRoles[role.seat] = info;
                }
                else
                {
                    msg.mapRoles.Add(role.seat, info);
                }
            }

            SendRoomMsg(msg);
        }

        /// <summary>
        /// Missing ids are skipped, so the result can be shorter than roleIdLst.
        /// </summary>
        public List<Protocols.DragonTigerFight.stRoomRoleInfo> GetRoomRoleInfoLst(List<ulong> roleIdLst)
        {
            List<Protocols.DragonTigerFight.stRoomRoleInfo> items = new List<Protocols.DragonTigerFight.stRoomRoleInfo>();
            foreach (var seatRoleId in roleIdLst)
            {
                DragonTigerFightRole role = GetRole(seatRoleId);
                if (role == null)
                    continue;

                var item = role.roomRoleInfo;

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// One entry per accepted chip; a player betting twice on one side has two entries, which
        /// GoldSettle sums.
        /// </summary>
        public void RecordBottomChipItem(UInt64 roleid,EChipResultType chipType,double gold)
        {
            stBottomChipItem info = new stBottomChipItem();
            info.roleid = roleid;
            info.chipType = chipType;
            info.bottomGold = gold;
            roundInfo.lstBottomChips.Add(info);
        }

        /// <summary>
        /// After each settlement every real seated player below SitDownMinGold is stood up; robots
        /// are not checked here. One refresh covers all kicks, and it is sent even when none
        /// happened.
        /// </summary>
        private void HandKickSeatRole()
        {
            foreach (var role in SeatRealRoles)
            {
                if (role.gold < StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.SitDownMinGold)
                {
                    SystemKickOutSeat(role);
                }
            }
            SendRefrshSeatRoleInfos();
        }

        /// <summary>
        /// Frees kickRoleid's seat on behalf of roleid. A robot leaves the room entirely and
        /// RemoveRole sends the refresh, with no center event from here; a real player is stood up
        /// and told why, with roleid in the notice, and no refresh is sent.
        /// </summary>
        public void RoleSitDownKickOut(UInt64 kickRoleid, UInt64 roleid)
        {
            DragonTigerFightRole seatRole = GetRole(kickRoleid);
            if (seatRole == null)
                return;

            if (seatRole.bRobot)
            {
                OnClientLeaveRoom(kickRoleid);
            }
            else
            {
                ReturnSeat(seatRole.seat);
                seatRole.seat = ESeatPosition.None;

                DragonTigerFightKickSeatNtf msgNotify = new DragonTigerFightKickSeatNtf();
                msgNotify.roleid = roleid;
                msgNotify.outset = DragonTigerFightKickSeatNtf.outSet.NotMoney;
                seatRole.SendMsgToClient(msgNotify);
            }
        }

        /// <summary>
        /// Called when the new banker holds a seat; an unknown id does nothing.
        /// </summary>
        public void ShangZhuangRemoveSeat(UInt64 kickRoleid)
        {
            DragonTigerFightRole seatRole = GetRole(kickRoleid);
            if (seatRole != null)
            {
                ReturnSeat(seatRole.seat);
                seatRole.seat = ESeatPosition.None;

                DragonTigerFightKickSeatNtf msgNotify = new DragonTigerFightKickSeatNtf();
                msgNotify.outset = DragonTigerFightKickSeatNtf.outSet.ShangZhuang;
                seatRole.SendMsgToClient(msgNotify);
            }
        }

        /// <summary>
        /// A robot goes through KickOutRobot, leaving the room and being reported to the center; a
        /// real player only loses the seat and gets an OutDateTime notice.
        /// </summary>
        public void SystemKickOutSeat(DragonTigerFightRole seatRole)
        {
            if (seatRole.bRobot)
            {
                KickOutRobot(seatRole.roleid, seatRole.robotType);
            }
            else
            {
                ReturnSeat(seatRole.seat);
                seatRole.seat = ESeatPosition.None;

                DragonTigerFightKickSeatNtf msgNotify = new DragonTigerFightKickSeatNtf();
                msgNotify.outset = DragonTigerFightKickSeatNtf.outSet.OutDateTime;
                seatRole.SendMsgToClient(msgNotify);
            }
        }

        /// <summary>
        /// Runs once per settlement in this order; each check may remove robots, and later checks
        /// see the reduced lstRoles.
        /// </summary>
        public void CheckRobotLeave()
        {
            CheckNoSeatRobot1Leave();

            CheckNoSeatRobot2Leave();

            CheckSeatRobotLeave();
        }

        /// <summary>
        /// Type One robots: the first one whose gold has fallen to a tenth of RobotBaseGold or less
        /// leaves, one per round; with RobotBaseGold 10000 that mark is 1000. Otherwise, on a 50
        /// percent hit, every one with at least 10 rounds leaves; failing that, above 64 robots a
        /// batch sized by RandomHelp.RandomInt(8, 12) leaves from the front of the list after
        /// robots.Random().
        /// </summary>
        private void CheckNoSeatRobot1Leave()
        {
            var robotBaseGold = StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.RobotBaseGold;
            var robots = lstRoles.Where(item => item.bRobot && item.robotType == eRobotType.One).ToList();
            var lstNoGoldIds = robots.Where(item => item.gold <= robotBaseGold * 0.1).Select(item => item.roleid).ToList();
            if (lstNoGoldIds.Count > 0)
            {
                KickOutRobot(lstNoGoldIds[0], eRobotType.One);
            }
            else
            {
                var lstJoinRound10 = robots.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid).ToList();
                if (RandomHelp.IsHit(50) && lstJoinRound10.Count > 0)
                {
                    KickOutRobot(lstJoinRound10, eRobotType.One);
                }
                else if (robots.Count > 64)
                {
                    robots.Random();
                    List<UInt64> kickRoleids = new List<UInt64>();
                    if (robots.Count > 12)
                    {
                        Int32 kickCount = RandomHelp.RandomInt(8, 12);
                        kickRoleids = robots.GetRange(0, kickCount).Select(item => item.roleid).ToList();
                    }
                    else
                    {
                        kickRoleids = robots.Select(item => item.roleid).ToList();
                    }
                    if (kickRoleids.Count > 0)
                    {
                        KickOutRobot(kickRoleids, eRobotType.One);
                    }
                }
            }
        }

        /// <summary>
        /// Type Two follows the same pattern with tighter limits: the low-gold mark is
        /// RobotBaseGold itself, and above 16 robots the batch is four.
        /// </summary>
        private void CheckNoSeatRobot2Leave()
        {
            var robotBaseGold = StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.RobotBaseGold;
            var robots = lstRoles.Where(item => item.bRobot && item.robotType == eRobotType.Two).ToList();
            var lstNoGoldIds = robots.Where(item => item.gold <= robotBaseGold).Select(item => item.roleid).ToList();
            if (lstNoGoldIds.Count > 0)
            {
                KickOutRobot(lstNoGoldIds[0], eRobotType.Two);
            }
            else
            {
                var lstJoinRound10 = robots.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid).ToList();
                if (RandomHelp.IsHit(50) && lstJoinRound10.Count > 0)
                {
                    KickOutRobot(lstJoinRound10, eRobotType.Two);
                }
                else if (robots.Count > 16)
                {
                    robots.Random();
                    List<UInt64> kickRoleids = new List<UInt64>();
                    if (robots.Count > 4)
                    {
                        kickRoleids = robots.GetRange(0, 4).Select(item => item.roleid).ToList();
                    }
                    else
                    {
                        kickRoleids = robots.Select(item => item.roleid).ToList();
                    }
                    if (kickRoleids.Count > 0)
                    {
                        KickOutRobot(kickRoleids, eRobotType.Two);
                    }
                }
            }
        }

        /// <summary>
        /// Type Three robots without a seat all leave at once. Otherwise, on a 50 percent hit,
        /// seated ones with at least 10 rounds leave; failing that, when two or fewer seats are
        /// free the first seated one leaves, freeing its seat.
        /// </summary>
        private void CheckSeatRobotLeave()
        {
            var robotBaseGold = StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.RobotBaseGold;

            var robots = lstRoles.Where(item => item.bRobot && item.robotType == eRobotType.Three && item.seat == ESeatPosition.None).ToList();
            if (robots.Count > 0)
            {
                KickOutRobot(robots.Select(item => item.roleid).ToList(), eRobotType.Three);
            }
            else
            {
                robots = lstRoles.Where(item => item.bRobot && item.robotType == eRobotType.Three && item.seat != ESeatPosition.None).ToList();

                var lstJoinRound10 = robots.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid).ToList();
                if (RandomHelp.IsHit(50) && lstJoinRound10.Count > 0)
                {
                    KickOutRobot(lstJoinRound10, eRobotType.Three);
                }
                else
                {
                    if (poolSeats.Count <= 2)
                    {
                        if (robots.Count > 0)
                        {
                            KickOutRobot(robots[0].roleid, eRobotType.Three);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes each robot, then sends one event listing them all to the center grain without
        /// awaiting it; this overload does not fill currentCount or seatRoleCount.
        /// </summary>
        public void KickOutRobot(List<ulong> lstRoleIds,eRobotType robotType)
        {
            foreach (var roleId in lstRoleIds)
            {
                OnClientLeaveRoom(roleId);
            }

            EventDragonTigerFightRobotLeaveRoom ev = new EventDragonTigerFightRobotLeaveRoom();
            ev.lstRoleIds.AddRange(lstRoleIds);
            ev.roomUuid = roomUuid;
            ev.robotType = (Int32)robotType;
            GrainFactory.GetGrain<IDragonTigerCenter>(0).HandleEventRobotLeaveRoom(ev);
        }

        /// <summary>
        /// Counts are taken after the removal, so they describe what remains: kicking one of five
        /// type Two robots reports currentCount 4. seatRoleCount counts every seated role, real
        /// players included.
        /// </summary>
        public void KickOutRobot(UInt64 roleId, eRobotType robotType)
        {
            OnClientLeaveRoom(roleId);

            EventDragonTigerFightRobotLeaveRoom ev = new EventDragonTigerFightRobotLeaveRoom();
            ev.lstRoleIds.Add(roleId);
            ev.roomUuid = roomUuid;
            ev.robotType = (Int32)robotType;

            if (robotType == eRobotType.One)
                ev.currentCount = lstRobots.Where(item => item.robotType == eRobotType.One).Count();

            if (robotType == eRobotType.Two)
                ev.currentCount = lstRobots.Where(item => item.robotType == eRobotType.Two).Count();

            if (robotType == eRobotType.Three)
                ev.currentCount = lstRobots.Where(item => item.robotType == eRobotType.Three).Count();

            ev.seatRoleCount = lstRoles.Where(item => item.seat != ESeatPosition.None).Count();

            GrainFactory.GetGrain<IDragonTigerCenter>(0).HandleEventRobotLeaveRoom(ev);
        }

        /// <summary>
        /// Seats a role on a random free seat when one exists and its gold reaches SitDownMinGold;
        /// otherwise the role stays unseated.
        /// </summary>
        public void SetRoleSeat(DragonTigerFightRole role)
        {
            if (poolSeats.Count <= 0)
                return;
            if (role.gold < StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.SitDownMinGold)
                return;
            var seat = poolSeats.RandomOne();
            OnClientSitDown(role.roleid, seat);
        }

        /// <summary>
        /// Seats robots only when a seat is free and no robot is seated. The upper bound is the
        /// smallest of 3, the free seats and the unseated robots, and the method stops when that
        /// bound is 0. Example: 5 free seats and 2 unseated robots give a count from
        /// RandomHelp.RandomInt(1, 2).
        /// </summary>
        public void CheckRobotFindSeat()
        {
            if (poolSeats.Count <= 0)
                return;

            var robotsInSeat = SeatRobotIds.Count();
            if (robotsInSeat > 0)
                return;

            var robotsNoSeat = NoSeatRobotIds.Count();

            int minPer = 1; int maxPer = 3;

            maxPer = poolSeats.Count > maxPer ? maxPer : poolSeats.Count;
            maxPer = robotsNoSeat > maxPer ? maxPer : robotsNoSeat;

            if (maxPer + 1 <= minPer) return;

            var num = RandomHelp.RandomInt(minPer, maxPer);
            while (num > 0)
            {
                int index = RandomHelp.RandomInt(NoSeatRobotIds.Count());
                // NoSeatRobotIds is rebuilt on each access, so a robot seated in an earlier pass
                // is not picked again, and poolSeats[0] moves on because OnClientSitDown removes
                // the seat just taken.
                OnClientSitDown(NoSeatRobotIds[index], poolSeats[0]);
                num--;
            }
        }
    }
}
