/*
 * Represents one seat in an online Chinese chess room, taken by a human player or a robot. State
 * changes go through roleState, which stamps stateStartTime, and both countdowns, RemainSecond and
 * RemainRoundSecond, are measured from that stamp. While the role is setting a move, OnTick
 * settles the round by timeout through the room's Settle once either countdown reaches zero.
 * Outgoing messages branch on bRobot: robots receive them in their ChineseChessOnlineRobot inbox,
 * and humans receive them through their IPlayerGrain. Rank, win-count and game-start records are
 * written only for humans, and Init must bind the room before any tick or send.
 */
using System;
using System.Threading.Tasks;
using Protocols;
using ProtoBuf;
using Utility;
using Log;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans;
using Protocols.ChineseChess;
using StaticData;
using Protocols.ChineseChessOnline;
using static Protocols.ChineseChessOnline.stRoomRoleInfo;
using Event;
using GameLib;

namespace ChineseChessPk
{
    /// <summary>
    /// Per-round data of a role; only the chess type is kept, and Clear leaves it unchanged.
    /// </summary>
    public class RoleRoundInfo
    {
        public EChessType chessType = EChessType.None;

        public void Clear()
        {

        }
    }

    [ProtoContract]
    public partial class ChineseChessOnlineRole
    {
        IGrainFactory GrainFactory;
        public ChineseChessOnlineRoom m_room = null;

        [ProtoMember(1)]
        public ulong roleid { get; set; }
        [ProtoMember(2)]
        public string nickName = "";
        [ProtoMember(3)]
        public ESeatPosition direction = ESeatPosition.eSP_Left;
        [ProtoMember(4)]
        private ERoomRoleState _roleState = ERoomRoleState.eSPS_Null;
        [ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();
        [ProtoMember(6)]
        public DateTime stateStartTime = DateTime.MinValue;
        [ProtoMember(7)]
        public int remainRoundSecond = 0;
        [ProtoMember(8)]
        public bool bRobot = false;
        [ProtoMember(9)]
        public ChineseChessOnlineRobot robot = new ChineseChessOnlineRobot();
        [ProtoMember(10)]
        public int raceTotalPosition = 0;

        public ChineseChessOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Binds this role and its robot to the room; the robot is set up for every role, but it
        /// receives messages only when bRobot is set.
        /// </summary>
        public void Init(ChineseChessOnlineRoom room)
        {
            m_room = room;
            robot.Init(room, this);
        }

        /// <summary>
        /// Race position of the role that the room returns for this roleid, capped at 30, or 0 when
        /// no role is found; 45 gives 30 and 12 gives 12. It selects the robot's search depth in
        /// SendNeedSetChessNtfToAll.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                var roleM = m_room.GetExRole(roleid);
                if(roleM!=null)
                {
                    return roleM.raceTotalPosition > 30 ? 30: roleM.raceTotalPosition;
                }
                return 0;
            }
        }

        /// <summary>
        /// True when RandomHelp.RandomDouble(100) draws a value below 50.
        /// </summary>
        public bool IsHitRedPercent()
        {
            double redPercent = 50.0;
            if (RandomHelp.RandomDouble(100) < redPercent)
            {
                return true;
            }
            return false;
        }

        public EChessType ChessType 
        { 
            get
            {
                return roundInfo.chessType;
            }

            set
            {
                roundInfo.chessType = value;
            }
        }

        public ERoomRoleState roleState
        {
            get
            {
                return _roleState;
            }
            // Every assignment, even one to the same state, restarts stateStartTime and with it
            // both countdowns.
            set
            {
                _roleState = value;
                stateStartTime = DateTime.Now;
            }
        }

