/*
 * Holds one participant of a FlyBird room, either a human player or a robot, with its seat, state
 * and per-round stone progress, and serializes these with protobuf. The owning room must call Init
 * before any member that reads m_room is used, since the room link is not serialized. Every
 * outgoing message goes through SendMsgToClient, which hands it to the robot object or to the
 * player grain keyed by roleid. Obstacle requests advance a counter that lives in the room and is
 * shared by all roles, and broadcast stone or fire notices to the whole room. At settlement, human
 * roles in non-race rooms query and update rank grains before their settle notice is sent.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Protocols;
using Protocols.FlyBirdOnline;
using Utility;
namespace FlyBirdPk
{
    [ProtoBuf.ProtoContract]
    public class FlyBirdOnlineRole
    {
        /// <summary>
        /// The grain factory is not a ProtoMember, so it is not part of the serialized state; it is
        /// supplied here and used for every grain lookup below.
        /// </summary>
        public FlyBirdOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }
        IGrainFactory GrainFactory;

        [ProtoBuf.ProtoMember(1)]
        public ulong roleid { get; set; }
        [ProtoBuf.ProtoMember(2)]
        public string nickName = "";
        [ProtoBuf.ProtoMember(3)]
        public ESeatPosition direction = ESeatPosition.Left;
        [ProtoBuf.ProtoMember(4)]
        private ERoomRoleState _roleState = ERoomRoleState.Join;
        [ProtoBuf.ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();
        [ProtoBuf.ProtoMember(6)]
        public bool bRobot = false;
        [ProtoBuf.ProtoMember(7)]
        public FlyBirdOnlineRobot robot = new FlyBirdOnlineRobot();
        [ProtoBuf.ProtoMember(8)]
        public int raceTotalPosition = 0;
        /// <summary>
        /// Stores the room link and binds the robot helper to this room and role;
        /// FlyBirdOnlineRoom.AddRole calls this before roleid and the other fields are assigned.
        /// </summary>
        public void Init(FlyBirdOnlineRoom room)
        {
            m_room = room;
            robot.Init(room, this);
        }
        /// <summary>
        /// Returns the other role's raceTotalPosition capped at 30, e.g. 45 gives 30 and 12 gives
        /// 12; it is 0 when the room holds no other role.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                FlyBirdOnlineRole other = m_room.GetExRole(roleid);
                if (other != null)
                {
                    return other.raceTotalPosition > 30 ? 30 : other.raceTotalPosition;
                }
                return 0;
            }
        }
        public ERoomRoleState roleState
        {
            get { return _roleState; }
            set
            {
                _roleState = value;
            }
        }
        public bool isPlaying { get { return roleState == ERoomRoleState.Play; } }
        public bool isSeating { get { return roleState == ERoomRoleState.Seat; } }
        public bool IsReturnRoomCard { get { return false; } }

        public bool IsWaitRoundState { get { if (!(roleState == ERoomRoleState.Wait)) { return false; } return true; } }
        public bool IsLoadState { get { if (!(roleState == ERoomRoleState.Load)) { return false; } return true; } }
        public bool IsOverloadState { get { if (!(roleState == ERoomRoleState.Overload)) { return false; } return true; } }
        public bool IsSettleState { get { if (!(roleState == ERoomRoleState.Settle)) { return false; } return true; } }
        /// <summary>
        /// True one stone short of the goal: with totalStone 10, currentStone 9 makes the next
        /// obstacle an End stone in GetObstacle.
        /// </summary>
        public bool bLast { get { return roundInfo.currentStone == (m_room.config.totalStone - 1); } }
        /// <summary>
        /// Reaching totalStone exactly is the win condition that the room's OnClientStandStone
        /// checks after incrementing currentStone.
        /// </summary>
        public bool bWin { get { return roundInfo.currentStone == (m_room.config.totalStone); } }
        /// <summary>
        /// Reads and writes the room's round counter, so both roles draw ids from one sequence,
        /// which RoomRoundInfo.Clear resets at round start.
        /// </summary>
        public uint obstacleId
        {
            get { return m_room.roundInfo.obstacleId; }
            set { m_room.roundInfo.obstacleId = value; }
        }

        /// <summary>
        /// Forwards each room tick to the robot helper whether or not this role is a robot.
        /// </summary>
        public void OnTick()
        {
            robot.Update();
        }
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo info = new stRoomRoleInfo();
                info.roleid = roleid;
                info.direction = direction;
                info.roleState = this.roleState;
                return info;
            }
        }
        /// <summary>
        /// The player grain is addressed by roleid as a decimal string, and the send is not
        /// awaited.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                robot.SendMsgToRobot(proto);
            }
            else
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString());
                player.SendMsgToPlayer(proto);
            }
        }
        public void GetObstacle()
        {
            // The id advances before the random pick, so a null pick still consumes an id.
            this.obstacleId++;
            //获取障碍物
            var obsItem = ObstacleHelp.GetRandomObs();
            if (obsItem == null)
            {
                return;
            }
            // On the last stone every obstacle type becomes a stone; e.g. a type 2 (fire) pick
            // with currentStone 9 of 10 is sent as an End stone, not as fire.
            bool bStone = (bLast || obsItem.type == 1);
            // Types 1 and 3 give Normal and Jump stones, type 2 gives fire, and any other type
            // sends nothing.
            if (bStone || obsItem.type == 3)
            {
                FlyBirdOnlineGetStoneNtf ntf = new FlyBirdOnlineGetStoneNtf();
                ntf.obstacleId = this.obstacleId;
                ntf.speed = obsItem.speed;
                ntf.roleid = this.roleid;
                if (bLast)
                    ntf.stoneType = EStoneType.End;
                else if (obsItem.type == 1)
                    ntf.stoneType = EStoneType.Normal;
                else if (obsItem.type == 3)
                    ntf.stoneType = EStoneType.Jump;
                m_room.SendRoomMsg(ntf);
            }
            else if (obsItem.type == 2)
            {
                FlyBirdOnlineGetFireNtf ntf = new FlyBirdOnlineGetFireNtf();
                ntf.obstacleId = this.obstacleId;
                ntf.speed = obsItem.speed;
                ntf.roleid = this.roleid;
                m_room.SendRoomMsg(ntf);
            }
        }


        /// <summary>
        /// Robots are also resolved through the player grain; their isOnline flag is forced true
        /// before returning.
        /// </summary>
        public async System.Threading.Tasks.Task<stRoleItem> GetRoleInfo()
        {
            var player = GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString());
            var roleInfo = await player.GetRoleInfo();
            if (bRobot)
            {
                roleInfo.isOnline = true;
            }

            return roleInfo;
        }

        public async System.Threading.Tasks.Task SendSettleNtf()
        {
            // Race rooms and robots get only the room's settle info, with no rank work.
            if (m_room.config.bRace || this.bRobot)
            {
                var settleNtf = new FlyBirdOnlineRoundSettleNtf();
                settleNtf.settleInfo = m_room.roundInfo.settleInfo;
                SendMsgToClient(settleNtf);
            }
            else
            {
                var settleInfo = m_room.roundInfo.settleInfo;
                var player = GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString());
                var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(this.roleid.ToString());
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step1,roleid={0}", this.roleid));
                bool bWin = settleInfo.winRoleId == this.roleid;
                //老排位信息
                var oldRankPos = await this.GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.FlyBird, this.roleid);
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step2,roleid={0}", this.roleid));
                await playerRankRace.CheckRankChange(EGameType.FlyBird, bWin, oldRankPos);
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step3,roleid={0}", this.roleid));
                if (bWin)
                {
                    playerRankRace.RecordWinCount(EGameType.FlyBird, true);
                }
                else
                {
                    playerRankRace.RecordWinCount(EGameType.FlyBird, false);
                }
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step4,roleid={0}", this.roleid));
                var settleNtf = new FlyBirdOnlineRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;
                //新旧区分
                settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();
                // When the old position reports BUpRace and this role lost, the old position is
                // reused; otherwise the rank grain is queried again after CheckRankChange so the
                // notice carries the updated position.
                var selfRankPos = oldRankPos.BUpRace() && (!bWin) ?
                    oldRankPos : await this.GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.FlyBird, this.roleid);
                settleNtf.selfRankPos = selfRankPos;
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step5,roleid={0}", this.roleid));
                settleNtf.winCount = await playerRankRace.GetConsecutiveWinCount(EGameType.FlyBird);
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step6,roleid={0}", this.roleid));
                settleNtf.currentRaceSeason = await this.GrainFactory.GetGrain<IRank>(0).CurrentRaceSeason();
                player.SendMsgToPlayer(settleNtf);
                m_room.logger.LogWarning(string.Format("[FlyBirdRole][SendSettleNtf]step7,roleid={0}", this.roleid));
            }
        }

        /// <summary>
        /// Not serialized; set only by Init.
        /// </summary>
        private FlyBirdOnlineRoom m_room = null;

        //## 游戏开始统计
        public void RecordGameStart()
        {
            // Robots are skipped; each human sends its own start event carrying only its roleid.
            if (this.bRobot) return;
            var eventGameStart = new Event.EventPlayGameRoles();
            eventGameStart.gameType = EGameType.FlyBird;
            eventGameStart.playeModle = EPlayeModle.Robot;
            eventGameStart.setTotalRoles.Add(this.roleid);
            this.GrainFactory.GetGrain<AdventureGrainInterfaces.IEventSender>(0).SendEvent(eventGameStart);
        }
        //## 房间内进入，离开接口
        public void HandleLeaveRoom()
        {
            //离场 游戏记录结算
            if (this.bRobot) return;
            // Only human roles reach the player grain, and the room calls this only for non-race
            // rooms; the call is not awaited.
            var player = GrainFactory.GetGrain<IPlayerGrain>(this.roleid.ToString());
            player.EnterPlayState();
        }
    }
}
