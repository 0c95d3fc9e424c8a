/*
 * Runs one two-seat mahjong room held by a grain: seating, dealing, turn flow, claims on discards,
 * kongs, wins and the final settlement. Client requests arrive through the OnClient* methods, and
 * each turn passes through HandleHandOutCard, which either offers the discard to other seats or
 * makes the next seat draw through DrawNewCard and TakeOneNewCard. Every path shares roundInfo
 * (the wall, the last discard and its pending claims, and the settle items) and the per-role state
 * in lstRoles. The expected order is FirstInit, then PostInit or OnClientLoadFinish, then
 * StartNewRound once every role has loaded, with OnTick driving the delayed round start. Settle
 * runs once, sends results, moves gold or race results, and closes the room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdventureGrainInterfaces;
using Event;
using GameLib;
using HelpAsset;
using HelpAsset.MJQueShen;
using Log;
using Orleans;
using ProtoBuf;
using Protocols;
using Protocols.GameBox;
using Protocols.gm;
using Protocols.Majiang;
using Protocols.MJQueShen;
using StaticData;
using Utility;
using AdventureGrainInterfaces.PlayerGrain;

namespace MJQueShen
{
    /// <summary>
    /// Room state that ProtoBuf can serialize; only fields tagged ProtoMember are written, so the
    /// plain fields below (including the grain factory, IsClose and the round-start timer) come
    /// back at their defaults after deserialization.
    /// </summary>
    [ProtoContract]
    public class MJQueShenRoom
    {
        /// <summary>
        /// Used for every call to other grains; it is set only by the constructor, so code that
        /// creates a room by deserializing must supply a room built through the constructor.
        /// </summary>
        IGrainFactory GrainFactory;

        /// <summary>
        /// A value of 0 marks an empty room (see IsNull).
        /// </summary>
        [ProtoMember(1)] public ulong roomUuid { get; set; }
        /// <summary>
        /// Seat order is not the list order; turn order comes from each role's direction, not from
        /// its index here.
        /// </summary>
        [ProtoMember(2)] public List<MJQueShenRole> lstRoles = new List<MJQueShenRole>();
        [ProtoMember(4)] public RoomConfig config = new RoomConfig();
        [ProtoMember(5)] public RoomRoundInfo roundInfo = new RoomRoundInfo();
        /// <summary>
        /// Seats not yet handed out; AddRole takes from it and RemoveRole puts seats back.
        /// </summary>
        [ProtoMember(6)] public List<EMajongDirection> poolSeats = new List<EMajongDirection>();
        /// <summary>
        /// Holds the running dismiss vote; OnClientDismiss resets it and OnClientDismissAgree adds
        /// to it.
        /// </summary>
        [ProtoMember(7)] public stDismissInfo dismissInfo = new stDismissInfo();
        [ProtoMember(8)] public DateTime startTime = DateTime.Now;
        /// <summary>
        /// Chance that a robot, or a role in the robot home, gets a helpful card on a draw;
        /// FirstInit sets it from the gold-match or race difficulty data, else it stays 0.
        /// </summary>
        [ProtoMember(9)] public double RobotNewCardPercent = 0;
        /// <summary>
        /// Chance that a robot that has already called ready draws a winning card.
        /// </summary>
        [ProtoMember(10)] public double RobotHuPercent = 0;
        /// <summary>
        /// Fixed draw chances for human players with a good or bad buff, used by TakeOneNewCard in
        /// place of the robot percentages.
        /// </summary>
        double goodCardPercent = 0.4;
        double huCardPercent = 0.2;
        public bool IsClose = false;
        /// <summary>
        /// canRoundStart and nextTime form a one-shot timer: StartNewRound arms it and
        /// CheckRoundStart, polled from OnTick, fires it once.
        /// </summary>
        bool canRoundStart = false;
        DateTime nextTime = DateTime.Now;
        /// <summary>
        /// Guards Settle so the results, gold moves and close happen only once even if several win
        /// paths reach it.
        /// </summary>
        bool bSettle = false;

        public MJQueShenRoom(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Unregisters all players from the gold match grain in one call, then runs the leave logic
        /// for each and flags the room closed; RoomRoleIds is a fresh list, so role handlers that
        /// change lstRoles do not break the loop.
        /// </summary>
        void RoomClose()
        {
            GrainFactory.GetGrain<IGoldMatchGrain>(0).DelGamingPlayers(RoomRoleIds);
            foreach (var roleid in RoomRoleIds)
            {
                HandleLeaveRoomInternal(roleid);
            }
            IsClose = true;
        }

        /// <summary>
        /// Sets up a new room: resets the start time, refills the seat pool before any role is
        /// added (AddRole draws seats from it), adds each player and registers it as gaming with
        /// the gold match grain, then loads robot draw chances.
        /// </summary>
        public async System.Threading.Tasks.Task FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            startTime = DateTime.Now;
            InitSeats();
            foreach (var item in lstPlayerItems)
            {
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition, item.bInRobotHome);
                GrainFactory.GetGrain<IGoldMatchGrain>(0).AddGamingPlayer(item.playerId, config.matchid, item.bInRobotHome);
            }

            RobotNewCardPercent = 0;
            RobotHuPercent = 0;
            // Gold matches read one global pair of percentages; race rooms look up the row whose
            // level matches the configured robot difficulty, and if no row matches both values
            // stay 0.
            if (config.bGoldMatch)
            {
                var robotInfo = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetQueShenGoldInfo();
                RobotNewCardPercent = robotInfo.robotNewCardPercent;
                RobotHuPercent = robotInfo.robotHuPercent;
            }
            else if (config.bRace)
            {
                var difficutyItems = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetQueShenDifficultyItems();
                var itemFind = difficutyItems.Find((item) => item.level == config.robotDifficulty);
                if (itemFind != null)
                {
                    RobotNewCardPercent = itemFind.newCardPercent;
                    RobotHuPercent = itemFind.huPercent;
                }
            }
        }

        /// <summary>
        /// Only two seats exist, facing each other, so a third AddRole call would get
        /// EMajongDirection.None from GetOneSeat.
        /// </summary>
        public void InitSeats()
        {
            poolSeats.Clear();
            poolSeats.Add(EMajongDirection.East);
            poolSeats.Add(EMajongDirection.West);
        }

        /// <summary>
        /// Players flagged offline cannot send the load-finished message, so they are marked loaded
        /// here; once the last one loads, OnClientLoadFinish starts the round.
        /// </summary>
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                MJQueShenRole role = GetRole(item.playerId);
                if (role == null)
                {
                    continue;
                }
                if (item.isOffline)
                {
                    OnClientLoadFinish(item.playerId);
                }
            }
        }

        /// <summary>
        /// Uses &gt;= so a room holding more roles than configured also counts as full.
        /// </summary>
        public bool IsRoomFull()
        {
            return lstRoles.Count >= config.roleCount;
        }

        /// <summary>
        /// Awaits each role's info one at a time; a role id that appears twice keeps only its first
        /// entry because TryAdd does not overwrite.
        /// </summary>
        public async System.Threading.Tasks.Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach(var role in lstRoles)
            {
                var item = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, item);
            }
            return mapResults;
        }

        /// <summary>
        /// Tells the other players first, then, in gold matches only, treats a role that drops
        /// while still loading as loaded so the round does not wait on it.
        /// </summary>
        public void OnRoleOffline(ulong playerId)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = false;
            ntf.clientIp = "";
            SendRoomMsgEx(playerId, ntf);

            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            if (config.bGoldMatch)
            {
                if (role.IsLoadState)
                {
                    OnClientLoadFinish(role.roleid);
                }
            }
        }

        /// <summary>
        /// Tells every other role that this player is back, along with its client IP.
        /// </summary>
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = true;
            ntf.clientIp = clientIp;
            SendRoomMsgEx(playerId, ntf);
        }

        /// <summary>
        /// Ticks a copy of the role list so a role tick that adds or removes roles does not break
        /// the loop, then checks whether a delayed round start is due.
        /// </summary>
        public void OnTick()
        {
            var lst = lstRoles.ToList();
            foreach (var v in lst)
            {
                v.OnTick();
            }

            CheckRoundStart();
        }

        /// <summary>
        /// True when roomUuid is 0, which is the marker for a room that was never given an id.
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
        /// Builds a snapshot for clients from the room and round state; the map is keyed by role
        /// id, and a duplicate id keeps the first role's entry.
        /// </summary>
        public RoomInfo GetRoomInfo()
        {
            RoomInfo roomInfo = new RoomInfo();
            roomInfo.roomUuid = this.roomUuid;
            roomInfo.remainCardCount = roundInfo.poolRemainCards.Count;
            roomInfo.bankerRoleId = roundInfo.bankerRoleId;
            roomInfo.config = config;

            roomInfo.dismissInfo = dismissInfo;
            roomInfo.diceOne = roundInfo.diceOne;
            roomInfo.diceTwo = roundInfo.diceTwo;

            roomInfo.pengGangHuEatInfo.cardRoleId = roundInfo.lastHandCardInfo.roleid;

            // The remaining dismiss time is computed at call time and written onto the dismiss
            // info sent to clients.
            roomInfo.dismissInfo.remainSecond = dismissInfo.RemainSecond();
            roomInfo.lstPoolCards = roundInfo.poolRemainCards;

            foreach(var role in lstRoles)
            {
                var roomRoleInfo = role.roomRoleInfo;
                roomInfo.mapRoles.TryAdd(roomRoleInfo.roleid, roomRoleInfo);
            }

            return roomInfo;
        }

        /// <summary>
        /// Linear search by id; returns null when no role matches, which every caller checks for.
        /// </summary>
        public MJQueShenRole GetRole(ulong roleid)
        {
            foreach (var v in lstRoles)
            {
                if (v.roleid == roleid)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first role whose id differs from the given one; with two seats that is the
        /// opponent, and with one role it is null.
        /// </summary>
        public MJQueShenRole GetExRole(ulong roleid)
        {
            foreach(var v in lstRoles)
            {
                if(v.roleid != roleid)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when no role is still loading or waiting; an empty role list also counts as
        /// true because All holds for an empty sequence.
        /// </summary>
        public bool IsAllRoleOverLoad
        {
            get
            {
                return lstRoles.All(role => role.IsOverloadState);
            }
        }

        /// <summary>
        /// Maps each seat to the one across from it (North and South, East and West); anything else
        /// gives None.
        /// </summary>
        EMajongDirection GetFaceSeat(EMajongDirection seat)
        {
            if (seat == EMajongDirection.North)
                return EMajongDirection.South;
            else if (seat == EMajongDirection.East)
                return EMajongDirection.West;
            else if (seat == EMajongDirection.South)
                return EMajongDirection.North;
            else if (seat == EMajongDirection.West)
                return EMajongDirection.East;
            else
                return EMajongDirection.None;
        }

        /// <summary>
        /// Picks a random free seat and removes it from the pool so no two roles share one; returns
        /// None when the pool is empty.
        /// </summary>
        public EMajongDirection GetOneSeat()
        {
            if(poolSeats.Count < 1)
            {
                return EMajongDirection.None;
            }
            int rand = RandomHelp.RandomInt(poolSeats.Count);
            EMajongDirection seat = poolSeats[rand];
            poolSeats.Remove(seat);
            return seat;
        }

        /// <summary>
        /// Creates a role bound to this room and puts it in the loading state, so it counts toward
        /// IsAllRoleOverLoad only after OnClientLoadFinish.
        /// </summary>
        public void AddRole(ulong roleid, string nickname, bool bRobot, int raceTotalPosition, bool bInRobotHome)
        {
            MJQueShenRole role = new MJQueShenRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.Loading;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            // Seat is drawn at random from poolSeats, so seating order does not follow the order
            // of the player list.
            role.direction = GetOneSeat();
            role.bInRobotHome = bInRobotHome;
            lstRoles.Add(role);
        }

        /// <summary>
        /// Puts the seat back in the pool before removing the role so a later AddRole can reuse it;
        /// an unknown id does nothing.
        /// </summary>
        public void RemoveRole(ulong roleid)
        {
            MJQueShenRole role = GetRole(roleid);
            if(role != null)
            {
                ReturnSeat(role.direction);
                lstRoles.Remove(role);
            }
        }

        public void ReturnSeat(EMajongDirection seat)
        {
            poolSeats.Add(seat);
        }

        /// <summary>
        /// Collects the roles after the given one in turn order, taking config.roleCount - 1 steps;
        /// for two roles this is the single opponent.
        /// </summary>
        public List<MJQueShenRole> NextRoles(MJQueShenRole role)
        {
            List<MJQueShenRole> lstRes = new List<MJQueShenRole>();
            for (int i = 0; i < config.roleCount - 1; i++)
            {
                role = NextDirectionRole(role.direction);
                if (role == null)
                {
                    continue;
                }
                lstRes.Add(role);
            }
            return lstRes;
        }

        /// <summary>
        /// Broadcasts to every role, including the one that caused the message.
        /// </summary>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach(var v in lstRoles)
            {
                v.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Broadcasts to every role except the given one; callers use it when that role already got
        /// its own response or performed the action itself.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach(var v in lstRoles)
            {
                if(v.roleid == roleid)
                {
                    continue;
                }
                v.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Sends the round results to everyone, then may post a public notice for large gold-match
        /// wins.
        /// </summary>
        void SendSettleNtf()
        {
            MJQueShenRoundSettleNtf ntf = new MJQueShenRoundSettleNtf();
            ntf.settleInfo.roundSettleInfo = GetRoundSettleInfo();
            SendRoomMsg(ntf);

            SendSettleNotice(ntf.settleInfo);
        }

        /// <summary>
        /// async void, so callers continue before the role infos are gathered and the message is
        /// sent; StartNewRound does not wait for it.
        /// </summary>
        async void SendRoundStartNtf()
        {
            MJQueShenRoundStartNtf ntf = new MJQueShenRoundStartNtf();
            ntf.roomInfo = GetRoomInfo();
            ntf.mapRoleInfos = await GetAllRoleInfosAsync();
            SendRoomMsg(ntf);
        }

        /// <summary>
        /// Lets each role record its game start, then raises one game-start event for this game
        /// type.
        /// </summary>
        void RecordGameStart()
        {
            foreach(var role in lstRoles)
            {
                role.RecordGameStart();
            }
            Event.EventGameStartSuccess evt = new Event.EventGameStartSuccess();
            evt.gameType = EGameType.MJQueShen;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }

        /// <summary>
        /// Builds a new list on each read, so callers may change lstRoles while iterating the
        /// result.
        /// </summary>
        public List<ulong> RoomRoleIds
        {
            get
            {
                return lstRoles.Select(item => item.roleid).ToList();
            }
        }

        /// <summary>
        /// Race rooms skip the per-role leave handling entirely, so race players stay attached when
        /// the room closes.
        /// </summary>
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            if (config.bRace)
            {
                return;
            }
            var role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }

        public MJQueShenRole GetRole(EMajongDirection direction)
        {
            foreach (var v in lstRoles)
            {
                if (v.direction == direction)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks seats in NextDirection order for at most three steps and returns the first
        /// occupied one; arriving back at the starting seat means no other role was found, and null
        /// is returned.
        /// </summary>
        public MJQueShenRole NextDirectionRole(EMajongDirection roleDirection)
        {
            EMajongDirection tmpDirection = roleDirection;
            for(int i = 0; i < 3; i++)
            {
                roleDirection = NextDirection(roleDirection);
                // Stops the search once the walk returns to the starting seat so the caller's own
                // role is never returned as its next role.
                if(roleDirection == tmpDirection)
                {
                    LogSys.Warn("[MJQueShenRoom][NextDirectionRole]没有找到下一个位置的玩家.");
                    return null;
                }
                var role = GetRole(roleDirection);
                if (role == null)
                {
                    continue;
                }
                return role;
            }
            return null;
        }

        /// <summary>
        /// Steps to the next enum value and wraps the value after East back to North, giving a
        /// cycle through the four directions.
        /// </summary>
        EMajongDirection NextDirection(EMajongDirection position)
        {
            position = position + 1;
            if (position == EMajongDirection.East + 1)
            {
                position = EMajongDirection.North;
            }
            return position;
        }

        /// <summary>
        /// Handles one discard: moves the card from hand to the role's pool, tells everyone, then
        /// collects every claim others can make on it. If any claim exists, the first merged
        /// operation is offered to its role and play waits for that role; if not, the role's next
        /// seat draws at once. bReadyOutCard marks a discard made while calling ready.
        /// </summary>
        public void HandleHandOutCard(MJQueShenRole role, uint cardid, bool bReadyOutCard = false)
        {
            // Clears the previous discard's pending claims before recording this one so stale
            // claims cannot be offered.
            roundInfo.lastGangRoleId = 0;
            roundInfo.lastHandCardInfo.Clear();
            roundInfo.lastHandCardInfo.RecordLastHandCard(role.roleid, cardid);
            role.roundInfo.RemoveHandCard(cardid);
            role.roundInfo.AddPoolCard(cardid);
            role.roundInfo.outCardCount += 1;
            // Recomputes the role's button flag after the hand changed and sends it to every
            // client, including the role's own.
            role.roundInfo.bShowButton = role.CheckShowBotton();

            MJQueShenGetReadyInfoNtf ntfOutbutton = new MJQueShenGetReadyInfoNtf();
            ntfOutbutton.bShowBotton = role.roundInfo.bShowButton;
            ntfOutbutton.roleid = role.roleid;
            SendRoomMsg(ntfOutbutton);

            //广播出牌通知
            MJQueShenHandOutCardNtf ntf = new MJQueShenHandOutCardNtf();
            ntf.cardRoleId = role.roleid;
            ntf.cardid = cardid;
            ntf.bReadyOut = bReadyOutCard;
            SendRoomMsgEx(role.roleid, ntf);

            role.roleState = ERoomRoleState.Playing;

            // Claims are checked only for the other roles, never for the discarder.
            var lstOthers = NextRoles(role);

            //检查能不能胡，碰，杠，吃
            var cardType = MJCardHelp.GetMJType(cardid);
            // All claim types are gathered into lastHandCardInfo first; choosing among them is
            // left to GetFirstMergeOperationItem.
            CheckOtherHu(lstOthers, cardid, role.roleid, false);
            CheckOtherMingGang(lstOthers, cardid, role.roleid, cardType);
            CheckOtherPeng(lstOthers, cardid, role.roleid, cardType);
            CheckNextRoleEat(cardid, role.roleid, cardType);
            // When a claim exists, only one role is notified here; later steps depend on that
            // role's answer through OnClient* calls or OnClientPass.
            if (roundInfo.lastHandCardInfo.HasReadyItem())
            {
                stRoleOperationItem readyItem = roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                if(readyItem == null)
                {
                    return;
                }
                var otherRole = GetRole(readyItem.roleid);
                if(otherRole == null)
                {
                    return;
                }
                otherRole.NotifyPengGangHuReady(readyItem);
            }
            else
            {
                // No claims: the turn passes straight to the discarder's next role, which draws a
                // card.
                var nextRole = role.nextRole;
                if (nextRole == null)
                {
                    return;
                }
                DrawNewCard(nextRole.roleid);
            }
        }

        /// <summary>
        /// Adds a win claim for each role that can win on the card and counts them in
        /// canHuRoleCount, which IsMulitHu and IsAllCanHuRoleFinish later use to decide when to
        /// settle. bRobGangHu is true when the card comes from an added kong rather than a discard.
        /// </summary>
        public void CheckOtherHu(List<MJQueShenRole> lstOthers, uint cardid, ulong outCardRoleid, bool bRobGangHu)
        {
            foreach(var v in lstOthers)
            {
                if (v.CanHuOther(cardid))
                {
                    //放铳
                    stRoleOperationItem item = new stRoleOperationItem();
                    item.operationPriority = EOperationPriority.Hu;
                    item.roleid = v.roleid;
                    item.bSelfTouch = false;
                    item.readyInfo.cardRoleId = outCardRoleid;
                    item.readyInfo.cardid = cardid;
                    item.readyInfo.bHuPai = true;

                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                    // Counts each winning role once, even though the claim item is added to the
                    // ready list twice.
                    roundInfo.lastHandCardInfo.canHuRoleCount++;

                    // Records the card owner as the one who fed the win; with several winners
                    // every claim points to the same owner.
                    roundInfo.fireHoleRoleId = outCardRoleid;

                    // Marks on the winner whether this win robbed an added kong, for later
                    // scoring.
                    v.roundInfo.bRobGangHu = bRobGangHu;
                    if (!bRobGangHu && roundInfo.lastGangRoleId == outCardRoleid)
                    {
                        v.roundInfo.bGangUpPao = true;
                    }
                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                }
            }
        }

        /// <summary>
        /// Adds an exposed-kong claim for each role holding enough cards of the discarded type; the
        /// kong detail carries only the card type and kong kind.
        /// </summary>
        void CheckOtherMingGang(List<MJQueShenRole> lstOthers, uint cardid, ulong outCardRoleid, EMJCardType cardType)
        {
            foreach (var v in lstOthers)
            {
                if (v.CanMingGang(cardType))
                {
                    stRoleOperationItem item = new stRoleOperationItem();
                    item.operationPriority = EOperationPriority.Gang;
                    item.roleid = v.roleid;
                    item.readyInfo.cardRoleId = outCardRoleid;
                    item.readyInfo.cardid = cardid;
                    item.bSelfTouch = false;
                    item.readyInfo.bGang = true;
                    GangCardItem gangItem = new GangCardItem();
                    gangItem.cardType = cardType;
                    gangItem.gangType = EGangCardType.GangCard_MingGang;
                    item.readyInfo.setGangCards.Add(gangItem);

                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                }
            }
        }

        /// <summary>
        /// Adds a pong claim for each role that can pong this card type; the claim keeps the exact
        /// discarded card id for later removal from the discarder's pool.
        /// </summary>
        void CheckOtherPeng(List<MJQueShenRole> lstOthers, uint cardid, ulong outCardRoleid, EMJCardType cardType)
        {
            foreach (var v in lstOthers)
            {
                if (v.CanPeng(cardType))
                {
                    stRoleOperationItem item = new stRoleOperationItem();
                    item.operationPriority = EOperationPriority.Peng;
                    item.roleid = v.roleid;
                    item.readyInfo.cardRoleId = outCardRoleid;
                    item.readyInfo.cardid = cardid;
                    item.bSelfTouch = false;
                    item.readyInfo.bPeng = true;

                    roundInfo.lastHandCardInfo.AddReadyItem(item);
                }
            }
        }

        //只检查是否能吃
        void CheckNextRoleEat(uint cardid, ulong outCardRoleid, EMJCardType cardType)
        {
            // Only the discarder's next role may chow, so this check ignores lstOthers and looks
            // up that single role.
            MJQueShenRole outCardRole = GetRole(outCardRoleid);
            if(outCardRole == null)
            {
                return;
            }
            MJQueShenRole nextRole = outCardRole.nextRole;
            if(nextRole == null)
            {
                return;
            }
            if (!nextRole.CanEat(cardType))
            {
                return;
            }
            // Each inner list is one possible chow from the role's hand; all are offered, and
            // OnClientEatCard later receives the chosen cards.
            List<List<uint>> canEatCards = nextRole.GetCanEatCards(cardType);
            stRoleOperationItem item = new stRoleOperationItem();
            item.operationPriority = EOperationPriority.Eat;
            item.roleid = nextRole.roleid;
            item.readyInfo.cardRoleId = outCardRoleid;
            item.readyInfo.cardid = cardid;
            item.bSelfTouch = false;
            item.readyInfo.bEat = true;
            foreach (var list in canEatCards)
            {
                stEatCardListInfo cardsInfo = new stEatCardListInfo();
                cardsInfo.lstCard.AddRange(list);
                item.readyInfo.lstEatCards.Add(cardsInfo);
            }

            roundInfo.lastHandCardInfo.AddReadyItem(item);
        }

        /// <summary>
        /// Fills a room-inspection record: config, whether any melds are shown, the wall and the
        /// banker's discard count, which is left unset when no banker is found.
        /// </summary>
        public void GetCheckRoomInfo(stCheckRoomItem room)
        {
            room.config = config;
            room.bHasRoleMingCard = HasRoleEatPengGang();
            room.poolCardCount = roundInfo.poolRemainCards.Count;
            room.lstPoolCards = roundInfo.poolRemainCards;

            var banker = GetRole(roundInfo.bankerRoleId);
            if (banker != null)
            {
                room.bankerOutCradCount = banker.roundInfo.outCardCount;
            }
        }

        /// <summary>
        /// True as soon as any role has a shown meld (chow, pong or kong).
        /// </summary>
        public bool HasRoleEatPengGang()
        {
            foreach (var v in lstRoles)
            {
                if (v.roundInfo.showCards.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears pending claims from the last discard, then gives the role one card and checks its
        /// self-drawn win or kong options. An empty wall, or a draw that returns 0, ends the round
        /// as a draw through OnHuangZhuang.
        /// </summary>
        public void DrawNewCard(ulong roleid)
        {
            // Cleared first so claims on a discard nobody took cannot be offered after the draw.
            roundInfo.lastHandCardInfo.Clear();
            MJQueShenRole role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            if (IsNoPoolCard())
            {
                //荒庄
                OnHuangZhuang();
                return;
            }
            uint newCardid = TakeOneNewCard(role);
            // TakeOneNewCard returns 0 only when the wall is empty, so this is a second guard for
            // the same exhausted-wall case.
            if (newCardid == 0)
            {
                //荒庄
                OnHuangZhuang();
                return;
            }

            role.DrawOneCard(newCardid);
            role.CheckSelfGangHuReady(false);
        }

        /// <summary>
        /// True when the wall has no cards left.
        /// </summary>
        public bool IsNoPoolCard()
        {
            return roundInfo.poolRemainCards.Count == 0;
        }

        /// <summary>
        /// Draws one card, sometimes picked rather than taken from the top. Robots and robot-home
        /// roles use RobotHuPercent and RobotNewCardPercent; humans with a good buff use
        /// huCardPercent (0.2) and goodCardPercent (0.4) to get winning or helpful cards, while a
        /// bad buff uses the same chances to get non-winning or unhelpful cards. Any pick that
        /// finds nothing falls back to the top card. Returns 0 only for an empty wall.
        /// </summary>
        public uint TakeOneNewCard(MJQueShenRole role)
        {
            if (roundInfo.poolRemainCards.Count == 0)
            {
                return 0;
            }

            uint takeCard;
            // A role that has called ready but misses the win roll falls into the else branch and
            // still gets the helpful-card roll.
            if (role.bRobot || role.bInRobotHome)
            {
                // Example: with RobotHuPercent 0.3, a robot that has called ready gets a card from
                // its waiting types on about three draws in ten, if the wall still holds one.
                if (role.roundInfo.bAlreadyBaoTing && RandomHelp.IsHit(RobotHuPercent))
                {
                    var hucard = GetHuCard(role);
                    if (hucard != 0)
                        return hucard;
                }
                else 
                {
                    //机器人出好牌概率
                    if (RandomHelp.IsHit(RobotNewCardPercent))
                    {
                        uint goodCard = GetGoodCard(role);
                        if (goodCard != 0)
                            return goodCard;
                    }
                }
            }
            else
            {
                // Humans with no buff skip both branches and always take the top card.
                if(role.playerBuff == EPlayerGameBuff.EPGB_Good)
                {
                    if (role.roundInfo.bAlreadyBaoTing && RandomHelp.IsHit(huCardPercent))
                    {
                        var hucard = GetHuCard(role);
                        if (hucard != 0)
                            return hucard;
                    }
                    else
                    {
                        if (RandomHelp.IsHit(goodCardPercent))
                        {
                            uint goodCard = GetGoodCard(role);
                            if (goodCard != 0)
                                return goodCard;
                        }
                    }
                }
                else if (role.playerBuff == EPlayerGameBuff.EPGB_Bad)
                {
                    // A bad-buff player who has called ready may be handed a card outside its
                    // waiting types, which delays its win.
                    if (role.roundInfo.bAlreadyBaoTing && RandomHelp.IsHit(huCardPercent))
                    {
                        var hucard = GetNoHuCard(role);
                        if (hucard != 0)
                            return hucard;
                    }
                    else
                    {
                        if (RandomHelp.IsHit(goodCardPercent))
                        {
                            uint goodCard = GetNoGoodCard(role);
                            if (goodCard != 0)
                                return goodCard;
                        }
                    }
                }
            }

            // Default draw: the front of the shuffled wall.
            takeCard = roundInfo.poolRemainCards[0];
            roundInfo.poolRemainCards.RemoveAt(0);
            return takeCard;
        }

        /// <summary>
        /// Removes and returns the first wall card whose type is in the role's waiting list;
        /// returns immediately after removal, so the list is not iterated again after the change.
        /// Returns 0 when no such card remains.
        /// </summary>
        uint GetHuCard(MJQueShenRole role)
        {
            uint takeCard = 0;

            foreach (var candidate in roundInfo.poolRemainCards)
            {
                var cardType = MJCardHelp.GetMJType(candidate);
                if(role.roundInfo.lstReadyInfo.Contains(cardType))
                {
                    roundInfo.poolRemainCards.Remove(candidate);
                    return candidate;
                }
            }

            return takeCard;
        }

        /// <summary>
        /// Asks the AI helper to choose a helpful wall card given the hand and shown melds, then
        /// removes that card from the wall; copies are passed so the helper cannot change the wall
        /// or hand. 0 means no choice.
        /// </summary>
        uint GetGoodCard(MJQueShenRole role)
        {
            uint takeCard = 0;

            uint goodCid = MJQueShenAI.GetGoodCard(role.roundInfo.handCards.ToList(), role.roundInfo.showCards, roundInfo.poolRemainCards.ToList());
            if (goodCid != 0)
            {
                roundInfo.poolRemainCards.Remove(goodCid);
                return goodCid;
            }

            return takeCard;
        }

        /// <summary>
        /// Removes and returns the first wall card whose type is not in the role's waiting list; 0
        /// when every remaining card would complete the hand.
        /// </summary>
        uint GetNoHuCard(MJQueShenRole role)
        {
            uint takeCard = 0;

            foreach (var candidate in roundInfo.poolRemainCards)
            {
                var cardType = MJCardHelp.GetMJType(candidate);
                if (!role.roundInfo.lstReadyInfo.Contains(cardType))
                {
                    roundInfo.poolRemainCards.Remove(candidate);
                    return candidate;
                }
            }

            return takeCard;
        }

        /// <summary>
        /// Same flow as GetGoodCard but uses the helper that picks an unhelpful card for the role.
        /// </summary>
        uint GetNoGoodCard(MJQueShenRole role)
        {
            uint takeCard = 0;

            uint goodCid = MJQueShenHelp.GetNoGoodCard(role.roundInfo.handCards.ToList(), role.roundInfo.showCards, roundInfo.poolRemainCards.ToList());
            if (goodCid != 0)
            {
                roundInfo.poolRemainCards.Remove(goodCid);
                return goodCid;
            }

            return takeCard;
        }

        //荒庄
        public void OnHuangZhuang()
        {
            // An exhausted wall goes through the normal Settle path with no winner, so scores stay
            // at their round values.
            Settle();
        }

        /// <summary>
        /// Gathers every card hidden from this role: the other roles' hands plus the whole wall.
        /// </summary>
        public List<uint> GetRoleNotSeeCardids(ulong roleid)
        {
            List<uint> cardids = new List<uint>();
            foreach(var v in lstRoles)
            {
                if(v.roleid == roleid)
                {
                    continue;
                }
                cardids.AddRange(v.roundInfo.handCards);
            }
            cardids.AddRange(roundInfo.poolRemainCards);
            return cardids;
        }

        /// <summary>
        /// Charges the gold-match fee, resets the round, deals and announces it, then arms a
        /// five-second delay before the banker acts; CheckRoundStart, polled from OnTick, finishes
        /// the start. A missing banker leaves the timer unarmed, so the round never begins.
        /// </summary>
        public void StartNewRound()
        {
            DelRoomCost();
            roundInfo.Clear();
            InitNewRound();
            SendRoundStartNtf();
            var banker = GetRole(roundInfo.bankerRoleId);
            if(banker == null)
            {
                LogSys.Warn($"[MJQueShenRoom][StartNewRound]回合开始没找到庄家，bankerid={roundInfo.bankerRoleId}");
                return;
            }
            // The delay gives clients time to show the deal before the banker's first options
            // appear.
            nextTime = DateTime.Now.AddSeconds(5);
            canRoundStart = true;
        }

        /// <summary>
        /// Runs at most once per StartNewRound: the flag is cleared before any other work, so a
        /// missing banker also cancels the start instead of retrying.
        /// </summary>
        void CheckRoundStart()
        {
            if (!canRoundStart) return;
            if (DateTime.Now < nextTime) return;
            canRoundStart = false;
            var banker = GetRole(roundInfo.bankerRoleId);
            if (banker == null)
            {
                LogSys.Warn($"[MJQueShenRoom][StartNewRound]回合开始没找到庄家，bankerid={roundInfo.bankerRoleId}");
                return;
            }
            banker.CheckSelfGangHuReady(false);

            RecordGameStart();
        }

        /// <summary>
        /// Gold matches only: takes a fee from each non-robot player and raises a rebate event for
        /// each. Roles flagged only as robot-home are still charged. A missing match config skips
        /// the charge.
        /// </summary>
        void DelRoomCost()
        {
            if (!config.bGoldMatch)
                return;
            var mConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
            if (mConfig == null)
            {
                return;
            }
            // f_backwater is a percent of the base stake; for example f_backwater 5 with
            // bottomGold 10 gives 0.05 × 10 = 0.5 per player.
            double backFloat = mConfig.f_backwater * 1.0f / 100;
            double backNum = config.bottomGold * backFloat;
            foreach (var v in lstRoles)
            {
                if (v.bRobot)
                {
                    continue;
                }
                IPlayerAttributeGrain iplayerAtt = GrainFactory.GetGrain<IPlayerAttributeGrain>(v.roleid.ToString());
                
                iplayerAtt.CheckDelTusd(backNum, ETusdChangeType.ETCT_GoldMatch_Rebate);
                Event.EventRoleGoldThreeRebate eventItem = new Event.EventRoleGoldThreeRebate();
                eventItem.roleid = v.roleid;
                eventItem.money = backNum;
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventItem);
            }
        }

        /// <summary>
        /// Picks banker and dice, shuffles a fresh wall, then deals 14 cards to the banker and 13
        /// to each other role, setting all to Playing. Returns early when the banker is missing,
        /// leaving the other hands undealt.
        /// </summary>
        void InitNewRound()
        {
            SetBanker();
            SetDice();
            roundInfo.poolRemainCards = RandomCards();

            //庄家手牌数量为14
            var banker = GetRole(roundInfo.bankerRoleId);
            if(banker == null)
            {
                LogSys.Warn($"[MJQueShenRoom][InitNewRoun]发牌是找不到庄家, bankerRoleId = {roundInfo.bankerRoleId}");
                return;
            }
            // The banker gets the extra card so it discards first without drawing.
            banker.roundInfo.handCards = fetch14Cards();
            banker.roleState = ERoomRoleState.Playing;
            foreach (var v in lstRoles)
            {
                if (v.roleid == roundInfo.bankerRoleId)
                {
                    continue;
                }
                var role = GetRole(v.roleid);
                if(role == null)
                {
                    continue;
                }
                role.roundInfo.handCards = fetch13Cards();
                role.roleState = ERoomRoleState.Playing;
            }
        }

        /// <summary>
        /// Banker is chosen at random each round; it assumes at least one role, as RandomInt is
        /// given the role count.
        /// </summary>
        void SetBanker()
        {
            int rand = RandomHelp.RandomInt(lstRoles.Count);
            roundInfo.bankerRoleId = lstRoles[rand].roleid;
        }

        /// <summary>
        /// Dice values are shown to clients through GetRoomInfo; the range comes from
        /// RandomHelp.RandomInt.
        /// </summary>
        public void SetDice()
        {
            roundInfo.diceOne = (uint)RandomHelp.RandomInt(1, 6);
            roundInfo.diceTwo = (uint)RandomHelp.RandomInt(1, 6);
        }

        /// <summary>
        /// Builds a shuffled wall of consecutive card ids; each id appears once, so hands stored as
        /// HashSet keep every card.
        /// </summary>
        List<uint> RandomCards()
        {
            List<uint> lstRes = new List<uint>();
            uint start = (uint)EMJCardType.ECARD_WAN_ONE;
            uint end = (uint)EMJCardType.ECARD_TONG_NINE;
            // The upper bound is four times the last card type value, counting from the first type
            // value.
            for(uint i = start; i <= end * 4; i++)
            {
                lstRes.Add(i);
            }

            lstRes.Random();

            return lstRes;
        }

        /// <summary>
        /// Takes 13 cards from the front of the wall; if fewer than 13 remain it takes none and
        /// returns an empty hand.
        /// </summary>
        HashSet<uint> fetch13Cards()
        {
            HashSet<uint> hs = new HashSet<uint>();
            if(roundInfo.poolRemainCards.Count < 13)
            {
                return hs;
            }
            for(int i = 0; i < 13; i++)
            {
                uint firstCid = roundInfo.poolRemainCards[0];
                hs.Add(firstCid);
                roundInfo.poolRemainCards.RemoveAt(0);
            }
            return hs;
        }

        /// <summary>
        /// Same as fetch13Cards but takes 14 cards, used for the banker.
        /// </summary>
        HashSet<uint> fetch14Cards()
        {
            HashSet<uint> hs = new HashSet<uint>();
            if (roundInfo.poolRemainCards.Count < 14)
            {
                return hs;
            }
            for (int i = 0; i < 14; i++)
            {
                uint firstCid = roundInfo.poolRemainCards[0];
                hs.Add(firstCid);
                roundInfo.poolRemainCards.RemoveAt(0);
            }
            return hs;
        }

        /// <summary>
        /// Ends the room once: notify results, race event, gold transfer, data collection, close.
        /// huRoleid is not read here; the winner is taken from roundInfo and the scores.
        /// </summary>
        public void Settle(ulong huRoleid = 0)
        {
            // Set before any step so a second win or a draw arriving during settlement cannot run
            // the payouts again.
            if (bSettle)
                return;
            bSettle = true;
            SendSettleNtf();
            RaceSettle();
            GoldSettle();
            CollectGameData();
            RoomClose();
        }

        /// <summary>
        /// Race rooms only: reports the game length in seconds with one winning and one losing
        /// score; with two roles these are the winner's positive score and the other's score, which
        /// may be 0 on a draw.
        /// </summary>
        void CollectGameData()
        {
            if (!config.bRace)
            {
                return;
            }
            // Measured from startTime set in FirstInit, so it covers loading as well as play.
            int gameTime = (int)(DateTime.Now - startTime).TotalSeconds;
            int winScore = 0;
            int loseScore = 0;
            foreach(var role in lstRoles)
            {
                if(role.roundInfo.score > 0)
                {
                    winScore = (int)role.roundInfo.score;
                }
                else
                {
                    loseScore = (int)role.roundInfo.score;
                }
            }
            GrainFactory.GetGrain<IGameDataCollectGrain>(0).AddMJQueShen(winScore, loseScore, gameTime);
        }

        /// <summary>
        /// Race rooms only: raises one event with each player's score and whether it was the
        /// recorded winner.
        /// </summary>
        void RaceSettle()
        {
            if (!config.bRace)
            {
                return;
            }
            EventRaceRoundSettle evt = new EventRaceRoundSettle();
            evt.raceType = config.raceType;
            evt.raceUuid = config.raceUuid;
            evt.roomUuid = roomUuid;
            foreach (var v in lstRoles)
            {
                EventRaceRoundSettle.PlayerInfo info = new EventRaceRoundSettle.PlayerInfo();
                info.playerid = v.roleid;
                // Only roundInfo.huRoleId wins; in a multi-win round this is the last role that
                // won.
                info.bWin = (v.roleid == roundInfo.huRoleId);
                info.score = (int)v.roundInfo.score;
                evt.playerInfoLst.Add(info);
            }
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }

        /// <summary>
        /// Gold matches only: the first role with a positive score is the winner; each other role
        /// pays its negative score, and the sum of what was actually taken is credited to the
        /// winner. async void, so Settle continues to RoomClose while the gold calls may still be
        /// pending.
        /// </summary>
        async void GoldSettle()
        {
            if (!config.bGoldMatch)
                return;
            // A draw leaves no positive score, so no gold moves.
            MJQueShenRole winRole = lstRoles.Find(x => x.roundInfo.score > 0);
            if(winRole == null)
            {
                return;
            }

            double winGold = 0;
            bool loseRoleIsRobot = false;

            foreach(var role in lstRoles)
            {
                if (role.roleid == winRole.roleid)
                    continue;
                // The flag passed is true when a human pays a robot-home winner; the returned
                // amount is what was actually removed, which the winner then receives.
                var loseGold = await role.DelGold(-role.roundInfo.score, !role.bInRobotHome && winRole.bInRobotHome);
                loseRoleIsRobot = role.bInRobotHome;
                winGold += loseGold;
            }
            // The credit flag uses the robot-home state of the last loser seen, which in a
            // two-seat room is the only loser.
            winRole.AddGold(winGold, loseRoleIsRobot && !winRole.bInRobotHome);
        }

        /// <summary>
        /// Builds the per-role result list; a role gets a winning card and fan total only when its
        /// current ready item is a win.
        /// </summary>
        public stRoundSettleInfo GetRoundSettleInfo()
        {
            stRoundSettleInfo settleInfo = new stRoundSettleInfo();
            settleInfo.bankerRoleId = roundInfo.bankerRoleId;
            settleInfo.lstSettleItems = roundInfo.lstSettleItems;
            foreach(var v in lstRoles)
            {
                RoundSettleRole item = new RoundSettleRole();
                item.roleid = v.roleid;
                item.nickName = v.nickName;
                item.score = v.roundInfo.score;
                item.handCards.AddRange(v.roundInfo.handCards);
                item.showCards = v.roundInfo.showCards;

                // The fan total here is the same value GetHuScore gives for score, before the base
                // stake is applied.
                if (v.roundInfo.readyItem.readyInfo.bHuPai)
                {
                    item.huCardid = v.roundInfo.readyItem.readyInfo.cardid;
                    item.totalFan = GetHuScore(v.roundInfo.readyItem.huCardInfo, v.roundInfo.passHuCount);
                }

                settleInfo.lstSettleRoles.Add(item);
            }
            return settleInfo;
        }


        /// <summary>
        /// Always false, so callers using it never treat the room as dismissable.
        /// </summary>
        public bool IsInCanDismissState
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the fan value of the win type and every extra fan type, then multiplies by
        /// passHuCount. Example: win type 6 fans plus one 2-fan extra with passHuCount 2 gives (6 +
        /// 2) × 2 = 16; passHuCount 0 gives 0.
        /// </summary>
        public int GetHuScore(HuCardInfo huCardInfo, int passHuCount)
        {
            int totalScore = MJQueShenHelp.GetFanNum(huCardInfo.huCardType);
            foreach(var v in huCardInfo.setHuFanTypes)
            {
                totalScore += MJQueShenHelp.GetFanNum(v);
            }
            return totalScore * passHuCount;
        }

        /// <summary>
        /// Moves a loading role to READY and tells the others; when every role has left loading,
        /// the round starts.
        /// </summary>
        public void OnClientLoadFinish(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // A second load-finished message for the same role is ignored, so StartNewRound cannot
            // run twice from duplicates.
            if (!role.IsLoadState)
            {
                return;
            }
            role.roleState = ERoomRoleState.READY;
            MJQueShenOverLoadNtf ntf = new MJQueShenOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);

            // Checked after each load so the last role to finish triggers the start.
            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }
        }

        /// <summary>
        /// Only tells the other players that the client pressed leave; the role is not removed
        /// here.
        /// </summary>
        public void OnClientLeaveRoom(ulong playerId)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return;
            }
            //客户端点了离开房间
            MJQueShenLeaveRoomNtf ntf = new MJQueShenLeaveRoomNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);
        }

        /// <summary>
        /// Entry point for a plain discard; the role is trusted to own the card, as checked through
        /// RoleHasHandCard.
        /// </summary>
        public void OnClientHandOutCard(ulong roleid, uint cardid)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            HandleHandOutCard(role, cardid);
        }

        /// <summary>
        /// Completes a chow the role was offered: announces it, takes the claimed card out of the
        /// discarder's pool, moves the chosen hand cards into a shown meld, then checks the role's
        /// own kong or win options with the post-claim flag set.
        /// </summary>
        public void OnClientEatCard(ulong roleid, ulong handRoleid, List<uint> lstEatCards)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            stRoleOperationItem readyItem = role.roundInfo.readyItem;
            MJQueShenEatCardNtf ntf = new MJQueShenEatCardNtf();
            ntf.cardId = readyItem.readyInfo.cardid;
            ntf.cardRoleId = readyItem.readyInfo.cardRoleId;
            ntf.eatRoleId = roleid;
            ntf.lstCards = lstEatCards;
            SendRoomMsgEx(roleid, ntf);

            var cardHandRole = GetRole(handRoleid);
            if(cardHandRole == null)
            {
                return;
            }
            // The claimed card leaves the discarder's visible pool so it is not counted twice.
            cardHandRole.roundInfo.RemovePoolCard(readyItem.readyInfo.cardid);
            role.roundInfo.RemoveHandCards(lstEatCards);
            role.AddEatCards(readyItem.readyInfo.cardid, lstEatCards, readyItem.readyInfo.cardRoleId);
            role.roleState = ERoomRoleState.Playing;
            role.CheckSelfGangHuReady(true);
        }

        /// <summary>
        /// Completes a pong with the same steps as a chow, recording the discarder as the card's
        /// source.
        /// </summary>
        public void OnClientPengCard(ulong roleid, ulong handRoleid, List<uint> lstPengCards)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            stRoleOperationItem readyItem = role.roundInfo.readyItem;
            MJQueShenPengCardNtf ntf = new MJQueShenPengCardNtf();
            ntf.cardRoleId = readyItem.readyInfo.cardRoleId;
            ntf.cardid = readyItem.readyInfo.cardid;
            ntf.pengRoleId = roleid;
            ntf.lstCards = lstPengCards;
            SendRoomMsgEx(roleid, ntf);

            var cardHandRole = GetRole(handRoleid);
            if(cardHandRole == null)
            {
                return;
            }
            cardHandRole.roundInfo.RemovePoolCard(readyItem.readyInfo.cardid);
            role.roundInfo.RemoveHandCards(lstPengCards);
            role.AddPengCards(readyItem.readyInfo.cardid, lstPengCards, cardHandRole.roleid);

            role.roleState = ERoomRoleState.Playing;

            role.CheckSelfGangHuReady(true);
        }

        /// <summary>
        /// Announces the win to everyone, including whether several roles won on the same discard,
        /// then scores it through HandleHuCard.
        /// </summary>
        public void OnClientHuCard(ulong roleid)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            stRoleOperationItem readyItem = role.roundInfo.readyItem;
            MJQueShenHuCardNtf ntf = new MJQueShenHuCardNtf();
            ntf.bSelfTouch = readyItem.bSelfTouch;
            ntf.huRoleId = roleid;
            ntf.huCardId = readyItem.readyInfo.cardid;
            ntf.IsMultiHu = IsMulitHu();
            ntf.cardRoleId = readyItem.readyInfo.cardRoleId;
            SendRoomMsg(ntf);
            HandleHuCard(roleid);
        }

        /// <summary>
        /// Dispatches by kong kind; an unknown kind is ignored.
        /// </summary>
        public void OnClientGangCard(ulong roleid, EGangCardType gangType, EMJCardType gangCardType)
        {
            if(gangType == EGangCardType.GangCard_AnGang)
            {
                HandleAnGang(roleid, gangCardType);
            }
            else if(gangType == EGangCardType.GangCard_BuGang)
            {
                HandleBuGang(roleid, gangCardType);
            }
            else if(gangType == EGangCardType.GangCard_MingGang)
            {
                HandleMingGang(roleid);
            }
        }

        /// <summary>
        /// Concealed kong from the hand: no other role can rob it, so the settle item is recorded
        /// at once and the role draws a replacement card.
        /// </summary>
        void HandleAnGang(ulong roleid, EMJCardType gangCardType)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }

            // Stops when the role holds no card of this type.
            uint gangCardid = role.roundInfo.GetHandCardByType(gangCardType);
            if(gangCardid == 0)
            {
                return;
            }

            List<uint> lstGangCards = role.GetGangCards(gangCardType);
            role.roundInfo.RemoveHandCards(lstGangCards);
            role.AddAnGangCards(lstGangCards);

            MJQueShenGangCardRsp rsp = new MJQueShenGangCardRsp();
            rsp.errorCode = MJQueShenGangCardRsp.ErrorID.Success;
            rsp.gangType = EGangCardType.GangCard_AnGang;
            rsp.cardRoleId = 0;
            rsp.cardid = 0;
            rsp.lstCards = lstGangCards;
            role.SendMsgToClient(rsp);

            //广播
            MJQueShenGangCardNtf ntf = new MJQueShenGangCardNtf();
            ntf.gangType = EGangCardType.GangCard_AnGang;
            ntf.loseRoleId = 0;
            ntf.winRoleId = role.roleid;
            ntf.cardid = 0;
            ntf.lstCards = lstGangCards;
            SendRoomMsgEx(role.roleid, ntf);
            roundInfo.lastGangRoleId = role.roleid;

            roundInfo.RecordGangSettleItem(EGangCardType.GangCard_AnGang, role.roleid, 0, gangCardid);

            DrawNewCard(role.roleid);
        }

        /// <summary>
        /// Added kong: the fourth card is added to an existing pong, then other roles may win on
        /// that card. If someone can, the first claim is offered and the kong's settle item and
        /// replacement draw are skipped; otherwise both happen here.
        /// </summary>
        void HandleBuGang(ulong roleid, EMJCardType gangCardType)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }

            uint gangCardid = role.roundInfo.GetHandCardByType(gangCardType);
            if(gangCardid == 0)
            {
                return;
            }

            List<uint> lstGangCards = role.GetGangCards(gangCardType);
            role.roundInfo.RemoveHandCards(lstGangCards);
            role.AddBuGangCards(lstGangCards);

            MJQueShenGangCardRsp rsp = new MJQueShenGangCardRsp();
            rsp.errorCode = MJQueShenGangCardRsp.ErrorID.Success;
            rsp.gangType = EGangCardType.GangCard_BuGang;
            rsp.cardRoleId = 0;
            rsp.cardid = 0;
            rsp.lstCards = lstGangCards;
            role.SendMsgToClient(rsp);

            //广播
            MJQueShenGangCardNtf ntf = new MJQueShenGangCardNtf();
            ntf.gangType = EGangCardType.GangCard_BuGang;
            ntf.loseRoleId = 0;
            ntf.winRoleId = role.roleid;
            ntf.cardid = 0;
            ntf.lstCards = lstGangCards;
            SendRoomMsgEx(role.roleid, ntf);
            roundInfo.lastGangRoleId = role.roleid;

            // Only win claims are checked, with bRobGangHu true, because an added kong can be
            // robbed only by a win.
            var lstOthers = NextRoles(role);
            CheckOtherHu(lstOthers, gangCardid, role.roleid, true);
            if (roundInfo.lastHandCardInfo.HasReadyItem())
            {
                stRoleOperationItem readyItem = roundInfo.lastHandCardInfo.GetFirstMergeOperationItem();
                if (readyItem == null)
                {
                    return;
                }
                var otherRole = GetRole(readyItem.roleid);
                if (otherRole == null)
                {
                    return;
                }
                otherRole.NotifyPengGangHuReady(readyItem);
            }
            else
            {
                // Recorded only when no one robs the kong, so a robbed kong earns no kong settle
                // item.
                roundInfo.RecordGangSettleItem(EGangCardType.GangCard_BuGang, role.roleid, 0, gangCardid);

                DrawNewCard(role.roleid);
            }
        }

        /// <summary>
        /// Exposed kong on the last discard: takes that card from the discarder's pool, records the
        /// discarder as the loser in the settle item, and draws a replacement card for the role.
        /// </summary>
        void HandleMingGang(ulong roleid)
        {
            MJQueShenRole myRole = GetRole(roleid);
            if(myRole == null)
            {
                return;
            }
            // Relies on lastHandCardInfo still holding the discard, so this must run before any
            // draw clears it.
            uint cardid = roundInfo.lastHandCardInfo.cardid;
            ulong cardRoleId = roundInfo.lastHandCardInfo.roleid;
            var cardRole = GetRole(cardRoleId);
            if(cardRole == null)
            {
                return;
            }
            var cardType = MJCardHelp.GetMJType(cardid);
            List<uint> lstGangCards = myRole.GetGangCards(cardType);
            myRole.roundInfo.RemoveHandCards(lstGangCards);
            cardRole.roundInfo.RemovePoolCard(cardid);
            myRole.AddMingGangCards(cardid, lstGangCards, cardRoleId);

            MJQueShenGangCardRsp rsp = new MJQueShenGangCardRsp();
            rsp.errorCode = MJQueShenGangCardRsp.ErrorID.Success;
            rsp.gangType = EGangCardType.GangCard_MingGang;
            rsp.cardRoleId = cardRoleId;
            rsp.cardid = cardid;
            rsp.lstCards = lstGangCards;
            myRole.SendMsgToClient(rsp);

            //广播
            MJQueShenGangCardNtf ntf = new MJQueShenGangCardNtf();
            ntf.gangType = EGangCardType.GangCard_MingGang;
            ntf.loseRoleId = cardRoleId;
            ntf.winRoleId = myRole.roleid;
            ntf.cardid = cardid;
            ntf.lstCards = lstGangCards;
            SendRoomMsgEx(myRole.roleid, ntf);
            roundInfo.lastGangRoleId = myRole.roleid;

            roundInfo.RecordGangSettleItem(EGangCardType.GangCard_MingGang, myRole.roleid, cardRole.roleid, cardid);

            DrawNewCard(myRole.roleid);
        }

        /// <summary>
        /// Calls ready and discards in one step: fixes the role's waiting card types from the
        /// chosen discard, shares them with robots, records whether this is a ready on the first
        /// turn, then runs the normal discard with the ready flag.
        /// </summary>
        public void OnClientReadyCard(ulong roleid, uint cardid)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            stRoleOperationItem readyItem = role.roundInfo.readyItem;
            MJQueShenReadyCardNtf ntf = new MJQueShenReadyCardNtf();
            ntf.readyRoleId = roleid;
            SendRoomMsgEx(roleid, ntf);

            // The ready info depends on which card is discarded, since each discard leaves a
            // different set of waiting types.
            ReadyInfo info = readyItem.GetReadyInfo(cardid);

            //告知角色已经处于摆听状态
            role.roundInfo.bAlreadyBaoTing = true;
            // These types are what GetHuCard and GetNoHuCard test when biasing this role's later
            // draws.
            role.roundInfo.lstReadyInfo = readyItem.GetReadyCardTypes(info);

            SendRobotReadyInfo(roleid, role.roundInfo.lstReadyInfo);


            //看看是否是天听
            role.roundInfo.bTianReady = role.IsTianReady();
            role.roleState = ERoomRoleState.Playing;

            HandleHandOutCard(role, cardid, true);
        }

        /// <summary>
        /// The role declines its offered claim; what happens next is left to the role's own pass
        /// handling.
        /// </summary>
        public void OnClientPass(ulong roleid)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            role.OnPassWay();
        }

        /// <summary>
        /// Starts a dismiss vote that expires after 180 seconds, resetting any earlier vote; the
        /// initiator is counted as agreeing.
        /// </summary>
        public void OnClientDismiss(ulong roleid)
        {
            MJQueShenRole role = GetRole(roleid);
            if (role == null)
            {
                return;
            }
            dismissInfo.Clear();
            dismissInfo.bStart = true;
            dismissInfo.expireTime = DateTime.Now.AddSeconds(180);
            dismissInfo.firstRoleId = roleid;
            dismissInfo.setAgreeRoles.Add(roleid);
            MJQueShenDismissGameNtf ntf = new MJQueShenDismissGameNtf();
            ntf.roleid = role.roleid;
            ntf.remainSecond = dismissInfo.RemainSecond();
            SendRoomMsgEx(role.roleid, ntf);
        }

        /// <summary>
        /// Records one vote while a dismiss vote is open and tells the other players.
        /// </summary>
        public void OnClientDismissAgree(ulong roleid, bool bAgree)
        {
            var role = GetRole(roleid);
            if(role == null)
            {
                return;
            }
            // firstRoleId 0 means no vote has been started, so the vote is ignored.
            if(dismissInfo.firstRoleId == 0)
            {
                return;
            }
            MJQueShenDismissAgreeNtf ntf = new MJQueShenDismissAgreeNtf();
            ntf.roleid = roleid;
            ntf.bAgree = bAgree;
            ntf.nickName = role.nickName;
            ntf.weixinHeadImgUrl = "";
            SendRoomMsgEx(roleid, ntf);
            if (bAgree)
            {
                dismissInfo.setAgreeRoles.Add(roleid);
            }
            else
            {
                dismissInfo.setNotRoles.Add(roleid);
            }
        }

        /// <summary>
        /// Relays an effect sent from one player at another to all other roles.
        /// </summary>
        public void OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            MJQueShenRole role = GetRole(playerId);
            if(role == null)
            {
                return;
            }
            var ntf = new MJQueShenSpecialEffectsNtf();
            ntf.roleid = playerId;
            ntf.itemId = itemId;
            ntf.objplayerID = objRoleId;
            SendRoomMsgEx(playerId, ntf);
        }

        /// <summary>
        /// False for an unknown role.
        /// </summary>
        public bool RoleHasHandCard(ulong playerId, uint cardid)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return false;
            }
            return role.roundInfo.HasHandCard(cardid);
        }

        /// <summary>
        /// A role may discard while in its normal discard state, or while holding a pending claim
        /// that includes calling ready.
        /// </summary>
        public bool RoleIsHandingOutState(ulong playerId)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return false;
            }
            if (role.IsHandingOutState)
            {
                return true;
            }
            else if (role.IsPengGangHuReadyState
                && GetRoleReadyItem(playerId).readyInfo.bReadyCard)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether the role has already called ready; false for an unknown role.
        /// </summary>
        public bool RoleIsAlreadyBaoTing(ulong playerId)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return false;
            }
            return role.roundInfo.bAlreadyBaoTing;
        }

        /// <summary>
        /// Returns whether the role is waiting to answer a claim offer; false for an unknown role.
        /// </summary>
        public bool RoleIsPengGangHuEatReadyState(ulong playerId)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return false;
            }
            return role.IsPengGangHuReadyState;
        }

        /// <summary>
        /// Returns null for an unknown role; RoleIsHandingOutState reads this only after confirming
        /// the role exists.
        /// </summary>
        public stRoleOperationItem GetRoleReadyItem(ulong playerId)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return null;
            }
            return role.roundInfo.readyItem;
        }

        /// <summary>
        /// Returns whether the role can pong the given card type; false for an unknown role.
        /// </summary>
        public bool RoleCanPeng(ulong playerId, EMJCardType cardType)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return false;
            }
            return role.CanPeng(cardType);
        }

        /// <summary>
        /// An unknown role gets an empty list instead of null.
        /// </summary>
        public List<uint> RoleGetPengCards(ulong playerId, EMJCardType cardType)
        {
            var role = GetRole(playerId);
            if(role == null)
            {
                return new List<uint>();
            }
            return role.GetPengCards(cardType);
        }

        /// <summary>
        /// More than one role was able to win on the same card.
        /// </summary>
        public bool IsMulitHu()
        {
            return roundInfo.lastHandCardInfo.canHuRoleCount >= 2;
        }

        /// <summary>
        /// Records one win and its score, then settles the room once every role that could win on
        /// the card has answered. async void, so callers return before scoring finishes.
        /// </summary>
        public async void HandleHuCard(ulong huRoleid)
        {
            MJQueShenRole role = GetRole(huRoleid);
            if(role == null)
            {
                return;
            }

            role.GetHuCardInfo();
            stRoleOperationItem readyItem = role.roundInfo.readyItem;
            RecordHuSettleItem(readyItem);

            roundInfo.huRoleId = huRoleid;
            roundInfo.huRoleCount += 1;

            // Awaited so the scores are final before Settle reads them.
            await SettleHuGroupScore(role.roleid, readyItem.huCardInfo, role.roundInfo.passHuCount);
            // On a multi-win the room keeps running until the last winner reports; the counter is
            // reset before settling.
            if (IsAllCanHuRoleFinish(readyItem.bSelfTouch))
            {
                roundInfo.huRoleCount = 0;
                Settle(huRoleid);
            }
        }

        /// <summary>
        /// Win score is fan total × passHuCount × bottomGold, taken from the single other role. In
        /// gold matches the payment is capped at that role's current balance. Example: 16 fans with
        /// bottomGold 0.5 is 8; if the loser holds 5, scores become +5 and -5.
        /// </summary>
        public async System.Threading.Tasks.Task SettleHuGroupScore(ulong huRoleId, HuCardInfo huCardInfo, int passHuCount)
        {
            MJQueShenRole self = GetRole(huRoleId);
            if(self == null)
            {
                return;
            }

            MJQueShenRole other = GetExRole(huRoleId);
            if(other == null)
            {
                return;
            }

            // Scores are set, not added, so a second winner in a multi-win round overwrites the
            // same loser's score.
            double score = GetHuScore(huCardInfo, passHuCount) * config.bottomGold;
            other.roundInfo.score = -score;
            self.roundInfo.score = score;

            if (config.bGoldMatch)
            {
                double currentGold = await GrainFactory.GetGrain<IPlayerAttributeGrain>(other.roleid.ToString()).GetTusd();
                // Caps the payment so the loser never owes more than it holds.
                if (currentGold < score)
                {
                    other.roundInfo.score = -currentGold;
                    self.roundInfo.score = currentGold;
                }
            }
        }

        /// <summary>
        /// Self-drawn wins and single wins settle at once; a multi-win settles only when the number
        /// of wins handled equals the number of roles that could win.
        /// </summary>
        bool IsAllCanHuRoleFinish(bool bSelfTouch)
        {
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

        /// <summary>
        /// Keeps one settle entry per win, with the winner, the card owner and the win details used
        /// in GetRoundSettleInfo.
        /// </summary>
        public void RecordHuSettleItem(stRoleOperationItem readyItem)
        {
            MJQueShenRole role = GetRole(readyItem.roleid);
            if(role == null)
            {
                return;
            }
            RoundSettleItem item = new RoundSettleItem();
            item.bSelfTouch = readyItem.bSelfTouch;
            item.huCardInfo = readyItem.huCardInfo;
            item.roleid = readyItem.roleid;
            item.otherRoleId = readyItem.readyInfo.cardRoleId;
            item.cardid = readyItem.readyInfo.cardid;
            roundInfo.lstSettleItems.Add(item);
        }

        /// <summary>
        /// Tells robot roles what the ready role is waiting on, skipping human roles and the ready
        /// role itself.
        /// </summary>
        public void SendRobotReadyInfo(ulong roleid, List<EMJCardType> lstHuKou)
        {
            MJRobotNotifyReadyInfoNtf ntf = new MJRobotNotifyReadyInfoNtf();
            ntf.roleid = roleid;
            ntf.lstHuInfo = lstHuKou;
            foreach(var role in lstRoles)
            {
                if (!role.bRobot || role.roleid == roleid)
                {
                    continue;
                }
                role.SendMsgToClient(ntf);
            }
        }

        /// <summary>
        /// Returns an empty map for an unknown role.
        /// </summary>
        public Dictionary<EMJCardType, int> GetMapReadyItem(ulong roleid)
        {
            Dictionary<EMJCardType, int> dicResult = new Dictionary<EMJCardType, int>();
            MJQueShenRole role = GetRole(roleid);
            if (role == null)
            {
                return dicResult;
            }
            return role.GetMapReadyItem();
        }

        /// <summary>
        /// Gold matches only: posts a public notice for each winner whose round reached at least 24
        /// fans, with the winnings shown to two decimals.
        /// </summary>
        private void SendSettleNotice(stSettleInfo settleInfo)
        {
            if (!config.bGoldMatch)
                return;
            foreach (var item in settleInfo.roundSettleInfo.lstSettleRoles)
            {
                if (item.score <= 0)
                    continue;
                // Roles that did not win have totalFan 0 from GetRoundSettleInfo, so only winners
                // can pass this check.
                if (item.totalFan < 24)
                    continue;
                t_match mConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
                // Example: a score of 12.5 is shown as 12.50 followed by the currency label.
                var fromLower = item.score.ToString("f2") + "USDT";
                GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(ENoticeType.MGame, item.nickName, mConfig.f_gamename, item.totalFan.ToString(), fromLower);
            }
        }
    }
}
