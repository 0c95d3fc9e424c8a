/*
 * Runs one mahjong room on the server. It seats the roles, deals a shuffled 108-card wall and
 * drives the exchange, que-choice, discard, eat, peng, gang and hu steps that clients send in, and
 * scores each event as it happens. Client handlers change the shared roundInfo and each role's
 * roundInfo, broadcast protobuf notifications through SendRoomMsg or SendRoomMsgEx, and pass the
 * turn on with DrawNewCard. OnTick must be called regularly, because it ticks every role and
 * releases the two timed prompts that follow a deal and a completed exchange. In gold matches each
 * score change is also moved as player currency through player attribute grains and capped at what
 * the payer holds, and a role that runs short is bankrupted. The round ends in FinalSettle, which
 * applies the end-of-round payments once, reports results and closes the room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using HelpAsset.MJXueLiu;
using HelpAsset;
using Log;
using Orleans;
using Protocols;
using Protocols.GameBox;
using Protocols.MJXueLiu;
using Protocols.Majiang;
using ProtoBuf;
using StaticData;
using Utility;

namespace MJXueLiu
{

    /// <summary>
    /// Only members tagged ProtoMember are written by protobuf-net: the room id, roles, config,
    /// round info, free seats, dismiss vote, start time and the two robot percentages. The grain
    /// factory, the timer flags and the settle guard are not, so after a restore they are back at
    /// their initial values.
    /// </summary>
    [ProtoContract]
    public class MJXueLiuRoom
    {
        // 房间UUID
        [ProtoMember(1)]
        public ulong roomUuid { get; set; }
        // 所有角色
        [ProtoMember(2)]
        public List<MJXueLiuRole> lstRoles = new List<MJXueLiuRole>();
        /// <summary>
        /// Set by the constructor and passed into every MJXueLiuRole created in AddRole. All
        /// cross-grain work goes through it: match bookkeeping, events, currency and data
        /// collection.
        /// </summary>
        private IGrainFactory GrainFactory;
        /// <summary>
        /// Read throughout the room: roleCount bounds NextRoles and IsRoomFull, bottomGold scales
        /// every payment, and bGoldMatch and bRace choose between currency settlement and race
        /// reporting.
        /// </summary>
        [ProtoMember(4)]
        public RoomConfig config = new RoomConfig();
        // 回合信息
        [ProtoMember(5)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();
        // 可选座位
        [ProtoMember(6)]
        public List<EMajongDirection> poolSeats = new List<EMajongDirection>();
        /// <summary>
        /// Dismiss vote state. OnClientDismiss fills it and OnClientDismissAgree adds to it.
        /// firstRoleId 0 means no vote is running, and agree messages are then ignored.
        /// </summary>
        [ProtoMember(7)]
        public stDismissInfo dismissInfo = new stDismissInfo();

        /// <summary>
        /// Reset in FirstInit. CollectGameData subtracts it from the current time to get the round
        /// length in whole seconds.
        /// </summary>
        [ProtoMember(8)]
        public DateTime startTime = DateTime.Now;
        /// <summary>
        /// Chance handed to RandomHelp.IsHit when a robot or robot-home role draws and has not
        /// declared ready. A hit lets TakeOneNewCard pick a card chosen by MJXueLiuAI.GetGoodCard.
        /// FirstInit sets it, and it stays 0 when no config applies.
        /// </summary>
        [ProtoMember(9)]
        public double RobotNewCardPercent = 0;
        /// <summary>
        /// Chance handed to RandomHelp.IsHit when a robot or robot-home role that has declared
        /// ready draws. A hit hands it a wall card of one of its ready types, if the wall still
        /// holds one.
        /// </summary>
        [ProtoMember(10)]
        public double RobotHuPercent = 0;

        /// <summary>
        /// Fixed chances used instead of the robot percentages for human roles whose playerBuff is
        /// sunB or sankBack. sunB uses them to pick favourable cards and sankBack uses them to pick
        /// unfavourable ones.
        /// </summary>
        private double goodCardPercent = 0.4;
        private double huCardPercent = 0.2;


        /// <summary>
        /// Set at the end of RoomClose, after the match grain has been updated and every role has
        /// been asked to leave.
        /// </summary>
        public bool IsClose = false;
        /// <summary>
        /// One-shot flag armed by StartNewRound. CheckGameStart clears it after the first tick past
        /// nextTime, so the exchange prompts go out only once per round.
        /// </summary>
        private bool canStartNewRound = false;
        /// <summary>
        /// Shared by both timed prompts. StartNewRound sets it 7 seconds ahead for the exchange
        /// prompt, and a completed exchange sets it 3 seconds ahead for the que prompt. The two
        /// never run at once, so one field serves both.
        /// </summary>
        private DateTime nextTime = DateTime.Now;
        /// <summary>
        /// Guard that makes FinalSettle run its body at most once, even when a bankruptcy and an
        /// empty wall both try to end the round.
        /// </summary>
        private bool bSettle = false;
        /// <summary>
        /// One-shot flag armed when every role has exchanged. CheckCanDingQue clears it once
        /// nextTime has passed and prompts every role to pick a que suit.
        /// </summary>
        private bool canDingQue = false;

        /// <summary>
        /// Builds an empty room. FirstInit, or PostInit for a reloaded room, must run before play,
        /// because seats and roles are only filled there.
        /// </summary>
        public MJXueLiuRoom(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Ends the room after settlement. The roles are first removed from the gold match grain's
        /// gaming list, then each is asked to leave (race rooms skip this in
        /// HandleLeaveRoomInternal), and finally IsClose is raised. The method is async void, so
        /// FinalSettle returns before the grain call finishes.
        /// </summary>
        private async void RoomClose()
        {
            // RoomRoleIds returns a fresh list, so the loop below is unaffected by roles leaving
            // lstRoles.
            await GrainFactory.GetGrain<IGoldMatchGrain>(0).DelGamingPlayers(RoomRoleIds);
            foreach (var playerid in RoomRoleIds)
            {
               HandleLeaveRoomInternal(playerid);
            }
            IsClose = true;
        }

        public async Task FirstInit(List<GameLib.stRoomRoleItem> lstPlayerItems)
        {
            // Prepares a fresh room from the match's player list: the seat pool is refilled, each
            // player gets a random seat and is registered with the gold match grain, and the robot
            // draw percentages are loaded from the config that applies.
            startTime = DateTime.Now;
            InitSeats();
            foreach (var item in lstPlayerItems)
            {
                // Roles are appended in list order, but each seat is drawn at random from
                // poolSeats, so list order and seat order differ.
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition, item.bInRobotHome);
                await GrainFactory.GetGrain<IGoldMatchGrain>(0).AddGamingPlayer(item.playerId, config.matchid, item.bInRobotHome);
            }
            // 设置电脑参数
            RobotNewCardPercent = 0;
            RobotHuPercent = 0;
            if (config.bGoldMatch)
            {
                // The global grain returns a tuple. Its fourth and fifth items are the robot
                // new-card and hu chances for gold matches.
                var robotInfo = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetXueLiuGoldInfo();
                RobotNewCardPercent = robotInfo.Item4;
                RobotHuPercent = robotInfo.Item5;

            }
            else if (config.bRace)
            {
                var difficutyItems = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetXueLiuDifficultyItems();
                // Picks the difficulty row whose level equals config.robotDifficulty. If no row
                // matches, Find returns null and both chances stay 0.
                var itemFind = difficutyItems.Find(item => item.level == config.robotDifficulty);
                if (itemFind != null)
                {
                    RobotNewCardPercent = itemFind.newCardPercent;
                    RobotHuPercent = itemFind.huPercent;
                }
            }
        }
        public void InitSeats()
        {
            // Clears the pool and puts back all four seats, so GetOneSeat can hand out at most
            // four before returning UNKNOW.
            poolSeats.Clear();
            poolSeats.Add(EMajongDirection.TOP);
            poolSeats.Add(EMajongDirection.LEFT);
            poolSeats.Add(EMajongDirection.BOTTOM);
            poolSeats.Add(EMajongDirection.RIGHT);
        }
        // 重登进来
        public void PostInit(List<GameLib.stRoomRoleItem> lstPlayerItems)
        {
            // Used when a room is rebuilt for roles logging back in. Items for roles no longer in
            // lstRoles are skipped.
            foreach (var item in lstPlayerItems)
            {
                var role = GetRole(item.playerId);
                if (role == null) continue;

                // An offline role is treated as having finished loading, so the remaining roles
                // are not left waiting and the round can start through OnClientLoadFinish.
                if (item.isOffline)
                {
                    OnClientLoadFinish(item.playerId);
                }
            }
        }
        // 房间满了
        public bool IsRoomFull()
        {
            // Uses >= so a room holding more roles than configured also counts as full.
            return lstRoles.Count >= config.roleCount;
        }

        public async Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            // Awaits each role in lstRoles order. TryAdd keeps the first entry if two roles share
            // a roleid.
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (var role in lstRoles)
            {
                var item = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid,item);
            }

            return mapResults;
        }
        // 角色下线
        public void OnRoleOffline(ulong playerId)
        {
            var msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = false;
            msg.clientIp = "";
            // Tells the other roles only; the offline role itself is skipped by SendRoomMsgEx.
            SendRoomMsgEx(playerId, msg);

            var role = GetRole(playerId);
            if (role == null) return;
            // In gold matches a role that drops while still loading is counted as loaded. Without
            // this the room would wait for it and StartNewRound would never run.
            if (config.bGoldMatch)
            {
                if (role.IsLoadState)
                {
                    OnClientLoadFinish(role.roleid);
                }
            }
        }
        // 角色上线
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            var msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = true;
            msg.clientIp = clientIp;
            // The client IP is passed on to the other roles; the returning role gets no copy.
            SendRoomMsgEx(playerId, msg);
        }
        // 一般不在这里游戏逻辑相关的数据，都是timer驱动的
        public void OnTick()
        {
            // 时间到了就自动出牌
            foreach (var tuple in lstRoles.ToList())
            {
                // Iterates a copy of lstRoles, so a role tick that adds or removes roles does not
                // break the enumeration. Role ticks run before the room timers on each call.
                tuple.OnTick();
            }

            // Both checks are cheap no-ops until their flag is armed, and at most one of them is
            // armed at a time.
            CheckGameStart();
            CheckCanDingQue();
        }
        // 房间是否为空
        public bool IsNull()
        {
            // A roomUuid of 0 marks a room that was never assigned.
            if (roomUuid == 0)
            {
                return true;
            }
            return false;
        }
        // 房间信息
        public RoomInfo GetRoomInfo()
        {
            // Builds the snapshot clients get at round start. lstPoolCards and config are the
            // room's own objects rather than copies, so later wall draws are visible through this
            // result.
            RoomInfo res = new RoomInfo();
            res.roomUuid = roomUuid;
            res.remainCardCount = roundInfo.poolRemainCards.Count;
            res.bankerRoleId = roundInfo.bankerRoleId;
            res.config = config;
            res.dismissInfo = dismissInfo;
            res.diceOne = roundInfo.diceOne;
            res.diceTwo = roundInfo.diceTwo;
            // Only the role id of the last discard is copied into pengGangHuEatInfo.
            res.pengGangHuEatInfo.cardRoleId = roundInfo.lastHandCardInfo.roleid;
            res.dismissInfo.remainSecond = dismissInfo.RemainSecond();
            res.lstPoolCards = roundInfo.poolRemainCards;
            foreach (var role in lstRoles)
            {
                var item = role.roomRoleInfo;
                res.mapRoles.TryAdd(item.roleid, item);
            }
            return res;
        }
        // 获取角色
        public MJXueLiuRole GetRole(ulong roleid)
        {
            // Linear scan of lstRoles; returns null when no role has the id.
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    return role;
                }
            }

            return null;
        }

        public MJXueLiuRole GetExRole(ulong roleid)
        {
            // Returns the first role whose id differs from the given one, which in a two-role room
            // is the opponent. Returns null when every role has that id or the room is empty.
            foreach (var item in lstRoles)
            {
                if (item.roleid != roleid)
                {
                    return item;
                }
            }
            return null;
        }
        public List<MJXueLiuRole> GetAliveRole()
        {
            List<MJXueLiuRole> res = new List<MJXueLiuRole>();
            foreach (var item in lstRoles)
            {
                // A role counts as alive until isGameOver is set, which SendRoleBankrupt does.
                // SendRoleBankrupt uses the count to end the game.
                if (!item.roundInfo.isGameOver)
                {
                    res.Add(item);
                }
            }
            return res;
        }

        /// <summary>
        /// True for an empty room as well, since All over no roles is true.
        /// </summary>
        public bool IsAllRoleOverLoad => lstRoles.All(role => role.IsOverloadState);

        private EMajongDirection GetFaceSeat(EMajongDirection seat)
        {
            // Maps TOP to BOTTOM and LEFT to RIGHT, and back. Any other value, including UNKNOW,
            // gives UNKNOW.
            if (seat == EMajongDirection.TOP) return EMajongDirection.BOTTOM;
            if (seat == EMajongDirection.RIGHT) return EMajongDirection.LEFT;
            if (seat == EMajongDirection.BOTTOM) return EMajongDirection.TOP;
            if (seat == EMajongDirection.LEFT) return EMajongDirection.RIGHT;

            return EMajongDirection.UNKNOW;
        }
        // 获得座位
        public EMajongDirection GetOneSeat()
        {
            // An empty pool gives UNKNOW, and AddRole stores that as the role's direction.
            if (poolSeats.Count < 1)
            {
                return EMajongDirection.UNKNOW;
            }
            // Takes a random index and removes that seat, so each seat is handed to at most one
            // role until ReturnSeat puts it back.
            int index = RandomHelp.RandomInt(poolSeats.Count);
            EMajongDirection seat = poolSeats[index];
            poolSeats.Remove(seat);
            return seat;
        }
        // 添加角色
        public void AddRole(ulong roleid, string nickname, bool bRobot, int raceTotalPosition, bool bInRobotHome)
        {
            // The role is bound to this room through Init and starts in LOADING.
            // OnClientLoadFinish moves it to OVER_LOAD, and once every role is there the round
            // starts.
            MJXueLiuRole role = new MJXueLiuRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.LOADING;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            role.direction = GetOneSeat();
            role.bInRobotHome = bInRobotHome;
            lstRoles.Add(role);
        }
        // 删除角色
        public void RemoveRole(ulong roleid)
        {
            // Does nothing for an unknown id. Otherwise the role's seat goes back into the pool so
            // GetOneSeat can reuse it.
            var role = GetRole(roleid);
            if (role != null)
            {
                ReturnSeat(role.direction);
                lstRoles.Remove(role);
            }
        }

        public void ReturnSeat(EMajongDirection seat)
        {
            // The seat is appended as given, so GetOneSeat may hand it out again.
            poolSeats.Add(seat);
        }

        public List<MJXueLiuRole> NextRoles(MJXueLiuRole role)
        {
            List<MJXueLiuRole> res = new List<MJXueLiuRole>();
            // Walks round the table from the given role up to roleCount - 1 times, each step
            // starting from the role found last. Missing or game-over seats are skipped by
            // NextDirectionRole. With four live roles seated in order, it returns the three others
            // in turn order.
            for (var i = 0; i < config.roleCount - 1; i++)
            {
                role = NextDirectionRole(role.direction);
                if (role == null) continue;
                res.Add(role);
            }

            return res;
        }
        // 往房间内发送协议
        public void SendRoomMsg(ProtoBody msg)
        {
            // Sends to every role, the sender included. SendRoomMsgEx is the variant that leaves
            // one role out.
            foreach (var role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }

        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                // Leaves out the role that caused the event; that role usually gets its own
                // response or state through other calls.
                if (role.roleid == roleid) continue;
                role.SendMsgToClient(msg);
            }
        }

        private void SendSettleNtf()
        {
            // Builds the settle data through GetRoundSettleInfo, which also records robot-home
            // game counts as a side effect.
            MJXueLiuRoundSettleNtf ntf = new MJXueLiuRoundSettleNtf();
            ntf.settleInfo.roundSettleInfo = GetRoundSettleInfo();
            SendRoomMsg(ntf);
        }

        private void CheckWinGame()
        {
            foreach (var role in lstRoles)
            {
                // A role counts as a winner when its accumulated roundScore is above 0. The event
                // task is not awaited.
                if (role.roundInfo.roundScore > 0)
                {
                    EventWinGoldMatchGame e = new EventWinGoldMatchGame();
                    e.playerId = role.roleid;
                    var t = GrainFactory.GetGrain<IEventSender>(0).SendEvent(e);
                }
            }
        }
        private async void SendRoundStartNtf()
        {
            // async void: the caller keeps running once the role info fetch awaits, so
            // StartNewRound arms its timer without waiting for this notification to be sent.
            MJXueLiuRoundStartNtf ntf = new MJXueLiuRoundStartNtf();
            ntf.roomInfo = GetRoomInfo();
            ntf.mapRoleInfos = await GetAllRoleInfosAsync();
            SendRoomMsg(ntf);
        }

        private void RecordGameStart()
        {
            // Each role records its own start first; then a single game start event is sent for
            // the room.
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }
            EventGameStartSuccess e = new EventGameStartSuccess();
            e.gameType = EGameType.MJ_XUE_LIU;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(e);
        }

        /// <summary>
        /// Builds a new list on each read, so callers can iterate it while lstRoles changes.
        /// </summary>
        public List<ulong> RoomRoleIds => lstRoles.Select(item => item.roleid).ToList();

        public void HandleLeaveRoomInternal(ulong roleid)
        {
            // Race rooms keep their roles; only non-race rooms let roles leave here.
            if (config.bRace) return;
            var role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }

        // 获取角色
        public MJXueLiuRole GetRole(EMajongDirection direction)
        {
            // Returns the first role seated at the direction, or null for an empty seat.
            foreach (var role in lstRoles)
            {
                if (role.direction == direction)
                {
                    return role;
                }
            }

            return null;
        }

        public MJXueLiuRole NextDirectionRole(EMajongDirection roleDirection)
        {
            // Checks up to three seats after the given one and returns the first that is occupied
            // by a role whose isGameOver is false. Returns null when none of them qualifies.
            EMajongDirection beginDir = roleDirection;
            for (int i = 0; i < 3; i++)
            {
                roleDirection = NextDirection(roleDirection);
                if (roleDirection == beginDir)
                {
                    LogSys.Warn("[MJXueLiuRoom][NextDirectionRole]没有找到下一个位置的玩家.");
                    return null;
                }

                var item = GetRole(roleDirection);
                // Empty seats and bankrupt roles are passed over, so turns skip roles that are out
                // of the game.
                if (item == null || item.roundInfo.isGameOver) continue;

                return item;
            }

            return null;
        }
        private EMajongDirection NextDirection(EMajongDirection position)
        {
            // Relies on RIGHT being the highest seat value: incrementing past it wraps to TOP.
            position++;
            if (position > EMajongDirection.RIGHT)
            {
                position = EMajongDirection.TOP;
            }

            return position;
        }

        public MJXueLiuRole PrevDirectionRole(EMajongDirection roleDirection)
        {
            EMajongDirection beginDir = roleDirection;
            for (int i = 0; i < 3; i++)
            {
                // Same walk as NextDirectionRole but counter-turn. Game-over roles are not
                // skipped, only empty seats, so anticlockwise exchange still finds a neighbour.
                roleDirection = PrevDirection(roleDirection);
                if (roleDirection == beginDir)
                {
                    LogSys.Warn("[MJXueLiuRoom][NextDirectionRole]没有找到下一个位置的玩家.");
                    return null;
                }

                var item = GetRole(roleDirection);
                if (item == null) continue;

                return item;
            }

            return null;
        }
        private EMajongDirection PrevDirection(EMajongDirection position)
        {
            // Relies on UNKNOW being the value just below the first seat, so stepping back from
            // there wraps to RIGHT.
            position--;
            if (position == EMajongDirection.UNKNOW)
            {
                position = EMajongDirection.RIGHT;
            }

            return position;
        }

        public MJXueLiuRole OppoDirectionRole(EMajongDirection roleDirection)
        {
            // Only the face seat is tried; nobody there gives null and a warning.
            roleDirection = GetFaceSeat(roleDirection);
            var role = GetRole(roleDirection);
            if (role == null)
            {
                LogSys.Warn("[MJXueLiuRoom][OppoDirectionRole]没有找到对面的玩家.");
                return null;
            }
            else
            {
                return role;
            }
        }

        public void HandleHandOutCard(MJXueLiuRole role, uint cardid, bool bReadyOutCard = false)
        {
            // Handles a discard. The previous discard record is cleared, the card moves from hand
            // to the role's pool, and the other roles are then checked for hu, ming gang and peng
            // in that order. Either the role whose claim is picked is prompted, or, if nobody can
            // claim, the next role draws.
            roundInfo.lastHandCardInfo.Clear();
            // 出牌,加入场上牌，记录上家手牌.
            roundInfo.lastHandCardInfo.RecordLastHandCard(role.roleid, cardid);
            // 出牌,从自己的手牌中删除，加入自己出的牌.
            role.roundInfo.RemoveHandCard(cardid);
            role.roundInfo.AddPoolCard(cardid);
            role.roundInfo.outCardCount++;
            // Recomputed after every discard. The result goes to every client, and a robot whose
            // button would show is marked as already declared ready.
            role.roundInfo.bShowButton = role.CheckShowBotton();

            MJXueLiuGetReadyInfoNtf btnNtf = new MJXueLiuGetReadyInfoNtf();
            btnNtf.bShowBotton = role.roundInfo.bShowButton;
            btnNtf.roleid = role.roleid;
            SendRoomMsg(btnNtf);
            if (role.bRobot && role.roundInfo.bShowButton)
                role.roundInfo.bAlreadyBaoTing = true;
            //broadcast
            MJXueLiuHandOutCardNtf ntf = new MJXueLiuHandOutCardNtf();
            ntf.cardRoleId = role.roleid;
            ntf.cardid = cardid;
            ntf.bReadyOut = bReadyOutCard;
            SendRoomMsgEx(role.roleid, ntf);

            // The discarder waits from now on; its next action comes from a draw or a claim.
            role.roleState = ERoomRoleState.WAIT;

            // 通知其他玩家，可以碰。
            var lstOthers = NextRoles(role);

            // Claims are matched on card type, not card id, so any of the copies of a type can be
            // claimed.
            var cardType = MJCardHelp.GetMJType(cardid);

            // 碰杠胡
            CheckOtherHu(lstOthers, cardid,role.roleid, false);
            CheckOtherMingGang(lstOthers, cardid, role.roleid, cardType);
            CheckOtherPeng(lstOthers, cardid, role.roleid, cardType);

            // 通知
            if (roundInfo.lastHandCardInfo.HasReadyItem())
            {
                //mutli check
                if (roundInfo.lastHandCardInfo.canHuRoleCount > 1)
                {
                    List<stRoleOperationItem> canHuList = new List<stRoleOperationItem>();
                    roundInfo.lastHandCardInfo.CopyOutCardReadyItem(canHuList);
                    foreach (var item in canHuList)
                    {
                        if (item.readyInfo.bHuPai != true)
                        {
                            continue;
                        }
                        var connectRole = GetRole(item.roleid);
                        if (connectRole == null)
                        {
                            continue;
                        }
                        //send ready info and remove ready queue
                        roundInfo.lastHandCardInfo.lstReadyItems.Remove(item);
                        connectRole.NotifyPengGangHuReady(item);
                    }
                }
                else
                {
                    // With at most one hu claim, only the item returned by
                    // GetFirstMergeOperationItem is prompted. The other claims stay queued until
                    // that role acts or passes.
                    stRoleOperationItem item = roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                    if (item == null)
                    {
                        return;
                    }
                    var connectRole = GetRole(item.roleid);
                    if (connectRole == null)
                    {
                        return;
                    }
                    connectRole.NotifyPengGangHuReady(item);
                }
            }
            else
            {
                // 摸下家的牌
                var nextRole = role.nextRole;
                if (nextRole == null)
                {
                    return;
                }
                DrawNewCard(nextRole.roleid);
            }
            // Cleared only when the method reaches its end; the early returns above keep the
            // previous value.
            roundInfo.lastGangRoleId = 0;
        }

        public void CheckOtherHu(List<MJXueLiuRole> lstOthers, uint cardid, ulong outCardRoleid, bool bRobGangHu)
        {
            // 1.手牌中是否可胡牌.
            foreach (var other in lstOthers)
            {
                // Each role in lstOthers that can hu the card gets a hu ready item. canHuRoleCount
                // rises by one per role, and fireHoleRoleId records the discarder.
                if (other.CanHuOther(cardid))
                {
                    // 胡
                    stRoleOperationItem item = new stRoleOperationItem();
                    item.operationPriority = EOperationPriority.EOP_HU;
                    item.roleid = other.roleid;
                    item.bSelfTouch = false;
                    item.readyInfo.cardRoleId = outCardRoleid;
                    item.readyInfo.cardid = cardid;
                    item.readyInfo.bHuPai = true;
                    roundInfo.lastHandCardInfo.canHuRoleCount++;
                    roundInfo.fireHoleRoleId = outCardRoleid;
                    // Set for every hu role, so a bu gang check (true) marks rob-gang hu and a
                    // discard check (false) clears any stale flag.
                    other.roundInfo.bRobGangHu = bRobGangHu;
                    // 判断是否是杠炮
                    if (!bRobGangHu)
                    {
                        // A plain discard made by the role that last ganged marks the winner's hu
                        // as coming from that gang, and HuGroupScore then adds the gang's gain to
                        // the payment.
                        if (roundInfo.lastGangRoleId == outCardRoleid)
                        {
                            other.roundInfo.bGangUpPao = true;
                        }
                    }
                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                }
            }
        }

        private void CheckOtherMingGang(List<MJXueLiuRole> lstOthers, uint cardid, ulong outCardRoleid, EMJCardType cardType)
        {
            foreach (var other in lstOthers)
            {
                // CanMingGang is asked by card type. The item carries one GANG_MING entry for that
                // type so the client can show the gang.
                if (other.CanMingGang(cardType))
                {
                    // 明杠
                    stRoleOperationItem item = new stRoleOperationItem();
                    item.operationPriority = EOperationPriority.EOP_GANG;
                    item.roleid = other.roleid;
                    item.readyInfo.cardRoleId = outCardRoleid;
                    item.readyInfo.cardid = cardid;
                    item.bSelfTouch = false;
                    item.readyInfo.bGang = true;
                    GangCardItem itemCard = new GangCardItem();
                    itemCard.cardType = cardType;
                    itemCard.gangType = EGangCardType.GANG_MING;
                    item.readyInfo.setGangCards.Add(itemCard);
                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                }
            }
        }

        private void CheckOtherPeng(List<MJXueLiuRole> lstOthers, uint cardid, ulong outCardRoleid, EMJCardType cardType)
        {
            foreach (var other in lstOthers)
            {
                // A peng item is queued for each role that can peng; which queued item acts first
                // is decided by GetFirstMergeOperationItem.
                if (other.CanPeng(cardType))
                {
                    // 碰
                    stRoleOperationItem item = new stRoleOperationItem();
                    item.operationPriority = EOperationPriority.EOP_PENG;
                    item.roleid = other.roleid;
                    item.readyInfo.cardRoleId = outCardRoleid;
                    item.readyInfo.cardid = cardid;
                    item.bSelfTouch = false;
                    item.readyInfo.bPeng = true;
                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                }
            }
        }

        public void GetCheckRoomInfo(stCheckRoomItem room)
        {
            // Fills the room half of a check item; the lists put into it are the room's own lists,
            // not copies.
            room.config = config;
            room.bHasRoleMingCard = HasRoleEatPengGang();
            room.poolCardCount = roundInfo.poolRemainCards.Count;
            room.lstPoolCards = roundInfo.poolRemainCards;
            var bankerRole = GetRole(roundInfo.bankerRoleId);
            if (bankerRole != null)
            {
                room.bankerOutCradCount = bankerRole.roundInfo.outCardCount;
            }
        }

        public bool HasRoleEatPengGang()
        {
            foreach (var item in lstRoles)
            {
                // True as soon as any role has a shown group from eat, peng or gang.
                if (item.roundInfo.showCards.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        // 摸一张牌.
        public void DrawNewCard(ulong roleid)
        {
            // Clears the last discard record before anything else, so a pending claim cannot
            // survive into the new turn.
            roundInfo.lastHandCardInfo.Clear();
            var role = GetRole(roleid);
            if (role == null) return;
            // An empty wall ends the round through OnHuangZhuang. A 0 from TakeOneNewCard ends it
            // the same way, since card ids start at 1.
            if (IsNoPoolCard())
            {
                OnHuangZhuang();
                return;
            }
            uint cardid = TakeOneNewCard(role);
            if (cardid == 0)
            {
                OnHuangZhuang();
                return;
            }
            // 向他发一张牌. 不广播.
            role.DrawOneCard(cardid);
            // false here, while the eat and peng handlers pass true. The drawn card goes only to
            // this role, with no broadcast.
            role.CheckSelfGangHuReady(false);
        }

        public bool IsNoPoolCard()
        {
            // Used by HandleHuOne as well: a self-touch hu when this is true is flagged
            // bSeaBedTakeMoon.
            return roundInfo.poolRemainCards.Count == 0;
        }
        // 总得牌堆中拿一张牌.
        public uint TakeOneNewCard(MJXueLiuRole role)
        {
            // 牌堆中没有牌.
            if (roundInfo.poolRemainCards.Count == 0)
            {
                // Picks the next wall card for a role, possibly biased. Robots and robot-home
                // roles use the room's robot chances, and humans with sunB or sankBack use the
                // fixed chances. Every path that finds no card falls back to the front of the
                // wall.
                return 0;
            }
            if (role.bRobot || role.bInRobotHome)
            {
                // A declared-ready robot that wins the hu roll gets a card of a ready type. When
                // it has not declared ready, or loses that roll, it may instead get a good card
                // from MJXueLiuAI.
                if (role.roundInfo.bAlreadyBaoTing && RandomHelp.IsHit(RobotHuPercent))
                {
                    uint cardHu = GetHuCard(role);
                    if (cardHu != 0)
                        return cardHu;
                }
                else
                {
                    if (RandomHelp.IsHit(RobotNewCardPercent))
                    {
                        uint cardGood = GetGoodCard(role);

                        if (cardGood != 0)
                            return cardGood;
                    }
                }

            }
            else
            {
                // sunB mirrors the robot path with huCardPercent and goodCardPercent.
                if (role.playerBuff == EPlayerGameBuff.sunB)
                {
                    if (role.roundInfo.bAlreadyBaoTing && RandomHelp.IsHit(huCardPercent))
                    {
                        uint cardHu = GetHuCard(role);
                        if (cardHu != 0)
                            return cardHu;
                    }
                    else
                    {
                        if (RandomHelp.IsHit(goodCardPercent))
                        {
                            uint cardGood = GetGoodCard(role);
                            if (cardGood != 0)
                                return cardGood;
                        }
                    }
                }
                else if (role.playerBuff == EPlayerGameBuff.sankBack)
                {
                    // sankBack uses the same rolls but picks the opposite cards: a wall card of a
                    // type outside the role's ready types, or one chosen by
                    // MJXueLiuHelp.GetNoGoodCard.
                    if (role.roundInfo.bAlreadyBaoTing && RandomHelp.IsHit(huCardPercent))
                    {
                        uint cardHu = GetNoHuCard(role);
                        if (cardHu != 0)
                            return cardHu;
                    }
                    else
                    {
                        if (RandomHelp.IsHit(goodCardPercent))
                        {
                            uint cardGood = GetNoGoodCard(role);
                            if (cardGood != 0)
                                return cardGood;
                        }
                    }
                }
            }
            // 随机摸牌
            uint midllNewCardid = roundInfo.poolRemainCards[0];
            roundInfo.poolRemainCards.RemoveAt(0);

            return midllNewCardid;
        }

        private uint GetHuCard(MJXueLiuRole role)
        {
            uint cardid = 0;
            // Scans the wall in order and takes the first card whose type is in the role's ready
            // types. Removing during the foreach is safe because the method returns at once.
            // Returns 0 when no wall card fits.
            foreach (var poolCardid in roundInfo.poolRemainCards)
            {
                // 摸到可以听牌的牌，直接给他.
                EMJCardType cardType = MJCardHelp.GetMJType(poolCardid);
                if (role.roundInfo.lstReadyInfo.Contains(cardType))
                {
                    roundInfo.poolRemainCards.Remove(poolCardid);
                    return poolCardid;
                }
            }
            return cardid;
        }

        private uint GetGoodCard(MJXueLiuRole role)
        {
            uint cardid = 0;
            // The AI helper gets copies of the hand and the wall. A non-zero result is then
            // removed from the real wall.
            uint goodCardid = MJXueLiuAI.GetGoodCard(role.roundInfo.handCards.ToList(), role.roundInfo.showCards, roundInfo.poolRemainCards.ToList());
            if (goodCardid != 0)
            {
                roundInfo.poolRemainCards.Remove(goodCardid);
                return goodCardid;
            }
            return cardid;
        }

        private uint GetNoHuCard(MJXueLiuRole role)
        {
            uint cardid = 0;
            // Mirror of GetHuCard: the first wall card whose type is not a ready type is removed
            // and returned, or 0 if every wall card is a ready type.
            foreach (var poolCardid in roundInfo.poolRemainCards)
            {
                // 摸到不可以听牌的牌，直接摸给他
                EMJCardType cardType = MJCardHelp.GetMJType(poolCardid);
                if (!role.roundInfo.lstReadyInfo.Contains(cardType))
                {
                    roundInfo.poolRemainCards.Remove(poolCardid);
                    return poolCardid;
                }
            }
            return cardid;
        }

        private uint GetNoGoodCard(MJXueLiuRole role)
        {
            uint cardid = 0;
            // Same pattern as GetGoodCard, but the helper picks a card meant to be unfavourable.
            // The name of the local variable is reused unchanged.
            uint goodCardid = MJXueLiuHelp.GetNoGoodCard(role.roundInfo.handCards.ToList(), role.roundInfo.showCards, roundInfo.poolRemainCards.ToList());
            if (goodCardid != 0)
            {
                roundInfo.poolRemainCards.Remove(goodCardid);
                return goodCardid;
            }
            return cardid;
        }

        /// <summary>
        /// Called when a draw finds the wall empty. FinalSettle(false) runs the end-of-round
        /// payments. Its task is not awaited, and the bSettle guard makes repeat calls do nothing.
        /// </summary>
        public void OnHuangZhuang()
        {
            // 荒庄.
            var t = FinalSettle(false);
        }


        /// <summary>
        /// Collects every card id hidden from the given role: the other roles' hand cards plus the
        /// whole remaining wall.
        /// </summary>
        public List<uint> GetRoleNotSeeCardids(ulong roleid)
        {
            List<uint> res = new List<uint>();
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid) continue;


                res.AddRange(role.roundInfo.handCards);
            }
            res.AddRange(roundInfo.poolRemainCards);
            return res;
        }
        // 开始新回合
        public void StartNewRound()
        {
            // The room cost is taken before round data is cleared and dealt. SendRoundStartNtf
            // then sends the dealt state, and CheckGameStart takes over 7 seconds later.
            DelRoomCost();
            roundInfo.Clear();
            // 设置庄家
            InitNewRound();
            // 发送牌局开始
            SendRoundStartNtf();

            // If dealing could not find the banker, the timer is never armed and no exchange
            // prompt is sent.
            var bankerRole = GetRole(roundInfo.bankerRoleId);
            if (bankerRole == null)
            {
                LogSys.Warn($"[MJXueLiuRoom][StartNewRound]回合开始没找到庄家，bankerid={roundInfo.bankerRoleId}");
                return;
            }

            nextTime = DateTime.Now.AddSeconds(7);
            canStartNewRound = true;
        }

        private void CheckGameStart()
        {
            // Waits until nextTime has passed after StartNewRound. It then prompts every role to
            // pick exchange cards once and records the game start.
            if (!canStartNewRound) return;

            if (DateTime.Now < nextTime) return;

            canStartNewRound = false;
            foreach (var item in lstRoles)
            {
                item.NotifyNeedExchangeCard();
            }

            RecordGameStart();
        }

        private void DelRoomCost()
        {
            // Only gold matches pay a room cost, and a matchid with no config skips it.
            if (!config.bGoldMatch) return;
            
            var gameconfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
            if (gameconfig == null) return;

            // f_backwater is a percentage: 5 gives 5 * 1.0f / 100 = 0.05, so with bottomGold 10
            // each human role is charged 0.5.
            var backwater = gameconfig.f_backwater * 1.0f / 100;

            var realCost = config.bottomGold * backwater;

            foreach (var item in lstRoles)
            {
                // Robots are not charged. Each human gets a deduction request and a rebate event
                // with the same amount; neither call is awaited.
                if (item.bRobot) continue;

                IPlayerAttributeGrain playerAttributeGrain = GrainFactory.GetGrain<IPlayerAttributeGrain>(item.roleid.ToString());
                playerAttributeGrain.CheckDelTusd(realCost, ETusdChangeType.ETCT_MATCH_CONSUME);
                var eventBackWater = new EventRoleGoldThreeRebate();
                eventBackWater.roleid = item.roleid;
                eventBackWater.money = realCost;
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventBackWater);
            }
        }

        private void InitNewRound()
        {
            // 产生庄家
            SetBanker();
            // 设置骰子随机数
            SetDice();
            // 随机出一副牌.
            roundInfo.poolRemainCards = RandomCards();
            // A missing banker leaves every hand empty and logs a warning.
            var bankerRole = GetRole(roundInfo.bankerRoleId);
            if (bankerRole == null)
            {
                LogSys.Warn($"[MJXueLiuRoom][InitNewRoun]发牌是找不到庄家, bankerRoleId = {roundInfo.bankerRoleId}");
                return;
            }

            // 庄家摸 14 张牌
            bankerRole.roundInfo.handCards = fetch14Cards();
            // The banker takes 14 cards from the front of the wall and every other role takes 13.
            // With four roles that is 14 + 3 * 13 = 53 cards, leaving 55 to draw.
            bankerRole.roleState = ERoomRoleState.WAIT;

            foreach (var role in lstRoles)
            {
                // The banker is skipped here because it was dealt above.
                if (role.roleid == roundInfo.bankerRoleId) continue;
                var item = GetRole(role.roleid);
                if (item == null) continue;
                item.roundInfo.handCards = fetch13Cards();
                item.roleState = ERoomRoleState.WAIT;
            }
        }

        private void SetBanker()
        {
            // The banker is a uniformly random role from lstRoles, chosen again each round.
            int index = RandomHelp.RandomInt(lstRoles.Count);
            roundInfo.bankerRoleId = lstRoles[index].roleid;
        }

        public void SetDice()
        {
            // Two independent dice values, only stored in roundInfo and sent to clients in
            // GetRoomInfo.
            roundInfo.diceOne = (uint)RandomHelp.RandomInt(1, 6);
            roundInfo.diceTwo = (uint)RandomHelp.RandomInt(1, 6);
        }
        // 洗牌. 牌的概率.
        private List<uint> RandomCards()
        {
            List<uint> res = new List<uint>();
            // Card ids run 1 to 108, so 0 never names a card and the draw helpers use it to mean
            // none.
            for (uint i = 1; i <= 108; i++)
            {
                res.Add(i);
            }

            // Random() is an extension that shuffles the list in place.
            res.Random();

            return res;
        }

        private HashSet<uint> fetch13Cards()
        {
            HashSet<uint> res = new HashSet<uint>();
            // Returns an empty set rather than a partial hand when the wall is short, so a role
            // may be dealt nothing.
            if (roundInfo.poolRemainCards.Count < 13)
            {
                return res;
            }
            for (int i = 0; i < 13; i++)
            {
                // Always takes from index 0, so dealing consumes the front of the shuffled wall in
                // order.
                uint temp = roundInfo.poolRemainCards[0];
                res.Add(temp);

                roundInfo.poolRemainCards.RemoveAt(0);
            }

            return res;
        }

        private HashSet<uint> fetch14Cards()
        {
            HashSet<uint> res = new HashSet<uint>();
            // Same as fetch13Cards with 14 cards, used only for the banker.
            if (roundInfo.poolRemainCards.Count < 14)
            {
                return res;
            }
            for (int i = 0; i < 14; i++)
            {
                uint temp = roundInfo.poolRemainCards[0];
                res.Add(temp);

                roundInfo.poolRemainCards.RemoveAt(0);
            }

            return res;
        }

        
        #region 最终结算
        public async Task FinalSettle(bool isBroke)
        {
            // Runs at most once per room. After a bankruptcy (isBroke) the end-of-round payments
            // are skipped; otherwise they are applied first so the settle notification includes
            // their scores.
            if (bSettle)
                return;
            bSettle = true;
            if (!isBroke)
            {
                await CheckFinalPunish();
            }
            // Then results go out, gold wins are reported, race results and race data are sent,
            // and the room is closed. RoomClose comes last because it removes the roles.
            SendSettleNtf();
            CheckWinGame();
            RaceSettle();
            CollectGameData();
            RoomClose();
        }

        private void CollectGameData()
        {
            if (!config.bRace) return;

            // Only race rooms send data. The round length is whole seconds since startTime.
            int roundTime = (int)(DateTime.Now - startTime).TotalSeconds;

            int maxWinScore = 0;
            int maxLoseScore = 0;

            foreach (var role in lstRoles)
            {
                if (role.roundInfo.score > 0)
                {
                    maxWinScore = (int)role.roundInfo.score;
                }
                else
                {
                    maxLoseScore = (int)role.roundInfo.score;
                }
            }
            GrainFactory.GetGrain<IGameDataCollectGrain>(0).AddMJXueLiu(maxWinScore, maxLoseScore, roundTime);

        }

        private void RaceSettle()
        {
            if (!config.bRace) return;

            // Sends one race settle event for the room with every role's roundScore; a role is a
            // winner when roundScore is above 0.
            EventRaceRoundSettle e = new EventRaceRoundSettle();
            e.raceType = config.raceType;
            e.raceUuid = config.raceUuid;
            e.roomUuid = roomUuid;
            foreach (var role in lstRoles)
            {
                EventRaceRoundSettle.PlayerInfo item = new EventRaceRoundSettle.PlayerInfo();
                item.playerid = role.roleid;
                item.bWin = role.roundInfo.roundScore > 0 ? true : false;
                item.score = (int)role.roundInfo.roundScore;
                e.playerInfoLst.Add(item);
            }

            GrainFactory.GetGrain<IEventSender>(0).SendEvent(e);
        }

        public stRoundSettleInfo GetRoundSettleInfo()
        {
            // lstSettleItems and each showCards are the live lists, not copies. Hand and hu cards
            // are copied.
            stRoundSettleInfo res = new stRoundSettleInfo();
            res.bankerRoleId = roundInfo.bankerRoleId;
            res.lstSettleItems = roundInfo.lstSettleItems;
            foreach (var item in lstRoles)
            {
                RoundSettleRole settleRole = new RoundSettleRole();
                settleRole.roleid = item.roleid;
                settleRole.nickName = item.nickName;
                settleRole.score = item.roundInfo.roundScore;
                settleRole.handCards.AddRange(item.roundInfo.handCards);
                settleRole.showCards = item.roundInfo.showCards;
                settleRole.huCardid.AddRange(item.roundInfo.huCardList);
                settleRole.playerChangeScoreList.AddRange(item.roundInfo.playerScoreChangeList);
                res.lstSettleRoles.Add(settleRole);
                // Called once per role each time the settle info is built, so each call adds to
                // the robot-home game count again.
                RecordRobotGameCount(item);
            }
            return res;
        }

        private void RecordRobotGameCount(MJXueLiuRole role)
        {
            if (role.bInRobotHome)
            {
                // Only robot-home roles are counted, and the global grain is given that role's
                // roundScore.
                GrainFactory.GetGrain<IGlobalThingsGrain>(0).AddXueLiuGameCount(role.roundInfo.roundScore);
            }
        }

        /// <summary>
        /// Always false, so no state of this room is reported as dismissable.
        /// </summary>
        public bool IsInCanDismissState => false;

        #endregion

        #region 角色处理
        public void OnClientLoadFinish(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // Only a role still loading can finish loading, so repeated calls for the same role do
            // nothing.
            if (!role.IsLoadState)
            {
                return;
            }

            role.roleState = ERoomRoleState.OVER_LOAD;
            MJXueLiuOverLoadNtf ntf = new MJXueLiuOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);

            // The round starts on the call that brings the last role to OVER_LOAD.
            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }

        }

        public void OnClientLeaveRoom(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // Only the other roles are told; role removal is left to HandleLeaveRoomInternal.
            MJXueLiuLeaveRoomNtf ntf = new MJXueLiuLeaveRoomNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);
        }
        public void OnClientHandOutCard(ulong roleid, uint cardid)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // Unknown roles are ignored. Ownership of the card and turn state are checked by
            // callers through RoleHasHandCard and RoleIsHandingOutState.
            HandleHandOutCard(role, cardid);
        }
        public void OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // The claimed card comes from the role's stored ready item, so this must follow a
            // claim prompt for that role.
            stRoleOperationItem item = role.roundInfo.readyItem;
            MJXueLiuEatCardNtf ntf = new MJXueLiuEatCardNtf();
            ntf.cardId = item.readyInfo.cardid;
            ntf.cardRoleId = item.readyInfo.cardRoleId;
            ntf.eatRoleId = roleid;
            ntf.lstCards = lstEatCards;
            SendRoomMsgEx(roleid, ntf);
            // 客户端通知吃了。先根据吃谁的牌，晒掉场上的牌.
            var handRole = GetRole(handRoleid);
            if (handRole == null)
            {
                return;
            }
            // The card is taken out of the discarder's pool before the eaten cards leave the hand
            // and form a shown group.
            handRole.roundInfo.RemovePoolCard(item.readyInfo.cardid);
            // 删除手牌牌型
            role.roundInfo.RemoveHandCards(lstEatCards);
            // 添加cardGroup
            role.AddEatCards(item.readyInfo.cardid, lstEatCards, item.readyInfo.cardRoleId);
            role.roleState = ERoomRoleState.WAIT;

            // true is passed after a claim, and the role stays in play to discard its next card.
            role.CheckSelfGangHuReady(true);

            // 不用出牌了
        }
        public void OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // Same sequence as eating. Here the group records handRole as the source, while eating
            // records the ready item's card role.
            stRoleOperationItem item = role.roundInfo.readyItem;
            MJXueLiuPengCardNtf ntf = new MJXueLiuPengCardNtf();
            ntf.cardRoleId = item.readyInfo.cardRoleId;
            ntf.cardid = item.readyInfo.cardid;
            ntf.pengRoleId = roleid;
            ntf.lstCards = lstPengCards;
            SendRoomMsgEx(roleid, ntf);
            var handRole = GetRole(handRoleid);
            if (handRole == null)
            {
                return;
            }
            handRole.roundInfo.RemovePoolCard(item.readyInfo.cardid);
            // 删除手牌牌型
            role.roundInfo.RemoveHandCards(lstPengCards);
            // 添加卡牌组
            role.AddPengCards(item.readyInfo.cardid, lstPengCards, handRole.roleid);
            role.roleState = ERoomRoleState.WAIT;
            // After a peng the role does not draw; it goes on to discard.
            role.CheckSelfGangHuReady(true);
            //不需要出牌了
        }
        public async Task OnClientHuCard(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // A single hu settles at once: broadcast, score, record the hu card, remove it from
            // the hand or from the discarder's pool, and let the winner's next role draw. The role
            // stays in the game afterwards.
            if (!IsMulitHu())
            {
                stRoleOperationItem readyItem = role.roundInfo.readyItem;
                MJXueLiuHuCardNtf ntf = new MJXueLiuHuCardNtf();
                ntf.bSelfTouch = readyItem.bSelfTouch;
                ntf.huRoleId.Add(roleid);
                ntf.huCardId = readyItem.readyInfo.cardid;
                ntf.IsMultiHu = false;
                ntf.cardRoleId = readyItem.readyInfo.cardRoleId;
                SendRoomMsg(ntf);
                await HandleHuOne(roleid);
                // Recorded after scoring, so RoleIsAlreadyHu only turns true once payment is done.
                role.roundInfo.huCardList.Add(readyItem.readyInfo.cardid);
                if (readyItem.bSelfTouch)
                {
                    if (role.roundInfo.handCards.Contains(readyItem.readyInfo.cardid))
                        role.roundInfo.handCards.Remove(readyItem.readyInfo.cardid);
                }
                else
                {
                    var poolRole = GetRole(readyItem.readyInfo.cardRoleId);
                    if (poolRole != null)
                    {
                        if (poolRole.roundInfo.poolCards.Contains(readyItem.readyInfo.cardid))
                            poolRole.roundInfo.poolCards.Remove(readyItem.readyInfo.cardid);
                    }
                }
                // The winner's nextRole draws next. For a self-touch hu the winning card leaves
                // the hand first, so the hand stays consistent.
                DrawNewCard(role.nextRole.roleid);
            }
            else
            {
                // With several possible winners the call is passed to HandleHuCard, which waits
                // for all of them; its task is not awaited.
                var t = HandleHuCard(roleid);
            }
            role.roleState = ERoomRoleState.WAIT;
        }
        public void OnClientGangCard(ulong roleid, EGangCardType gangType, EMJCardType gangCardType)
        {
            // Dispatches on gang type. An and bu gangs name the card type, while a ming gang takes
            // its card from the last discard. Tasks are not awaited.
            if (gangType == EGangCardType.GANG_AN)
            {
                var t = HandleAnGang(roleid, gangCardType);
            }
            else if (gangType == EGangCardType.GANG_BU)
            {
                var t = HandleBuGang(roleid, gangCardType);
            }
            else if (gangType == EGangCardType.GANG_MING)
            {
                var t = HandleMingGang(roleid);
            }
        }

        private async Task HandleAnGang(ulong roleid, EMJCardType gangCardType)
        {
            MJXueLiuRole role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // Any hand card of the type works as the recorded card; 0 means the role holds none
            // and the request is ignored.
            uint cardid = role.roundInfo.GetHandCardByType(gangCardType);
            if (cardid == 0)
            {
                return;
            }
            // The gang cards leave the hand and become an an gang group. The acting role gets the
            // card list in the response, and others get the same list.
            List<uint> lstCards = role.GetGangCards(gangCardType);
            role.roundInfo.RemoveHandCards(lstCards);
            role.AddAnGangCards(lstCards);
            MJXueLiuGangCardRsp rsp = new MJXueLiuGangCardRsp();
            rsp.errorCode = MJXueLiuGangCardRsp.ErrorID.Succ;
            rsp.gangType = EGangCardType.GANG_AN;
            rsp.cardRoleId = 0;
            rsp.cardid = 0;
            rsp.lstCards = lstCards;
            role.SendMsgToClient(rsp);

            MJXueLiuGangCardNtf ntf = new MJXueLiuGangCardNtf();
            ntf.gangType = EGangCardType.GANG_AN;
            ntf.loseRoleId = 0;
            ntf.winRoleId = role.roleid;
            ntf.cardid = 0;
            ntf.lstCards = lstCards;
            SendRoomMsgEx(role.roleid, ntf);

            // 刮风记录
            roundInfo.lastGangRoleId = role.roleid;
            // The gang is recorded and lastGangRoleId set before payment, so a discard after the
            // replacement draw can be marked as from that gang.
            roundInfo.RecordGangSettleItem(EGangCardType.GANG_AN, role.roleid, 0, cardid);

            // Every other live role pays 2 * bottomGold, and then the gang role draws a
            // replacement card.
            await HandleGangOne(EGangCardType.GANG_AN, roleid, 0);

            // 然后补牌，摸张牌.
            DrawNewCard(role.roleid);
        }

        private async Task HandleBuGang(ulong roleid, EMJCardType gangCardType)
        {
            MJXueLiuRole role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // Bu gang works like an gang but first lets others rob it: the added card is offered
            // for hu with bRobGangHu true.
            uint cardid = role.roundInfo.GetHandCardByType(gangCardType);
            if (cardid == 0)
            {
                return;
            }
            List<uint> lstCards = role.GetGangCards(gangCardType);
            role.roundInfo.RemoveHandCards(lstCards);
            role.AddBuGangCards(lstCards);
            MJXueLiuGangCardRsp rsp = new MJXueLiuGangCardRsp();
            rsp.errorCode = MJXueLiuGangCardRsp.ErrorID.Succ;
            rsp.gangType = EGangCardType.GANG_BU;
            rsp.cardRoleId = 0;
            rsp.cardid = 0;
            rsp.lstCards = lstCards;
            role.SendMsgToClient(rsp);

            MJXueLiuGangCardNtf ntf = new MJXueLiuGangCardNtf();
            ntf.gangType = EGangCardType.GANG_BU;
            ntf.loseRoleId = 0;
            ntf.winRoleId = role.roleid;
            ntf.cardid = 0;
            ntf.lstCards = lstCards;
            SendRoomMsgEx(role.roleid, ntf);

            roundInfo.lastGangRoleId = role.roleid;

            // If anyone can hu the added card, that claim is prompted and the gang is neither
            // recorded nor paid.
            List<MJXueLiuRole> lstOthers = NextRoles(role);
            CheckOtherHu(lstOthers, cardid, role.roleid, true);
            if (roundInfo.lastHandCardInfo.HasReadyItem())
            {
                stRoleOperationItem item = roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                if (item == null)
                {
                    return;
                }
                var readyRole = GetRole(item.roleid);
                if (readyRole == null)
                {
                    return;
                }
                readyRole.NotifyPengGangHuReady(item);
            }
            else
            {
                // Unrobbed, the bu gang is recorded and paid at 1 * bottomGold from each live
                // other role, and the role draws a replacement.
                roundInfo.RecordGangSettleItem(EGangCardType.GANG_BU, role.roleid, 0, cardid);
                await HandleGangOne(EGangCardType.GANG_BU, roleid, 0);
                // 然后补牌，摸张牌.
                DrawNewCard(role.roleid);
            }
        }

        private async Task HandleMingGang(ulong roleid)
        {
            MJXueLiuRole role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // A ming gang always claims the last discard, so it is only valid while
            // lastHandCardInfo still holds it, before any draw clears it.
            uint cardid = roundInfo.lastHandCardInfo.cardid;
            ulong cardRoleId = roundInfo.lastHandCardInfo.roleid;
            var handRole = GetRole(cardRoleId);
            if (handRole == null)
            {
                return;
            }
            // 获取牌类型.
            EMJCardType type = MJCardHelp.GetMJType(cardid);
            List<uint> lstCards = role.GetGangCards(type);
            role.roundInfo.RemoveHandCards(lstCards);
            // The claimed card leaves the discarder's pool; the hand cards of that type and the
            // claimed card form the group.
            handRole.roundInfo.RemovePoolCard(cardid);
            role.AddMingGangCards(cardid, lstCards, cardRoleId);

            MJXueLiuGangCardRsp rsp = new MJXueLiuGangCardRsp();
            rsp.errorCode = MJXueLiuGangCardRsp.ErrorID.Succ;
            rsp.gangType = EGangCardType.GANG_MING;
            rsp.cardRoleId = cardRoleId;
            rsp.cardid = cardid;
            rsp.lstCards = lstCards;
            role.SendMsgToClient(rsp);

            MJXueLiuGangCardNtf ntf = new MJXueLiuGangCardNtf();
            ntf.gangType = EGangCardType.GANG_MING;
            ntf.loseRoleId = cardRoleId;
            ntf.winRoleId = role.roleid;
            ntf.cardid = cardid;
            ntf.lstCards = lstCards;
            SendRoomMsgEx(role.roleid, ntf);

            roundInfo.lastGangRoleId = role.roleid;

            // Only the discarder pays here, 2 * bottomGold, then the gang role draws.
            roundInfo.RecordGangSettleItem(EGangCardType.GANG_MING, role.roleid, handRole.roleid, cardid);

            await HandleGangOne(EGangCardType.GANG_MING, role.roleid, handRole.roleid);

            // 然后补牌，摸张牌.
            DrawNewCard(role.roleid);
        }
        public void OnClientReadyCard(ulong roleid, uint cardid)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // 记录听牌组合
            stRoleOperationItem readyItem = role.roundInfo.readyItem;
            var sendReadyNtf = new MJXueLiuReadyCardNtf();
            sendReadyNtf.readyRoleId = roleid;
            SendRoomMsgEx(roleid, sendReadyNtf);
            // The card being discarded picks which ready option applies, and its card types become
            // the role's ready list used by later biased draws and hu checks.
            ReadyInfo info = readyItem.GetReadyInfo(cardid);
            role.roundInfo.bAlreadyBaoTing = true;
            role.roundInfo.lstReadyInfo = readyItem.GetReadyCardTypes(info);
            // Only robot clients other than the declarer get the ready types.
            SendRobotReadyInfo(roleid, role.roundInfo.lstReadyInfo);
            //判断是否天听
            role.roundInfo.bTianReady = role.IsTianReady();
            role.roleState = ERoomRoleState.WAIT;
            // Declaring ready ends with the discard itself, flagged so clients can show it as the
            // ready discard.
            HandleHandOutCard(role, cardid, true);
        }

        /// <summary>
        /// 胡牌时过碰杠
        /// </summary>
        /// <param name="roleid"></param>
        public void OnClientPass(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            // A pass is handled inside the role, which decides whether a queued claim or a draw
            // comes next.
            role.OnPassWay();
        }

        public void OnClientDismiss(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role == null) return;

            // Any role can start a vote; a new vote replaces the old one. The starter is counted
            // as agreeing, and the vote expires 180 seconds later.
            dismissInfo.Clear();
            dismissInfo.bStart = true;
            dismissInfo.expireTime = DateTime.Now.AddSeconds(180);
            dismissInfo.firstRoleId = roleid;
            dismissInfo.setAgreeRoles.Add(roleid);

            MJXueLiuDismissGameNtf ntf = new MJXueLiuDismissGameNtf();
            ntf.roleid = role.roleid;
            ntf.remainSecond = dismissInfo.RemainSecond();
            SendRoomMsgEx(role.roleid, ntf);
        }

        public void OnClientDismissAgree(ulong roleid, bool bAgree)
        {
            var role = GetRole(roleid);
            if (role == null) return;
            // Votes are ignored unless a vote was started; firstRoleId stays 0 until
            // OnClientDismiss runs.
            if (dismissInfo.firstRoleId == 0)
            {
                return;
            }
            MJXueLiuDismissAgreeNtf ntf = new MJXueLiuDismissAgreeNtf();
            ntf.roleid = roleid;
            ntf.bAgree = bAgree;
            ntf.nickName = role.nickName;
            ntf.weixinHeadImgUrl = "";
            SendRoomMsgEx(roleid, ntf);
            // Votes only go into the agree or disagree sets. Nothing here counts them or dismisses
            // the room.
            if (bAgree)
            {
                dismissInfo.setAgreeRoles.Add(roleid);
            }
            else
            {
                dismissInfo.setNotRoles.Add(roleid);
            }
        }

        public void OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // Effects are relayed to the other roles only; the sender's client shows its own.
            MJXueLiuSpecialEffectsNtf ntf = new MJXueLiuSpecialEffectsNtf();
            ntf.roleid = playerId;
            ntf.itemId = itemId;
            ntf.objplayerID = objRoleId;
            SendRoomMsgEx(playerId, ntf);
        }
        #endregion

        public bool RoleHasHandCard(ulong playerId, uint cardid)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            // Unknown roles report false, so calls from outside the room are rejected.
            return role.roundInfo.HasHandCard(cardid);
        }
        public bool RoleIsHandingOutState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            // A role may also discard while waiting on a claim prompt whose ready info marks a
            // ready discard.
            if (role.IsHandingOutState)
            {
                return true;
            }
            if (role.IsPengGangHuReadyState)
            {
                var readyItem = GetRoleReadyItem(playerId);
                if (readyItem.readyInfo.bReadyCard)
                {
                    return true;
                }
            }

            return false;
        }

        public bool RoleIsExchangeCardState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            // A true result means this role still has to hand in its exchange cards.
            return role.IsNeedExchangeCardState;
        }

        public bool RoleIsDingQueState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsNeedDingQueState;
        }

        public bool RoleIsAlreadyBaoTing(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.roundInfo.bAlreadyBaoTing; ;
        }

        public bool RoleIsAlreadyHu(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            // Counts as having won once any hu card is recorded, and roles keep playing after a
            // hu.
            return role.roundInfo.huCardList.Count > 0;
        }

        public bool RoleIsPengGangHuEatReadyState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsPengGangHuReadyState;
        }
        public stRoleOperationItem GetRoleReadyItem(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return null;
            }
            return role.roundInfo.readyItem;
        }
        public bool RoleCanPeng(ulong playerId, EMJCardType cardType)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.CanPeng(cardType);
        }
        public List<uint> RoleGetPengCards(ulong playerId, EMJCardType cardType)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return new List<uint>();
            }
            return role.GetPengCards(cardType);
        }

        public bool IsMulitHu()
        {
            // Two or more roles able to hu one discard count as a multiple hu.
            return roundInfo.lastHandCardInfo.canHuRoleCount >= 2;
        }

        public async Task HandleHuCard(ulong huRoleid)
        {
            var role = GetRole(huRoleid);
            if (role == null)
            {
                return;
            }
            // Each winner's hu info is worked out and logged as a settle item as soon as it
            // answers, but no score moves until every possible winner has answered.
            role.GetHuCardInfo();

            stRoleOperationItem readyItem = role.roundInfo.readyItem;

            RecordHuSettleItem(readyItem);

            // huRoleId gathers the winners and huRoleCount counts the answers for
            // IsAllCanHuRoleFinish.
            roundInfo.huRoleId.Add(huRoleid);
            roundInfo.huRoleCount++;
            role.roundInfo.huCardList.Add(readyItem.readyInfo.cardid);

            // 一个胡牌了，是否需要通知别人
            if (IsAllCanHuRoleFinish(readyItem.bSelfTouch))
            {
                // Runs on the answer that completes the set. For example, with canHuRoleCount 2
                // the first answer only counts to 1 and returns; the second reaches 2 and settles
                // both.
                var loseRole = GetRole(readyItem.readyInfo.cardRoleId);
                if (loseRole == null)
                {
                    return;
                }
                // The won discard leaves the discarder's pool once, however many roles won on it.
                if (loseRole.roundInfo.poolCards.Contains(readyItem.readyInfo.cardid))
                    loseRole.roundInfo.poolCards.Remove(readyItem.readyInfo.cardid);
                roundInfo.huRoleCount = 0;

                if (roundInfo.huRoleId.Count > 0)
                {
                    MJXueLiuHuCardNtf ntf = new MJXueLiuHuCardNtf();
                    ntf.bSelfTouch = false;
                    ntf.huRoleId.AddRange(roundInfo.huRoleId);
                    ntf.huCardId = readyItem.readyInfo.cardid;
                    if (roundInfo.huRoleId.Count > 1)
                        ntf.IsMultiHu = true;
                    else
                        ntf.IsMultiHu = false;
                    ntf.cardRoleId = readyItem.readyInfo.cardRoleId;
                    SendRoomMsg(ntf);
                    // The broadcast lists every winner and sets IsMultiHu when more than one won.
                    // SettleHuGroupScore then scores them and decides who draws.
                    await SettleHuGroupScore(roundInfo.huRoleId, readyItem.readyInfo.cardRoleId);
                }
                else
                {
                    // 没胡牌，该别人操作了
                    if (roundInfo.lastHandCardInfo.HasReadyItem())
                    {
                        stRoleOperationItem item = roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                        if (item == null)
                        {
                            return;
                        }
                        var readyRole = GetRole(item.roleid);
                        if (readyRole == null)
                        {
                            return;
                        }
                        readyRole.NotifyPengGangHuReady(item);
                    }
                    else
                    {
                        DrawNewCard(loseRole.nextRole.roleid);
                    }
                }
            }
        }

        public async Task SettleHuGroupScore(List<ulong> huRoleIdList, ulong paoRoleId)
        {
            // One winner is scored by HandleHuOne. Several are scored together against the
            // discarder, and a missing role aborts before any score moves.
            if (huRoleIdList.Count == 1)
                await HandleHuOne(huRoleIdList.First());
            else
            {
                var paoRole = GetRole(paoRoleId);
                if (paoRole == null)
                {
                    return;
                }

                List<MJXueLiuRole> huRoleList = new List<MJXueLiuRole>();
                foreach (var item in huRoleIdList)
                {
                    var huRole = GetRole(item);
                    if (huRole == null)
                    {
                        return;
                    }

                    huRoleList.Add(huRole);
                }
                await HandleHuMore(huRoleList, paoRole);
            }
            // Who draws next depends on the winner count. One winner: that winner's next role. Two
            // winners: every role that is neither the discarder nor a winner. Otherwise: the
            // discarder.
            if (huRoleIdList.Count == 1)
            {
                DrawNewCard(GetRole(huRoleIdList.Last()).nextRole.roleid);
            }
            else if (huRoleIdList.Count == 2)
            {
                foreach (var item in lstRoles)
                {
                    if (item.roleid == paoRoleId || huRoleIdList.Contains(item.roleid)) continue;
                    DrawNewCard(item.roleid);
                }
            }
            else
                DrawNewCard(paoRoleId);
            // Cleared last so the next multiple hu starts with an empty winner list.
            roundInfo.huRoleId.Clear();
        }

        private bool IsAllCanHuRoleFinish(bool bSelfTouch)
        {
            // A self-touch hu and a single possible winner both finish at once. Otherwise all
            // roles that could hu must have answered.
            if (bSelfTouch)
            {
                return true;
            }
            if (!IsMulitHu())
            {
                return true;
            }
            return roundInfo.huRoleCount == roundInfo.lastHandCardInfo.canHuRoleCount;
        }

        public void RecordHuSettleItem(stRoleOperationItem readyItem)
        {
            var role = GetRole(readyItem.roleid);
            if (role == null)
            {
                return;
            }
            // The settle item stores the hu info and the card's source role. GetRoundSettleInfo
            // sends these items at the end.
            RoundSettleItem item = new RoundSettleItem();
            item.bSelfTouch = readyItem.bSelfTouch;
            item.huCardInfo = readyItem.huCardInfo;
            item.roleid = readyItem.roleid;
            item.otherRoleId = readyItem.readyInfo.cardRoleId;
            item.cardid = readyItem.readyInfo.cardid;
            roundInfo.lstSettleItems.Add(item);
        }

        public void SendRobotReadyInfo(ulong roleid, List<EMJCardType> lstHuKou)
        {
            MJXueLiuRobotNotifyReadyInfoNtf ntf = new MJXueLiuRobotNotifyReadyInfoNtf();
            ntf.roleid = roleid;
            ntf.lstHuInfo = lstHuKou;
            foreach (var item in lstRoles)
            {
                // Only robot clients get it, never humans, and the ready role itself is skipped.
                if (!item.bRobot || item.roleid == roleid) continue;

                item.SendMsgToClient(ntf);
            }
        }


        /// <summary>
        /// 获取个人操作状态
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public List<ReadyItem> GetMapReadyItem(ulong roleid)
        {
            // An unknown role gets an empty list rather than null.
            List<ReadyItem> mapItem = new List<ReadyItem>();
            MJXueLiuRole role = GetRole(roleid);
            if (role == null)
            {
                return mapItem;
            }
            return role.GetMapReadyItem();
        }

        /// <summary>
        /// 精彩结算
        /// </summary>
        private void SendSettleNotice(string name, int totalFan, double score)
        {
            // Only gold matches send notices, and only for a positive score with a fan total of at
            // least 16.
            if (!config.bGoldMatch) return;

            if (score <= 0 || totalFan < 16) return;
            var g = StaticData.StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
            // The amount is formatted to two decimals, for example 12.5 gives 12.50, followed by
            // the currency label.
            var scoreTotalStr = $"{score.ToString("f2")}USDT";
            GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(ENoticeType.ENT_WXGAME_END, name, g.f_gamename, totalFan.ToString(), scoreTotalStr);
        }

        private void SendRoleBankrupt(MJXueLiuRole role)
        {
            // Marks the role game over, so turn walks, self-touch and gang payments and the
            // end-of-round checks all skip it.
            role.roundInfo.isGameOver = true;
            role.roleState = ERoomRoleState.BANKRUPTCY;
            MJXueLiuRoleBankruptNtf ntf = new MJXueLiuRoleBankruptNtf();
            ntf.roleId = role.roleid;
            SendRoomMsg(ntf);
            // When fewer than two roles are still alive, the round ends with isBroke true, so no
            // end-of-round payments run.
            if (GetAliveRole().Count < 2)
            {
                var t = FinalSettle(true);
            }
        }

        public void OnClientExchangeCard(ulong roleid, List<uint> exchangeCards)
        {
            var role = GetRole(roleid);
            if (role == null)
                return;
            // The cards are kept in the out list and taken from the hand at once. The role then
            // waits for the others.
            role.roundInfo.needOutExchangeCardList.AddRange(exchangeCards);

            role.roundInfo.RemoveHandCards(exchangeCards);
            role.roleState = ERoomRoleState.WAIT;
            // The exchange runs only when every role has exactly three out cards, so a later call
            // can complete it.
            if (!IsAllRoleExchanged)
            {
                return;
            }

            MJXueLiuExchangeCardsCompletedNtf ntf = new MJXueLiuExchangeCardsCompletedNtf();

            // 开始交换
            var way = (EExchangeCardsWay)RandomHelp.RandomInt(0, 2);
            // One random way applies to the whole table. Each role receives the out list of its
            // previous, next or opposite neighbour, and the notification carries what each
            // received, gave and now holds.
            foreach (var item in lstRoles)
            {
                var tempCards = GetNewExchangeCards(item.direction, way);
                item.roundInfo.handCards.AddRange(tempCards);

                ntf.getExchangeCards.Add(item.roleid, tempCards);
                ntf.outExchangeCards.Add(item.roleid, item.roundInfo.needOutExchangeCardList);
                ntf.newHandCard.Add(item.roleid,item.roundInfo.handCards.ToList());
            }
            ntf.exchangeWay = way;
            SendRoomMsg(ntf);
            // Arms the que-choice prompt 3 seconds after the exchange result is sent.
            nextTime = DateTime.Now.AddSeconds(3);
            canDingQue = true;
        }

        private void CheckCanDingQue()
        {
            // One-shot, like CheckGameStart: the prompt goes out on the first tick past nextTime.
            if (!canDingQue) return;

            if (DateTime.Now < nextTime) return;

            canDingQue = false;
            foreach (var item in lstRoles)
            {
                item.NotifyNeedDingQue();
            }
        }

        private List<uint> GetNewExchangeCards(EMajongDirection direction, EExchangeCardsWay way)
        {
            List<uint> cards = new List<uint>();
            // An unrecognised way returns an empty list, and that role gets no cards.
            if (way == EExchangeCardsWay.ANTICLOCKWISE)
            {
                cards.AddRange(PrevDirectionRole(direction).roundInfo.needOutExchangeCardList);
            }
            else if (way == EExchangeCardsWay.CLOCKWISE)
            {
                cards.AddRange(NextDirectionRole(direction).roundInfo.needOutExchangeCardList);
            }
            else if (way == EExchangeCardsWay.OPPOSITE)
            {
                cards.AddRange(OppoDirectionRole(direction).roundInfo.needOutExchangeCardList);
            }
            return cards;
        }

        /// <summary>
        /// Exactly three out cards per role counts as done; a role that handed in any other number
        /// holds the exchange back.
        /// </summary>
        private bool IsAllRoleExchanged => lstRoles.All(role => role.roundInfo.needOutExchangeCardList.Count == 3);

        /// <summary>
        /// A queCardType of 0 means not chosen yet.
        /// </summary>
        private bool IsAllRoleDingQue => lstRoles.All(role => role.roundInfo.queCardType != 0);

        public void OnClientDingQue(ulong roleid, EMahjongCard queType)
        {
            var role = GetRole(roleid);
            if (role == null)
                return;
            role.roundInfo.queCardType = queType;
            role.roleState = ERoomRoleState.WAIT;
            // When the last role chooses, all choices are broadcast and the banker is checked for
            // a self gang or hu on its dealt hand, which starts play.
            if (!IsAllRoleDingQue)
            {
                return;
            }
            MJXueLiuDingQueCompletedNtf ntf = new MJXueLiuDingQueCompletedNtf();
            foreach (var item in lstRoles)
            {
                ntf.playerQueTypeDic.Add(item.roleid, item.roundInfo.queCardType);
            }
            SendRoomMsg(ntf);

            var bankerRole = GetRole(roundInfo.bankerRoleId);
            if (bankerRole == null)
            {
                LogSys.Warn($"[MJXueLiuRoom][OnClientDingQue]回合开始没找到庄家，bankerid={roundInfo.bankerRoleId}");
                return;
            }
            bankerRole.CheckSelfGangHuReady(false);
        }
        public async Task HandleHuOne(ulong huRoleid)
        {
            var huRole = GetRole(huRoleid);
            if (huRole == null)
            {
                return;
            }
            // A self-touch hu with an empty wall is flagged bSeaBedTakeMoon before the hu info is
            // worked out, so the flag can count in the score.
            if (IsNoPoolCard() && huRole.roundInfo.readyItem.bSelfTouch)
                huRole.roundInfo.bSeaBedTakeMoon = true;
            huRole.GetHuCardInfo();

            stRoleOperationItem readyItem = huRole.roundInfo.readyItem;
            // Scoring stops when the ready item's card role is not in the room.
            var loseRole = GetRole(readyItem.readyInfo.cardRoleId);
            if (loseRole == null)
            {
                return;
            }
            RecordHuSettleItem(readyItem);

            await HuGroupScore(huRole.roleid, readyItem.huCardInfo);

            // Reset so a later multiple hu counts answers from zero.
            roundInfo.huRoleCount = 0;
        }

        public async Task HuGroupScore(ulong huRoleId, HuCardInfo huCardInfo)
        {
            var huRole = GetRole(huRoleId);
            if (huRole == null)
            {
                return;
            }
            stRoleOperationItem readyItem = huRole.roundInfo.readyItem;

            // The score is the hu scale times bottomGold: a scale of 4 with bottomGold 10 gives
            // 40.
            int scale = MJXueLiuHelp.GetHuScore(huCardInfo);
            double score = scale * config.bottomGold;
            List<ulong> huId = new List<ulong>();
            List<ulong> paoId = new List<ulong>();

            // Self-touch: every other live role owes the full score. In races the winner gains
            // score times the payer count, for example 40 * 3 = 120.
            if (readyItem.bSelfTouch)
            {
                MJXueLiuPlayerScoreChangeNtf ntf = new MJXueLiuPlayerScoreChangeNtf();
                huId.Add(huRoleId);

                double selfScore = 0;
                double selfRaceScore = 0;

                foreach (var roleItem in lstRoles)
                {
                    if (roleItem.roleid == huRoleId || roleItem.roundInfo.isGameOver) continue;

                    paoId.Add(roleItem.roleid);
                    roleItem.roundInfo.score = -score;

                    selfRaceScore += score;

                    if (config.bGoldMatch)
                    {
                        var currentGold = await GetPlayerCurrency(roleItem.roleid);
                        // In gold matches a payer holding less than the score pays all it has and
                        // is bankrupted. For example, holding 25 against 40, it pays 25 and the
                        // winner collects 40 + 40 + 25 = 105.
                        if (currentGold < score)
                        {
                            selfScore += currentGold;
                            roleItem.roundInfo.score = -currentGold;
                            SendRoleBankrupt(roleItem);
                        }
                        else
                        {
                            selfScore += score;
                        }

                        // 算账听牌玩家
                        await roleItem.DelGold(-roleItem.roundInfo.score, !roleItem.bInRobotHome && huRole.bInRobotHome);
                        // The bool flags a transfer between a robot-home role and a role that is
                        // not one.
                        huRole.AddGold(-roleItem.roundInfo.score, !huRole.bInRobotHome && roleItem.bInRobotHome);
                    }
                    roleItem.roundInfo.roundScore += roleItem.roundInfo.score;

                    // Every payer's change item lists the winner as its source, and the winner's
                    // item lists all payers.
                    var paoItem = SaveOnSettleEvent(
                        roleItem.roleid,
                        EPlayerScoreChangeType.PSC_HU, EGangCardType.GANG_NULL,
                        huCardInfo.huCardType,
                        huCardInfo.setHuFanTypes,
                        huId,
                        scale, roleItem.roundInfo.score,
                        await GetPlayerCurrency(roleItem.roleid), huCardInfo.genCount);

                    ntf.playerSocreChangeDic.Add(roleItem.roleid, paoItem);

                }
                // Gold winners get what was actually paid, while race winners get the nominal
                // total.
                if (config.bGoldMatch)
                {
                    huRole.roundInfo.score = selfScore;
                }
                else
                    huRole.roundInfo.score = selfRaceScore;

                huRole.roundInfo.roundScore += huRole.roundInfo.score;
                var huItem = SaveOnSettleEvent(huRoleId,
                    EPlayerScoreChangeType.PSC_HU, EGangCardType.GANG_NULL,
                    huCardInfo.huCardType,
                    huCardInfo.setHuFanTypes,
                    paoId,
                    scale, huRole.roundInfo.score,
                    await GetPlayerCurrency(huRole.roleid), huCardInfo.genCount);
                ntf.playerSocreChangeDic.Add(huRole.roleid, huItem);

                SendRoomMsg(ntf);

                // 自摸三番只通知
                if (scale >= 16)
                    SendSettleNotice(huRole.nickName, scale, huRole.roundInfo.score);
            }
            else
            {
                // Discard hu: only the discarder pays, and the score can grow if the hu came
                // straight after the discarder's gang.
                var paoRole = GetRole(readyItem.readyInfo.cardRoleId);
                if (paoRole == null)
                {
                    return;
                }
                // 判断有没有杠上炮的不是小分
                if (huCardInfo.setHuFanTypes.Contains(EHuFanType.EBT_GANG_UP_PAO))
                {
                    // If the discarder's last score change was a gang, its gain is added to the hu
                    // score. For example, 40 plus a gang gain of 60 gives 100. That gang entry and
                    // the matching entries of its payers are marked callDivert, so CheckTuiShui
                    // won't refund them again.
                    if (paoRole.roundInfo.playerScoreChangeList.Count > 0)
                    {
                        if (paoRole.roundInfo.playerScoreChangeList.Last().gangType != EGangCardType.GANG_NULL)
                        {
                            score += paoRole.roundInfo.playerScoreChangeList.Last().changeScore;
                            paoRole.roundInfo.playerScoreChangeList.Last().callDivert = true;
                            foreach (var noshuiItem in paoRole.roundInfo.playerScoreChangeList.Last().fromId)
                            {
                                var noshuiRole = GetRole(noshuiItem);
                                if (noshuiRole.roundInfo.playerScoreChangeList.Last().gangType != EGangCardType.GANG_NULL)
                                    noshuiRole.roundInfo.playerScoreChangeList.Last().callDivert = true;
                            }
                        }
                    }

                }
                huId.Add(huRoleId);
                paoId.Add(paoRole.roleid);
                // The discarder pays the full score, or in gold matches only what it holds, and is
                // then bankrupted.
                huRole.roundInfo.score = score;
                paoRole.roundInfo.score = -score;

                if (config.bGoldMatch)
                {
                    // 账不够直接扣到0
                    var currentGold = await GetPlayerCurrency(paoRole.roleid);
                    if (currentGold < score)
                    {
                        huRole.roundInfo.score = currentGold;
                        paoRole.roundInfo.score = -currentGold;
                        SendRoleBankrupt(paoRole);
                    }
                    // 算账听牌玩家
                    huRole.AddGold(huRole.roundInfo.score, !huRole.bInRobotHome && paoRole.bInRobotHome);
                    await paoRole.DelGold(-paoRole.roundInfo.score, !paoRole.bInRobotHome && huRole.bInRobotHome);
                }
                // Both sides add the final amounts to roundScore, and each gets a change item
                // naming the other.
                huRole.roundInfo.roundScore += huRole.roundInfo.score;
                paoRole.roundInfo.roundScore += paoRole.roundInfo.score; ;

                var huItem = SaveOnSettleEvent(huRoleId,
                    EPlayerScoreChangeType.PSC_HU, EGangCardType.GANG_NULL,
                    huCardInfo.huCardType,
                    huCardInfo.setHuFanTypes,
                    paoId,
                    scale, huRole.roundInfo.score,
                    await GetPlayerCurrency(huRole.roleid), huCardInfo.genCount);
                var paoItem = SaveOnSettleEvent(paoRole.roleid,
                    EPlayerScoreChangeType.PSC_HU, EGangCardType.GANG_NULL,
                    huCardInfo.huCardType,
                    huCardInfo.setHuFanTypes,
                    huId,
                    scale, paoRole.roundInfo.score,
                    await GetPlayerCurrency(paoRole.roleid), huCardInfo.genCount);
                MJXueLiuPlayerScoreChangeNtf ntf = new MJXueLiuPlayerScoreChangeNtf();
                ntf.playerSocreChangeDic.Add(huRoleId, huItem);
                ntf.playerSocreChangeDic.Add(paoRole.roleid, paoItem);
                SendRoomMsg(ntf);
                // 自摸三番只通知
                if (scale >= 16)
                    SendSettleNotice(huRole.nickName, scale, huRole.roundInfo.score);

            }
            // The gang-up flag is cleared once scored, and every role's buff state is recalculated
            // after the score change.
            huRole.roundInfo.bGangUpPao = false;
            // 检查角色当前属性
            await CheckPlayerBuffInfo();
        }

        public async Task HandleHuMore(List<MJXueLiuRole> huRoleList, MJXueLiuRole paoRole)
        {
            List<ulong> huIdList = new List<ulong>();
            List<ulong> paoId = new List<ulong>();

            paoId.Add(paoRole.roleid);

            // Gang-up bonus as in HuGroupScore, but decided by the first winner's hu info and
            // added to every winner's score.
            double gangPaoScore = 0;

            if (huRoleList.First().roundInfo.readyItem.huCardInfo.setHuFanTypes.Contains(EHuFanType.EBT_GANG_UP_PAO))
            {
                if (paoRole.roundInfo.playerScoreChangeList.Count > 0)
                {
                    if (paoRole.roundInfo.playerScoreChangeList.Last().gangType != EGangCardType.GANG_NULL)
                    {
                        gangPaoScore += paoRole.roundInfo.playerScoreChangeList.Last().changeScore;
                        paoRole.roundInfo.playerScoreChangeList.Last().callDivert = true;
                        foreach (var noshuiItem in paoRole.roundInfo.playerScoreChangeList.Last().fromId)
                        {
                            var noshuiRole = GetRole(noshuiItem);
                            if (noshuiRole.roundInfo.playerScoreChangeList.Last().gangType != EGangCardType.GANG_NULL)
                                noshuiRole.roundInfo.playerScoreChangeList.Last().callDivert = true;
                        }
                    }
                }
            }
            MJXueLiuPlayerScoreChangeNtf ntf = new MJXueLiuPlayerScoreChangeNtf();

            int paoAllScale = 0;
            double paoAllScore = 0;

            // Each winner is charged separately against the discarder. For example, scales 2 and 4
            // with bottomGold 10 give 20 and 40, so the discarder pays 60 in total.
            foreach (var huRole in huRoleList)
            {
                huIdList.Add(huRole.roleid);

                HuCardInfo huCardInfo = huRole.roundInfo.readyItem.huCardInfo;

                int scale = MJXueLiuHelp.GetHuScore(huCardInfo);

                {
                    double score = scale * config.bottomGold;

                    ///杠炮
                    if (gangPaoScore > 0)
                        score += gangPaoScore;

                    // Here the cap against the discarder's current currency and the currency
                    // transfer run whatever the match type.
                    var currentGold = await GetPlayerCurrency(paoRole.roleid);
                    if (currentGold < score)
                    {
                        huRole.roundInfo.score = currentGold;
                        paoRole.roundInfo.score = -currentGold;
                        SendRoleBankrupt(paoRole);
                    }
                    else
                    {
                        huRole.roundInfo.score = score;
                        paoRole.roundInfo.score = -score;
                    }
                }

                // 算账听牌玩家
                huRole.AddGold(huRole.roundInfo.score, (!huRole.bInRobotHome) && paoRole.bInRobotHome);
                await paoRole.DelGold(-paoRole.roundInfo.score, (!paoRole.bInRobotHome) && huRole.bInRobotHome);

                huRole.roundInfo.roundScore += huRole.roundInfo.score;

                // The discarder's per-winner scores are summed, and the total replaces its score
                // after the loop.
                paoAllScore += paoRole.roundInfo.score;

                paoAllScale += scale;

                var huItem = SaveOnSettleEvent(huRole.roleid,
                    EPlayerScoreChangeType.PSC_HU, EGangCardType.GANG_NULL,
                    huCardInfo.huCardType,
                    huCardInfo.setHuFanTypes,
                    paoId,
                    scale, huRole.roundInfo.score,
                    await GetPlayerCurrency(huRole.roleid), huCardInfo.genCount);
                ntf.playerSocreChangeDic.Add(huRole.roleid, huItem);

                // 自摸三番只通知
                if (scale >= 16)
                    SendSettleNotice(huRole.nickName, scale, huRole.roundInfo.score);

                huRole.roundInfo.bGangUpPao = false;
            }

            // The discarder gets one change item covering all winners, with the scales summed and
            // no hu type.
            paoRole.roundInfo.score = paoAllScore;
            paoRole.roundInfo.roundScore += paoAllScore;

            var paoItem = SaveOnSettleEvent(paoRole.roleid,
                EPlayerScoreChangeType.PSC_HU, EGangCardType.GANG_NULL,
                EHuCardType.HU_NULL, null,
                huIdList,
                paoAllScale, paoRole.roundInfo.score,
                await GetPlayerCurrency(paoRole.roleid),
                0);
            ntf.playerSocreChangeDic.Add(paoRole.roleid, paoItem);
            SendRoomMsg(ntf);

            // 检查角色当前属性
            await CheckPlayerBuffInfo();
        }

        /// <summary>
        /// Appends a score change record to the role's playerScoreChangeList and returns it for the
        /// notification. CheckTuiShui and the gang-up bonus read these records later.
        /// </summary>
        private stPlayerScoreChangeItem SaveOnSettleEvent(ulong roleId, EPlayerScoreChangeType changeType, EGangCardType gangType, EHuCardType huType,
            List<EHuFanType> fanTypeList, List<ulong> fromId, int scale, double changeScore, double resultScore, int genCount = 0)
        {
            var role = GetRole(roleId);
            if (role == null) return null;

            stPlayerScoreChangeItem item = new stPlayerScoreChangeItem();
            item.changeType = changeType;
            item.gangType = gangType;
            item.huType = huType;
            item.fanTypeList = fanTypeList;
            item.fromId.AddRange(fromId);
            item.scale = scale;
            item.changeScore = changeScore;
            item.resultScore = resultScore;
            item.genCount = genCount;
            role.roundInfo.playerScoreChangeList.Add(item);
            return item;
        }

        /// <summary>
        /// Reads the player's current currency from its attribute grain, keyed by the player id as
        /// a string.
        /// </summary>
        private async Task<double> GetPlayerCurrency(ulong playerId)
        {
            var playerAttributeGrain = GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString());
            return await playerAttributeGrain.GetTusd();
        }

        /// <summary>
        /// Pays for a gang. A ming gang takes 2 * bottomGold from the discarder only. An an gang
        /// takes 2 * bottomGold and a bu gang 1 * bottomGold from each live other role. With
        /// bottomGold 10, an an gang against three payers is worth 60.
        /// </summary>
        private async Task HandleGangOne(EGangCardType gangType, ulong gangId, ulong beiGangId = 0)
        {
            if (gangType == EGangCardType.GANG_NULL)
                return;

            var gangRole = GetRole(gangId);
            if (gangRole == null)
            {
                return;
            }
            List<ulong> winId = new List<ulong>();
            List<ulong> loseId = new List<ulong>();

            winId.Add(gangId);

            double score = 0;
            int scale = 1;
            if (gangType == EGangCardType.GANG_MING)
            {
                scale = 2;
                score = config.bottomGold * 2;
            }
            else if (gangType == EGangCardType.GANG_AN)
            {
                scale = 2;
                score = config.bottomGold * 2;
            }
            else if (gangType == EGangCardType.GANG_BU)
            {
                scale = 1;
                score = config.bottomGold * 1;
            }
            // For a ming gang a missing discarder aborts before any score moves.
            if (gangType == EGangCardType.GANG_MING)
            {
                var beiGangRole = GetRole(beiGangId);
                if (beiGangRole == null)
                {
                    return;
                }
                loseId.Add(beiGangId);
                gangRole.roundInfo.score = score;
                beiGangRole.roundInfo.score = -score;

                if (config.bGoldMatch)
                {
                    var currentGold = await GetPlayerCurrency(beiGangRole.roleid);
                    // A discarder short of currency pays what it holds and is bankrupted, and the
                    // gang role gets that amount.
                    if (currentGold < score)
                    {
                        gangRole.roundInfo.score = currentGold;
                        beiGangRole.roundInfo.score = -currentGold;
                        SendRoleBankrupt(beiGangRole);
                    }
                    // 算账杠的玩家
                    gangRole.AddGold(gangRole.roundInfo.score, !gangRole.bInRobotHome && beiGangRole.bInRobotHome);
                    await beiGangRole.DelGold(-beiGangRole.roundInfo.score, !beiGangRole.bInRobotHome && gangRole.bInRobotHome);
                }
                gangRole.roundInfo.roundScore += gangRole.roundInfo.score;
                beiGangRole.roundInfo.roundScore += beiGangRole.roundInfo.score;

                var gangItem = SaveOnSettleEvent(
                                gangId,
                                EPlayerScoreChangeType.PSC_GANG, gangType,
                                EHuCardType.HU_NULL, null,
                                loseId,
                                scale, gangRole.roundInfo.score,
                                await GetPlayerCurrency(gangRole.roleid), 0);
                var beiGangItem = SaveOnSettleEvent(
                                beiGangId,
                                EPlayerScoreChangeType.PSC_GANG, gangType,
                                EHuCardType.HU_NULL, null, winId,
                                scale, beiGangRole.roundInfo.score,
                                await GetPlayerCurrency(beiGangRole.roleid), 0);
                MJXueLiuPlayerScoreChangeNtf ntf = new MJXueLiuPlayerScoreChangeNtf();
                ntf.playerSocreChangeDic.Add(gangId, gangItem);
                ntf.playerSocreChangeDic.Add(beiGangId, beiGangItem);
                SendRoomMsg(ntf);
            }
            else
            {
                MJXueLiuPlayerScoreChangeNtf ntf = new MJXueLiuPlayerScoreChangeNtf();
                double selfScore = 0;
                double selfRaceScore = 0;
                // Each live other role is charged; in gold matches the charge is capped at its
                // holdings, as in a self-touch hu.
                foreach (var roleItem in lstRoles)
                {
                    if (roleItem.roleid == gangId || roleItem.roundInfo.isGameOver) continue;

                    loseId.Add(roleItem.roleid);
                    roleItem.roundInfo.score = -score;
                    selfRaceScore += score;

                    if (config.bGoldMatch)
                    {
                        var currentGold = await GetPlayerCurrency(roleItem.roleid);
                        if (currentGold < score)
                        {
                            selfScore += currentGold;
                            roleItem.roundInfo.score = -currentGold;
                            SendRoleBankrupt(roleItem);
                        }
                        else
                        {
                            selfScore += score;
                        }
                        // 算账杠的玩家
                        await roleItem.DelGold(-roleItem.roundInfo.score, !roleItem.bInRobotHome && gangRole.bInRobotHome);
                        gangRole.AddGold(-roleItem.roundInfo.score, !gangRole.bInRobotHome && roleItem.bInRobotHome);
                    }
                    roleItem.roundInfo.roundScore += roleItem.roundInfo.score;

                    var beiGangItem = SaveOnSettleEvent(
                                    roleItem.roleid,
                                    EPlayerScoreChangeType.PSC_GANG, gangType,
                                    EHuCardType.HU_NULL, null, winId,
                                    scale, roleItem.roundInfo.score,
                                    await GetPlayerCurrency(roleItem.roleid), 0);
                    ntf.playerSocreChangeDic.Add(roleItem.roleid, beiGangItem);
                }
                // Gold gang winners get what was actually paid, and race winners get the nominal
                // total.
                if (config.bGoldMatch)
                {
                    gangRole.roundInfo.score = selfScore;
                }
                else
                    gangRole.roundInfo.score = selfRaceScore;
                gangRole.roundInfo.roundScore += gangRole.roundInfo.score;

                var gangItem = SaveOnSettleEvent(
                                gangId,
                                EPlayerScoreChangeType.PSC_GANG, gangType,
                                EHuCardType.HU_NULL, null,
                                 loseId,
                                scale, gangRole.roundInfo.score,
                                await GetPlayerCurrency(gangRole.roleid), 0);
                ntf.playerSocreChangeDic.Add(gangRole.roleid, gangItem);

                SendRoomMsg(ntf);
            }

            // 检查角色当前属性
            await CheckPlayerBuffInfo();
        }

        /// <summary>
        /// Each role recalculates its buff from the new scores, in seat list order.
        /// </summary>
        private async Task CheckPlayerBuffInfo()
        {
            foreach (var item in lstRoles)
            {
                await item.CalcPlayerBuffState();
            }
        }
        /// <summary>
        /// End-of-round payments, which run only when at least one role without a hu is not ready.
        /// First those roles refund gang payments, then they pay ready roles, and roles found by
        /// GetRoomHuaZhuRoleList pay everyone.
        /// </summary>
        private async Task CheckFinalPunish()
        {
            var noTingRoleList = GetRoomNoTingRoleList();
            if (noTingRoleList.Count == 0)
                return;

            // 检查退税
            await CheckTuiShui(noTingRoleList);
            // Roles whose IsHuaZHu is true are left out here, because they pay in CheckHuaZhu
            // instead.
            var noTingNoHuaZhuRoleList = GetRoomNoTingNoHuaZhuRoleList(noTingRoleList);
            var tingNoHuRoleList = GetRoomTingNoHuRoleList();
            // The ready-role payment runs only when there is someone to pay and someone to be
            // paid.
            if (noTingNoHuaZhuRoleList.Count > 0 && tingNoHuRoleList.Count > 0)
            {
                // 查大叫
                await CheckChaDaJiao(noTingNoHuaZhuRoleList, tingNoHuRoleList);
            }
            // This check sits inside the earlier early return, so it is skipped when every
            // remaining role is ready.
            var huaZhuRoleList = GetRoomHuaZhuRoleList();
            if (huaZhuRoleList.Count > 0)
                await CheckHuaZhu(huaZhuRoleList);
        }

        /// <summary>
        /// Each such role pays 16 * bottomGold to every other live role; a role already out of the
        /// game is skipped.
        /// </summary>
        private async Task CheckHuaZhu(List<MJXueLiuRole> huaZhuRoleList)
        {
            foreach (var huazhu in huaZhuRoleList)
            {
                if (huazhu.roundInfo.isGameOver)
                    continue;
                Dictionary<MJXueLiuRole, PunishInfo> huazhuItemDic = new Dictionary<MJXueLiuRole, PunishInfo>();
                // 每个人都得赔16数
                foreach (var role in lstRoles)
                {
                    if (role.roleid == huazhu.roleid || role.roundInfo.isGameOver)
                        continue;

                    PunishInfo punishInfo = new PunishInfo();
                    // Fixed at scale 16: with bottomGold 10 each receiver gets 160.
                    punishInfo.punishGold = config.bottomGold * 16;
                    punishInfo.punishScale = 16;
                    huazhuItemDic.Add(role, punishInfo);
                }
                if (huazhuItemDic.Count > 0)
                    await HandlePunish(EPlayerScoreChangeType.PSC_HUAZHU, huazhu, huazhuItemDic);
            }
        }

        /// <summary>
        /// Each ready role without a hu is owed its best possible hu scale times bottomGold by
        /// every non-ready role outside the 16-scale group.
        /// </summary>
        private async Task CheckChaDaJiao(List<MJXueLiuRole> noTingNoHuaZhuRoleList, List<MJXueLiuRole> tingNoHuRoleList)
        {
            // 谁的可胡最多给谁.
            Dictionary<MJXueLiuRole, PunishInfo> dajiaoItemDic = new Dictionary<MJXueLiuRole, PunishInfo>();
            foreach (var tingHuRole in tingNoHuRoleList)
            {
                // 找到番最大的牌
                int maxScale = GetRoleMaxHuScale(tingHuRole);
                // Ready roles whose best scale is not above 0 get nothing.
                if (maxScale <= 0)
                    continue;

                PunishInfo punishInfo = new PunishInfo();
                punishInfo.punishScale = maxScale;
                punishInfo.punishGold = maxScale * config.bottomGold;
                dajiaoItemDic.Add(tingHuRole, punishInfo);
            }

            // 没有赔偿
            if (dajiaoItemDic.Count <= 0)
                return;

            // The same table is charged to each payer in turn, and a payer that goes bankrupt is
            // skipped from then on.
            foreach (var punishRole in noTingNoHuaZhuRoleList)
            {
                if (punishRole.roundInfo.isGameOver)
                    continue;

                await HandlePunish(EPlayerScoreChangeType.PSC_DAJIAO, punishRole, dajiaoItemDic);
            }
        }

        /// <summary>
        /// Each given role that is still in the game must refund the gang payments it took.
        /// </summary>
        private async Task CheckTuiShui(List<MJXueLiuRole> roleList)
        {
            // 退税
            foreach (var role in roleList)
            {
                if (role.roundInfo.isGameOver)
                    continue;
                Dictionary<MJXueLiuRole, PunishInfo> tuishuiItemDic = new Dictionary<MJXueLiuRole, PunishInfo>();
                foreach (var liveRole in lstRoles)
                {
                    if (liveRole.roleid == role.roleid || liveRole.roundInfo.isGameOver)
                        continue;

                    double shuiScoreItem = 0;
                    int shuiScale = 0;
                    foreach (var changeItem in liveRole.roundInfo.playerScoreChangeList)
                    {
                        // The records searched are the other roles' negative gang items naming
                        // this role as first source and not already diverted. For example, an an
                        // gang paid at -20 is refunded as 20, scale 2.
                        if (changeItem.changeType == EPlayerScoreChangeType.PSC_GANG &&
                            changeItem.changeScore < 0 &&
                            changeItem.fromId[0] == role.roleid &&
                            !changeItem.callDivert)
                        {
                            shuiScoreItem += -changeItem.changeScore;
                            // An and ming gangs add 2 to the scale and bu gangs add 1, the same
                            // scales HandleGangOne charged.
                            if (changeItem.gangType == EGangCardType.GANG_AN ||
                            changeItem.gangType == EGangCardType.GANG_MING)
                                shuiScale += 2;
                            else if (changeItem.gangType == EGangCardType.GANG_BU)
                                shuiScale += 1;
                        }
                    }
                    if (shuiScoreItem > 0)
                    {
                        PunishInfo punishInfo = new PunishInfo();
                        punishInfo.punishGold = shuiScoreItem;
                        punishInfo.punishScale = shuiScale;
                        tuishuiItemDic.Add(liveRole, punishInfo);
                    }
                }
                if (tuishuiItemDic.Count > 0)
                    await HandlePunish(EPlayerScoreChangeType.PSC_TUISHUI, role, tuishuiItemDic);
            }
        }

        /// <summary>
        /// Moves money from one role to each beneficiary in the table. Beneficiaries get their full
        /// amount, or in gold matches at most the payer's holdings, in which case the payer is
        /// bankrupted. All entries after that are skipped.
        /// </summary>
        private async Task HandlePunish(EPlayerScoreChangeType changType, MJXueLiuRole punishRole, Dictionary<MJXueLiuRole, PunishInfo> benefitRoleDic)
        {
            MJXueLiuPlayerScoreChangeNtf ntf = new MJXueLiuPlayerScoreChangeNtf();

            List<ulong> punishIdList = new List<ulong>();
            List<ulong> benefitIdList = new List<ulong>();
            punishIdList.Add(punishRole.roleid);

            double punishScore = 0;
            double punishRaceScore = 0;
            int punishAllScale = 0;
            foreach (var benefitRole in benefitRoleDic)
            {
                if (punishRole.roundInfo.isGameOver)
                    continue;

                benefitIdList.Add(benefitRole.Key.roleid);
                // The beneficiary's score starts at the table amount; only a gold-match shortfall
                // lowers it.
                benefitRole.Key.roundInfo.score = benefitRole.Value.punishGold;

                punishRaceScore -= benefitRole.Value.punishGold;

                if (config.bGoldMatch)
                {
                    var currentGold = await GetPlayerCurrency(punishRole.roleid);
                    // Holdings are read again for each beneficiary, so earlier payments in this
                    // loop are already deducted.
                    if (currentGold < benefitRole.Value.punishGold)
                    {
                        punishScore -= currentGold;
                        benefitRole.Key.roundInfo.score = currentGold;
                        SendRoleBankrupt(punishRole);
                    }
                    else
                    {
                        punishScore -= benefitRole.Value.punishGold;
                    }
                    // 算账听牌玩家
                    await punishRole.DelGold(benefitRole.Key.roundInfo.score, !punishRole.bInRobotHome && benefitRole.Key.bInRobotHome);
                    benefitRole.Key.AddGold(benefitRole.Key.roundInfo.score, !benefitRole.Key.bInRobotHome && punishRole.bInRobotHome);
                }
                
                benefitRole.Key.roundInfo.roundScore += benefitRole.Key.roundInfo.score;

                punishAllScale += benefitRole.Value.punishScale;

                var tuiItem = SaveOnSettleEvent(
                    benefitRole.Key.roleid,
                    changType, EGangCardType.GANG_NULL,
                    EHuCardType.HU_NULL, null, punishIdList,
                    benefitRole.Value.punishScale, benefitRole.Key.roundInfo.score,
                    await GetPlayerCurrency(benefitRole.Key.roleid), 0);
                ntf.playerSocreChangeDic.Add(benefitRole.Key.roleid, tuiItem);
            }
            // Gold payers record what they actually paid, while race payers record the nominal
            // total.
            if (config.bGoldMatch)
            {
                punishRole.roundInfo.score = punishScore;
            }
            else
                punishRole.roundInfo.score = punishRaceScore;
            punishRole.roundInfo.roundScore += punishRole.roundInfo.score;
            var shuiItem = SaveOnSettleEvent(
               punishRole.roleid,
               changType, EGangCardType.GANG_NULL,
               EHuCardType.HU_NULL, null, benefitIdList,
               punishAllScale, punishRole.roundInfo.score,
               await GetPlayerCurrency(punishRole.roleid), 0);
            ntf.playerSocreChangeDic.Add(punishRole.roleid, shuiItem);

            SendRoomMsg(ntf);
        }

        private List<MJXueLiuRole> GetRoomNoTingRoleList()
        {
            List<MJXueLiuRole> temp = new List<MJXueLiuRole>();
            foreach (var role in lstRoles)
            {
                // Roles that already won or are out are never counted as not ready.
                if (role.roundInfo.bHasHu || role.roundInfo.isGameOver) continue;

                stCheckRoomItem item = new stCheckRoomItem();
                stCheckRoleItem itemRole = new stCheckRoleItem();
                role.GetCheckRoomRoleInfo(item, itemRole);
                // A role with no ready card types under MJXueLiuHelp counts as not ready.
                HashSet<EMJCardType> lstReadyCardType = MJXueLiuHelp.GetReadyCardTypes(itemRole);
                if (lstReadyCardType.Count == 0)
                {
                    temp.Add(role);
                }
            }
            return temp;
        }

        /// <summary>
        /// Filters the non-ready roles down to those still in play whose IsHuaZHu is false.
        /// </summary>
        private List<MJXueLiuRole> GetRoomNoTingNoHuaZhuRoleList(List<MJXueLiuRole> noTingRoleList)
        {
            List<MJXueLiuRole> temp = new List<MJXueLiuRole>();
            foreach (var role in noTingRoleList)
            {
                if (role.roundInfo.isGameOver) continue;

                if (!role.roundInfo.isGameOver && !role.roundInfo.IsHuaZHu())
                    temp.Add(role);
            }
            return temp;
        }
        /// <summary>
        /// Ready roles without a hu, still in play and not in the 16-scale group; these are the
        /// ones owed money in CheckChaDaJiao.
        /// </summary>
        private List<MJXueLiuRole> GetRoomTingNoHuRoleList()
        {
            List<MJXueLiuRole> temp = new List<MJXueLiuRole>();
            foreach (var role in lstRoles)
            {
                if (role.roundInfo.bHasHu || role.roundInfo.isGameOver || role.roundInfo.IsHuaZHu()) continue;

                stCheckRoomItem item = new stCheckRoomItem();
                stCheckRoleItem itemRole = new stCheckRoleItem();
                role.GetCheckRoomRoleInfo(item, itemRole);
                HashSet<EMJCardType> lstReadyCardType = MJXueLiuHelp.GetReadyCardTypes(itemRole);
                if (lstReadyCardType.Count > 0)
                {
                    temp.Add(role);
                }
            }
            return temp;
        }
        /// <summary>
        /// Live roles without a hu whose IsHuaZHu is true; each pays 16 * bottomGold in
        /// CheckHuaZhu.
        /// </summary>
        private List<MJXueLiuRole> GetRoomHuaZhuRoleList()
        {
            List<MJXueLiuRole> temp = new List<MJXueLiuRole>();
            foreach (var role in lstRoles)
            {
                // 过滤死亡的角色
                if (role.roundInfo.isGameOver) continue;
                // 始终是花猪
                if (!role.roundInfo.isGameOver && !role.roundInfo.bHasHu && role.roundInfo.IsHuaZHu())
                    temp.Add(role);
            }
            return temp;
        }

        /// <summary>
        /// Works out the best hu scale a ready role could reach by trying one card of each ready
        /// type and scoring the resulting hu.
        /// </summary>
        private int GetRoleMaxHuScale(MJXueLiuRole tingHuRole)
        {
            stCheckRoomItem item = new stCheckRoomItem();
            stCheckRoleItem itemRole = new stCheckRoleItem();
            tingHuRole.GetCheckRoomRoleInfo(item, itemRole, false);
            HashSet<EMJCardType> lstReadyCardType = MJXueLiuHelp.GetReadyCardTypes(itemRole);

            List<int> scoreList = new List<int>();
            if (lstReadyCardType.Count > 0)
            {
                foreach (var readyType in lstReadyCardType)
                {
                    HuCardInfo huInfo = new HuCardInfo();
                    // Tries ids type * 4 down to type * 4 - 3 and takes the first not already in
                    // the hand. For type 5, with 20 and 19 in hand, it picks 18.
                    uint huCard = (uint)readyType * 4;
                    for (uint i = 0; i < 4; ++i)
                    {
                        if (itemRole.handCards.Contains(huCard - i))
                            continue;
                        itemRole.huCardid = huCard - i;
                        break;
                    }
                    MJXueLiuHelp.GetHuCardInfo(item, itemRole, huInfo, false);
                    int tempScore = MJXueLiuHelp.GetHuScore(huInfo);
                    scoreList.Add(tempScore);
                }
            }

            // The highest scale is returned after sorting. With no ready types the result is 1,
            // although callers only reach this for ready roles.
            if (scoreList.Count > 0)
            {
                scoreList.Sort();
                return scoreList.Last();
            }
            else
                return 1;
        }

        /// <summary>
        /// Stores the client's managed flag on the role; unknown ids are ignored.
        /// </summary>
        public void OnChangeCollocationState(ulong accountId, bool isCollocation)
        {
            var role = GetRole(accountId);
            if (role == null)
            {
                return;
            }
            role.bManaged = isCollocation;
        }
    }

}
