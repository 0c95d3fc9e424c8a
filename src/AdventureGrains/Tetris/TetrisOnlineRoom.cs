/*
 * Hosts one two-player Tetris match as an Orleans grain: TetrisPkRoomGrain owns a
 * TetrisOnlineRoom, forwards every interface call to it and drives it with a 20 ms timer.
 * FirstInit seats the players and puts the room into loading. Once each seated role reports that
 * loading is finished, StartNewRound builds a shared 100-entry block sequence, notifies each
 * client and records the start. During play most client actions are relayed to the other player
 * through SendRoomMsgEx. A game over, leave or disconnect names the other player winner and starts
 * an asynchronous settlement, which ends by flagging the room closed so the timer can deactivate
 * the grain.
 */
using System;
using System.Collections.Generic;
using GameLib;
using Protocols;
using Protocols.Tetris;
using Protocols.TetrisOnline;
using Utility;
using ProtoBuf;
using System.Linq;
using Orleans;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace TetrisPk
{
    /// <summary>
    /// Holds no match state of its own beyond the logger and the room, so a fresh activation starts
    /// from an empty room that needs FirstInit before players can act.
    /// </summary>
    public class TetrisPkRoomGrain : Orleans.Grain, AdventureGrainInterfaces.ITetrisPkRoomGrain
    {
        public TetrisPkRoomGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisServiceClient, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<TetrisPkRoomGrain>();
        }

        Microsoft.Extensions.Logging.ILogger logger;
        TetrisOnlineRoom room;


        public override async Task OnActivateAsync()
        {
            // The room is rebuilt on each activation with this grain's factory, which roles use to
            // reach other grains; nothing is restored from storage here.
            room = new TetrisOnlineRoom(this.GrainFactory);
           

            await base.OnActivateAsync();
            // The first tick fires 100 ms after registration and then every 20 ms; Orleans
            // delivers each callback as its own turn, so ticks never run concurrently with the
            // interface calls below.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(20));
        }


        Task HanlderTimer(object o)
        {
            // Every role is ticked before the close flag is read, so the tick that sees IsClose
            // still advances the roles once.
            room.OnTick();
            if (room.IsClose)
            {
                // IsClose is set only at the end of SettleAsync; DeactivateOnIdle lets Orleans
                // drop the activation after the current turn, and the timer goes with it.
                DeactivateOnIdle();
            }
            return Task.CompletedTask;
        }



        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientLoadFinish(ulong playerId)
        {
            room.OnClientLoadFinish(playerId);
            return Task.CompletedTask;
        }


        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            // Returns settleTask so the caller can await the settlement that HandleLeaveRoom just
            // started, including the settle notices to each role.
            return room.settleTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;

        }

        Task<bool> AdventureGrainInterfaces.ITetrisPkRoomGrain.IsInPlayState()
        {
            return Task.FromResult(room.IsInPlayState());
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems)
        {
            // The uuid is set before FirstInit, so GetRoomInfo already reports it while roles
            // load.
            room.roomUuid = roomUuid;
            room.FirstInit(lstPlayerItems);
            return Task.CompletedTask;
        }

        async Task<Dictionary<ulong, stRoleItem>> AdventureGrainInterfaces.ITetrisPkRoomGrain.GetAllRoleInfosAsync()
        {
            var item = await room.GetAllRoleInfosAsync();
            return item;
        }

        Task<RoomInfo> AdventureGrainInterfaces.ITetrisPkRoomGrain.GetRoomInfo()
        {
            return Task.FromResult(room.GetRoomInfo());
        }

        Task<bool> AdventureGrainInterfaces.ITetrisPkRoomGrain.CanChangeTable(ulong playerId)
        {
            return Task.FromResult(room.CanChangeTable(playerId));
        }

        Task<bool> AdventureGrainInterfaces.ITetrisPkRoomGrain.RoleIsPlaying(ulong playerId)
        {
            return Task.FromResult(room.RoleIsPlaying(playerId));
        }



        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            room.SendRoomMsg(msg);
            return Task.CompletedTask;
        }

        Task<bool> AdventureGrainInterfaces.ITetrisPkRoomGrain.IsSettleState(ulong playerId)
        {
            return Task.FromResult(room.IsSettleState(playerId));
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientNextStep(ulong playerId)
        {
            room.OnClientNextStep(playerId);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            // As with a disconnect, hands back the settlement task started by the leave.
            return room.settleTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientMoveBlock(ulong playerId, uint blockid, EMoveDirection moveDirection)
        {
            room.OnClientMoveBlock(playerId, blockid, moveDirection);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientRotateBlock(ulong playerId, uint blockid, int rotateDirection)
        {
            room.OnClientRotateBlock(playerId, blockid, rotateDirection);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientPutBlock(ulong playerId, uint blockid, int blockPostion, int rotateDirection, BlockGroupInfo productBlockGroup)
        {
            room.OnClientPutBlock(playerId, blockid, blockPostion, rotateDirection, productBlockGroup);
            return Task.CompletedTask;
        }

        Task<int> AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientRemoveLine(ulong playerId, List<int> removeLine, bool bAllRemove)
        {
            // The value returned to the caller is the role's combo after the clear was counted.
            var result = room.OnClientRemoveLine(playerId, removeLine, bAllRemove);
            return Task.FromResult(result);
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientGameOver(ulong playerId)
        {
            room.OnClientGameOver(playerId);
            // Game over also starts settlement, so the caller awaits it through settleTask.
            return room.settleTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientFirstBlock(ulong playerId, BlockGroupInfo firstBlockGroup)
        {
            room.OnClientFirstBlock(playerId, firstBlockGroup);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.OnClientShowGarbageLine(ulong playerId, List<int> garbageLineLst)
        {
            room.OnClientShowGarbageLine(playerId, garbageLineLst);
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.ITetrisPkRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }
    }


    /// <summary>
    /// Match state for one room. Only the numbered members are protobuf-serialized; the factory,
    /// close flag and pending settlement task live only in memory. Field initializers run before
    /// the constructor body, so roomState is None briefly and then Wait, and the seat pool receives
    /// two seats, which caps the room at two roles.
    /// </summary>
    [ProtoContract]
    public class TetrisOnlineRoom
    {
        IGrainFactory GrainFactory;

        public TetrisOnlineRoom(IGrainFactory GrainFactory)
        {
            roomState = ERoomState.Wait;
            InitSeats();
            this.GrainFactory = GrainFactory;
        }

        [ProtoMember(1)]
        public ulong roomUuid { get; set; }

        [ProtoMember(2)]
        public List<TetrisOnlineRole> lstRoles = new List<TetrisOnlineRole>();
        [ProtoMember(3)]
        public int currentRound = 0;
        [ProtoMember(4)]
        public RoomConfig config = new RoomConfig();
        [ProtoMember(5)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();
        [ProtoMember(6)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();
        [ProtoMember(7)]
        public ERoomState roomState = ERoomState.None;

        public bool IsClose = false;
        /// <summary>
        /// Starts completed, so grain calls that return it before any settlement finish at once;
        /// Settle replaces it with the running SettleAsync task.
        /// </summary>
        public Task settleTask = Task.CompletedTask;
        void RoomClose()
        {
            IsClose = true;
        }

        public bool IsRoomFull()
        {
            // Counts only roles actually added; a role turned away by AddRole for lack of a seat
            // does not count toward config.roleCount.
            return lstRoles.Count >= config.roleCount;
        }

        public void OnRoleOffline(ulong playerId)
        {
            var msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = false;
            msg.clientIp = "";
            // The notice goes to everyone but the disconnected player, and the disconnect is then
            // treated as a leave: the other player wins and settlement begins.
            SendRoomMsgEx(playerId, msg);

            HandleLeaveRoom(playerId);
        }

        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            // Tells the other players this role is back; no room or role state changes.
            var msg = new RoomRoleOnlineOfflineNtf();
            msg.roleid = playerId;
            msg.bOnline = true;
            msg.clientIp = "";
            SendRoomMsgEx(playerId, msg);
        }

        public void OnTick()
        {
            foreach (var item in lstRoles)
            {
                item.OnTick();
            }
        }

        public bool IsInPlayState()
        {
            return roomState == ERoomState.Playing; 
        }

        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                // Entries are seated in list order, and GetOneSeat hands out the free seat that
                // sorts first, so entries beyond the second are not added.
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition);
            }

            // Loading starts immediately after seating; clients answer with OnClientLoadFinish.
            StartLoad();
        }

        public async Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            // ToList snapshots the roles so the awaits cannot disturb the enumeration if lstRoles
            // changes meanwhile; roles are queried one at a time, and TryAdd keeps the first entry
            // for a repeated roleid.
            foreach (TetrisOnlineRole role in lstRoles.ToList())
            {
                var roleInfo = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, roleInfo);
            }
            return mapResults;
        }

        public RoomInfo GetRoomInfo()
        {
            RoomInfo roomInfo = new RoomInfo();
            roomInfo.roomUuid = roomUuid;
            foreach (var item in lstRoles)
            {
                // Uses each role's cached roomRoleInfo, so unlike GetAllRoleInfosAsync no await is
                // needed.
                var roleInfo = item.roomRoleInfo;
                roomInfo.mapRoles.TryAdd(roleInfo.roleid, roleInfo);
            }
            roomInfo.config = config;
            roomInfo.settleInfo = roundInfo.settleInfo;
            roomInfo.roomState = roomState;
            roomInfo.speed = roundInfo.speed;
            return roomInfo;
        }


        public bool CanChangeTable(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            // A role may switch tables only between rounds, when settled or waiting for the next
            // round; during load or play this returns false.
            if (!(role.IsSettleState || role.IsWaitRoundState))
            {
                return false;
            }

            return true;
        }

        public bool RoleIsPlaying(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            return role.isPlaying;
        }


        /// <summary>
        /// Linear search returning null for an unseated id, which every client handler checks
        /// before acting.
        /// </summary>
        public TetrisOnlineRole GetRole(ulong roleid)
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


        public List<TetrisOnlineRole> playRoles
        {
            get
            {
                // Builds a new list on every read, so callers may modify lstRoles while holding
                // it.
                var lst = lstRoles.Where(role => role.isPlaying).ToList();
                return lst;
            }
        }

        public bool IsAllRoleSettleFinish
        {
            get
            {
                // Enumerable.All is true for an empty list, so an empty room counts as settled;
                // OnClientNextStep adds IsRoomFull to guard against that.
                var bIsAllSettle = lstRoles.All(role => role.IsWaitRoundState);
                return bIsAllSettle;
            }
        }

        public bool IsAllRoleOverLoad
        {
            get
            {
                // Also true for an empty room; in OnClientLoadFinish the check covers the roles
                // seated so far, not config.roleCount.
                var bIsAllSettle = lstRoles.All(role => role.IsOverloadState);
                return bIsAllSettle;
            }
        }

        public void AddRole(ulong roleid, string nickname, bool bRobot = false, int raceTotalPosition = 1)
        {
            TetrisOnlineRole role = new TetrisOnlineRole(GrainFactory);
            // Init links the role to this room before its identity fields are filled in.
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            role.roleState = ERoomRoleState.Login;

            var seat = GetOneSeat();
            // With both seats taken, the new role is discarded without being added or reported.
            if (seat == ESeatPosition.None)
                return;
            role.direction = seat;
            lstRoles.Add(role);
        }

        public void RemoveRole(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role != null)
            {
                // The seat goes back to the pool so a later AddRole can reuse it.
                ReturnSeat(role.direction);
                lstRoles.Remove(role);
            }
        }

        #region 座位
        public void InitSeats()
        {
            poolSeats.Add(ESeatPosition.Left);
            poolSeats.Add(ESeatPosition.Right);
        }

        public ESeatPosition GetOneSeat()
        {
            if (poolSeats.Count < 1)
            {
                return ESeatPosition.None;
            }

            // Sorting by enum value makes allocation deterministic: ReturnSeat appends at the end,
            // but the free seat with the lower enum value is still handed out first.
            poolSeats.Sort();
            var seat = poolSeats[0];
            poolSeats.Remove(seat);

            return seat;
        }

        public void ReturnSeat(ESeatPosition seat)
        {
            poolSeats.Add(seat);
        }

        #endregion

        #region 房间消息

        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }
        /// <summary>
        /// Broadcasts to every role except roleid; with two players only the opponent hears it, and
        /// an id not in the room reaches everyone.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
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

        async Task SendSettleNtf()
        {
            // Snapshot before awaiting; settle notices go out one role at a time in join order.
            foreach (TetrisOnlineRole role in lstRoles.ToList())
            {
                await role.SendSettleNtf();
            }
        }

        #endregion


        public void StartLoad()
        {
            foreach (var item in lstRoles)
            {
                // Because the state is set inside the loop, a room with no roles keeps its
                // previous state instead of moving to Load.
                roomState = ERoomState.Load;
                item.roleState = ERoomRoleState.Loading;
            }
        }

        public void ChangeStateToPlay()
        {
            // Room and role round data are reset before InitRandomBlockGroupLst appends the new
            // sequence.
            roundInfo.Clear();

            roomState = ERoomState.Playing;
            foreach (var item in lstRoles)
            {
                item.roundInfo.Clear();
                item.roleState = ERoomRoleState.Game;
            }
        }

        /// <summary>
        /// Length of the shared block sequence; GetNextBlockGroup wraps indexes past it.
        /// </summary>
        public const int BLOCKLSTCOUNT = 100;
        public void InitRandomBlockGroupLst()
        {
            for (int i = 0; i < BLOCKLSTCOUNT; i++)
            {
                // Each pick is weighted against the previous one, chained through lastBlockGroup,
                // so both players share one sequence with few immediate repeats.
                var blockGroupType = RandomBlockGroup(roundInfo.lastBlockGroup);
                roundInfo.randomBlockGroupLst.Add(blockGroupType);

                roundInfo.lastBlockGroup = blockGroupType;
            }

            foreach (var role in lstRoles)
            {
                // Runs after the sequence is complete, so each role builds its starting blocks
                // from the full list.
                role.InitCurrentBlockGroupLst();
            }
        }

        void SendRoundStartNtf()
        {
            foreach (var item in lstRoles)
            {
                TetrisOnlineRoundStartNtf msg = new TetrisOnlineRoundStartNtf();
                // Room info is rebuilt for each role, and each client also gets its own
                // currentBlockGroupLst.
                msg.roomInfo = GetRoomInfo();
                msg.blockGroupLst = item.roundInfo.currentBlockGroupLst;
                item.SendMsgToClient(msg);
            }
        }

        #region 速度
        public void SendSpeedChangeNtf()
        {
            TetrisOnlineSpeedChangeNtf msg = new TetrisOnlineSpeedChangeNtf();
            msg.speed = roundInfo.speed;
            SendRoomMsg(msg);
        }


        #endregion

        void RecordGameStart()
        {
            foreach (var item in lstRoles)
            {
                item.RecordGameStart();
            }

            var ev = new Event.EventGameStartSuccess();
            ev.gameType = EGameType.Pk_Tetris_1v1;
            // Sent through the IEventSender grain with key 0; the returned task is not awaited, so
            // the round start does not wait on event delivery.
            GrainFactory.GetGrain<AdventureGrainInterfaces.IEventSender>(0).SendEvent(ev);

        }
        
        public void StartNewRound()
        {
            // Order matters: state and round data are reset first, then the sequence is generated
            // and copied into the roles, and only then are clients notified, so the start notice
            // carries the new blocks.
            ChangeStateToPlay();
            InitRandomBlockGroupLst();
            SendRoundStartNtf();
            RecordGameStart();
        }

        #region 取得对局的另一个玩家

        /// <summary>
        /// Returns the first seated role with a different id; in a two-seat room that is the
        /// opponent, and it is null when the caller is alone.
        /// </summary>
        public TetrisOnlineRole GetExRole(ulong roleid)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }
                return item;
            }
            return null;
        }

        public ulong GetExRoleid(ulong roleid)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }

                return item.roleid;
            }

            // Returns 0 when no other role is seated.
            return 0;
        }

        #endregion


        public List<ulong> RoomRoleIds
        {
            get
            {
                var lst = lstRoles.Select(item => item.roleid).ToList();
                return lst;
            }
        }

        public void HandleLeaveRoom(ulong roleid)
        {
            // The leaver loses. For example, with roles 11 and 22 seated, if 11 leaves, winRoleId
            // becomes 22; if only the leaver is seated, the winner is 0.
            roundInfo.settleInfo.winRoleId = GetWinnerId(roleid);

            Settle();
        }

        #region 取得获胜方
        public ulong GetWinnerId(ulong leaveRoleId)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == leaveRoleId)
                {
                    continue;
                }
                return item.roleid;
            }
            return 0;
        }
        #endregion

        #region 离开处理
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role != null)
            {
                // Each role runs its own leave handling; lstRoles itself is not changed here.
                role.HandleLeaveRoom();
            }
        }
        #endregion

        #region 结算

        /// <summary>
        /// 统一结算
        /// </summary>
        public void Settle()
        {
            // Only stores the task; the synchronous start of SettleAsync (state changes and the
            // first settle notice) runs before Settle returns, and grain methods hand back
            // settleTask so callers await the rest.
            settleTask = SettleAsync();
        }

        async Task SettleAsync()
        {
            // States change before any notice goes out, so each settle message and any query made
            // meanwhile already see roles in Settle and the room in Wait.
            ChangeRoomRoleState();

            await SendSettleNtf();

            // RoomRoleIds is a fresh list, so per-role leave handling cannot break this loop.
            foreach (var item in RoomRoleIds)
            {
                HandleLeaveRoomInternal(item);
            }

            // Setting IsClose last means the grain timer deactivates only after every notice and
            // leave has finished.
            RoomClose();
        }

        void ChangeRoomRoleState()
        {
            roomState = ERoomState.Wait;
            foreach (var item in lstRoles)
            {
                item.roleState = ERoomRoleState.Settle;
            }
        }
        #endregion

        #region 方块生成

        public EBlockGroupType RandomBlockGroup(EBlockGroupType lastBlockGroup)
        {
            Dictionary<int, int> weightDic = new Dictionary<int, int>();
            // Keys 1 to 7 are the block types; the previous type gets weight 2 and each other type
            // 10. For example, after type 3 the weights total 6×10+2=62, and a repeat carries one
            // fifth of the weight of any other single type; a previous value outside 1–7 leaves
            // all seven at 10.
            for (int i = 1; i < 8; i++)
            {
                if (i == (int)lastBlockGroup)
                {
                    weightDic.Add(i, 2);
                }
                else
                {
                    weightDic.Add(i, 10);
                }
            }

            var blockGroupType = (EBlockGroupType)RandomHelp.GetRandomTypeByWeight(weightDic);
            return blockGroupType;
        }

        /// <summary>
        /// 取得下个方块
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <returns></returns>
        public BlockGroupInfo GetNextBlockGroup(int currentIndex)
        {
            BlockGroupInfo blockInfo = new BlockGroupInfo();
            // The id counter lives in the room's round data, so every call takes the next id no
            // matter which player asked, and ids never collide between the two players within a
            // round.
            blockInfo.id = roundInfo.blockGroupid++;

            // Wraps the index into the sequence; for example, index 250 reads entry 50.
            currentIndex = currentIndex % BLOCKLSTCOUNT;
            blockInfo.type = roundInfo.randomBlockGroupLst[currentIndex];

            return blockInfo;
        }

        #endregion


        #region 客户端消息

        /////////////////////////////////////
        /// 客户端消息
        /////////////////////////////////////

        /// <summary>
        /// 客户端加载完成
        /// </summary>
        /// <param name="playerId"></param>
        public void OnClientLoadFinish(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // Overload marks a role whose client has finished loading.
            role.roleState = ERoomRoleState.Overload;

            //发送超载协议 表示玩家已经加载完成
            TetrisOnlineOverLoadNtf msg = new TetrisOnlineOverLoadNtf();
            msg.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, msg);

            // The round starts as soon as every seated role has reported, without a full-room
            // check.
            if(IsAllRoleOverLoad)
            {
                StartNewRound();
            }
        }

        public bool IsSettleState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            return role.IsSettleState;
        }


        public void OnClientNextStep(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // Forward marks a client that has asked to move on after settlement.
            role.roleState = ERoomRoleState.Forward;

                        TetrisOnlineNextStepNtf msg = new TetrisOnlineNextStepNtf();
            msg.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, msg);

            //try start
            if (IsAllRoleSettleFinish && IsRoomFull())
            {
                // A new round starts only when every seat is filled and all roles meet
                // IsWaitRoundState.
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

            TetrisOnlineLeaveRoomNtf msg = new TetrisOnlineLeaveRoomNtf();
            msg.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, msg);
            // Leaving gives the win to the other player and settles, as a disconnect does.
            HandleLeaveRoom(role.roleid);
        }


        public void OnClientMoveBlock(ulong playerId, uint blockid, EMoveDirection moveDirection)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            TetrisOnlineMoveBlockNtf ntf = new TetrisOnlineMoveBlockNtf();
            ntf.blockid = blockid;
            ntf.moveDirection = moveDirection;
            // The move is only relayed to the opponent's client; no room or role state changes.
            SendRoomMsgEx(role.roleid, ntf);
        }

        public void OnClientRotateBlock(ulong playerId, uint blockid, int rotateDirection)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            TetrisOnlineRotateBlockNtf ntf = new TetrisOnlineRotateBlockNtf();
            ntf.blockid = blockid;
            ntf.rotateDirection = rotateDirection;
            SendRoomMsgEx(role.roleid, ntf);
        }


        /// <summary>
        /// 方块堆积
        /// </summary>
        /// <param name="blockid"></param>
        /// <param name="blockPostion"></param>
        /// <param name="rotateDirection"></param>

        public void OnClientPutBlock(ulong playerId, uint blockid, int blockPostion, int rotateDirection, BlockGroupInfo productBlockGroup)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // The role's block state advances first, so the response reports the block now held in
            // role.roundInfo.lastBlockGroup.
            role.PutBlockGroup();


            TetrisOnlinePutBlockGroupRsp rsp = new TetrisOnlinePutBlockGroupRsp();
            rsp.errorCode = TetrisOnlinePutBlockGroupRsp.ErrorID.Right;
            rsp.blockGroupInfo = role.roundInfo.lastBlockGroup;
            // The placing client gets a response, and the opponent gets the placement along with
            // the block that client produced.
            role.SendMsgToClient(rsp);

            TetrisOnlinePutBlockGroupNtf ntf = new TetrisOnlinePutBlockGroupNtf();
            ntf.blockid = blockid;
            ntf.blockPostion = blockPostion;
            ntf.rotateDirection = rotateDirection;
            ntf.productBlockGroup = productBlockGroup;
            SendRoomMsgEx(role.roleid, ntf);

        }


        /// <summary>
        /// 消除行
        /// </summary>
        /// <param name="removeLine"></param>

        public int OnClientRemoveLine(ulong playerId, List<int> removeLine, bool bAllRemove)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return 0;
            }

            //取得对手应该产生的垃圾行
            int garbageLineCount = role.GetGarbageLineCount(removeLine.Count, bAllRemove);

            //随机取得垃圾行
            List<int> garbageLineLst = new List<int>();
            // The role computes the count from the number of cleared lines and the all-clear flag;
            // each entry comes from RandomHelp.RandomInt(10), and a count of 0 still sends the
            // notice with an empty list.
            for (int i = 0; i < garbageLineCount; i++)
            {
                garbageLineLst.Add(RandomHelp.RandomInt(10));
            }

            TetrisOnlineRemoveLineNtf ntf = new TetrisOnlineRemoveLineNtf();
            ntf.garbageLineLst = garbageLineLst;
            ntf.removeLine = removeLine;
            ntf.combo = role.roundInfo.combo;


            // Only the opponent is notified; the caller gets the combo as the return value
            // instead.
            SendRoomMsgEx(role.roleid, ntf);

            return role.roundInfo.combo;
        }

        public void OnClientGameOver(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            TetrisOnlineGameOverNtf ntf = new TetrisOnlineGameOverNtf();
            SendRoomMsgEx(role.roleid, ntf);

            //取得对手
            var creatorId = GetExRoleid(role.roleid);
            // The player reporting game over loses, and the other seated role is recorded as
            // winner.
            roundInfo.settleInfo.winRoleId = creatorId;

            //结算
            Settle();
        }

        //第一个方块
        public void OnClientFirstBlock(ulong playerId, BlockGroupInfo firstBlockGroup)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }


            // The opponent is shown the caller's first block as sent, without server-side changes.
            TetrisOnlineGetFirstBlockNtf ntf = new TetrisOnlineGetFirstBlockNtf();
            ntf.firstBlockGroup = firstBlockGroup;
            SendRoomMsgEx(role.roleid, ntf);
        }


        /// <summary>
        /// 通知垃圾行
        /// </summary>
        /// <param name="playerId"></param>
        /// <param name="garbageLineLst"></param>

        public void OnClientShowGarbageLine(ulong playerId, List<int> garbageLineLst)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            var ntf = new TetrisOnlineGetGarbageLineNtf();
            ntf.garbageLineLst = garbageLineLst;
            // Relayed unchanged to the opponent.
            SendRoomMsgEx(role.roleid, ntf);
        }


        #endregion



    }






}
