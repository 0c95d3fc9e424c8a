/*
 * Runs one FlyBird match room: its roles, two-seat pool, config and round info, with the room
 * moving Idle to Load to Play and back to Idle at settlement. FirstInit seats the roles and puts
 * them in Load; as each client reports loading done its role becomes Overload, and once all are
 * Overload StartNewRound clears round data, switches to Play, broadcasts room info and records
 * start events. During play, jump, hit and stand reports are relayed to the other roles, and
 * stands advance the reporting role toward totalStone. Reaching totalStone, or a leave or offline
 * event, sets the winner and calls Settle, which notifies each role, reports race results, runs
 * leave handling and sets IsClose.
 */
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Protocols;
using Protocols.FlyBirdOnline;
using System.Collections.Generic;
using System.Linq;
using Utility;
namespace FlyBirdPk
{
    /// <summary>
    /// Per-round data shared by the room and its roles: the settle result sent to clients and the
    /// obstacle id counter that every role's GetObstacle increments.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public stSettleInfo settleInfo = new stSettleInfo();
        [ProtoBuf.ProtoMember(2)]
        public uint obstacleId = 0;

        //清空局信息
        public void Clear()
        {
            this.settleInfo.Clear();
            this.obstacleId = 0;
        }
    }
    [ProtoBuf.ProtoContract]
    public class FlyBirdOnlineRoom
    {
        IGrainFactory GrainFactory;
        /// <summary>
        /// InitSeats fills the seat pool with Left and Right, so AddRole can seat at most two
        /// roles.
        /// </summary>
        public FlyBirdOnlineRoom(IGrainFactory GrainFactory, ILogger logger)
        {
            roomState = ERoomState.Idle;
            InitSeats();
            this.GrainFactory = GrainFactory;
            this.logger = logger;
        }
        /// <summary>
        /// Not a ProtoMember; the Settle and role settle paths write their step logs through it.
        /// </summary>
        public ILogger logger = null;
        [ProtoBuf.ProtoMember(1)]
        public ulong roomUuid { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public List<FlyBirdOnlineRole> lstRoles = new List<FlyBirdOnlineRole>();
        [ProtoBuf.ProtoMember(3)]
        public uint currentRound = 0;
        [ProtoBuf.ProtoMember(4)]
        public RoomConfig config = new RoomConfig();
        [ProtoBuf.ProtoMember(5)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();

        [ProtoBuf.ProtoMember(6)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();
        [ProtoBuf.ProtoMember(7)]
        public ERoomState roomState = ERoomState.Idle;

        /// <summary>
        /// Not serialized; set only by RoomClose at the end of Settle.
        /// </summary>
        public bool IsClose = false;
        private void RoomClose()
        {
            this.IsClose = true;
        }
        /// <summary>
        /// Compares the seated count with config.roleCount; OnClientNextStep uses it to require a
        /// full room before a new round.
        /// </summary>
        public bool IsRoomFull()
        {
            return lstRoles.Count >= this.config.roleCount;
        }
        public bool IsPlayState()
        {
            return this.roomState == ERoomState.Play;
        }
        /// <summary>
        /// Informs the other roles, then treats the drop as a leave, which names the first
        /// remaining role winner and settles the match.
        /// </summary>
        public void OnRoleOffline(ulong playerId)
        {
            var ntfBody = new RoomRoleOnlineOfflineNtf();
            ntfBody.roleid = playerId;
            ntfBody.bOnline = false;
            ntfBody.clientIp = "";

            SendRoomMsgEx(playerId, ntfBody);

            //退出房间
            HandleLeaveRoom(playerId);
        }
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            var ntfBody = new RoomRoleOnlineOfflineNtf();
            ntfBody.roleid = playerId;
            ntfBody.bOnline = true;
            ntfBody.clientIp = clientIp;
            SendRoomMsgEx(playerId, ntfBody);
        }
        /// <summary>
        /// Returns the first role id other than the given one, or 0 when there is none.
        /// </summary>
        public ulong GetTargetRoleId(ulong roleid)
        {
            var lstIds = this.lstRoles.Select((item) => item.roleid).ToList();
            lstIds.Remove(roleid);
            if (lstIds.Count > 0)
            {
                return lstIds[0];
            }
            return 0;
        }
        public void OnTick()
        {
            // Iterates a copy so the role list can change during a tick without breaking
            // enumeration.
            foreach (var item in this.lstRoles.ToList())
            {
                item.OnTick();
            }
        }
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition);
            }

            // All roles enter Load here; the round starts only after each reports load finished.
            StartLoad();
        }
        /// <summary>
        /// Roles flagged isOffline are marked as loaded on their behalf, since the round waits
        /// until every role is Overload; ids not in the room are skipped.
        /// </summary>
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                var role = GetRole(item.playerId);
                if (role == null)
                    continue;
                if (item.isOffline)
                {
                    this.OnClientLoadFinish(item.playerId);
                }
            }
        }
        public bool RoleCanChangeTable(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return false;
            // A role may change table only after settlement (Settle) or after confirming the next
            // step (Wait).
            if (!role.IsSettleState && !role.IsWaitRoundState)
            {
                return false;
            }
            return true;
        }
        public bool RoleIsSettleState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return false;
            return role.IsSettleState;
        }
        public Protocols.FlyBirdOnline.RoomInfo GetRoomInfo()
        {
            Protocols.FlyBirdOnline.RoomInfo roomInfo = new Protocols.FlyBirdOnline.RoomInfo();
            roomInfo.roomUuid = this.roomUuid;
            foreach (var item in lstRoles)
            {
                var roleInfo = item.roomRoleInfo;
                // TryAdd keeps the first entry if two roles share an id.
                roomInfo.mapRoles.TryAdd(roleInfo.roleid, roleInfo);
            }
            roomInfo.config = this.config;
            roomInfo.settleInfo = this.roundInfo.settleInfo;
            roomInfo.roomState = this.roomState;
            return roomInfo;
        }
        public async System.Threading.Tasks.Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            System.Collections.Generic.Dictionary<ulong, stRoleItem> mapResults = new System.Collections.Generic.Dictionary<ulong, stRoleItem>();
            // Role info is fetched one grain call at a time, in list order.
            foreach (var role in lstRoles)
            {
                var roleInfo = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, roleInfo);

            }
            return mapResults;
        }
        /// <summary>
        /// Returns the first role whose id differs from the argument, so for an id not in the room
        /// it returns the first role; null only when every role has that id or the list is empty.
        /// </summary>
        public FlyBirdOnlineRole GetExRole(ulong roleid)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid != roleid)
                {
                    return item;
                }
            }
            return null;
        }
        public FlyBirdOnlineRole GetRole(ulong roleid)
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

        public List<FlyBirdOnlineRole> playRoles
        {
            // Builds a new list on each access.
            get { return this.lstRoles.Where((role) => role.isPlaying).ToList(); }
        }
        public bool IsAllRoleSettleFinish
        {
            get
            {
                // Roles reach Wait through OnClientNextStep; All is true for an empty list.
                return lstRoles.All((role) => role.IsWaitRoundState);
            }
        }

        public bool IsAllRoleOverLoad
        {
            get
            {
                return lstRoles.All((role) => role.IsOverloadState);
            }
        }
        /// <summary>
        /// The role is initialized and filled in before a seat is taken; if the pool is empty it is
        /// discarded and never added.
        /// </summary>
        public void AddRole(ulong roleid, string nickname, bool bRobot, int raceTotalPosition)
        {
            var role = new FlyBirdOnlineRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.Seat;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            var seat = GetOneSeat();
            if (seat == ESeatPosition.Null)
                return;
            role.direction = seat;

            this.lstRoles.Add(role);
        }
        public void RemoveRole(ulong roleid)
        {
            FlyBirdOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                ReturnSeat(role.direction);
                this.lstRoles.Remove(role);
            }
        }
        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.Left);
            poolSeats.Add(ESeatPosition.Right);
        }
        public ESeatPosition GetOneSeat()
        {
            if (poolSeats.Count < 1)
                return ESeatPosition.Null;
            // Sorting hands out the seat with the lowest enum value first, and a seat returned by
            // ReturnSeat is sorted back into place before the next pick.
            poolSeats.Sort();
            ESeatPosition retSeat = poolSeats.First();
            poolSeats.Remove(retSeat);
            return retSeat;
        }
        public void ReturnSeat(ESeatPosition seat)
        {
            poolSeats.Add(seat);
        }
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }
        /// <summary>
        /// Sends to every role except the given one, so the reporting client does not get its own
        /// event back.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                    continue;
                item.SendMsgToClient(msg);
            }
        }

        async System.Threading.Tasks.Task SendSettleNtf()
        {
            // A copy is iterated and each role's notice awaited in turn, so one role's rank
            // updates finish before the next begins.
            foreach (var item in this.lstRoles.ToList())
            {
                await item.SendSettleNtf();
            }
        }
        ///开局
        public void StartLoad()
        {
            foreach (var item in lstRoles)
            {
                // The room state is set inside the loop, so with no roles the room keeps its
                // current state.
                this.roomState = ERoomState.Load;
                item.roleState = ERoomRoleState.Load;
            }
        }
        public void ChangeStateToPlay()
        {
            // Clears the room's settle info and obstacle counter and then each role's round info,
            // so stone counts restart from zero.
            this.roundInfo.Clear();
            this.roomState = ERoomState.Play;
            foreach (var item in lstRoles)
            {
                item.roundInfo.Clear();
                item.roleState = ERoomRoleState.Play;
            }
        }
        void SendRoundStartNtf()
        {
            var ntfBody = new FlyBirdOnlineRoundStartNtf();
            ntfBody.roomInfo = GetRoomInfo();
            SendRoomMsg(ntfBody);
        }
        //记录开局事件
        void RecordGameStart()
        {
            Event.EventGameStartSuccess eventGameStart = new Event.EventGameStartSuccess();
            eventGameStart.gameType = EGameType.FlyBird;

            GrainFactory.GetGrain<AdventureGrainInterfaces.IEventSender>(0).SendEvent(eventGameStart);
            foreach (var role in this.lstRoles)
            {
                role.RecordGameStart();
            }

        }
        public void StartNewRound()
        {
            // State changes first so the room info broadcast next already shows Play and a cleared
            // settle result.
            ChangeStateToPlay();
            SendRoundStartNtf();
            RecordGameStart();
        }


        public List<ulong> RoomRoleIds
        {
            get { return this.lstRoles.Select((item) => item.roleid).ToList(); }
        }


        /// <summary>
        /// Picks the first role other than the leaver as winner, or 0 when none remains, then
        /// settles; being async void, callers do not wait for settlement.
        /// </summary>
        public async void HandleLeaveRoom(ulong roleid)
        {
            this.roundInfo.settleInfo.winRoleId = GetWinnerId(roleid);
            //结算
            await Settle();
        }
        public ulong GetWinnerId(ulong leaveRoleId)
        {
            foreach (var item in this.lstRoles)
            {
                if (item.roleid != leaveRoleId)
                {
                    return item.roleid;
                }
            }
            return 0;
        }
        //房间内人员处理
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            // Race rooms skip per-role leave handling.
            if (this.config.bRace) return;
            FlyBirdOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }
        //结算
        public async System.Threading.Tasks.Task Settle()
        {
            this.logger.LogWarning("[FlyBird][Settle]step1");
            //状态处理
            ChangeRoomRoleState();
            this.logger.LogWarning("[FlyBird][Settle]step2");

            //结算处理
            await SendSettleNtf();
            this.logger.LogWarning("[FlyBird][Settle]step3");

            //排位赛结算处理
            RaceSettle();

            this.logger.LogWarning("[FlyBird][Settle]step4");
            //离场处理
            foreach (var item in this.RoomRoleIds)
            {
                HandleLeaveRoomInternal(item);
            }

            this.logger.LogWarning("[FlyBird][Settle]step5");
            //房间关闭
            RoomClose();
        }
        //排位赛结算处理
        void RaceSettle()
        {
            if (!this.config.bRace)
                return;

            Event.EventRaceRoundSettle eventSettle = new Event.EventRaceRoundSettle();
            eventSettle.raceUuid = this.config.raceUuid;
            eventSettle.roomUuid = this.roomUuid;
            foreach (var item in this.lstRoles)
            {
                var player = new Event.EventRaceRoundSettle.PlayerInfo();
                player.playerid = item.roleid;
                player.bWin = item.roleid == this.roundInfo.settleInfo.winRoleId ? true : false;
                eventSettle.playerInfoLst.Add(player);
            }
            GrainFactory.GetGrain<AdventureGrainInterfaces.IEventSender>(0).SendEvent(eventSettle);
        }
        //状态变更
        void ChangeRoomRoleState()
        {
            this.roomState = ERoomState.Idle;
            foreach (var item in lstRoles)
            {
                item.roleState = ERoomRoleState.Settle;
            }
        }

        // 客户端加载完场景
        public void OnClientLoadFinish(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            // Ignored unless the role is still in Load, so repeated reports do not resend the
            // notice or restart a round.
            if (!role.IsLoadState)
            {
                return;
            }

            role.roleState = ERoomRoleState.Overload;
            var ntfBody = new FlyBirdOnlineOverLoadNtf();
            ntfBody.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntfBody);

            //需要开局
            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }
        }

        /// <summary>
        /// Obstacles can be requested in any room state; unknown ids are ignored.
        /// </summary>
        public void OnClientGetObstacle(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            role.GetObstacle();
        }
        //客户端起跳
        public void OnClientJumpStart(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            var ntfBody = new FlyBirdOnlineJumpNtf();
            ntfBody.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntfBody);
        }
        //撞到障碍物
        public void OnClientHitByStone(ulong playerId, uint obstacleId, EStoneType stoneType, uint currentStone)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            var ntfBody = new FlyBirdOnlinebHitByStoneNtf();
            ntfBody.obstacleId = obstacleId;
            ntfBody.roleid = role.roleid;
            ntfBody.stoneType = stoneType;
            ntfBody.currentStone = currentStone;
            SendRoomMsgEx(role.roleid, ntfBody);
        }
        //撞到火焰
        public void OnClientHitByFire(ulong playerId, uint obstacleId, uint currentStone, ESeatPosition seat)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            var ntfBody = new FlyBirdOnlinebHitByFireNtf();
            ntfBody.obstacleId = obstacleId;
            ntfBody.seat = seat;
            ntfBody.roleid = role.roleid;
            ntfBody.currentStone = currentStone;
            SendRoomMsgEx(role.roleid, ntfBody);
        }
        //客户端成功站定
        public async void OnClientStandStone(ulong playerId, uint obstacleId, EStoneType stoneType, float positionX)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            if (roomState != ERoomState.Play)
            {
                return;
            }

            // E.g. with totalStone 10, the 9th stand gives currentStone 9 (bLast, so the next
            // obstacle is an End stone) and the 10th gives bWin and settles.
            ++role.roundInfo.currentStone;
            var ntf = new FlyBirdOnlineOnStoneNtf();
            ntf.roleid = role.roleid;
            ntf.obstacleId = obstacleId;
            ntf.positionX = positionX;
            ntf.stoneType = stoneType;

            ntf.currentStone = role.roundInfo.currentStone;


            SendRoomMsgEx(role.roleid, ntf);

            if (role.bWin)
            {
                //对局结束
                roundInfo.settleInfo.winRoleId = role.roleid;
                await Settle();
            }
            else
            {
                //需要继续产生下一个障碍物
                role.GetObstacle();
            }
        }

        //客户端准备完成进入下一个状态
        public void OnClientNextStep(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            // A role in any state is moved to Wait here; the room advances only when every role is
            // in Wait and it holds config.roleCount roles.
            role.roleState = ERoomRoleState.Wait;
            var ntfBody = new FlyBirdOnlineNextStepNtf();
            ntfBody.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntfBody);
            //需要开始新的局
            if (IsAllRoleSettleFinish && IsRoomFull())
            {
                StartNewRound();
            }
        }
        //离开房间
        public void OnClientLeaveRoom(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            var ntfBody = new FlyBirdOnlineLeaveRoomNtf();
            ntfBody.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntfBody);

            //退出房间
            HandleLeaveRoom(role.roleid);
        }
    }
}
