/*
 * Holds the protobuf-serialized state of one dice room and runs its rounds. FirstInit loads limits
 * from static XML config, seats the type-3 robots, and starts the first round. StartNewRound moves
 * each role's round flags into last-round data, picks a banker and opens a 30-second WaitSelect
 * window, during which bets arrive through OnClientConfirmChip. Once the window expires,
 * CheckWatiSelectState rolls the dice and settles. The settlement pays out, stands up poor seated
 * players and thins the robots. CheckSettleState then starts the next round after its 10-second
 * window. Free seats live in poolSeats and taken ones in each role's seat, so every seat change
 * pairs RemoveSeat with ReturnSeat.
 */
using System;
using System.Collections.Generic;
using Protocols;
using Protocols.DiceKing;
using AdventureGrainInterfaces;
using System.Linq;
using Utility;
using System.Threading.Tasks;
using Protocols.GameBox;
using GameLib;
using ProtoBuf;

namespace DiceKing
{
    /// <summary>
    /// The ProtoMember numbers 1 to 9 decide which serialized field maps to which member, so
    /// changing a number changes how existing serialized rooms are read back.
    /// </summary>
    [ProtoContract]
    public class DiceKingRoom
    {
        /// <summary>
        /// Zero means no room, as IsNull checks, and AddRole copies this value into each new role.
        /// </summary>
        [ProtoMember(1)]
        public UInt64 roomUuid { get; set; }
        /// <summary>
        /// Every role in the room, whether seated, standing, banker or robot. GetRole searches it
        /// linearly, so per-role lookups cost a scan of this list.
        /// </summary>
        [ProtoMember(2)]
        public List<DiceKingRole> lstRoles = new List<DiceKingRole>();
        /// <summary>
        /// Holds only the previous round's banker id. StartNewRound fills it before replacing
        /// roundInfo, and HandSelectBanker reads it to let that banker continue.
        /// </summary>
        [ProtoMember(3)]
        public RoomLastRoundInfo lastRoundInfo = new RoomLastRoundInfo();
        /// <summary>
        /// Current round state: play state, banker id, gold pool, individual bets, dice and
        /// settlement results. StartNewRound replaces it wholesale.
        /// </summary>
        [ProtoMember(4)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();
        /// <summary>
        /// Free seats only. A seat leaves this list when taken and is appended again by ReturnSeat,
        /// which does not check for presence. The pool stays consistent only if each taken seat is
        /// returned once and the role's seat is then cleared.
        /// </summary>
        [ProtoMember(5)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();
        /// <summary>
        /// Recent dice results, oldest first, capped at ten entries by AddEightDiceDetailInfo.
        /// </summary>
        [ProtoMember(6)]
        public List<LastDiceDetailInfo> lastDiceDetailInfoLst = new List<LastDiceDetailInfo>();
        /// <summary>
        /// Running counts of big, small and triple outcomes, reset by AddHistoryInfo once the total
        /// reaches 1000.
        /// </summary>
        [ProtoMember(7)]
        public HistoryInfo historyInfo = new HistoryInfo();

        /// <summary>
        /// Sent to clients in GetRoomInfo. FirstInit fills maxPlayerCount, bankMinGold and
        /// sitDownMinGold from the XML config.
        /// </summary>
        [ProtoMember(8)]
        public RoomConfig config = new RoomConfig();

        /// <summary>
        /// A deck holding the numbers 1 to 1000. IsAllKill draws from the front, and a draw at or
        /// below AllKillRatio forces a triple. With a ratio of 20, exactly 20 draws in every full
        /// pass of 1000 produce triples, whatever the order.
        /// </summary>
        [ProtoMember(9)]
        public List<int> AllKillMarkList = new List<int>();



        /// <summary>
        /// The three lists become robot types 1, 2 and 3 in that order, and only type 3 is seated
        /// on entry. InitSeats appends to poolSeats, so this expects a room with no seats yet.
        /// </summary>
        public void FirstInit(List<GameLib.stRoomRoleItem> noSeatItems1, List<GameLib.stRoomRoleItem> noSeatItems2, List<GameLib.stRoomRoleItem> seatItems) 
        {
            // Seats must exist before roles are added, because AddRole seats type-3 roles
            // immediately.
            InitSeats();

            var xmlCfg = StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig;

            config.maxPlayerCount = xmlCfg.MaxPlayerCount;
            config.bankMinGold = xmlCfg.BankMinGold;
            config.sitDownMinGold = xmlCfg.SitDownMinGold;

            foreach (var item in noSeatItems1)
            {
                // Type 1 roles stay standing.
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot,1);
            } 
            
            foreach (var item in noSeatItems2)
            {
                // Type 2 roles also stay standing but follow a separate leave rule in
                // CheckNoSeatRobot2Leave.
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot,2);
            }

            foreach (var item in seatItems)
            {
                // Type 3 takes a random free seat inside AddRole, or stays standing once all eight
                // seats are taken.
                AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 3);
            }
            
            // The deck must be filled before the first roll. With an empty deck IsAllKill always
            // returns false.
            InitAllKillMaskList();
            // Roles are already present here, so banker selection in the first round can consider
            // them.
            StartNewRound();
        }


        #region base
        /// <summary>
        /// Uses a fixed 100 rather than config.maxPlayerCount.
        /// </summary>
        public bool IsRoomFull()
        {
            return lstRoles.Count >= 100;
        }

        /// <summary>
        /// The offline notice goes to everyone else before the lookup, so it is sent even for an
        /// unknown id. A seated role is then stood up so its seat can be taken by others.
        /// </summary>
        public void OnRoleOffline(UInt64 playerId)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = false;
            ntf.clientIp = "";

            SendRoomMsgEx(playerId,ntf);

            var role = GetRole(playerId);
            if( role == null )
            {
                return;
            }

            // 有坐位
            if(SeatRoleIds.Contains(playerId))
            {
                // The seat is returned before role.seat is cleared, because ReturnSeat needs the
                // old value.
                ReturnSeat(role.seat);
                role.seat = ESeatPosition.None;
                SendRefrshSeatRoleInfos();
            }

