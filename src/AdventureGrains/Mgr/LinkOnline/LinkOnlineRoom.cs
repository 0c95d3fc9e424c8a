/*
 * Runs one online match-the-pairs room: roles are added from a player list, move from Load to
 * Ready as clients finish loading, and a round starts once every role reports overload. During
 * play, OnTick checks the countdown and ticks each role, while client removals, departures and the
 * timer each lead to Settle. Settle is guarded by a flag so it runs once: it marks every role
 * Settle, sends settle notices, posts a race event in race mode, handles each role's departure and
 * closes the room. Round and roster data are protobuf-serialized; the factory, close flag and
 * settle flag are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Event;
using GameLib;
using Log;
using Orleans;
using Protocols;
using Protocols.LinkOnline;
using ProtoBuf;
using StaticData;
using Utility;

namespace LinkPk
{
    /// <summary>
    /// Room state; only members tagged ProtoMember are serialized by protobuf-net, so GrainFactory,
    /// IsClose and bSettle start at their defaults after deserialization.
    /// </summary>
    [ProtoContract]
    public class LinkOnlineRoom 
    {
        /// <summary>
        /// 房间唯一id
        /// </summary>
        [ProtoMember(1)]
        public ulong roomUuid { get; set; }
       
        /// <summary>
        /// 集合，等待加入的，进入的，成绩有记录的加入到这里
        /// </summary>
        [ProtoMember(2)]
        public List<LinkOnlineRole> lstRoles = new List<LinkOnlineRole>();
        
        [ProtoMember(3)]
        public RoomConfig config = new RoomConfig(); //房间玩法配置

        [ProtoMember(4)] 
        public RoomRoundInfo roundInfo = new RoomRoundInfo(); //房间行为状态
        
        public bool IsClose = false;
        
        private IGrainFactory GrainFactory;

        /// <summary>
        /// Set before Settle's first await, so a second trigger such as a leave racing the timer
        /// returns at once.
        /// </summary>
        private bool bSettle = false;
        
        public LinkOnlineRoom(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        private void RoomClose()
        {
            IsClose = true;
        }

        /// <summary>
        /// A zero roomUuid marks a room that was never assigned.
        /// </summary>
        public bool IsNull()
        {
            if (roomUuid == 0)
            {
                return true;
            }

            return false;
        }

        public List<ulong> RoomRoleIds => lstRoles.Select(item => item.roleid).ToList();

        /// <summary>
        /// Each role is created in Load state and waits for OnClientLoadFinish.
        /// </summary>
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition);
            }
        }

        /// <summary>
        /// Players flagged offline at creation can never report loading, so they are marked loaded
        /// here; otherwise IsAllRoleOverLoad would never become true.
        /// </summary>
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var item in lstPlayerItems)
            {
                LinkOnlineRole role = GetRole(item.playerId);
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
        /// Roles are queried one after another; if two roles share an id, TryAdd keeps the first
        /// result.
        /// </summary>
        public async Task<Dictionary<ulong,stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (var role in lstRoles)
            {
                stRoleItem item = await role.GetRoleInfo();
                
                mapResults.TryAdd(role.roleid, item);
            }

            return mapResults;
        }
        
        
        /// <summary>
        /// The other clients are told first, even when the id is not in the room.
        /// </summary>
        public void OnRoleOffline(ulong playerId)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = false;
            ntf.clientIp = "";
            SendRoomMsgEx(playerId, ntf);

            LinkOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // In race mode an offline role that is still loading is pushed to Ready, so the others
            // are not blocked; outside race mode, leaving before play settles the room in the
            // opponent's favour.
            if (config.bRace)
            {
                if(role.IsLoadState)
                    OnClientLoadFinish(role.roleid);
            }
            else
            {
                if (!role.IsPlaying)
                {
                    HandleLeaveRoom(playerId);
                }
            }
        }

        /// <summary>
        /// Only the other roles receive the client IP.
        /// </summary>
        public void OnRoleOnline(ulong playerId,string clientIp)
        {
            RoomRoleOnlineOfflineNtf ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = true;
            ntf.clientIp = clientIp;
            SendRoomMsgEx(playerId, ntf);
        }

        /// <summary>
        /// 检测倒计时
        /// </summary>
        public void OnTick()
        {
            // A nonzero start time means a round is running; HandleSettle resets it to MinValue
            // after the time runs out, so later ticks skip settlement.
            if (roundInfo.startTime != DateTime.MinValue)
            {
                HandleSettle();
            }

            
            //计划任务，每房间每tick干的活
            foreach (var role in lstRoles.ToList())
            {
                role.OnTick();
            }
        }

        /// <summary>
        /// Returns while time remains; otherwise it stops the timer and picks the winner before
        /// settling.
        /// </summary>
        public async void HandleSettle()
        {
            if (RemainSecond != 0)
            {
                return;
            }

            roundInfo.startTime = DateTime.MinValue;
            roundInfo.settleInfo.winRoleId = GetWinnerId();
            
            await Settle();
        }

        /// <summary>
        /// lstRoles must not be empty, since Max throws on an empty sequence. Ties go to the
        /// earliest role in the list: with scores 10, 12, 12 the second role wins.
        /// </summary>
        public ulong GetWinnerId()
        {
            int maxScore = lstRoles.Max(x => x.roundInfo.finishPair);
            
            LinkOnlineRole role = lstRoles.Find(x => x.roundInfo.finishPair == maxScore);
            if (role == null)
            {
                LogSys.Warn("[StarlistOnlineRoom][GetWinnerId]连连看获取胜利者id失败");
                return 0;
            }
            return role.roleid;
        }
        
        
        /// <summary>
        /// 游戏剩余时间
        /// </summary>
        public int RemainSecond
        {
            get
            {
                // The end time is start plus the configured total. With 120 seconds and a start
                // 119.4 seconds ago, 0.6 seconds remain and the cast gives 0, so settling begins
                // on that tick. Before any round, MinValue plus the total is long past, so 0 is
                // returned.
                var totalSecond = StaticDataMgr.GetInstance().xmlData.linkConfig.TotalSecond;
                DateTime endTime = roundInfo.startTime.AddSeconds(totalSecond);
                if (DateTime.Now < endTime)
                {
                    return (int)(endTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Builds the snapshot sent in the round start notice, including the current remaining
        /// seconds.
        /// </summary>
        public RoomInfo GetRoomInfo()
        {
            RoomInfo info = new RoomInfo();
            info.roomUuid = roomUuid;

            foreach (var role in lstRoles)
            {
                stRoomRoleInfo roleInfo = role.roomRoleInfo;
                info.mapRoles.TryAdd(roleInfo.roleid, roleInfo);
            }

            info.config = this.config;
            info.remainSecond = RemainSecond;
            return info;
        }

        public LinkOnlineRole GetRole(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    return role;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first role whose id differs; in a two-role room this is the opponent.
        /// Returns null if no other role exists.
        /// </summary>
        public LinkOnlineRole GetExRole(ulong roleid)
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
        
        /// <summary>
        /// Same lookup as GetExRole, but it returns 0 when no other role exists.
        /// </summary>
        public ulong GetExRoleid(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role.roleid;
                }
            }

            return 0;
        }

        /// <summary>
        /// 正在游戏中的角色
        /// </summary>
        /// <returns></returns>
        public List<LinkOnlineRole> playRoles
        {
            get
            {
                return lstRoles.Where(role => role.IsPlaying).ToList();
            }
        }

        /// <summary>
        /// 所有人是否准备好了
        /// </summary>
        public bool IsAllRoleOverLoad
        {
            get
            {
                return lstRoles.All(role => role.IsOverloadState);
            }
        }

        /// <summary>
        /// 房间中新增角色
        /// </summary>
        public void AddRole(ulong roleid, string nickname, bool bRobot, int raceTotalPosition)
        {
          
            // Init receives the room before the id and other fields are set.
            LinkOnlineRole role = new LinkOnlineRole(GrainFactory);

            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.Load;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            
            lstRoles.Add(role);
        }

        /// <summary>
        /// 从房间中移除角色
        /// </summary>
        /// <param name="roleid"></param>
        public void RemoveRole(ulong roleid)
        {
            // Does nothing if the id is not present.
            LinkOnlineRole iRole = GetRole(roleid);
            if (iRole != null)
            {
                lstRoles.Remove(iRole);
            }
        }

        /// <summary>
        /// 发送消息给房间中所有人
        /// </summary>
        /// <param name="msg"></param>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// 发送消息给房间中所有人，指定人物除外
        /// </summary>
        /// <param name="msg"></param>
        public void SendRoomMsgEx(ulong roleid,ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    continue;
                }

                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Notices are awaited one role at a time over a snapshot of the list.
        /// </summary>
        private async Task SendSettleNtf()
        {
            foreach (var role in lstRoles.ToList())
            {
                await role.SendSettleNtf();
            }
        }
        
        /// <summary>
        /// Setting startTime starts the countdown that OnTick watches.
        /// </summary>
        public void ChangeStateToPlay()
        {
            //单局开始
            roundInfo.Clear();
            roundInfo.startTime = DateTime.Now;
            
            foreach (var role in lstRoles)
            {
                role.roundInfo.Clear();
                role.roleState = ERoomRoleState.Play;
            }
        }

        private void SendRoundStartNtf()
        {
            LinkOnlineRoundStartNtf msg = new LinkOnlineRoundStartNtf();
            msg.roomInfo = GetRoomInfo();

            SendRoomMsg(msg);
        }

        private void RecordGameStart()
        {
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }
            
            // After each role records its start, one room-level event goes through the event
            // sender grain with key 0.
            EventGameStartSuccess evt = new EventGameStartSuccess();
            evt.gameType = EGameType.LinkOnline;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }
        
        /// <summary>
        /// The broadcast follows ChangeStateToPlay, so the RoomInfo it carries reports the full
        /// remaining time.
        /// </summary>
        public void StartNewRound()
        {
            //单局开始
            ChangeStateToPlay();
            //初始化水果类型
            InitFruitType();
            //广播新一轮开始
            SendRoundStartNtf();
            //记录游戏开始 用于 游戏人数统计
            RecordGameStart();
        }

        public async void HandleLeaveRoom(ulong roleid)
        {
            // The first other role in the list is recorded as the winner before settling.
            roundInfo.settleInfo.winRoleId = GetWinnerIdByLeave(roleid);
            await Settle();
        }

        /// <summary>
        /// 有人离开，获取胜利者ID
        /// </summary>
        /// <param name="leaveRoleId"></param>
        /// <returns></returns>
        public ulong GetWinnerIdByLeave(ulong leaveRoleId)
        {
            foreach (var role in lstRoles)
            {
                if(role.roleid == leaveRoleId)
                    continue;
                
                return role.roleid;
            }

            // Returns 0 when no other role remains, so RaceSettle then marks no role as a winner.
            return 0; //这种情况应该不存在
        }

        public void HandleLeaveRoomInternal(ulong roleid)
        {
            // In race mode roles stay in the room here, as the existing comment says, and are
            // removed after rewards.
            if (config.bRace)
            {
                //比赛模式在此不移除，在奖励后移除
                return;
            }

            LinkOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }

        /// <summary>
        /// Order matters: states switch to Settle before the notices go out, the race event is read
        /// from winRoleId, and departures come last. RoomRoleIds builds a fresh list, so a role
        /// leaving during the loop does not disturb it.
        /// </summary>
        public async Task Settle()
        {
            if (bSettle)
            {
                return;
            }

            bSettle = true;
            
            ChangeRoomRoleSettleState();
            await SendSettleNtf();
            RaceSettle();
            foreach (var roleid in RoomRoleIds)
            {
                HandleLeaveRoomInternal(roleid);
            }
            RoomClose();
        }

        private void ChangeRoomRoleSettleState()
        {
            foreach (var role in lstRoles)
            {
                role.roleState = ERoomRoleState.Settle;
            }
        }

        public bool RoleIsPlaying(ulong playerId)
        {
            LinkOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            return role.IsPlaying;
        }

        public bool RoleIsSettleState(ulong playerId)
        {
            LinkOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            return role.IsSettleState;
        }

        /// <summary>
        /// Runs only in race mode and adds one entry per role, with bWin true only for the id equal
        /// to winRoleId.
        /// </summary>
        private void RaceSettle()
        {
            if (!config.bRace)
            {
                return;
            }
            
            EventRaceRoundSettle evt = new EventRaceRoundSettle();
            evt.raceType = config.raceType;
            evt.raceUuid = config.raceUuid;
            evt.roomUuid = this.roomUuid;
            
            foreach (var role in lstRoles)
            {
                EventRaceRoundSettle.PlayerInfo playerInfo = new EventRaceRoundSettle.PlayerInfo();
                playerInfo.playerid = role.roleid;
                playerInfo.bWin = role.roleid == roundInfo.settleInfo.winRoleId;
                evt.playerInfoLst.Add(playerInfo);
            }
            
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }
        
        /// <summary>
        /// Only a role in Load state is accepted, so a repeated report is ignored. The role becomes
        /// Ready, the others are told, and the round starts once every role is in the overload
        /// state.
        /// </summary>
        public void OnClientLoadFinish(ulong playerId)
        {
            LinkOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            if (!role.IsLoadState)
            {
                return;
            }

            role.roleState = ERoomRoleState.Ready;
            
            LinkOnlineOverLoadNtf ntf = new LinkOnlineOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);

            //所有人就绪
            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }
        }
        
        /// <summary>
        /// The others are notified before the departure settles the room.
        /// </summary>
        public void OnClientLeaveRoom(ulong playerId)
        {
            LinkOnlineRole iRole = GetRole(playerId);
            if (iRole == null)
            {
                return;
            }

            LinkOnlineLeaveRoomNtf ntf = new LinkOnlineLeaveRoomNtf();
            ntf.roleid = iRole.roleid;
            SendRoomMsgEx(iRole.roleid, ntf);
            
            HandleLeaveRoom(iRole.roleid);
        }

        /// <summary>
        /// Ignored unless the role is playing. role.Remove returns the role's finished pair count,
        /// and 0 means nothing was removed.
        /// </summary>
        public async void OnClientRemove(ulong playerId, List<int> indexLst)
        {
            LinkOnlineRole role = GetRole(playerId);
            if (role == null)
                return;

            if (!role.IsPlaying)
            {
                return;
            }
            
            int finishPair = role.Remove(indexLst);
            if (finishPair == 0)
            {
                //remove失败
                return;
            }
            
            //广播其他角色这个角色消除数据
            LinkOnlineRemoveNtf ntf = new LinkOnlineRemoveNtf();
            ntf.finishPair = finishPair;
            SendRoomMsgEx(playerId, ntf);
            
            //满分说明游戏结束
            if (finishPair == 28)
            {
                roundInfo.settleInfo.winRoleId = playerId;
                
                await Settle();
            }
        }

        private void InitFruitType()
        {
            List<FruitType> lst = new List<FruitType>();

            // Types 1 to 8 are each added six times, giving 48 entries.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 1; j < 9; j++)
                {
                    lst.Add((FruitType)j);
                }    
            }

            // The four flower types are added twice each, for 8 more tiles and 56 in all.
            lst.Add(FruitType.flower1);
            lst.Add(FruitType.flower1);
            lst.Add(FruitType.flower2);
            lst.Add(FruitType.flower2);
            lst.Add(FruitType.flower3);
            lst.Add(FruitType.flower3);
            lst.Add(FruitType.flower4);
            lst.Add(FruitType.flower4);

            // lst.Random is applied ten times in a row.
            for (int i = 0; i < 10; i++)
            {
                lst.Random();   
            }

            // Each role receives its own copy of one shuffled order, so every role starts from the
            // same layout.
            foreach (var role in lstRoles)
            {
                //随机打乱发给客户端
                role.roundInfo.fruitTypeList = lst.ToList();
            }
        }
    }
}
