/*
 * Runs one match room: creates roles in LOAD, waits until every role has finished loading or timed
 * out, then starts a timed round with one shared star layout. Each room tick checks the round
 * timer, then ticks every role. When time runs out or a player leaves, the room settles exactly
 * once and closes. Settling picks a winner, freezes the roles in SETTLE, fills the score map,
 * sends per-role results and raises a race event in race mode. Player actions (remove, change,
 * leave, online/offline) are checked against the role's current state before they take effect.
 */
using GameLib;
using Orleans;
using Orleans.Providers;
using Protocols;
using Protocols.StarlistOnline;
using ProtoBuf;
using StaticData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Log;
using Event;
using AdventureGrainInterfaces;
using Utility;

namespace StarlistPk
{
    /// <summary>
    /// Room-level round data; a startTime of DateTime.MinValue means no round is running, and
    /// OnTick uses that to skip the settle check.
    /// </summary>
    [ProtoContract]
    public class RoomRoundInfo
    {
        /// <summary>
        /// 结算信息
        /// </summary>
        [ProtoMember(1)]
        public stSettleInfo settleInfo = new stSettleInfo();


        /// <summary>
        /// 开始时间
        /// </summary>
        [ProtoMember(2)]
        public DateTime startTime = DateTime.MinValue;


        /// <summary>
        /// Called at the start of each round so scores and the winner from a previous round do not
        /// carry over.
        /// </summary>
        public void Clear()
        {
            settleInfo.Clear();
            startTime = DateTime.MinValue;
        }
    }


    [ProtoContract]
    public class StarlistOnlineRoom
    {
        /// <summary>
        /// Passed to every role it creates, so roles reach the same grains as the room.
        /// </summary>
        IGrainFactory GrainFactory;

        /// <summary>
        /// 房间唯一Id
        /// </summary>
        [ProtoMember(1)]
        public UInt64 roomUuid { get; set; }

        /// <summary>
        /// 房间角色列表
        /// </summary>
        [ProtoMember(2)]
        public List<StarlistOnlineRole>  lstRoles = new List<StarlistOnlineRole>();

        /// <summary>
        /// 房间配置
        /// </summary>
        [ProtoMember(3)]
        public RoomConfig config = new RoomConfig();

        /// <summary>
        /// Shared settle info; each role's SendSettleNtf reads winRoleId and scoreMap from here.
        /// </summary>
        [ProtoMember(4)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();

        /// <summary>
        /// 房间关闭标记
        /// </summary>
        public bool IsClose = false;

        /// <summary>
        /// 结算过了
        /// </summary>
        bool bSettle = false;

        /// <summary>
        /// Only stores the factory; roles are added later through FirstInit or AddRole.
        /// </summary>
        public StarlistOnlineRoom(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// 房间关闭
        /// </summary>
        void RoomClose()
        {
            // Set only at the end of Settle, after the settle notifications have been awaited.
            IsClose = true;
        }


        /// <summary>
        /// 判断是否房间空
        /// </summary>
        /// <returns></returns>
        public bool IsNull()
        {
            // A roomUuid of 0 marks a room with no identity.
            if (roomUuid == 0) return true;
            return false;
        }


        /// <summary>
        /// 获取房间角色列表
        /// </summary>
        public List<UInt64> RoomRoleIds => lstRoles.Select(item => item.roleid).ToList();



        /// <summary>
        /// Every listed player starts in LOAD, which starts their 10-second loading timer.
        /// </summary>
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            //先创建角色
            foreach(var item in lstPlayerItems)
            {
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition);
            }
        }

        /// <summary>
        /// Must run after FirstInit. Players already offline are marked as finished loading, so the
        /// round can start without them; unknown ids are ignored.
        /// </summary>
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            //标记已经离线的玩家
            foreach (var item in lstPlayerItems)
            {
                StarlistOnlineRole role = GetRole(item.playerId);
                if(role == null)
                {

                }
                else
                {
                    if(item.isOffline)
                    {
                        OnClientLoadFinish(item.playerId);
                    }
                }
            }
        }


