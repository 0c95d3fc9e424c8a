/*
 * Runs one two-player online Chinese chess match: it seats the players, waits until every client
 * has loaded, then starts a round. It hands the move back and forth as moves arrive, and settles
 * the match on draw, resignation, mate or a player leaving. Clients call the OnClient* and OnRole*
 * handlers; each handler checks the caller's role state and relays a notification to the other
 * player(s) through SendRoomMsgEx. Most paths then either pass the turn with ChangeRoleState or
 * end the match through Settle. Settle runs at most once per room and finally marks the room
 * closed.
 */
using AdventureGrainInterfaces;
using Event;
using GameLib;
using Orleans;
using Protocols;
using ProtoBuf;
using Protocols.ChineseChess;
using Protocols.ChineseChessOnline;
using ServerLib;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace ChineseChessPk
{
    /// <summary>
    /// Room state marked with ProtoMember is serialized with protobuf-net; the grain factory,
    /// IsClose and bSettle are not, so they are not part of the serialized room.
    /// </summary>
    [ProtoContract]
    public class ChineseChessOnlineRoom
    {
        /// <summary>
        /// Used to create roles and to reach the event sender grain when a game starts.
        /// </summary>
        IGrainFactory GrainFactory;
        /// <summary>
        /// A new room starts in Wait with both seats (Bottom and Top) free in the pool.
        /// </summary>
        public ChineseChessOnlineRoom(IGrainFactory GrainFactory)
        {
            roomState = ERoomState.Wait;
            InitSeats();
            this.GrainFactory = GrainFactory;
        }
        /// <summary>
        /// Zero means the room is empty or uninitialised, which IsNull relies on.
        /// </summary>
        [ProtoMember(1)]
        public ulong roomUuid
        {
            get; set;
        }
        [ProtoMember(2)]
        public List<ChineseChessOnlineRole> lstRoles = new List<ChineseChessOnlineRole>();
        [ProtoMember(4)]
        public RoomConfig config = new RoomConfig();
        [ProtoMember(5)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();
        /// <summary>
        /// Free seats; AddRole takes from this pool and RemoveRole puts seats back, so roles plus
        /// free seats stay at two.
        /// </summary>
        [ProtoMember(6)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();
        [ProtoMember(7)]
        public ERoomState roomState = ERoomState.Wait;
        /// <summary>
        /// Set once a robot is given the move; nothing here clears it again.
        /// </summary>
        [ProtoMember(8)]
        public bool aiSet = false;


        /// <summary>
        /// Set only at the end of Settle, after every role has been told the result and sent
        /// through its leave handling.
        /// </summary>
        public bool IsClose = false;

        void RoomClose()
        {
            IsClose = true;
        }
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            // A player is silently left out if no seat is free when AddRole runs.
            foreach (var itemInfo in lstPlayerItems)
            {
                AddRole(itemInfo.playerId, itemInfo.nickName, itemInfo.isRobot, itemInfo.raceTotalPosition);
            }
            StartLoad();
        }
        public bool IsRoomFull()
        {
          
            // Uses the configured capacity, not the two-seat pool, so the two limits are
            // independent.
            return lstRoles.Count >= config.roleCount;
        }
        public async Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            // Roles are queried one after another; a duplicate role id keeps its first entry
            // because TryAdd does not overwrite.
            foreach (var role in lstRoles)
            {
                stRoleItem info = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, info);
            }
            return mapResults;
        }
        public void OnRoleOffline(ulong playerId)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = false;
            ntf.clientIp = "";
            SendRoomMsgEx(playerId, ntf);
            // A disconnect during play keeps the match going; in Loading or Wait it goes through
            // the same path as leaving, which settles only while loading.
            if (roomState == ERoomState.Play) return;
            HandleLeaveRoom(playerId);
        }
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = true;
            ntf.clientIp = clientIp;
            SendRoomMsgEx(playerId, ntf);
        }
        public void OnTick()
        {
            // Iterates over a copy so a role's tick can change lstRoles without breaking the loop.
            foreach (var role in lstRoles.ToList())
            {
                role.OnTick();
            }
        }
        public bool IsNull()
        {
            if (roomUuid == 0ul)
            {
                return true;
            }
            return false;
        }
        public RoomInfo GetRoomInfo()
        {
            RoomInfo roomInfo = new RoomInfo();
            roomInfo.roomUuid = roomUuid;

            foreach (var role in lstRoles)
            {
                stRoomRoleInfo roleInfo = role.roomRoleInfo;
                roomInfo.mapRoles.TryAdd(roleInfo.roleid, roleInfo);
            }
            roomInfo.config = this.config;
            roomInfo.roomState = roomState;

            // Carries the move history so a client can rebuild the board.
            roomInfo.mvLst = roundInfo.mvLst;

            bool bRobot = false;
            // fightWithRobot is true if any role, not necessarily the opponent, is a robot.
            foreach (var role in lstRoles)
            {
                if (role.bRobot)
                {
                    bRobot = true;
                }
            }
            roomInfo.fightWithRobot = bRobot;

            roomInfo.aiSet = aiSet;
            return roomInfo;
        }
        public bool IsPlayState()
        {
            return this.roomState == ERoomState.Play;
        }
        public bool RoleIsSetChessState(ulong playerId)
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null) { return false; }
            return role.IsSetChess;
        }

        public ChineseChessOnlineRole GetRole(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid) { return role; }
            }
            return null;
        }
        /// <summary>
        /// Returns the first role whose id differs, which is the opponent in a two-player room, or
        /// null when the caller is alone.
        /// </summary>
        public ChineseChessOnlineRole GetExRole(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid != roleid) { return role; }
            }
            return null;
        }
        public ulong GetExRoleid(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid != roleid) { return role.roleid; }
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 when no role holds black yet, as before chess types are assigned.
        /// </summary>
        public ulong GetBlackRoleId()
        {
            foreach (var role in lstRoles)
            {
                if (role.roundInfo.chessType == EChessType.BlackChesst)
                {
                    return role.roleid;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when no role holds red; ChangeStateToPlay and SendNeedSetChessNtf use this id
        /// to pick who moves first.
        /// </summary>
        public ulong GetRedRoleId()
        {
            foreach (var role in lstRoles)
            {
                if (role.roundInfo.chessType == EChessType.RedChess)
                {
                    return role.roleid;
                }
            }
            return 0;
        }
        public bool IsAllHasChessType()
        {
            foreach (var role in lstRoles)
            {
                if (role.roundInfo.chessType == EChessType.None)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Built fresh on each read, so changes to it do not affect lstRoles.
        /// </summary>
        public List<ChineseChessOnlineRole> playRoles
        {
            get { return lstRoles.Where(role => role.IsPlaying).ToList(); }
        }
        public bool IsAllRoleSettleFinish
        {
            get
            {
                // All() is true for an empty room, so this and IsAllRoleOverLoad are vacuously
                // satisfied with no roles.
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
        public void AddRole(ulong roleid, string nickname, bool bRobot = false, int raceTotalPosition = 1)
        {
            ChineseChessOnlineRole role = new ChineseChessOnlineRole(GrainFactory);
            // The role is initialised with a back-reference before a seat is known; if no seat is
            // free it is dropped and never added.
            role.Init(this);
      
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.Wait;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            ESeatPosition seat = GetOneSeat();
            if (seat == ESeatPosition.None) return;
            role.direction = seat;
            lstRoles.Add(role);
        }
        public void RemoveRole(ulong roleid)
        {
            ChineseChessOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                ReturnSeat(role.direction);
                lstRoles.Remove(role);
            }
        }
        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.Bottom);
            poolSeats.Add(ESeatPosition.Top);
        }
        public ESeatPosition GetOneSeat()
        {
            if (poolSeats.Count < 1) { return ESeatPosition.None; }
            // Sorting makes the lowest enum value come out first, so the seat a new player gets
            // does not depend on the order seats were returned.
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
            foreach (var role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            // Sends to everyone except the given role, which is how each handler tells the
            // opponent what the sender did.
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid) { continue; }
                role.SendMsgToClient(msg);
            }
        }

        private async Task SendSettleNtf()
        {
            // Notifies each role in turn, awaiting one before the next, over a snapshot of the
            // list.
            foreach (var role in lstRoles.ToList())
            {
                await role.SendSettleNtf();
            }
        }
        public void StartLoad()
        {
            // The room only switches to Loading when at least one role exists; an empty room stays
            // in its current state.
            foreach (var role in lstRoles)
            {
                roomState = ERoomState.Loading;
                role.roleState = ERoomRoleState.Loading;
            }
        }
        public void ChangeStateToPlay()
        {
            // Round data is cleared before the state change so a new round never carries old moves
            // or settle data.
            roundInfo.Clear();
            roomState = ERoomState.Play;
            foreach (var role in lstRoles)
            {
                role.roundInfo.Clear();
                // Each player's clock is reset to the configured per-player time.
                role.remainRoundSecond = StaticData.StaticDataMgr.GetInstance().xmlData.chineseChessConfig.RemainRoundSecond;
            }
            if (!IsAllHasChessType())
            {
                InitChessType();
            }
            // Red always moves first: the red role gets Chess and every other role gets OtherSet.
            ChangeRoleState(GetRedRoleId());
        }
        void InitChessType()
        {
            // With fewer than two players no colours are assigned.
            if (lstRoles.Count < 2)
            {
                return;
            }
            // Everyone starts as black, then exactly one role becomes red. Index 0 becomes red if
            // its roll succeeds, otherwise index 1 does.
            foreach (var role in lstRoles)
            {
                role.ChessType = EChessType.BlackChesst;
            }
            if (lstRoles[0].IsHitRedPercent())
            {
                lstRoles[0].ChessType = EChessType.RedChess;
            }
            else
            {
                lstRoles[1].ChessType = EChessType.RedChess;
            }
        }
        void SendRoundStartNtf()
        {
            ChineseChessOnlineRoundStartNtf ntf = new ChineseChessOnlineRoundStartNtf();
            ntf.roomInfo = GetRoomInfo();
            ntf.firstRoleid = GetRedRoleId();
            SendRoomMsg(ntf);
        }
        void RecordGameStart()
        {
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }
            // Reports a multi-person game start to the event sender grain at key 0.
            var evGameStart = new EventGameStartSuccess();
            evGameStart.gameType = EGameType.GameTypeMultiPerson;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evGameStart);
        }
        public void StartNewRound() //开始一轮对弈
        {
            // The order matters: state and colours must be set before the start notice reads
            // GetRoomInfo and GetRedRoleId, and before the first mover is notified.
            ChangeStateToPlay();
            SendRoundStartNtf();
            SendNeedSetChessNtf();
            RecordGameStart();
        }
        void SendNeedSetChessNtf() //通知谁来下棋了
        {
            // Asks the red role, the first mover, to broadcast that it must move.
            ChineseChessOnlineRole role = GetRole(GetRedRoleId());
            if (role == null)
            {
                return;
            }
            role.SendNeedSetChessNtfToAll();
        }
        public List<ulong> RoomRoleIds
        {
            get
            {
                // Returns a new list, so Settle can walk the ids while roles leave.
                return lstRoles.Select(item => item.roleid).ToList();
            }
        }

        public void HandleLeaveRoom(ulong roleid)
        {
            // Leaving settles only during Play or Loading, with the remaining player as winner.
            // Once Settle has put the room back in Wait, later leave calls do nothing here.
            if ((roomState == ERoomState.Play ||roomState == ERoomState.Loading))
            {
                roundInfo.settleInfo.winRoleId = GetWinnerId(roleid);
                roundInfo.settleInfo.settleType = ESettleType.LeaveRoom;
                Settle();
            }
        }
        public ulong GetWinnerId(ulong leaveRoleId)
        {
            foreach (var role in lstRoles)
            {
                // Returns the first other role's id, or 0 if the leaver was alone.
                if (role.roleid == leaveRoleId) continue;
                return role.roleid;
            }
            return 0;
        }
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            ChineseChessOnlineRole leaveRole = GetRole(roleid);
            if (leaveRole != null)
            {
                leaveRole.HandleLeaveRoom();
            }
        }
     

        private bool bSettle = false;
        

        /// <summary>
        /// bSettle makes repeat calls, such as a draw and a leave arriving together, return at
        /// once.
        /// </summary>
        public async void Settle()
        {
            if (bSettle) return;
            bSettle=true;
            // Roles enter Settle state and the room goes to Wait before anything is awaited, so
            // handlers that check Play or Chess reject further input while notices go out.
            ChangeRoomRoleState();
            foreach (var role in lstRoles)
            {
                // Adds up the time each player used. With a configured 600 seconds and 540 and 570
                // remaining, consumeTime grows by 60 + 30 = 90.
                roundInfo.settleInfo.consumeTime +=  StaticData.StaticDataMgr.GetInstance().xmlData.chineseChessConfig.RemainRoundSecond - role.remainRoundSecond;
            }
            await SendSettleNtf();
            foreach (var roleid in RoomRoleIds)
            {
                HandleLeaveRoomInternal(roleid);
            }
            RoomClose();
        }
        void ChangeRoomRoleState()
        {
            roomState = ERoomState.Wait;
            foreach (var role in lstRoles)
            {
                role.roleState = ERoomRoleState.Settle;
            }
        }
        public bool RoleIsPlaying(ulong playerId)
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsPlaying;
        }
        public bool RoleIsSettleState(ulong playerId)
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null) { return false; }
            return role.IsSettleState;
        }
        public void ChangeRoleState(ulong setChessRoleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == setChessRoleid)
                {
                    role.roleState = ERoomRoleState.Chess;
                    // Once a robot has had the move, aiSet stays true even when a human gets the
                    // next turn.
                    aiSet = role.bRobot || aiSet;
                }
                else
                {
                    role.roleState = ERoomRoleState.OtherSet;
                }
            }
        }
        
       
        public void OnClientLoadFinish(ulong playerId)   //客户端加载完成
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // Ignores repeat or late load reports from roles not in the loading state.
            if(!role.IsLoadState)
            {
                return;
            }
            role.roleState = ERoomRoleState.Play;
            ChineseChessOnlineOverLoadNtf ntf = new ChineseChessOnlineOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);
            // The round starts only when the last role reports loaded.
            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }

        }
        public void OnClientAgreeDrawn(ulong playerId, bool bAgree)  //是否同意和棋
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // Only a role in play can agree to a draw. On agreement the round settles as
            // EqualHand, and winRoleId keeps whatever value it already had.
            if(!role.IsPlaying)
            {
                return;
            }
            ChineseChessOnlineAgreeDrawnNtf ntf = new ChineseChessOnlineAgreeDrawnNtf();
            ntf.bAgree = bAgree;
            SendRoomMsgEx(role.roleid, ntf);
            if (bAgree)
            {
                roundInfo.settleInfo.settleType = ESettleType.EqualHand;
                Settle();
            }
        }
        public  void OnClientLeaveRoom(ulong playerId)
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            ChineseChessOnlineLeaveRoomNtf ntf = new ChineseChessOnlineLeaveRoomNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);
            // The leave notice goes out first; the match is settled only if it is in Play or
            // Loading.
            HandleLeaveRoom(role.roleid);
        }

        public  void OnClientAdmitDefeat(ulong playerId)  //认输
        {
            ChineseChessOnlineAdmitDefeatNtf ntf = new ChineseChessOnlineAdmitDefeatNtf();
            SendRoomMsgEx(playerId, ntf);
            // The opponent becomes the winner; the resigning player is not looked up.
            roundInfo.settleInfo.winRoleId = GetExRoleid(playerId);
            roundInfo.settleInfo.settleType = ESettleType.AdmitDefeat;
            Settle();
        }
        public void OnClientSetChess(ulong playerId, int mv)
        {
            ChineseChessOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // Only the role that currently holds the move may play.
            if (role.roomRoleInfo.roleState != ERoomRoleState.Chess) 
            { 
                return; 
            }
            // Stores the role's current remaining time so Settle can later work out the time used.
            role.remainRoundSecond = role.RemainRoundSecond;
            roundInfo.SetMoveInfo(mv);

            ChineseChessOnlineSetChessNtf ntf = new ChineseChessOnlineSetChessNtf();
            ntf.mv = mv;
            SendRoomMsgEx(playerId, ntf);

            ChineseChessOnlineRole exrole = GetExRole(playerId);
            if (exrole == null)
            {
                return;
            }
            // Passes the turn: the opponent gets Chess, the mover gets OtherSet, and the opponent
            // broadcasts that it must move.
            ChangeRoleState(exrole.roleid);
            exrole.SendNeedSetChessNtfToAll();
        }
        public void OnClientAgreeRegret(ulong playerId, bool bAgree)
        {
            // Accepting removes the last recorded move; the turn states are left as they are. The
            // answer is relayed to the others either way.
            if (bAgree)
            {
                Regret();
            }
            ChineseChessOnlineAgreeRegretNtf ntf = new ChineseChessOnlineAgreeRegretNtf();
            ntf.bAgree = bAgree;
            SendRoomMsgEx(playerId, ntf);
        }

        public void OnClientSettle(ulong winRoleId, ESettleType settleType)
        {
            // only the player that has just moved can have mated the side to move
            ChineseChessOnlineRole winRole = GetRole(winRoleId);
            // Rejects a claim made outside play, for an unknown role, or before any move exists.
            if (roomState != ERoomState.Play || winRole == null || winRole.roleState != ERoomRoleState.OtherSet || roundInfo.mvLst.Count == 0)
            {
                return;
            }
            roundInfo.settleInfo.winRoleId = winRoleId;
            roundInfo.settleInfo.settleType = settleType;
            Settle();
        }

        void Regret()
        {
            // Removes the latest entry from the move list that GetRoomInfo sends to clients.
            roundInfo.RemoveMoveInfo();
        }
    }
}
