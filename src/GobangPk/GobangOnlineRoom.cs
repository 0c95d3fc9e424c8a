/*
 * Runs one online Gobang match for at most two seated roles, holding the roster, seat pool, board
 * and room state. Roles join through FirstInit/AddRole, each taking a seat from poolSeats, and
 * StartLoad then moves everyone to Load. When every client reports that loading is done,
 * StartNewRound assigns colours, broadcasts the round start and asks the black side to move. Each
 * later client move, regret, draw, admit-defeat, leave or offline event is relayed to the other
 * role through SendRoomMsgEx, and then either passes the turn or ends in Settle. Settle totals the
 * time used, sends settlement notices, makes every role leave and flags the room closed so its
 * host can shut it down.
 */
using Utility;
using System.Linq;
using Event;
using System;
using AdventureGrainInterfaces;
using GameLib;
using Orleans;
using Protocols;
using Protocols.GobangOnline;
using ProtoBuf;
using HelpAsset.GobangHelp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GobangPk
{
    /// <summary>
    /// Only the members tagged ProtoMember are serialized; GrainFactory and IsClose are left out of
    /// that form.
    /// </summary>
    [ProtoContract]
    public class GobangOnlineRoom
    {
        /// <summary>
        /// Handed to each role created in AddRole, and used by RecordGameStart to reach the event
        /// sender grain.
        /// </summary>
        private IGrainFactory GrainFactory;
        [ProtoMember(1)]
        public ulong roomUuid { get; set; }
        [ProtoMember(2)]
        public List<GobangOnlineRole> lstRoles = new List<GobangOnlineRole>();
        [ProtoMember(3)]
        public uint currentRound = 0;
        [ProtoMember(4)]
        public RoomConfig config = new RoomConfig();    // 房间配置
        [ProtoMember(5)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();   // 房间回合信息
        /// <summary>
        /// Free seats. InitSeats fills it with left and right, GetOneSeat takes from it and
        /// ReturnSeat puts back, so through AddRole at most two roles are seated.
        /// </summary>
        [ProtoMember(6)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();
        [ProtoMember(7)]
        public ERoomState roomState = ERoomState.None;
        /// <summary>
        /// Set only by Settle through RoomClose; the hosting grain's timer reads it to deactivate
        /// the room.
        /// </summary>
        public bool IsClose = false;    // 房间是否被关闭
        private void RoomClose()
        {
            IsClose = true;
        }
        /// <summary>
        /// The room starts in Wait with both seats free; this assignment replaces the field
        /// initializer's None.
        /// </summary>
        public GobangOnlineRoom(IGrainFactory GrainFactory)
        {
            roomState = ERoomState.Wait;
            InitSeats();
            this.GrainFactory = GrainFactory;
        }
        /// <summary>
        /// Seats each listed player in order, then moves the room to loading. A third or later
        /// player finds no seat and is dropped by AddRole without any error.
        /// </summary>
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var playerItem in lstPlayerItems)
            {
                AddRole(playerItem.playerId, playerItem.nickName, playerItem.isRobot, playerItem.raceTotalPosition);
            }
            StartLoad();
        }
        /// <summary>
        /// True once the roster reaches config.roleCount, and still true if it holds more than
        /// that.
        /// </summary>
        public bool IsRoomFull()
        {
            return lstRoles.Count >= config.roleCount;
        }
        /// <summary>
        /// Asks each role for its info one after another. For a duplicate roleid the first entry is
        /// kept, because TryAdd does not overwrite.
        /// </summary>
        public async Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (var role in lstRoles)
            {
                stRoleItem infoPack = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, infoPack);
            }
            return mapResults;
        }
        /// <summary>
        /// The others are told the player went offline, and the room is then settled with the
        /// remaining role as winner, so going offline ends the match.
        /// </summary>
        public void OnRoleOffline(ulong playerId)
        {
            RoomRoleOnlineOfflineNtf msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = false;
            msg.clientIp = "";
            SendRoomMsgEx(playerId, msg);
            HandleLeaveRoom(playerId);
        }
        /// <summary>
        /// Only notifies the other roles; an online event changes neither room nor role state.
        /// </summary>
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            RoomRoleOnlineOfflineNtf msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = true;
            msg.clientIp = clientIp;
            SendRoomMsgEx(playerId, msg);
        }
        /// <summary>
        /// Called once a second by the hosting grain's timer, and forwards the tick to every role.
        /// </summary>
        public void OnTick()
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                role.OnTick();
            }
        }
        /// <summary>
        /// Builds the snapshot sent to clients: roles keyed by roleid (first one wins on
        /// duplicates), the shared config object, the current settlement info and the room state.
        /// </summary>
        public Protocols.GobangOnline.RoomInfo GetRoomInfo()
        {
            Protocols.GobangOnline.RoomInfo roomInfo = new Protocols.GobangOnline.RoomInfo();
            roomInfo.roomUuid = roomUuid;
            foreach (var role in lstRoles)
            {
                stRoomRoleInfo roomRoleInfo = role.roomRoleInfo;
                roomInfo.mapRoles.TryAdd(roomRoleInfo.roleid, roomRoleInfo);
            }
            roomInfo.config = config;
            roomInfo.settleInfo = roundInfo.settleInfo;
            roomInfo.roomState = roomState;
            return roomInfo;
        }
        public bool IsPlayState()
        {
            return roomState == ERoomState.Play;
        }
        /// <summary>
        /// An unknown player gets false; otherwise the role's own IsSetChess flag decides.
        /// </summary>
        public bool RoleIsSetChessState(ulong playerId)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsSetChess;
        }
        /// <summary>
        /// Linear search that returns null when no role has the id; every caller in this class
        /// checks for that before using the result.
        /// </summary>
        public GobangOnlineRole GetRole(ulong roleid)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    return role;
                }
            }
            return null;
        }
        /// <summary>
        /// An unknown player gets (false, false, 0); otherwise the role's own SetChess produces the
        /// tuple.
        /// </summary>
        public (bool, bool, uint) RoleSetChess(ulong playerId, int x, int y)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return (false, false, 0);
            }
            return role.SetChess(x, y);
        }
        /// <summary>
        /// Returns the first role whose id differs, which is the opponent in a two-role room. It
        /// returns null when the caller is the only role or the roster is empty. For a roleid that
        /// is not in the room, it returns the first role.
        /// </summary>
        public GobangOnlineRole GetExRole(ulong roleid)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role;
                }
            }
            return null;
        }
        /// <summary>
        /// Same lookup as GetExRole but yields the id, with 0 when no other role exists.
        /// </summary>
        public ulong GetExRoleid(ulong roleid)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role.roleid;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 when no role holds black, for example before colours are assigned.
        /// </summary>
        public ulong GetBlackRoleId()
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roundInfo.chessType == Protocols.Gobang.EChessType.black)
                {
                    return role.roleid;
                }
            }
            return 0;
        }
        public ulong GetWhiteRoleid()
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roundInfo.chessType == Protocols.Gobang.EChessType.white)
                {
                    return role.roleid;
                }
            }
            return 0;
        }
        /// <summary>
        /// True for an empty roster, since no role without a colour is found.
        /// </summary>
        public bool IsAllHasChessType()
        {
            foreach (var role in lstRoles)
            {
                if (role.roundInfo.chessType == Protocols.Gobang.EChessType.none)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Recomputed on every read into a new list of the roles whose IsPlaying is true.
        /// </summary>
        public List<GobangOnlineRole> playRoles
        {
            get
            {
                return lstRoles.Where(role => role.IsPlaying).ToList();
            }
        }
        /// <summary>
        /// Checks each role's IsWaitRoundState. Like All on any sequence, it is true for an empty
        /// roster.
        /// </summary>
        public bool IsAllRoleSettleFinish
        {
            get
            {
                return lstRoles.All(role => role.IsWaitRoundState);
            }
        }
        public bool IsAllRoleOverLoad
        {
            get
            {
                return lstRoles.All(role => role.IsOverloadState);
            }
        }
        /// <summary>
        /// The role is built and bound to this room before a seat is requested. If no seat is left,
        /// the role is discarded and never added, so the roster never exceeds the seat pool.
        /// Example: a third AddRole after left and right are taken gets none and returns.
        /// </summary>
        public void AddRole(ulong roleid, string nickname, bool bRobot = false, int raceTotalPosition = 1)
        {
            GobangOnlineRole role = new GobangOnlineRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.Wait;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            ESeatPosition seat = GetOneSeat();
            if (seat == ESeatPosition.none)
                return;
            role.direction = seat;
            lstRoles.Add(role);
        }
        /// <summary>
        /// Puts the role's seat back in the pool so a later AddRole can reuse it; an unknown id is
        /// ignored.
        /// </summary>
        public void RemoveRole(ulong roleid)
        {
            GobangOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                ReturnSeat(role.direction);
                lstRoles.Remove(role);
            }
        }
        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.left);
            poolSeats.Add(ESeatPosition.right);
        }
        /// <summary>
        /// Sorts the pool and hands out the lowest enum value first, so the seat given does not
        /// depend on the order seats were returned in. none signals an empty pool.
        /// </summary>
        public ESeatPosition GetOneSeat()
        {
            if (poolSeats.Count < 1)
            {
                return ESeatPosition.none;
            }
            poolSeats.Sort();
            ESeatPosition posResult = poolSeats[0];
            _ = poolSeats.Remove(posResult);
            return posResult;
        }
        /// <summary>
        /// A seat must be returned only once, because the pool does not check for duplicates.
        /// </summary>
        public void ReturnSeat(ESeatPosition seat)
        {
            poolSeats.Add(seat);
        }
        /// <summary>
        /// Sends to every role, including the one whose action caused the message.
        /// </summary>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }
        /// <summary>
        /// Sends to every role except roleid; this is how the opponent learns of an action its
        /// sender already knows about.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    continue;
                }
                role.SendMsgToClient(msg);
            }
        }
        /// <summary>
        /// Loops over a copy of the roster and awaits each role's notice in turn, so one role's
        /// notice finishes before the next starts.
        /// </summary>
        private async Task SendSettleNtf()
        {
            foreach (var role in lstRoles.ToList())
            {
                await role.SendSettleNtf();
            }
        }

        /// <summary>
        /// roomState changes only inside the loop, so an empty roster leaves the room in Wait.
        /// </summary>
        public void StartLoad()
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                roomState = ERoomState.Load;
                role.roleState = ERoomRoleState.Load;
            }
        }
        /// <summary>
        /// Clears room and role round data and restores each role's time budget from the Gobang
        /// config. Colours are assigned afresh only when some role still has none after
        /// ChangeChessType.
        /// </summary>
        public void ChangeStateToPlay()
        {
            roundInfo.Clear();
            roomState = ERoomState.Play;
            foreach (var role in lstRoles)
            {
                role.roundInfo.Clear();
                role.roundInfo.ChangeChessType();
                role.remainRoundSecond = StaticData.StaticDataMgr.GetInstance().xmlData.gobangConfig.RemainRoundSecond;
            }
            if (!IsAllHasChessType())
            {
                InitChessType();
            }
        }
        /// <summary>
        /// Every role starts as white, and then exactly one of two roles is made black. If a robot
        /// is present, the first robot found rolls IsHitBalckPercent: on a hit it plays black,
        /// otherwise its opponent does. With no robot, lstRoles[0] rolls, and lstRoles[1] takes
        /// black on a miss.
        /// </summary>
        private void InitChessType()
        {
            // With fewer than two roles, colours stay unassigned and the round starts with no
            // black role.
            if (lstRoles.Count < 2)
                return;
            foreach (var role in lstRoles)
            {
                role.ChessType = Protocols.Gobang.EChessType.white;
            }
            foreach (var role in lstRoles)
            {
                if (role.bRobot)
                {
                    if (role.IsHitBalckPercent())
                    {
                        role.ChessType = Protocols.Gobang.EChessType.black;
                    }
                    else
                    {
                        GobangOnlineRole exRole = GetExRole(role.roleid);
                        if (exRole != null)
                        {
                            exRole.ChessType = Protocols.Gobang.EChessType.black;
                        }
                    }
                    // Only the first robot found decides; no later role is considered.
                    return;
                }

            }
            if (lstRoles[0].IsHitBalckPercent())
            {
                lstRoles[0].ChessType = Protocols.Gobang.EChessType.black;
            }
            else
            {
                lstRoles[1].ChessType = Protocols.Gobang.EChessType.black;
            }
        }
        /// <summary>
        /// Must run after ChangeStateToPlay so that the snapshot and firstRoleid reflect the new
        /// colours; black moves first.
        /// </summary>
        private void SendRoundStartNtf()
        {
            GobangOnlineRoundStartNtf msg = new GobangOnlineRoundStartNtf();
            msg.roomInfo = GetRoomInfo();
            msg.firstRoleid = GetBlackRoleId();
            SendRoomMsg(msg);
        }
        /// <summary>
        /// Each role records its own start, then a single Gobang game-start event goes to the event
        /// sender grain with key 0.
        /// </summary>
        private void RecordGameStart()
        {
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }
            EventGameStartSuccess eventGameStartSuccess = new EventGameStartSuccess();
            eventGameStartSuccess.gameType = EGameType.EGameGobang;
            GrainFactory.GetGrain<IEventSender>(0L).SendEvent(eventGameStartSuccess);
        }
        /// <summary>
        /// Order matters: colours and round data must be reset before the start notice and the
        /// first move request read them.
        /// </summary>
        public void StartNewRound()
        {
            ChangeStateToPlay();
            SendRoundStartNtf();
            SendNeedSetChessNtf();
            RecordGameStart();
        }

        /// <summary>
        /// The black role is put in PlaySetChess and the other in PlayOtherSetChess before it is
        /// asked to move. Without a black role, nothing is sent.
        /// </summary>
        private void SendNeedSetChessNtf()
        {
            GobangOnlineRole role = GetRole(GetBlackRoleId());
            if (role == null)
                return;
            ChangeRoleState(role.roleid);
            role.SendNeedSetChessNtf();
        }
        /// <summary>
        /// A fresh list on every read, so callers can loop over it while the roster changes.
        /// </summary>
        public List<ulong> RoomRoleIds
        {
            get
            {
                return lstRoles.Select(item => item.roleid).ToList();
            }
        }
        /// <summary>
        /// The remaining role wins by forfeit; with no other role, winRoleId becomes 0.
        /// </summary>
        public void HandleLeaveRoom(ulong roleid)
        {
            roundInfo.settleInfo.winRoleId = GetWinnerId(roleid);
            Settle();
        }
        public ulong GetWinnerId(ulong leaveRoleId)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roleid == leaveRoleId)
                {
                    continue;
                }
                return role.roleid;
            }
            return 0;
        }
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            GobangOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }
        /// <summary>
        /// Steps in order: roles go to Finish and the room to Wait, time used is added up,
        /// settlement notices go out, every role leaves, and the room is flagged closed. Time used
        /// per role is the configured round seconds minus what remains; with 30 configured and 10
        /// and 25 left, consumeTime grows by 20 + 5 = 25. A failure while sending notices is logged
        /// and does not stop the leave and close steps.
        /// </summary>
        public async void Settle()
        {
            ChangeRoomRoleState();
            foreach (GobangOnlineRole role in lstRoles)
            {
                // Adds to the existing total rather than resetting it.
                roundInfo.settleInfo.consumeTime += StaticData.StaticDataMgr.GetInstance().xmlData.gobangConfig.RemainRoundSecond - role.remainRoundSecond;
            }
            try
            {
                await SendSettleNtf();
            }
            catch (Exception ex)
            {
                Log.LogSys.Warn("[GobangOnlineRoom][Settle] " + ex);
            }
            // RoomRoleIds is a copy, so changes to the roster during HandleLeaveRoomInternal do
            // not disturb this loop.
            foreach (ulong roleid in RoomRoleIds)
            {
                HandleLeaveRoomInternal(roleid);
            }
            RoomClose();
        }
        private void ChangeRoomRoleState()
        {
            roomState = ERoomState.Wait;
            foreach (GobangOnlineRole role in lstRoles)
            {
                role.roleState = ERoomRoleState.Finish;
            }
        }
        public bool RoleIsPlaying(ulong playerId)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsPlaying;
        }
        public bool RoleIsSettleState(ulong playerId)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsSettleState;
        }
        /// <summary>
        /// Allowed only when the role is in settle state or waiting for the next round; unknown
        /// players are refused.
        /// </summary>
        public bool CanChangeTable(ulong playerId)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            if (!role.IsSettleState && !role.IsWaitRoundState)
            {
                return false;
            }
            return true;
        }
        public Protocols.Gobang.EChessType GetChessType(int x, int y)
        {
            return GobangHelp.GetTypes(x, y, roundInfo.ChessTypes);
        }
        /// <summary>
        /// An occupied cell is refused; otherwise GobangHelp places the stone and decides the
        /// result.
        /// </summary>
        public bool SetChess(int x, int y, Protocols.Gobang.EChessType type)
        {
            if (roundInfo.ChessTypes[x, y] != Protocols.Gobang.EChessType.none)
            {
                return false;
            }
            return GobangHelp.SetTypes(x, y, type, roundInfo.ChessTypes);
        }
        /// <summary>
        /// Five or more in a line through (x, y) counts as a link, so a run of six also returns
        /// true.
        /// </summary>
        public bool CheckLink(int x, int y, Protocols.Gobang.EChessType type)
        {
            int num = GobangHelp.CheckLink(x, y, type, roundInfo.ChessTypes);
            return num >= 5;
        }
        /// <summary>
        /// Resets an occupied cell to none; an empty cell is refused, so the same cell cannot be
        /// cleared twice.
        /// </summary>
        public bool RegretChess(int x, int y)
        {
            if (roundInfo.ChessTypes[x, y] == Protocols.Gobang.EChessType.none)
            {
                return false;
            }
            return GobangHelp.SetTypes(x, y, Protocols.Gobang.EChessType.none, roundInfo.ChessTypes);
        }
        /// <summary>
        /// The role with setChessRoleid gets PlaySetChess and every other role gets
        /// PlayOtherSetChess; an id not in the room leaves no role to move.
        /// </summary>
        public void ChangeRoleState(ulong setChessRoleid)
        {
            foreach (GobangOnlineRole role in lstRoles)
            {
                if (role.roleid == setChessRoleid)
                {
                    role.roleState = ERoomRoleState.PlaySetChess;
                }
                else
                {
                    role.roleState = ERoomRoleState.PlayOtherSetChess;
                }
            }
        }
        // 客户端上传的请求
        public void OnClientLoadFinish(ulong playerId)
        {
            // Marks the player as loaded and tells the others. The round starts when the last role
            // reports, because IsAllRoleOverLoad checks every role.
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            role.roleState = ERoomRoleState.Overload;
            GobangOnlineOverLoadNtf msg = new GobangOnlineOverLoadNtf();
            msg.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, msg);
            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }
        }
        /// <summary>
        /// bWin is taken from the caller, not recomputed here. A win stores the winning line and
        /// the winner before settling. A draw reported by GobangHelp.CheckDraw settles without
        /// setting a winner here. Otherwise the turn passes to the opponent.
        /// </summary>
        public void OnClientRoleSetChess(ulong playerId, Protocols.Gobang.stChessPosition position, bool bWin, uint chessid)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            GobangOnlineSetChessNtf msg = new GobangOnlineSetChessNtf();
            msg.chessid = chessid;
            msg.position = position;
            SendRoomMsgEx(role.roleid, msg);
            // Reads the board as it stands when this method is called.
            bool draw = GobangHelp.CheckDraw(roundInfo.ChessTypes);
            if (bWin)
            {
                roundInfo.settleInfo.winPostionLst = GobangHelp.GetWinPosition(position.x, position.y, roundInfo.ChessTypes, role.ChessType);
                roundInfo.settleInfo.winRoleId = role.roleid;
                Settle();
            }
            else if (draw)
            {
                Settle();
            }
            else
            {
                GobangOnlineRole exRole = GetExRole(role.roleid);
                if (exRole == null)
                {
                    return;
                }
                ChangeRoleState(exRole.roleid);
                exRole.SendNeedSetChessNtf();
            }
        }
        /// <summary>
        /// Returns the opponent's RegretChess result, or an empty list when either the player or an
        /// opponent is missing.
        /// </summary>
        public List<Protocols.Gobang.stChessPosition> GetTargetRoleRegretChess(ulong playerId)
        {
            List<Protocols.Gobang.stChessPosition> lstPositions = new List<Protocols.Gobang.stChessPosition>();
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return lstPositions;
            }
            GobangOnlineRole exRole = GetExRole(playerId);
            if (exRole == null)
            {
                return lstPositions;
            }
            return exRole.RegretChess();
        }
        /// <summary>
        /// playerId is the player answering a regret request. On agreement, the other role is given
        /// the turn so it can move again; a refusal only notifies.
        /// </summary>
        public void OnClientAgreeRegret(ulong playerId, bool bAgree, List<Protocols.Gobang.stChessPosition> posLst)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            GobangOnlineRole exRole = GetExRole(playerId);
            if (exRole == null)
            {
                return;
            }
            GobangOnlineAgreeRegretNtf msg = new GobangOnlineAgreeRegretNtf();
            msg.bAgree = bAgree;
            msg.posLst = posLst;
            SendRoomMsgEx(role.roleid, msg);
            if (bAgree)
            {
                ChangeRoleState(exRole.roleid);
                exRole.SendNeedSetChessNtf();
            }
        }
        /// <summary>
        /// Agreement settles at once without setting a winner here; a refusal only notifies the
        /// other side.
        /// </summary>
        public void OnClientAgreeDrawn(ulong playerId, bool bAgree)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            GobangOnlineAgreeDrawnNtf msg = new GobangOnlineAgreeDrawnNtf();
            msg.bAgree = bAgree;
            SendRoomMsgEx(role.roleid, msg);
            if (bAgree)
                Settle();
        }
        /// <summary>
        /// The next round starts only when every role is waiting for the round and the room is
        /// still full, so a player who left blocks a rematch.
        /// </summary>
        public void OnClientNextStep(ulong playerId)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            role.roleState = ERoomRoleState.NextStep;
            GobangOnlineNextStepNtf msg = new GobangOnlineNextStepNtf();
            msg.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, msg);
            if (IsAllRoleSettleFinish && IsRoomFull())
            {
                StartNewRound();
            }
        }
        /// <summary>
        /// Tells the other roles, then settles with the remaining role as winner.
        /// </summary>
        public void OnClientLeaveRoom(ulong playerId)
        {
            GobangOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            GobangOnlineLeaveRoomNtf msg = new GobangOnlineLeaveRoomNtf();
            msg.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, msg);
            HandleLeaveRoom(role.roleid);
        }
        /// <summary>
        /// There is no roster check here: an unknown playerId still triggers the notice and
        /// settlement, and the first role in the roster becomes the winner.
        /// </summary>
        public void OnClientAdmitDefeat(ulong playerId)
        {
            GobangOnlineAdmitDefeatNtf msg = new GobangOnlineAdmitDefeatNtf();
            SendRoomMsgEx(playerId, msg);
            roundInfo.settleInfo.winRoleId = GetExRoleid(playerId);
            Settle();
        }
    }
}