        /// <summary>
        /// Fetches role info one role at a time; with duplicate role ids, TryAdd keeps the first
        /// result.
        /// </summary>
        public async Task<Dictionary<UInt64, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<UInt64, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (var role in lstRoles)
            {
                var item = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, item);
            }

            return mapResults;
        }


        /// <summary>
        /// In race mode an offline player still loading is moved past loading so the others are not
        /// held up. In a normal match, an offline player who is not in PLAY makes the room settle
        /// with the opponent as winner. An offline player already in PLAY stays in the room.
        /// </summary>
        public void OnRoleOffline(UInt64 playerId)
        {
            RoomRoleOnlineOfflineNtf roomRoleOnlineOfflineNtf = new RoomRoleOnlineOfflineNtf();
            roomRoleOnlineOfflineNtf.roleid = playerId;
            roomRoleOnlineOfflineNtf.bOnline = false;
            roomRoleOnlineOfflineNtf.clientIp = "";

            SendRoomMsgEx(playerId, roomRoleOnlineOfflineNtf);

            StarlistOnlineRole role = GetRole(playerId);
            if(role == null)
            {

            }
            else
            {
                if(config.bRace)
                {
                    if(role.IsLoadState)
                        OnClientLoadFinish(role.roleid); //使该角色快速加载完成
                }
                else
                {
                    if(!role.IsPlaying) //普通对战模式，玩家没有玩，直接离开房间
                        HandleLeaveRoom(playerId);
                }
            }
        }

        /// <summary>
        /// Only tells the other roles; the returning role's own state is unchanged.
        /// </summary>
        public void OnRoleOnline(UInt64 playerId, string clientIp)
        {
            RoomRoleOnlineOfflineNtf roomRoleOnlineOfflineNtf = new RoomRoleOnlineOfflineNtf();
            roomRoleOnlineOfflineNtf.roleid = playerId;
            roomRoleOnlineOfflineNtf.bOnline = true;
            roomRoleOnlineOfflineNtf.clientIp = clientIp;

            SendRoomMsgEx(playerId, roomRoleOnlineOfflineNtf);
        }

        /// <summary>
        /// The settle check runs before the role ticks, and only while a round is running.
        /// </summary>
        public void OnTick()
        {
            //处理结算
            if(roundInfo.startTime != DateTime.MinValue)
            {
                HandleSettle();
            }

            // Iterates over a copy, so role ticks that change the room's list cannot break the
            // enumeration.
            foreach (var role in lstRoles.ToList())
            {
                role.OnTick();
            }
        }

        /// <summary>
        /// Duplicate role ids keep the first entry. remainSecond comes from the round timer, not
        /// from any role's load timer.
        /// </summary>
        public RoomInfo GetRoomInfo()
        {
            RoomInfo roomInfo = new RoomInfo();
            roomInfo.roomUuid = roomUuid;

            foreach (var role in lstRoles)
            {
                var roomRoleInfo =role.roomRoleInfo;
                roomInfo.mapRoles.TryAdd(roomRoleInfo.roleid, roomRoleInfo);
            }

            roomInfo.config = config;
            roomInfo.remainSecond = RemainSecond;
            return roomInfo;
        }

        public StarlistOnlineRole GetRole(ulong roleid)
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
        /// Returns the first role whose id differs, which is the opponent in a two-player room. An
        /// id not in the room yields the first role, and a single-role room yields null.
        /// </summary>
        public StarlistOnlineRole GetExRole(ulong roleid)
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

        /// <summary>
        /// Same search as GetExRole but returns the id, with 0 when no other role exists.
        /// </summary>
        public ulong GetExRoleid(ulong roleid)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid != roleid)
                {
                    return item.roleid;
                }
            }
            return 0;
        }


        /// <summary>
        /// Recomputed on every read, so callers get a new list each time.
        /// </summary>
        public List<StarlistOnlineRole> playRoles => lstRoles.Where(role => role.IsPlaying).ToList();


        /// <summary>
        /// All returns true for an empty list, so a room with no roles counts as fully loaded.
        /// </summary>
        public bool IsAllRoleOverLoad => lstRoles.All(role => role.IsOverloadState);


        /// <summary>
        /// Init runs before the id is set, so the robot is given the role before roleid holds its
        /// value. Setting LOAD here stamps the start of the load timeout.
        /// </summary>
        public void AddRole(UInt64 roleid, string nickname, bool bRobot, int raceTotalPosition)
        {
            StarlistOnlineRole role = new StarlistOnlineRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.LOAD;
            role.bRobot = bRobot;
            role.raceTotalPosition = raceTotalPosition;
            lstRoles.Add(role);
        }

        /// <summary>
        /// Unknown ids are ignored; only the first matching role is removed.
        /// </summary>
        public void RemoveRole(UInt64 roleid)
        {
            StarlistOnlineRole role = GetRole(roleid);
            if (role != null)
            {
                lstRoles.Remove(role);
            }
        }


        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                item.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Sends to every role except roleid, used to tell opponents what that player did.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid) continue;
                item.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Awaits each role in turn, so ranked human settlements run one after another, and a slow
        /// grain call delays the rest.
        /// </summary>
        async Task SendSettleNtf()
        {
            foreach(var item in lstRoles.ToList())
            {
                await item.SendSettleNtf();
            }
        }


        /// <summary>
        /// TryAdd keeps any value already present for a role; the map was emptied when the round
        /// started.
        /// </summary>
        void SetScore()
        {
            foreach(var item in lstRoles.ToList())
            {
                roundInfo.settleInfo.scoreMap.TryAdd(item.roleid, item.roundInfo.totalScore);
            }
        }

        /// <summary>
        /// 进入游戏状态
        /// </summary>
        public void ChangeStateToPlay()
        {
            roundInfo.Clear();
            roundInfo.startTime = DateTime.Now;
            foreach (var role in lstRoles)
            {
                role.roundInfo.Clear();
                role.roleState = ERoomRoleState.PLAY;
            }
        }

        /// <summary>
        /// The snapshot already holds each role's star list, because StartNewRound sets up the
        /// stars before this runs.
        /// </summary>
        void SendRoundStartNtf()
        {
            StarlistOnlineRoundStartNtf roundStartNtf = new StarlistOnlineRoundStartNtf();
            roundStartNtf.roomInfo = GetRoomInfo();
            SendRoomMsg(roundStartNtf);
        }

        void RecordGameStart()
        {
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }

            EventGameStartSuccess eventGameStartSuccess = new EventGameStartSuccess();
            eventGameStartSuccess.gameType = EGameType.AD_STARLIST_PK;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventGameStartSuccess);
        }


        /// <summary>
        /// 开始新回合
        /// </summary>
        public void StartNewRound()
        {
            ChangeStateToPlay();
            InitStarBlockType();
            SendRoundStartNtf();
            RecordGameStart();
        }


        /// <summary>
        /// The winner is the first role that is not the leaver, then the room settles; a later
        /// leave has no further effect because Settle runs only once.
        /// </summary>
        public void HandleLeaveRoom(ulong roleid)
        {
            roundInfo.settleInfo.winRoleId = GetWinnerIdByLeave(roleid);
            Settle();
        }

        /// <summary>
        /// 通过玩家主动离开获取胜利者ID
        /// </summary>
        /// <param name="leaveRoleId"></param>
        /// <returns></returns>
        public ulong GetWinnerIdByLeave(ulong leaveRoleId)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == leaveRoleId)
                {

                }
                else
                {
                    return role.roleid;
                }
            }
            return 0;
        }


        /// <summary>
        /// 处理有玩家离开房间
        /// </summary>
        /// <param name="roleid"></param>
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            if(config.bRace)
            {
                //如果是约积分
                //这里留空，不做任何操作，保留离开的玩家继续在房间内和服务器通信，玩家发送回到匹配界面指令结束后，玩家从客户端+服务器.移除
            }
            else
            {
                StarlistOnlineRole role = GetRole(roleid);
                if (role != null)
                {
                    role.HandleLeaveRoom();
                }
            }
        }

        /// <summary>
        /// bSettle makes repeat calls from timeout, leave and offline paths do nothing. Roles
        /// switch to SETTLE first, so remove or change messages arriving during the awaits are
        /// ignored. Scores are filled before notifications because they carry settleInfo. Callers
        /// are not suspended, so IsClose becomes true only after every notification has been
        /// awaited.
        /// </summary>
        public async void Settle()
        {
            if (bSettle) return;
            bSettle = true;
            ChangeRoomRoleSettleState();
            SetScore();
            await SendSettleNtf();
            RaceSettle();
            foreach (var roleId in RoomRoleIds)
            {
                HandleLeaveRoomInternal(roleId);
            }
            RoomClose();
        }


        void ChangeRoomRoleSettleState()
        {
            foreach (var item in lstRoles)
            {
                item.roleState = ERoomRoleState.SETTLE;
            }
        }

        /// <summary>
        /// 角色是否进行中
        /// </summary>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public bool RoleIsPlaying(ulong playerId)
        {
            StarlistOnlineRole role = GetRole(playerId);  //先获取角色
            if (role == null)
            {
                return false;
            }
            return role.IsPlaying;
        }

        /// <summary>
        /// 角色是否处于结算状态
        /// </summary>
        /// <param name="playerId"></param>
        /// <returns></returns>
        public bool RoleIsSettleState(ulong playerId)
        {
            StarlistOnlineRole role = GetRole(playerId);  //先获取角色
            if (role == null)
            {
                return false;
            }
            return role.IsSettleState;
        }

        /// <summary>
        /// Only race rooms raise this event; each role is flagged as winner by comparing its id
        /// with winRoleId.
        /// </summary>
        void RaceSettle()
        {
            if (!config.bRace) return;
            EventRaceRoundSettle eventRaceRoundSettle = new EventRaceRoundSettle();
            eventRaceRoundSettle.raceType = config.raceType;
            eventRaceRoundSettle.raceUuid = config.raceUuid;
            eventRaceRoundSettle.roomUuid = roomUuid;
            foreach (var role in lstRoles)
            {
                EventRaceRoundSettle.PlayerInfo playerInfo = new EventRaceRoundSettle.PlayerInfo();
                playerInfo.playerid = role.roleid;
                playerInfo.bWin = role.roleid == roundInfo.settleInfo.winRoleId ? true : false;
                eventRaceRoundSettle.playerInfoLst.Add(playerInfo);
            }
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventRaceRoundSettle);
        }


        /// <summary>
        /// 客户端已加载完成
        /// </summary>
        public void OnClientLoadFinish(UInt64 playerId)
        {
            //获取角色，检测角色是否在房间内
            StarlistOnlineRole role = GetRole(playerId);
            if(role == null)
            {

            }
            else
            {
                if(!role.IsLoadState)
                {
                    //状态非加载阶段
                    return;
                }

                //变更角色状态为等待游戏开始中
                role.roleState = ERoomRoleState.OVER_LOAD;

                StarlistOnlineOverLoadNtf overLoadNtf = new StarlistOnlineOverLoadNtf();
                overLoadNtf.roleid = role.roleid;
                SendRoomMsgEx(role.roleid, overLoadNtf);

                if(IsAllRoleOverLoad)
                {
                    //开始新的游戏
                    StartNewRound();
                }
            }
        }


        /// <summary>
        /// 客户端主动离开房间
        /// </summary>
        /// <param name="playerId"></param>
        public void OnClientLeaveRoom(ulong playerId)
        {
            //获取角色，检测角色是否在房间内
            StarlistOnlineRole role = GetRole(playerId);
            if (role == null)
            {
            }
            else
            {
                StarlistOnlineLeaveRoomNtf roundLeaveRoomNtf = new StarlistOnlineLeaveRoomNtf();
                roundLeaveRoomNtf.roleid = role.roleid;
                SendRoomMsgEx(role.roleid, roundLeaveRoomNtf);
                HandleLeaveRoom(role.roleid);
            }
        }

        /// <summary>
        /// Returns (0, 0) and sends nothing if the player is unknown or not in PLAY. Otherwise
        /// opponents receive only the new total, and the caller gets the move score and the total.
        /// </summary>
        public (int score,int totalScore) OnClientRemove(ulong playerId,List<StarBlockType> starLst,int count,bool bCombo)
        {
            //获取角色，检测角色是否在房间内
            StarlistOnlineRole role = GetRole(playerId);
            if (role == null)
            {
                return (0, 0);
            }
            else
            {
                if(!role.IsPlaying)
                {
                    return (0, 0);
                }
                var res = role.Remove(starLst, count, bCombo);

                StarlistOnlineRemoveNtf roundRemoveNtf = new StarlistOnlineRemoveNtf();
                roundRemoveNtf.totalScore = res.totalScore;
                SendRoomMsgEx(playerId, roundRemoveNtf);

                return res;
            }
        }

        /// <summary>
        /// 客户端改变星星
        /// </summary>
        /// <param name="playerId"></param>
        /// <param name="starLst"></param>
        public void OnClientChange(ulong playerId, List<StarBlockType> starLst)
        {
            StarlistOnlineRole role = GetRole(playerId);
            if (role == null)
            {
            }
            else
            {
                if(!role.IsPlaying)
                {
                    return;
                }

                role.Change(starLst);
            }
        }


        /// <summary>
        /// 当前回合剩余的秒数
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long totalSecond = StaticDataMgr.GetInstance().xmlData.starlistConfig.TotalSecond;
                DateTime endTime = roundInfo.startTime.AddSeconds(totalSecond);
                if (DateTime.Now < endTime)
                {
                    return (int)(endTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Resetting startTime before settling stops later ticks from calling this again.
        /// </summary>
        public void HandleSettle()
        {
            if (RemainSecond != 0) return;

            roundInfo.startTime = DateTime.MinValue;
            roundInfo.settleInfo.winRoleId = GetWinnerId();
            Settle();
        }


        /// <summary>
        /// 获取胜利者ID，兼容多余两个角色的情况
        /// </summary>
        /// <returns></returns>
        public ulong GetWinnerId()
        {
            int maxScore = lstRoles.Max(x => x.roundInfo.totalScore);
            var winRole = lstRoles.Find(x => x.roundInfo.totalScore == maxScore);
            if (winRole == null)
            {
                LogSys.Warn($"[StarlistOnlineRoom][GetWinnerId]消星星获取胜利者id失败");
                return 0;
            }
            return winRole.roleid;
        }



        /// <summary>
        /// Builds 11 sets of types 1–5 plus one extra type 1, 56 entries, with type 1 appearing 12
        /// times. The list is passed to Random once, and each role gets its own copy of the same
        /// result, so both start from the same layout.
        /// </summary>
        void InitStarBlockType()
        {
            List<StarBlockType> lst = new List<StarBlockType>();
            for (int i = 0; i < 11; i++)
            {
                for (int j = 1; j < 6; j++)
                {
                    lst.Add((StarBlockType)j);
                }
            }

            lst.Add((StarBlockType)1);

            lst.Random();

            foreach (var item in lstRoles)
            {
                item.roundInfo.starLst = lst.ToList();
            }
        }
    }
}