        public bool IsSetChess
        {
            get
            {
                return roleState == ERoomRoleState.eSPS_SetChess;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return roleState== ERoomRoleState.eSPS_SetChess || roleState == ERoomRoleState.eSPS_WaitSettle;
            }
        }
        public bool IsWaitRoundState
        {
            get
            {
                if (roleState == ERoomRoleState.eSPS_WaitNextRound)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsLoadState
        {
            get
            {
                if (roleState == ERoomRoleState.eSPS_Load)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsOverloadState
        {
            get
            {
                if (roleState == ERoomRoleState.eSPS_Overload)
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsSettleState
        {
            get
            {
                if (roleState == ERoomRoleState.eSPS_Settle )
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// The timeout check runs only while setting a move; the robot is updated on every tick,
        /// whatever the state.
        /// </summary>
        public void OnTick()
        {
            if(IsSetChess)
            {
                CheckTickSetChess();
            }
            robot.Update();
        }

        /// <summary>
        /// Whole seconds left of the configured RemainSecond limit, counted from stateStartTime and
        /// truncated: a limit of 600 with the state started 100.4 seconds ago gives 499. Outside
        /// eSPS_SetChess the limit is 0, so the result is 0.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long leftSeconds = 0;
                if (IsSetChess)
                {
                    leftSeconds = StaticDataMgr.GetInstance().xmlData.chineseChessConfig.RemainSecond;
                }
                DateTime stateEndTime = stateStartTime.AddSeconds(leftSeconds);
                if (DateTime.Now < stateEndTime)
                {
                    return (int)(stateEndTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same countdown as RemainSecond, but measured against the remainRoundSecond field instead
        /// of the configured limit. A field of 0 gives 0 at once, so a role in eSPS_SetChess with
        /// remainRoundSecond still at 0 is settled on its next tick.
        /// </summary>
        public int RemainRoundSecond
        {
            get
            {
                long leftSeconds = 0;
                if (IsSetChess)
                {
                    leftSeconds = remainRoundSecond;
                }
                DateTime stateEndTime = stateStartTime.AddSeconds(leftSeconds);
                if (DateTime.Now < stateEndTime)
                {
                    return (int)(stateEndTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Settles only once one of the countdowns is 0, and returns without settling when
        /// GetExRole finds no role. A robot whose RemainSecond ran out is written as winner by its
        /// own roleid; every other case writes the roleid of the role GetExRole returns. Both cases
        /// use eSTT_OverRemainSecond.
        /// </summary>
        void CheckTickSetChess()
        {
            if(RemainSecond>0 && RemainRoundSecond>0)
            {
                return;
            }   
            ChineseChessOnlineRole role = m_room.GetExRole(roleid);
            if (role == null)
            {
                return;
            }

            if(bRobot && RemainSecond==0)
            {
                m_room.roundInfo.settleInfo.winRoleId = roleid;
            }
            else
            {
                m_room.roundInfo.settleInfo.winRoleId = role.roleid;
            }            
            m_room.roundInfo.settleInfo.settleType = ESettleType.eSTT_OverRemainSecond;
            m_room.Settle();
        }

        /// <summary>
        /// Builds a new snapshot on each read. In eSPS_SetChess it carries the live countdowns; in
        /// eSPS_WaitSettle it carries a fixed 60 and the raw remainRoundSecond field; in other
        /// states both values are left unset.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo roomRoleInfo = new stRoomRoleInfo();
                roomRoleInfo.roleid = roleid;
                roomRoleInfo.chessType = ChessType;
                roomRoleInfo.roleState = roleState;
                if (roleState == ERoomRoleState.eSPS_SetChess)
                {
                    roomRoleInfo.remainSecond = RemainSecond;
                    roomRoleInfo.remainRoundSecond = RemainRoundSecond;
                }
                else if (roleState == ERoomRoleState.eSPS_WaitSettle)
                {
                    roomRoleInfo.remainSecond = 60;
                    roomRoleInfo.remainRoundSecond = remainRoundSecond;
                }                
 
                return roomRoleInfo;
            }
        }

        /// <summary>
        /// A robot gets the message queued for its next Update; a human gets it through their
        /// player grain, and that call is not awaited.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                robot.SendMsgToRobot((ProtoMsg)proto);
            }
            else
            {
                IPlayerGrain grain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                grain.SendMsgToPlayer((ProtoMsg)proto);
            }                
        }

        /// <summary>
        /// Broadcasts to the whole room whose turn it is; for a robot it adds limitDepth from the
        /// robot config, looked up by robotRaceRank.
        /// </summary>
        public void SendNeedSetChessNtfToAll()
        {
            ChineseChessOnlineNeedSetChessNtf nft = new ChineseChessOnlineNeedSetChessNtf();
            nft.roleid = roleid;
            nft.remainSecond = RemainSecond;
            nft.remainRoundSecond = remainRoundSecond;
            if(bRobot)
            {
                nft.limitDepth = StaticDataMgr.GetInstance().raceRobotChineseChessConfig.GetLimitDepth((uint)robotRaceRank);
            }
            m_room.SendRoomMsg(nft);
        }

        /// <summary>
        /// Only humans are returned to their play state; for robots nothing happens.
        /// </summary>
        public void HandleLeaveRoom()
        {
            if (bRobot)
            {
                return;
            }

            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            player.EnterPlayState();
        }

        /// <summary>
        /// A robot just gets the room's settle info in its inbox. For a human, the rank position is
        /// read before CheckRankChange so that it holds the pre-round standing, and the win count
        /// is recorded without waiting.
        /// </summary>
        public async Task SendSettleNtf()
        {
            if(bRobot)
            {
                ChineseChessOnlineRoundSettleNtf settleNtf = new ChineseChessOnlineRoundSettleNtf();
                settleNtf.settleInfo = m_room.roundInfo.settleInfo;
                SendMsgToClient(settleNtf);
            }
            else
            {
                stSettleInfo settleInfo = m_room.roundInfo.settleInfo;

                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                IPlayerRankRaceGrain playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());
                //排行统计

                bool bWin = settleInfo.winRoleId == roleid;
                RankPosInfo oldRankPos = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.eGameType_ChineseChessOnline, roleid);
                await playerRankRace.CheckRankChange(EGameType.eGameType_ChineseChessOnline, bWin, oldRankPos);
                if(bWin)
                {
                    _ = playerRankRace.RecordWinCount(EGameType.eGameType_ChineseChessOnline, true);
                }
                else
                {
                    _ = playerRankRace.RecordWinCount(EGameType.eGameType_ChineseChessOnline, false);
                }
                ChineseChessOnlineRoundSettleNtf settleNtf = new ChineseChessOnlineRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;
                // bUpRace comes from the pre-round position and is written into the settle info
                // taken from the room.
                settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();

                RankPosInfo posInfo;
                // A lost promotion round reports the pre-round position; every other case reads
                // the position again after the rank change.
                if (oldRankPos.BUpRace() && !bWin)
                    posInfo = oldRankPos;
                else
                    posInfo = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.eGameType_ChineseChessOnline, roleid);
                settleNtf.selfRankPos = posInfo;
                settleNtf.winCount = await playerRankRace.GetConsecutiveWinCount(EGameType.eGameType_ChineseChessOnline);
                settleNtf.currentRaceSeason = await GrainFactory.GetGrain<IRank>(0).CurrentRaceSeason();
                _ = player.SendMsgToPlayer((ProtoMsg)settleNtf);
            }
        }

        /// <summary>
        /// Only humans produce the game-start event, which is sent in single mode with this role
        /// alone.
        /// </summary>
        public void RecordGameStart()
        {
            if (bRobot)
            {
                return;
            }

            EventPlayGameRoles evt = new EventPlayGameRoles();
            evt.gameType =  EGameType.eGameType_ChineseChessOnline;
            evt.playeModle = EPlayeModle.eSingle;
            evt.setTotalRoles.Add(roleid);

            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }

        /// <summary>
        /// Robots are also looked up through a player grain, and are then always reported as
        /// online.
        /// </summary>
        public async Task<Protocols.stRoleItem> GetRoleInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            Protocols.stRoleItem roleInfo = await player.GetRoleInfo();
            if(bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }
    }
}