            return;
        }

        /// <summary>
        /// Only tells the other roles; seating and round flags are left unchanged.
        /// </summary>
        public void OnRoleOnline(UInt64 playerId, string clientIp)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = true;
            ntf.clientIp = clientIp;

            // The player coming online is excluded from its own notice.
            SendRoomMsgEx(playerId, ntf);

            return;
        }



        public bool IsNull()
        {
            if(roomUuid == 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Does not check for an existing id, so adding the same id twice creates two entries and
        /// GetRole returns the first. When no seat is free, SetRoleSeat does nothing and a type-3
        /// role stays standing.
        /// </summary>
        public DiceKingRole AddRole(UInt64 roleid, string nickname, string weixinHeadImgUrl, double gold, Protocols.ERoleSex sex,bool bRobot,int robotType)
        {
            DiceKingRole role = new DiceKingRole();
            role.roleid = roleid;
            role.nickName = nickname;
            role.roomUuid = roomUuid;
            role.weixinHeadImgUrl = weixinHeadImgUrl;
            role.gold = gold;
            role.sex = sex;
            role.bRobot = bRobot;
            role.robotType = robotType;

            lstRoles.Add(role);

            if(robotType == 3)
            {
                SetRoleSeat(role);
            }
            

            return role;
        }

        public void AddRobot(GameLib.stRoomRoleItem item,int robotType)
        {
            // Forwards item.isRobot as given rather than forcing the robot flag on.
            AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, robotType);
        }

        #endregion


        #region get set
        /// <summary>
        /// Builds a full snapshot for a client. With the default selfRoleId of 0, GetRole finds no
        /// role unless one has id 0, so selfInfo is left unset. The banker is sent separately
        /// because StartNewRound takes the banker off any seat.
        /// </summary>
        public RoomInfo GetRoomInfo(UInt64 selfRoleId = 0)
        {
            RoomInfo roomInfo = new RoomInfo();
            roomInfo.roomUuid = roomUuid;
            roomInfo.roomConfig = config;
            roomInfo.roomType = ERoomType.DiceKingRoom;
            roomInfo.roomPlayState = roundInfo.roomPlayState;
            roomInfo.lastDiceDeatilInfoLst.AddRange(lastDiceDetailInfoLst);
            roomInfo.goldPool = roundInfo.goldPool;
            // Computed at call time from the current state's start time.
            roomInfo.remainSecond = RemainSecond;
            roomInfo.historyInfo = historyInfo;

            foreach(UInt64 seatRoleId in SeatRoleIds)
            {
                var seatRole = GetRole(seatRoleId);
                if(seatRole == null)
                {
                    continue;
                }

                var roomRoleInfo = seatRole.roomRoleInfo;
                // TryAdd keeps the first role if two ever report the same seat.
                roomInfo.mapRoles.TryAdd(seatRole.seat, roomRoleInfo);
            }

            var selfRole = GetRole(selfRoleId);
            if (selfRole != null)
            {
                roomInfo.selfInfo = selfRole.roomRoleInfo;
            }

            var bankRole = GetRole(this.BankerId);
            if (bankRole != null)
            {
                roomInfo.bankerRole = bankRole.roomRoleInfo;
            }
            return roomInfo;
        }

        /// <summary>
        /// Linear scan returning the first match, or null when the id is absent.
        /// </summary>
        public DiceKingRole GetRole(UInt64 roleid)
        {
            foreach(var item in lstRoles)
            {
                if(item.roleid == roleid)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The role is removed from lstRoles before the seat refresh, so the leaving player does
        /// not receive that broadcast. ReturnSeat ignores None, so standing roles leave the pool
        /// untouched.
        /// </summary>
        public void RemoveRole(UInt64 roleid)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            lstRoles.Remove(role);
            ReturnSeat(role.seat);
            role.HandleLeaveRoom();
            SendRefrshSeatRoleInfos();
        }

        /// <summary>
        /// Appends the eight seats without clearing first.
        /// </summary>
        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.SeatOne);
            poolSeats.Add(ESeatPosition.SeatTwo);
            poolSeats.Add(ESeatPosition.SeatThree);
            poolSeats.Add(ESeatPosition.SeatFour);
            poolSeats.Add(ESeatPosition.SeatFive);
            poolSeats.Add(ESeatPosition.SeatSix);
            poolSeats.Add(ESeatPosition.SeatSeven);
            poolSeats.Add(ESeatPosition.SeatEight);
        }

        /// <summary>
        /// Ignores None. List.Remove drops only the first matching entry.
        /// </summary>
        public void RemoveSeat(ESeatPosition seat)
        {
            if(seat == ESeatPosition.None)
            {
                return;
            }

            poolSeats.Remove(seat);
        }

        /// <summary>
        /// Appends at the end. Order in the pool does not matter because SetRoleSeat picks a seat
        /// at random.
        /// </summary>
        public void ReturnSeat(ESeatPosition seat)
        {
            if(seat == ESeatPosition.None)
            {
                return;
            }

            poolSeats.Add(seat);
        }

        /// <summary>
        /// True only when the seat is currently free. None is never free.
        /// </summary>
        public bool HasSeat(ESeatPosition seat)
        {
            if(seat == ESeatPosition.None)
            {
                return false;
            }

            return poolSeats.Contains(seat);
        }

        /// <summary>
        /// Returns the id of the role sitting on the seat, or 0 when it is empty. Passing None also
        /// gives 0, because SeatRoleIds excludes standing roles.
        /// </summary>
        public ulong GetSeatHasRoleid(ESeatPosition seat)
        {
            foreach (var item in SeatRoleIds)
            {
                var role = GetRole(item);
                if(role == null)
                {
                    continue;
                }
                if(role.seat == seat)
                {
                    return role.roleid;
                }
            }
            return 0;
        }

        /// <summary>
        /// Strictly greater, so equal gold or a missing role yields false.
        /// </summary>
        public bool IsBigSeatRoleGold(UInt64 selfRoleId, UInt64 otherRoleId)
        {
            var role = GetRole(selfRoleId);
            if(role == null)
            {
                return false;
            }

            var otherRole = GetRole(otherRoleId);
            if(otherRole == null)
            {
                return false;
            }

            return role.gold > otherRole.gold;
        }

        #endregion



        #region BroadCast
        /// <summary>
        /// Standing roles minus the banker. Each access builds a new list.
        /// </summary>
        public List<ulong> NoSeatRoleIds
        {
            get
            {
                var roleIds = this.lstRoles.Where(item => item.seat == ESeatPosition.None).Select(item => item.roleid).ToList();
                // Removes only the first occurrence. When no banker is set (id 0), nothing is
                // removed unless a role has id 0.
                roleIds.Remove(roundInfo.bankerId);
                return roleIds;
            }
        }

        /// <summary>
        /// Unlike NoSeatRoleIds, this includes the banker.
        /// </summary>
        public List<DiceKingRole> NoSeatRoles
        {
            get
            {
                var rs = this.lstRoles.Where(item => item.seat == ESeatPosition.None).ToList();
                return rs;
            }
        }

        /// <summary>
        /// Rebuilt on every access, so loops over it iterate a snapshot and may change seats safely
        /// while doing so.
        /// </summary>
        public List<UInt64> SeatRoleIds
        {
            get
            {
                var roleIds = this.lstRoles.Where(item => item.seat != ESeatPosition.None).Select(item => item.roleid).ToList();
                return roleIds;
            }
        }

        public List<DiceKingRole> SeatRoles
        {
            get
            {
                var roleIds = this.lstRoles.Where(item => item.seat != ESeatPosition.None).ToList();
                return roleIds;
            }
        }

        /// <summary>
        /// Seated roles that are not robots. HandKickSeatRole uses this as a separate list while it
        /// frees seats.
        /// </summary>
        public List<DiceKingRole> SeatRealRoles
        {
            get { return this.SeatRoles.Where(item => item.bRobot == false).ToList(); }
        }

        public List<ulong> RobotIds
        {
            get
            {
                var roleIds = this.lstRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList();
                return roleIds;
            }
        }

        public List<DiceKingRole> lstRobots
        {
            get
            {
                return this.lstRoles.Where(item => item.bRobot).ToList(); ;
            }
        }

        public List<ulong> SeatRobotIds
        {
            get 
            {
                return this.SeatRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList();
            }
        }

        public List<ulong> NoSeatRobotIds
        {
            get
            {
                return this.NoSeatRoles.Where(item => item.bRobot).Select(item => item.roleid).ToList();
            }
        }


        /// <summary>
        /// Sends to every role, robots included, via each role's SendMsgToClient.
        /// </summary>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach(var item in lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Sends to every role except roleid.
        /// </summary>
        public void SendRoomMsgEx(UInt64 roleid, ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }
                item.SendMsgToClient(msg);
            }
        }
        #endregion


        #region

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
                if (this.roundInfo.roomPlayState != ERoomPlayState.WaitSelect)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsRoleBottomChip(UInt64 playerId)
        {
            var role = this.GetRole(playerId);
            if(role == null)
            {
                return false;
            }
            return role.roundInfo.bBottomChip;
        }

        /// <summary>
        /// 0 when no banker was chosen this round.
        /// </summary>
        public ulong BankerId { get {return this.roundInfo.bankerId; } }

        /// <summary>
        /// Seconds left in the current state, measured from roundInfo.stateStartTime. Settle lasts
        /// 10 seconds, WaitSelect 30 seconds, and any other state 0. For example, WaitSelect
        /// started 12.4 s ago leaves 17.6 s, which the int cast truncates to 17. In the last
        /// partial second the value is already 0, so the check methods treat that moment as
        /// expired.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long totalSecond = 0;
                if(IsSettleState)
                {
                    totalSecond = 10;
                }
                else if(IsWaitSelectState)
                {
                    totalSecond = 30;
                }

                DateTime maxTime = this.roundInfo.stateStartTime.AddSeconds(totalSecond);
                if(DateTime.Now < maxTime)
                {
                    return (int)(maxTime - DateTime.Now).TotalSeconds;
                }

                return 0;
            }
        }


        public async Task CheckWatiSelectState()
        {
            // Any nonzero remainder means the window is still open.
            if(RemainSecond != 0)
            {
                return;
            }

            // The roll must come first, because GoldSettle reads diceResult to decide winners.
            await HandShowDice();
            await SettleOneRound();
        }

        public void CheckSettleState()
        {
            if(RemainSecond != 0)
            {
                return;
            }

            // Settle window over. A new round resets round data and picks the next banker.
            StartNewRound();
        }

        /// <summary>
        /// Lists the candidates considered for banker plus the winner, and the winner's ropGold, to
        /// the whole room.
        /// </summary>
        private void SendConfirmBankerNtf(HashSet<ulong> robBankerRoleIds)
        {
            DiceKingConfirmBankerNtf ntf = new DiceKingConfirmBankerNtf();
            ntf.roleid = this.roundInfo.bankerId;

            foreach(UInt64 roleid in robBankerRoleIds)
            {
                DiceKingRole item = GetRole(roleid);
                if(item == null)
                {
                    continue;
                }
                var roomRoleInfo = item.roomRoleInfo;
                ntf.robRoles.Add(roomRoleInfo);
            }
            var bankerRole = GetRole(roundInfo.bankerId);
            if(bankerRole != null)
            {
                ntf.ropGold = bankerRole.ropGold;
            }
            

            SendRoomMsg(ntf);
        }

        /// <summary>
        /// Fallback when no role qualified in HandSelectBanker. Only robots with gold strictly
        /// above BankMinGold are eligible. If none exist, bankerId stays 0.
        /// </summary>
        public void RandomRobotBank()
        {
            List<UInt64> robotRoleIds = new List<ulong>();

            foreach (var item in RobotIds)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                if (role.gold > StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold)
                {
                    robotRoleIds.Add(role.roleid);
                }
            }

            if(robotRoleIds.Count > 0)
            {
                // RandomOne picks one of the eligible ids.
                this.roundInfo.bankerId = robotRoleIds.RandomOne();
                var banker = GetRole(roundInfo.bankerId);
                if(banker == null)
                {
                    return;
                }
                // A robot banker stakes its whole gold as ropGold, which limits the bet imbalance
                // BankGoldEnough accepts.
                banker.ropGold = banker.gold;
                // Bounds how many further rounds this robot may continue as banker through
                // HandSelectBanker's last-banker path.
                banker.remainBankCount = RandomHelp.RandomInt(5,30);
            }
        }

        /// <summary>
        /// Picks the banker for the round that StartNewRound has just reset. Candidates are roles
        /// that asked last round or set auto-rob, whose gold covers their ropGold and whose ropGold
        /// reaches BankMinGold. The previous banker may be added, and real players displace robots
        /// entirely. The highest ropGold wins, with ties broken at random. For example, real A
        /// offering 500, real B offering 800 and robot C offering 1000 gives B.
        /// </summary>
        public void HandSelectBanker()
        {
            HashSet<ulong> maxChipRoleSet = new HashSet<ulong>();
            foreach (var item in lstRoles)
            {
                // bRobBanker here is last round's request, copied by StartNewRound just before
                // this call.
                if (!(item.lastRoundInfo.bRobBanker  || item.isAutoRob))
                {
                    continue;
                }
                // A role whose gold has fallen below its offered stake cannot be banker.
                if(item.gold < item.ropGold)
                {
                    continue;
                }
                if(item.ropGold < StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold)
                {
                    continue;
                }

                maxChipRoleSet.Add(item.roleid);
            }

            var maxRobBankerRoles = new List<ulong>();



            //优先庄家选择的下次庄家
            var lastBanker = GetRole(lastRoundInfo.bankerId);
            // The previous banker continues only if its stake is still covered, it did not step
            // down, and it kept auto-rob.
            if(lastBanker != null)
            {
                if(lastBanker.gold >= lastBanker.ropGold && lastBanker.ropGold >= StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold)
                {
                    if(lastBanker.lastRoundInfo.XiaZhuang == false && lastBanker.isAutoRob == true)
                    {
                        if (lastBanker.bRobot)
                        {
                            // A robot banker continues only while no other role competes and its
                            // remaining term count is positive.
                            if (lastBanker.remainBankCount > 0 && maxChipRoleSet.Count == 0)
                            {
                                maxChipRoleSet.Add(lastBanker.roleid);
                                // Each continuation uses up one term. At 0 the robot must compete
                                // or give way.
                                lastBanker.remainBankCount--;
                            }
                        }
                        else
                        {
                            maxChipRoleSet.Add(lastBanker.roleid);
                        }
                    }
                }
            }

            List<ulong> realRoleIds = new List<ulong>();
            List<ulong> robotRoleIds = new List<ulong>();
            foreach (UInt64 roleid in maxChipRoleSet)
            {
                DiceKingRole role = GetRole(roleid);
                if (role == null)
                {
                    continue;
                }

                if(role.bRobot)
                {
                    robotRoleIds.Add(roleid);
                }
                else
                {
                    realRoleIds.Add(roleid);
                }
            }
            // Any real player among the candidates removes all robots from consideration.
            if(realRoleIds.Count > 0)
            {
                maxChipRoleSet.Clear();
                maxChipRoleSet.AddRange(realRoleIds);
            }
            

            // Starting at 0 means any positive ropGold replaces it on the first qualifying
            // candidate.
            double maxChip = 0;
            foreach (var roleid in maxChipRoleSet)
            {
                var role = GetRole(roleid);
                if(role == null)
                {
                    continue;
                }
                if(role.ropGold > maxChip)
                {
                    maxChip = role.ropGold;
                    maxRobBankerRoles.Clear();
                    maxRobBankerRoles.Add(roleid);
                }
                else if(role.ropGold == maxChip)
                {
                    maxRobBankerRoles.Add(roleid);
                }
            }

            //按道理那么多人抢庄 应该有一个玩家成为庄家 如果没有产生 则由机器人随机成为庄家
            if(maxRobBankerRoles.Count > 0)
            {
                // RandomOne breaks ties among equal highest stakes.
                this.roundInfo.bankerId = maxRobBankerRoles.RandomOne();
            }

            // roundInfo was freshly created, so 0 here means nobody won the selection above.
            if(this.roundInfo.bankerId == 0)
            {
                RandomRobotBank();
            }

            // Adds the banker to the notified list even when RandomRobotBank chose it. If no
            // banker exists, id 0 is added and SendConfirmBankerNtf skips it, because GetRole
            // finds no role.
            maxChipRoleSet.Add(this.roundInfo.bankerId);
            
            SendConfirmBankerNtf(maxChipRoleSet);
        }

        /// <summary>
        /// The order matters. The old banker id is saved before roundInfo is replaced, and each
        /// role's rob and step-down flags move to lastRoundInfo before its roundInfo resets. The
        /// state is set to WaitSelect before the start notice so RemainSecond reports the 30-second
        /// window. ropGold and isAutoRob live on the role itself and carry over between rounds.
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
                // Counts rounds spent in the room. The robot leave checks remove robots after 10
                // or more.
                item.joinRoundCount += 1;
            }

            this.roundInfo.roomPlayState = ERoomPlayState.WaitSelect;
            HandSelectBanker();
            this.SendRoundStartNtf();


            // A banker never keeps a seat. It is stood up here, and the refresh that follows tells
            // everyone.
            if (SeatRoleIds.Contains(roundInfo.bankerId))
            {
                ShangZhuangRemoveSeat(roundInfo.bankerId);
            }

            SendRefrshSeatRoleInfos();
            return;
        }

        public void SendRoundStartNtf()
        {
            DiceKingRoundStartNtf ntf = new DiceKingRoundStartNtf();
            // Read after WaitSelect is set, so it reflects that window.
            ntf.remainSecond = RemainSecond;

            SendRoomMsg(ntf);
        }

        #endregion

        #region 开奖部分
        /// <summary>
        /// Rebuilds the deck with 1 through 1000 and reorders it with the Random extension.
        /// </summary>
        public void InitAllKillMaskList()
        {
            AllKillMarkList.Clear();
            for (var i = 1; i < 1001; i++)
            {
                AllKillMarkList.Add(i);
            }
            AllKillMarkList.Random();
        }

        public async Task HandShowDice()
        {
            // Completes synchronously, because RandomDice returns an already-completed task.
            await RandomDice();
            roundInfo.diceSettleInfo.diceResult = GetDiceResultType(roundInfo.diceSettleInfo.diceOne, roundInfo.diceSettleInfo.diceTwo, roundInfo.diceSettleInfo.diceThree);
            AddEightDiceDetailInfo();
            AddHistoryInfo();
            return;
        }

        /// <summary>
        /// Any triple is AllKill whatever its sum. Otherwise sums 4 to 10 are small and 11 to 17
        /// are big, for example 2,3,5 gives small and 4,4,3 gives big. For dice 1 to 6, a
        /// non-triple sum always falls between 4 (1+1+2) and 17 (6+6+5).
        /// </summary>
        public EDiceResultType GetDiceResultType(UInt32 diceOne, UInt32 diceTwo, UInt32 diceThree)
        {
            var resultType = EDiceResultType.AllKill;
            UInt32 totalDice = diceOne + diceTwo + diceThree;

            if (diceOne == diceTwo && diceOne == diceThree) return EDiceResultType.AllKill;
            if (totalDice >= 4 && totalDice <= 10) return EDiceResultType.SmallDice;
            if (totalDice >= 11 && totalDice <= 17) return EDiceResultType.BigDice;

            return resultType;
        }


        //true 表示杀豹子
        public bool IsAllKill()
        {
            // Each call uses up one mark, and the deck is rebuilt as soon as it empties. A mark at
            // or below AllKillRatio means this round is forced to a triple.
            if (AllKillMarkList.Count > 0)
            {
                var mark = AllKillMarkList[0];
                AllKillMarkList.RemoveAt(0);
                if (AllKillMarkList.Count == 0) InitAllKillMaskList();
                if (mark <= StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.AllKillRatio) return true;
            }
            return false;
        }

        public Task RandomDice()
        {
            // The deck alone decides whether a triple appears, because the other branch rerolls
            // triples away.
            if (IsAllKill()) GetAllKillDice();
            else GetNoAllKillDice();
            return Task.CompletedTask;
        }

        private void GetAllKillDice()
        {
            // The same value on all three dice guarantees the AllKill result.
            var diceOne = (UInt32)RandomHelp.RandomInt(1, 6);
            roundInfo.diceSettleInfo.diceOne = diceOne;
            roundInfo.diceSettleInfo.diceTwo = diceOne;
            roundInfo.diceSettleInfo.diceThree = diceOne;
        }

        /// <summary>
        /// Rerolls all three dice until they are not a triple, so triples come only from the deck.
        /// </summary>
        private void GetNoAllKillDice()
        {
            var diceOne = (UInt32)RandomHelp.RandomInt(1, 6);
            var diceTwo = (UInt32)RandomHelp.RandomInt(1, 6);
            var diceThree = (UInt32)RandomHelp.RandomInt(1, 6);
            var diceResult = GetDiceResultType(diceOne, diceTwo, diceThree);
            while (diceResult == EDiceResultType.AllKill)
            {
                diceOne = (UInt32)RandomHelp.RandomInt(1, 6);
                diceTwo = (UInt32)RandomHelp.RandomInt(1, 6);
                diceThree = (UInt32)RandomHelp.RandomInt(1, 6);
                diceResult = GetDiceResultType(diceOne, diceTwo, diceThree);
            }

            roundInfo.diceSettleInfo.diceOne = diceOne;
            roundInfo.diceSettleInfo.diceTwo = diceTwo;
            roundInfo.diceSettleInfo.diceThree = diceThree;
        }

        /// <summary>
        /// Drops the oldest entries until fewer than ten remain, then appends, keeping at most ten
        /// results.
        /// </summary>
        private void AddEightDiceDetailInfo()
        {
            LastDiceDetailInfo info = new LastDiceDetailInfo();
            info.diceResultType = roundInfo.diceSettleInfo.diceResult;
            info.diceOne = roundInfo.diceSettleInfo.diceOne;
            info.diceTwo = roundInfo.diceSettleInfo.diceTwo;
            info.diceThree = roundInfo.diceSettleInfo.diceThree;

            while (lastDiceDetailInfoLst.Count >= 10)
            {
                lastDiceDetailInfoLst.RemoveAt(0);
            }
            lastDiceDetailInfoLst.Add(info);

            return;
        }

        public void AddHistoryInfo()
        {
            EDiceResultType roundType = roundInfo.diceSettleInfo.diceResult;
            // Resets before adding, so a total of exactly 1000 becomes 1 after this call.
            if (historyInfo.big + historyInfo.small + historyInfo.allKill >= 1000)
            {
                historyInfo.Clear();
            }
            historyInfo.AddRound(roundType);
        }



        /// <summary>
        /// The order matters. GoldSettle fills mapSettleGold before the notices read it. Seats are
        /// checked against the gold left after payouts, and robots are thinned last.
        /// </summary>
        public async Task SettleOneRound()
        {
            this.roundInfo.roomPlayState = ERoomPlayState.Settle;
            await GoldSettle();

            SendSettleNtf();

            HandKickSeatRole();

            //踢掉机器人
            CheckRobotLeave();
        }

        private void SendSettleNtf()
        {
            // Iterates a copy of lstRoles. A new notice is built per role because selfRoleid and
            // selfWinGold differ.
            foreach (var item in lstRoles.ToList())
            {
                var loopNtf = GetSettleNtf();
                loopNtf.selfRoleid = item.roleid;
                if (roundInfo.mapSettleGold.ContainsKey(item.roleid))
                {
                    // The net after rebate for winners, or the net loss for losers. Roles that did
                    // not bet keep the default.
                    loopNtf.selfWinGold = roundInfo.mapSettleGold[item.roleid];
                }

                item.SendSettleNtf(loopNtf);
            }
        }


        //获取最新的各种状态下的角色信息
        public DiceKingRoundSettleNtf GetSettleNtf()
        {
            // Built from the settled maps. Seated roles carry their net change in changeGold, and
            // the biggest winner is shown separately.
            var maxWinRoleItem = new stRoomRoleInfo();
            var maxRoleTuple = GetMaxWinRoleInfo();

            var role = GetRole(maxRoleTuple.Item1);
            if (role != null)
            {
                maxWinRoleItem = role.roomRoleInfo;
            }

            Dictionary<ESeatPosition, stRoomRoleInfo> roles = new Dictionary<ESeatPosition, stRoomRoleInfo>();
            foreach (var item in SeatRoleIds)
            {
                var role1 = GetRole(item);
                if (role1 == null)
                {
                    continue;
                }

                var roleboty = role1.roomRoleInfo;
                if (roundInfo.mapSettleGold.ContainsKey(item))
                {
                    roleboty.changeGold = roundInfo.mapSettleGold[item];
                }

                roles.TryAdd(role1.seat, roleboty);
            }

            DiceKingRoundSettleNtf result = new DiceKingRoundSettleNtf();
            result.diceInfo = roundInfo.diceSettleInfo;
            result.maxWinRoleItem = maxWinRoleItem;
            result.maxWinGold = maxRoleTuple.Item2;
            result.lastDiceDetailInfoLst = lastDiceDetailInfoLst;
            result.bankerWinGold = roundInfo.bankerChangeGold;
            result.mapRoles = roles;
            result.historyInfo = historyInfo;

            return result;
        }

        /// <summary>
        /// The largest positive net among bettors, replaced by the banker if the banker's net after
        /// rebate is larger. If nobody gained, it returns (0, 0). On ties the first entry found is
        /// kept.
        /// </summary>
        public (ulong, double) GetMaxWinRoleInfo()
        {
            double maxWinGold = 0;
            ulong maxWinRoleId = 0;
            foreach (var item in roundInfo.mapSettleGold)
            {
                if (item.Value > maxWinGold)
                {
                    maxWinGold = item.Value;
                    maxWinRoleId = item.Key;
                }
            }

            if (roundInfo.bankerChangeGold > maxWinGold)
            {
                maxWinRoleId = roundInfo.bankerId;
                maxWinGold = roundInfo.bankerChangeGold;
            }

            return (maxWinRoleId, maxWinGold);
        }

        /// <summary>
        /// Stakes were already taken from gold when bets were placed. Each bet loses on a triple or
        /// the wrong side, and wins otherwise. The banker gains total lost minus total won, each
        /// winner gets back twice its stake, and positive nets pay a rebate of BackWaterPercent.
        /// Example: A bets 100 big and 40 small, and the roll is 2,4,6 (12, big). A's net is +60,
        /// the banker's change is 40-100=-60, and A is credited 200.
        /// </summary>
        private async Task GoldSettle()
        {
            var mapSettleWinGold = new Dictionary<ulong, double>();
            var mapSettleLoseGold = new Dictionary<ulong, double>();
            var mapSettleGold = new Dictionary<ulong, double>();
            foreach (var item in roundInfo.lstBottomChips)
            {
                // A triple makes every bet lose, including bets on either side.
                if (roundInfo.diceSettleInfo.diceResult == EDiceResultType.AllKill || item.diceType != roundInfo.diceSettleInfo.diceResult)
                {
                    if (mapSettleLoseGold.ContainsKey(item.roleid))
                        mapSettleLoseGold[item.roleid] += item.bottomGold;
                    else mapSettleLoseGold.Add(item.roleid, item.bottomGold);

                    if (mapSettleGold.ContainsKey(item.roleid))
                        mapSettleGold[item.roleid] -= item.bottomGold;
                    else mapSettleGold.Add(item.roleid, -item.bottomGold);
                }
                else
                {
                    if (mapSettleWinGold.ContainsKey(item.roleid))
                        mapSettleWinGold[item.roleid] += item.bottomGold;
                    else mapSettleWinGold.Add(item.roleid, item.bottomGold);

                    if (mapSettleGold.ContainsKey(item.roleid))
                        mapSettleGold[item.roleid] += item.bottomGold;
                    else mapSettleGold.Add(item.roleid, item.bottomGold);
                }
            }
            var bankWinTotalGold = mapSettleLoseGold.Values.Sum();
            var bankLoseTotalGold = mapSettleWinGold.Values.Sum();
            // Positive when bettors lost more than they won, which is the banker's gross result.
            var bankerChangeGold = bankWinTotalGold - bankLoseTotalGold;

            var banker = GetRole(roundInfo.bankerId);
            if (banker != null)
            {
                var gb = await banker.ChangeGold(bankerChangeGold, ETusdChangeType.DiceKingReport, true);
                // Stores the amount ChangeGold returns rather than the computed change.
                roundInfo.bankerChangeGold = gb;
            }
            // A rebate applies only when the banker came out ahead.
            if (banker != null && roundInfo.bankerChangeGold > 0)
            {
                // For example, with BackWaterPercent 0.05 a banker gain of 200 gives a rebate of
                // 10, leaving 190 reported.
                double bankerBackWater = roundInfo.bankerChangeGold * StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BackWaterPercent;
                roundInfo.bankerChangeGold -= bankerBackWater;

                // Real players have the rebate deducted and raise a rebate event. Robots only
                // record the change.
                if (!banker.bRobot)
                {
                    await banker.ChangeGold(-bankerBackWater, ETusdChangeType.DiceKingBackWater, true);
                    Event.EventRoleGoldThreeRebate ev = new Event.EventRoleGoldThreeRebate();
                    ev.roleid = BankerId;
                    ev.money = bankerBackWater;
                    GrainHelp.GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                }
                else banker.RecordGoldChange(-bankerBackWater, ETusdChangeType.DiceKingBackWater);
            }

            foreach (var item in mapSettleWinGold)
            {
                // Only amounts above zero are paid out.
                if (item.Value <= 0) continue;
                var role = GetRole(item.Key);
                if (role == null)
                {
                    continue;
                }
                // Twice the stake: the stake taken at betting time plus an equal win.
                await role.ChangeGold(item.Value * 2, ETusdChangeType.DiceKingReport, false);
            }

            List<ulong> SettleRoleIds = mapSettleGold.Keys.ToList();

            foreach (UInt64 item in SettleRoleIds)
            {
                var role = GetRole(item);
                if (role == null)
                {
                    continue;
                }
                // Losers pay no rebate. A net of exactly zero still goes through with a zero
                // rebate.
                if (mapSettleGold[item] < 0)
                {
                    continue;
                }

                double backWaterGold = mapSettleGold[item] * StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BackWaterPercent;
                // mapSettleGold now holds nets after rebate, which the settle notices report.
                mapSettleGold[item] -= backWaterGold;
                if (!role.bRobot)
                {
                    await role.ChangeGold(-backWaterGold, ETusdChangeType.DiceKingBackWater,false);
                    Event.EventRoleGoldThreeRebate ev = new Event.EventRoleGoldThreeRebate();
                    ev.roleid = item;
                    ev.money = backWaterGold;
                    GrainHelp.GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                }
                else role.RecordGoldChange(-backWaterGold, ETusdChangeType.DiceKingBackWater);
            }

            roundInfo.mapSettleGold = mapSettleGold;
            // The notice uses the computed banker change before rebate, formatted to two decimals.
            // For example, 123.456 becomes 123.46 followed by the unit text.
            if (roundInfo.diceSettleInfo.diceResult == EDiceResultType.AllKill && bankerChangeGold > 0)
            {
                var award = bankerChangeGold.ToString("f2") + "USDT";
                GrainHelp.GrainFactory.GetGrain<AdventureGrainInterfaces.IMsgCenter>(0).SendNotice(
                    ENoticeType.DiceKing, banker.nickName, "欢乐摇骰", "豹子", award);
            }
        }
        #endregion

        #region 各种机器 状态转换  有只能真人使用的  也有真人机器人通用的

        /// <summary>
        /// Ignored when the seat is taken or the role is unknown. A seated role moving to another
        /// seat frees its old seat first. This method does not check gold. SitDownMinGold is
        /// enforced after settlement in HandKickSeatRole.
        /// </summary>
        public void OnClientSitDown(ulong playerId, ESeatPosition seat)
        {
            if (!this.HasSeat(seat))
            {
                return;
            }

            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // ReturnSeat ignores None, so a standing role returns nothing here.
            ReturnSeat(role.seat);
            role.seat = seat;
            RemoveSeat(seat);
            SendRefrshSeatRoleInfos();

            return;
        }


        /// <summary>
        /// Stores the offered stake and the auto-rob flag on the role, where they persist between
        /// rounds. It also marks a request for this round. The request takes effect at the next
        /// StartNewRound, after it is copied into lastRoundInfo. Returns the current requesters and
        /// their count to the caller.
        /// </summary>
        public (List<stRoomRoleInfo>, int) OnClientRobBanker(ulong playerId, double ropGold, bool isAutoRob)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                // An unknown player gets an empty list and a count of 0.
                return (new List<stRoomRoleInfo>(), 0);
            }
            role.ropGold = ropGold;
            role.isAutoRob = isAutoRob;

            if (!role.roundInfo.bRobBanker)
            {
                role.roundInfo.bRobBanker = true;
            }

            // Every role that asked this round, the caller included.
            var robRoles = lstRoles.Where(item => item.roundInfo.bRobBanker).Select(item => item.roleid).ToList();
            var roomRoleInfoLst = GetRoomRoleInfoLst(robRoles);
            var count = robRoles.Count;

            DiceKingRobBankerNtf ntf = new DiceKingRobBankerNtf();
            ntf.lstRobBankerRoles = roomRoleInfoLst;
            ntf.roleCount = count;
            // Everyone else is notified, and the caller gets the same data through the return
            // value.
            SendRoomMsgEx(playerId, ntf);
            return (roomRoleInfoLst, count);
        }

        /// <summary>
        /// Being async void, it cannot be awaited and reports nothing to the caller. A bet must be
        /// positive, within the role's gold, not from the banker, and within the banker's cover.
        /// </summary>
        public async void OnClientConfirmChip(ulong playerId, double chip, EDiceResultType selectType)
        {
            var role = GetRole(playerId);
            if (role == null) return;
            if (chip <= 0 || role.gold < chip)
            {
                return;
            }
            if (playerId == BankerId)
            {
                return;
            }
            // With no banker, BankGoldEnough returns false, so every bet is rejected.
            if (!BankGoldEnough(selectType, chip))
            {
                return;
            }

            // Gold is deducted before the bet is recorded. GoldSettle later credits twice the
            // stake on a win.
            await role.ChangeGold(-chip, ETusdChangeType.DiceKingConfirmChip, false);
            role.roundInfo.bBottomChip = true;
            role.roundInfo.AddBottomGold(selectType, chip);
            roundInfo.AddGoldPool(selectType, chip);
            // Each bet becomes its own entry, and GoldSettle sums them per role.
            RecordBottomChipItem(role.roleid, selectType, chip);



            // Holds only this bet, on its side. For any other selectType both fields stay at their
            // defaults.
            Protocols.DiceKing.stGoldPool bottomGold = new Protocols.DiceKing.stGoldPool();
            if (selectType == EDiceResultType.BigDice)
            {
                bottomGold.bigPoolGold = chip;
            }
            else if (selectType == EDiceResultType.SmallDice)
            {
                bottomGold.smallPoolGold = chip;
            }
            DiceKingConfirmChipNtf ntf = new DiceKingConfirmChipNtf();
            ntf.roleid         = role.roleid;
            ntf.bottomGold     = role.roundInfo.bottomGold;
            ntf.goldPool       = roundInfo.goldPool;
            ntf.thisBottomGold = bottomGold;
            ntf.selfGold       = role.gold;

            SendRoomMsg(ntf);
        }



        /// <summary>
        /// The step-down flag is copied to lastRoundInfo at the next round start, which blocks this
        /// role from continuing as banker. Clearing auto-rob also removes it from the candidates
        /// unless it asks again.
        /// </summary>
        public void OnClientUnderBanker(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            role.roundInfo.XiaZhuang = true;
            //自己取消自动抢庄
            role.isAutoRob = false;
        }

        public void OnClientLeaveRoom(ulong playerId)
        {
            // Also used to remove robots, through KickOutRobot.
            RemoveRole(playerId);
        }


        /// <summary>
        /// Only checks that the sender is in the room. The target id is forwarded as given, and the
        /// sender is excluded from the broadcast.
        /// </summary>
        public void OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return;
            }

            DiceKingSpecialEffectsNtf ntf = new DiceKingSpecialEffectsNtf();
            ntf.roleid = playerId;
            ntf.itemId = itemId;
            ntf.objplayerID = objRoleId;

            SendRoomMsgEx(playerId, ntf);
        }

        //这里包括刷新坐位的和自身坐下的
        public void SendRefrshSeatRoleInfos()
        {
            // Sends the whole seat map. If two roles reported the same seat, the later one would
            // overwrite the earlier.
            Protocols.DiceKing.DiceKingRefreshSeatNtf ntf = new Protocols.DiceKing.DiceKingRefreshSeatNtf();

            foreach(var item in this.SeatRoleIds)
            {
                var role = this.GetRole(item);
                if(role != null)
                {
                    if(ntf.mapRoles.ContainsKey(role.seat))
                    {
                        ntf.mapRoles[role.seat] = role.roomRoleInfo;
                        continue;    
                    }
                    ntf.mapRoles.Add(role.seat, role.roomRoleInfo);
                }
            }

            SendRoomMsg(ntf);
        }

        /// <summary>
        /// Skips ids with no matching role, so the result can be shorter than the input.
        /// </summary>
        public List<stRoomRoleInfo> GetRoomRoleInfoLst(List<ulong> roleIdLst)
        {
            List<stRoomRoleInfo> res = new List<stRoomRoleInfo>();
            foreach (ulong roleId in roleIdLst)
            {
                DiceKingRole role = GetRole(roleId);
                if (role == null) continue;
                res.Add(role.roomRoleInfo);
            }
            return res;
        }

        /// <summary>
        /// The banker's ropGold must cover the gap between the big and small pools after this bet.
        /// Example: big 300, small 100, ropGold 500. A 250 big bet gives |550-100|=450 and is
        /// accepted, while 350 gives 550 and is rejected. Because of Abs, an oversized bet on the
        /// smaller side can also fail. Any other selectType passes once a banker exists.
        /// </summary>
        public bool BankGoldEnough(EDiceResultType selectType, double chip)
        {
            var banker = GetRole(this.BankerId);
            if (banker == null)
            {
                return false;
            }

            if (selectType == EDiceResultType.BigDice)
            {
                if (Math.Abs(roundInfo.goldPool.bigPoolGold + chip - roundInfo.goldPool.smallPoolGold) > banker.ropGold)
                {
                    Log.LogSys.Info(string.Format("[DiceKingRoom][BankGoldEnough],庄家抢庄金币不足,庄家抢庄金币,ropGold={0},chip={1},bigPoolGold={2},smallPoolGold={3}",
                                            banker.ropGold,
                                            chip,
                                            roundInfo.goldPool.bigPoolGold,
                                            roundInfo.goldPool.smallPoolGold));
                    return false;
                }
            }
            if (selectType == EDiceResultType.SmallDice)
            {
                if (Math.Abs(roundInfo.goldPool.smallPoolGold + chip - roundInfo.goldPool.bigPoolGold) > banker.ropGold)
                {
                    Log.LogSys.Info(string.Format("[DiceKingRoom][BankGoldEnough],庄家抢庄金币不足,庄家抢庄金币,ropGold={0},chip={1},bigPoolGold={2},smallPoolGold={3}",
                                            banker.ropGold,
                                            chip,
                                            roundInfo.goldPool.bigPoolGold,
                                            roundInfo.goldPool.smallPoolGold));
                    return false;
                }

            }

            return true;
        }

        public void RecordBottomChipItem(ulong roleid, EDiceResultType chipType, double gold)
        {
            // One entry per bet, so a role can have several entries on either side.
            stBottomChipItem item = new stBottomChipItem();
            item.roleid = roleid;
            item.diceType = chipType;
            item.bottomGold = gold;
            roundInfo.lstBottomChips.Add(item);

            return;
        }


        #endregion


        //坐下玩家可以离开位置 但是该如何踢走坐下的玩家 或者站起玩家约定离开
        #region kick seat

        //检测玩家做位状态
        private void HandKickSeatRole()
        {
            // Checks only seated real players against SitDownMinGold after payouts. Seated robots
            // are left to CheckRobotLeave. The list is a separate copy, so freeing seats inside
            // the loop is fine.
            bool bRefresh = false;
            foreach (var item in SeatRealRoles)
            {
                if (item.gold < StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.SitDownMinGold)
                {
                    SystemKickOutSeat(item);
                    bRefresh = true;
                    continue;
                }
            }

            if(bRefresh)
            {
                // Broadcasts once, and only if someone was stood up.
                SendRefrshSeatRoleInfos();
            }
        }


        /// <summary>
        /// Frees kickRoleid's seat and tells it that roleid caused the kick. A seated robot is
        /// removed from the room instead. This method does not seat roleid or broadcast a seat
        /// refresh.
        /// </summary>
        public void RoleSitDownKickOut(UInt64 kickRoleid, UInt64 roleid)
        {
            DiceKingRole kickRole = GetRole(kickRoleid);
            if(kickRole == null)
            {
                return;
            }

            if(kickRole.bRobot)
            {
                KickOutRobot(kickRoleid, kickRole.robotType);
                return;
            }

            ReturnSeat(kickRole.seat);
            kickRole.seat = ESeatPosition.None;

            DiceKingKickSeatNtf ntf = new DiceKingKickSeatNtf();
            ntf.roleid = roleid;
            ntf.outset = DiceKingKickSeatNtf.outSet.Other;
            kickRole.SendMsgToClient(ntf);
        }

        /// <summary>
        /// Stands up the new banker and tells it why. An unknown id is ignored, and StartNewRound
        /// sends the seat refresh afterwards.
        /// </summary>
        public void ShangZhuangRemoveSeat(UInt64 kickRoleid)
        {
            DiceKingRole role = GetRole(kickRoleid);
            if (role != null)
            {
                ReturnSeat(role.seat);
                role.seat = ESeatPosition.None;

                DiceKingKickSeatNtf ntf = new DiceKingKickSeatNtf();
                ntf.outset = DiceKingKickSeatNtf.outSet.Banker;
                role.SendMsgToClient(ntf);
            }
        }

        /// <summary>
        /// A robot is removed from the room entirely, while a real player is only stood up. The
        /// caller sends the seat refresh.
        /// </summary>
        public void SystemKickOutSeat(DiceKingRole seatRole)
        {
            if(seatRole.bRobot)
            {
                KickOutRobot(seatRole.roleid, seatRole.robotType);
                return;
            }

            ReturnSeat(seatRole.seat);
            seatRole.seat = ESeatPosition.None;

            DiceKingKickSeatNtf ntf = new DiceKingKickSeatNtf();
            ntf.outset = DiceKingKickSeatNtf.outSet.System;
            seatRole.SendMsgToClient(ntf);
        }
        #endregion


        /// <summary>
        /// Runs once per settlement, checking robot types 1, 2 and 3 in that order.
        /// </summary>
        public void CheckRobotLeave()
        {
            CheckNoSeatRobot1Leave();
            CheckNoSeatRobot2Leave();
            CheckSeatRobotLeave();
        }

        /// <summary>
        /// Type-1 robots leave in this order of priority. First, a single robot whose gold is at
        /// most 10% of BankMinGold (100 when BankMinGold is 1000). Otherwise, if
        /// RandomHelp.IsHit(50) hits, every robot with 10 or more rounds leaves. Failing that,
        /// three random robots leave when there are more than 16.
        /// </summary>
        private void CheckNoSeatRobot1Leave()
        {
            var bankMinMoney = StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold;
            var robots = lstRoles.Where(item => item.bRobot && item.robotType == 1).ToList();
            var lowGoldRobots = robots.Where(item => item.gold <= bankMinMoney * 0.1)
                                      .Select(item => item.roleid)
                                      .ToList();
            if (lowGoldRobots.Count > 0)
            {
                // Only the first low-gold robot leaves per settlement.
                KickOutRobot(lowGoldRobots[0], 1);
                return;
            }

            lowGoldRobots = robots.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid).ToList();
            if (RandomHelp.IsHit(50) && lowGoldRobots.Count > 0)
            {
                KickOutRobot(lowGoldRobots, 1);
            }
            else if(robots.Count > 16)
            {
                robots.Random();
                var leaveRobotRoleIds = new List<ulong>();
                if(robots.Count > 3)
                {
                    leaveRobotRoleIds = robots.GetRange(0, 3).Select((item) => item.roleid).ToList();
                }
                else
                {
                    leaveRobotRoleIds = robots.Select((item) => item.roleid).ToList();
                }
                
                if(leaveRobotRoleIds.Count > 0)
                {
                    KickOutRobot(leaveRobotRoleIds, 1);
                    return;
                }
            }

        }

        /// <summary>
        /// Same scheme as type 1, but with BankMinGold itself as the gold threshold. The random
        /// removal takes two robots when there are more than eight.
        /// </summary>
        private void CheckNoSeatRobot2Leave()
        {
            var bankMinMoney = StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold;
            var robots = lstRoles.Where(item => item.bRobot && item.robotType == 2).ToList();
            var lowGoldRobots = robots.Where(item => item.gold <= bankMinMoney).Select(item => item.roleid).ToList();
            if (lowGoldRobots.Count > 0)
            {
                KickOutRobot(lowGoldRobots[0], 2);
                return;
            }

            lowGoldRobots = robots.Where(item => item.joinRoundCount >= 10).Select(item => item.roleid).ToList();
            if (RandomHelp.IsHit(50) && lowGoldRobots.Count > 0)
            {
                KickOutRobot(lowGoldRobots, 2);
            }
            else if(robots.Count > 8)
            {
                robots.Random();
                var leaveRobotRoleIds = new List<ulong>();
                if (robots.Count > 2)
                {
                    leaveRobotRoleIds = robots.GetRange(0, 2).Select((item) => item.roleid).ToList();
                }
                else
                {
                    leaveRobotRoleIds = robots.Select((item) => item.roleid).ToList();
                }

                if (leaveRobotRoleIds.Count > 0)
                {
                    KickOutRobot(leaveRobotRoleIds, 2);
                    return;
                }
            }
        }

        /// <summary>
        /// Type-3 robots that lost their seat and are not banker leave first, all at once.
        /// Otherwise, if IsHit(50) hits, seated ones with more than 10 rounds leave. Failing that,
        /// one seated robot leaves once two or fewer seats are free, so seats open up for others.
        /// </summary>
        private void CheckSeatRobotLeave()
        {
            var bankMinMoney = StaticData.StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold;
            var robots = lstRoles.Where(item => item.bRobot && item.robotType == 3 && item.seat == ESeatPosition.None).ToList();
            // The banker was stood up by StartNewRound, so it is excluded here to stay in the
            // room.
            robots.RemoveAll((item) => item.roleid == this.BankerId);
            if (robots.Count > 0)
            {
                KickOutRobot(robots.Select((item) => item.roleid).ToList(), 3);
                return;
            }

            robots = lstRoles.Where(item => item.bRobot && item.robotType == 3 && item.seat != ESeatPosition.None).ToList();

            var lowGoldRobots = robots.Where(item => item.joinRoundCount > 10).Select(item => item.roleid).ToList();
            if (RandomHelp.IsHit(50) && lowGoldRobots.Count > 0)
            {
                KickOutRobot(lowGoldRobots, 3);
                return;
            }

            // Three or more free seats means no further robot leaves.
            if (this.poolSeats.Count > 2) return;

            if (robots.Count > 0)
            {
                KickOutRobot(robots[0].roleid, 3);
                return;
            }
        }

        /// <summary>
        /// Each id goes through the normal leave path, and then one event lists them all. Unlike
        /// the single-id overload, this leaves currentCount and seatRoleCount unset.
        /// </summary>
        public void KickOutRobot(List<UInt64> lstRoleIds, int robotType)
        {
            foreach (UInt64 roleId in lstRoleIds)
            {
                OnClientLeaveRoom(roleId);
            }

            Event.EventDiceKingRobotLeaveRoom ev = new Event.EventDiceKingRobotLeaveRoom();
            ev.lstRoleIds.AddRange(lstRoleIds);
            ev.roomUuid = roomUuid;
            ev.robotType = robotType;
            GrainHelp.GrainFactory.GetGrain<IDiceKingCenter>(0).HandleEventDiceKingRobotLeaveRoom(ev);
        }

        public void KickOutRobot(UInt64 roleId, int robotType)
        {
            // Removal happens first, so the counts below describe the room after this robot left.
            OnClientLeaveRoom(roleId);

            Event.EventDiceKingRobotLeaveRoom ev = new Event.EventDiceKingRobotLeaveRoom();
            ev.lstRoleIds.Add(roleId);
            ev.roomUuid = roomUuid;
            ev.robotType = robotType;
            if (robotType == 1)
            {
                ev.currentCount = this.lstRobots.Count(item => item.robotType == 1);
            }
            if (robotType == 2)
            {
                ev.currentCount = this.lstRobots.Count(item => item.robotType == 2);
            }
            if (robotType == 3)
            {
                ev.currentCount = this.lstRobots.Count(item => item.robotType == 3);
            }

            // Counts seated roles of every kind, real players included.
            ev.seatRoleCount = this.lstRoles.Count(item => item.seat != ESeatPosition.None);
            GrainHelp.GrainFactory.GetGrain<IDiceKingCenter>(0).HandleEventDiceKingRobotLeaveRoom(ev);
        }

        /// <summary>
        /// Takes a random free seat through OnClientSitDown. When no seat is free, the role stays
        /// standing.
        /// </summary>
        public void SetRoleSeat(DiceKingRole role)
        {
            if (this.poolSeats.Count <= 0)
            {
                return;
            }

            ESeatPosition seat = this.poolSeats.RandomOne();
            this.OnClientSitDown(role.roleid, seat);
        }
    }
}
