/*
 * GobangOnlineRole is the protobuf-serializable per-seat state of one player, human or robot, in
 * an online Gobang room, and RoomRoundInfo is the room's shared board, move counter and settlement
 * data. A role is built with a grain factory and must then get Init with its room before any
 * member that reaches m_room is used. The room drives OnTick, which enforces the move timers and,
 * once one runs out, awards the win to the role that GetExRole returns and settles the room.
 * Outgoing messages go either to the in-process robot or to the player's grain. Settlement reads
 * rank data from rank grains and reports it to the player.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using GameLib;
using Microsoft.Extensions.Logging;
using ProtoBuf;
using Protocols;
using Protocols.Gobang;
using Protocols.GobangOnline;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using Config;
using SharpDX;
using StaticData;

namespace GobangPk
{
    [ProtoContract]
    public class GobangOnlineRole
    {
        /// <summary>
        /// Not a ProtoMember, so it is not serialized; only the constructor sets it.
        /// </summary>
        private IGrainFactory GrainFactory = null;

        [ProtoMember(1)]
        public ulong roleid { get ; set ; }

        [ProtoMember(2)]
        public string nickName = "";

        [ProtoMember(3)]
        public ESeatPosition direction = ESeatPosition.black;

        /// <summary>
        /// Serialized as the backing field, so deserializing does not go through the roleState
        /// setter and does not reset stateStartTime.
        /// </summary>
        [ProtoMember(4)]
        private ERoomRoleState _roleState = ERoomRoleState.NotSet;

        [ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();

        /// <summary>
        /// Reset on every roleState assignment; RemainSecond and RemainRoundSecond count down from
        /// it.
        /// </summary>
        [ProtoMember(6)]
        public DateTime stateStartTime = DateTime.MinValue;

        /// <summary>
        /// Round time budget, stored by SetChess after each successful move. Example: 100 is
        /// stored, then 30 seconds pass in the next SetChess turn, so RemainRoundSecond gives 70.
        /// If the role is not in SetChess when it is stored, it becomes 0.
        /// </summary>
        [ProtoMember(7)]
        public int remainRoundSecond = 0;

        [ProtoMember(8)]
        public bool bRobot = false;

        [ProtoMember(9)]
        public GobangOnlineRobot robot = new GobangOnlineRobot();

        [ProtoMember(10)]
        public int raceTotalPosition = 0;

        public GobangOnlineRole(IGrainFactory GrainFactory) 
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Must run before OnTick, SetChess or anything else that uses m_room. It also binds the
        /// robot to this room and role.
        /// </summary>
        public void Init( GobangOnlineRoom room )
        {
            m_room = room;
            robot.Init(room, this);
        }

        /// <summary>
        /// Reads raceTotalPosition from the role GetExRole returns for this roleid, not from this
        /// role. The value is capped at 30, so 45 gives 30. It returns 0 when no such role exists.
        /// </summary>
        public int robotRaceRank
        {
            get {
                GobangOnlineRole role = m_room.GetExRole(roleid);
                if (role != null)
                {
                    return role.raceTotalPosition > 30 ? 30 : role.raceTotalPosition; 
                }
                return 0;
            }
        }
        /// <summary>
        /// Humans use a 50 percent threshold. Robots use f_blackPercent from the config row keyed
        /// by robotRaceRank, and keep 50 if no row is found. It returns true when the random draw
        /// from RandomDouble(100d) is below the threshold.
        /// </summary>
        public bool IsHitBalckPercent()
        {
            double blackPercent = 50d;
            if (bRobot)
            {
                t_race_robot_gobang rrg = StaticDataMgr.GetInstance().raceRobotGobangConfig.GetConfig((uint)robotRaceRank);
                if (rrg != null)
                {
                    blackPercent = rrg.f_blackPercent;
                }
            }
            if ( Utility.RandomHelp.RandomDouble(100d) < blackPercent )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stored inside roundInfo, so the colour serializes with the role's moves.
        /// </summary>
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
            get{ return _roleState; }
            set
            {
                _roleState = value;
                stateStartTime = DateTime.Now;
            }
        }

        public bool IsSetChess { get { return roleState == ERoomRoleState.SetChess; } }
        /// <summary>
        /// True both on this role's turn and while it waits for the other side.
        /// </summary>
        public bool IsPlaying { get { return roleState == ERoomRoleState.SetChess || roleState == ERoomRoleState.WaitOtherSetChess; } }

        public bool IsWaitRoundState
        {
            get
            {
                if (roleState == ERoomRoleState.WaitRoundRes)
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
                if (roleState == ERoomRoleState.Overload)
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
                if (roleState == ERoomRoleState.EnterSettle)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The timeout check runs only in SetChess. robot.Update runs on every tick, for humans as
        /// well.
        /// </summary>
        public void OnTick()
        {
            if (IsSetChess)
            {
                CheckTickSetChess();
            }

            robot.Update();
        }
        /// <summary>
        /// Per-move limit from gobangConfig.RemainSecond, counted from stateStartTime. Outside
        /// SetChess the budget is 0, so the value is 0. The int cast truncates, so 4.9 seconds left
        /// reads as 4.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long setChessSecond = 0;
                if (IsSetChess)
                {
                    setChessSecond = StaticDataMgr.GetInstance().xmlData.gobangConfig.RemainSecond;
                }
                DateTime canSetChessTime = stateStartTime.AddSeconds(setChessSecond);
                if (DateTime.Now < canSetChessTime)
                {
                    return (int)(canSetChessTime - DateTime.Now).TotalSeconds;
                }

                return 0;
            }
        }

        /// <summary>
        /// Same countdown as RemainSecond, but the budget is the stored remainRoundSecond rather
        /// than the config limit.
        /// </summary>
        public int RemainRoundSecond
        {
            get
            {
                long setChessSecond = 0;
                if (IsSetChess)
                {
                    setChessSecond = remainRoundSecond;
                }
                DateTime canSetChessTime = stateStartTime.AddSeconds(setChessSecond);
                if (DateTime.Now < canSetChessTime)
                {
                    return (int)(canSetChessTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }
        /// <summary>
        /// Either timer reaching 0 ends the game. The win goes to the role GetExRole returns, and
        /// the room settles. If there is no such role nothing happens, and the check repeats on the
        /// next tick. Because of truncation, the timeout fires once less than a whole second
        /// remains.
        /// </summary>
        private void CheckTickSetChess()
        {
            if (RemainSecond != 0 && RemainRoundSecond != 0 )
            {
                return;
            }

            GobangOnlineRole otherRole = m_room.GetExRole(roleid);
            if( otherRole == null )
            {
                return;
            }
            m_room.roundInfo.settleInfo.winRoleId = otherRole.roleid;
            m_room.Settle();
        }

        /// <summary>
        /// Builds a new snapshot on each read.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo info = new stRoomRoleInfo();
                info.roleid = roleid;
                info.direction = direction;
                info.roleState = roleState;
                return info;
            }
            
        }

        /// <summary>
        /// Robots get the proto in-process. Humans get it through their player grain, keyed by
        /// roleid as a string, and the call is not awaited.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto) 
        {
            if (bRobot)
            {
                robot.SendMsgToRobot(proto);
                return;
            }
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            player.SendMsgToPlayer(proto);
        }

        /// <summary>
        /// CheckLink runs before the stone is placed, so it sees the board without this move. The
        /// tuple's third item, named score, carries the new chessid, which is 0 when placement
        /// fails. IsWin is the CheckLink result whether or not placement succeeded.
        /// </summary>
        public (bool SetSuccess, bool IsWin, uint score)   SetChess( int x, int y )
        {
            bool bLink = m_room.CheckLink(x, y,ChessType);
            bool bSetSuccess = m_room.SetChess(x, y, ChessType);
            uint chessid = 0;
            if (bSetSuccess)
            {
                // Room-wide counter that advances only on success, so the first move after Clear
                // gets 1.
                ++m_room.roundInfo.chessid;
                chessid = m_room.roundInfo.chessid;
                roundInfo.SetChessPos(x, y);
                remainRoundSecond = RemainRoundSecond;
            }
            return (bSetSuccess, bLink, chessid);
        }

        /// <summary>
        /// Takes back this role's last move. If this role is in SetChess, it also takes back the
        /// other role's last move, so two stones come back. When that other role or its move is
        /// missing, it returns before the removal loop, so the board is left as it was. Removal
        /// stops at the first failing m_room.RegretChess, but the full list is still returned.
        /// </summary>
        public List<stChessPosition> RegretChess()
        {
            List<stChessPosition> chessList = new List<stChessPosition>();
            stChessPosition pos = roundInfo.GetLastChessPos();
            if (pos != null)
            {
                chessList.Add(pos);
            }
            if (roleState == ERoomRoleState.SetChess)
            {
                GobangOnlineRole otherRole = m_room.GetExRole(roleid);
                if (otherRole == null)
                {
                    return chessList;
                }
                stChessPosition temPos = otherRole.roundInfo.GetLastChessPos();
                if (temPos == null)
                {
                    return chessList;
                }
                chessList.Add(temPos);
            }
            foreach( stChessPosition item in chessList)
            {
                if (!m_room.RegretChess(item.x, item.y))
                {
                    return chessList;
                }
            }
            return chessList;
        }

        /// <summary>
        /// Broadcast to the whole room. remainSecond is computed live, while remainRoundSecond is
        /// the stored field, not the live property.
        /// </summary>
        public void SendNeedSetChessNtf()
        {
            GobangOnlineNeedSetChessNtf ntf = new GobangOnlineNeedSetChessNtf();
            ntf.roleid = roleid;
            ntf.remainSecond = RemainSecond;
            ntf.remainRoundSecond = remainRoundSecond;
            m_room.SendRoomMsg(ntf);
        }

        /// <summary>
        /// Only humans are put back into play state on their player grain.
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
        /// Robots receive only the settleInfo. For humans, the old rank position is read before
        /// CheckRankChange is awaited, and RecordWinCount is started without being awaited.
        /// </summary>
        public async Task SendSettleNtf()
        {
            if (bRobot)
            {
                GobangOnlineRoundSettleNtf ntf = new GobangOnlineRoundSettleNtf();

                ntf.settleInfo = m_room.roundInfo.settleInfo;
                SendMsgToClient(ntf);
                return;
            }
            GobangOnlineRoundSettleNtf settleNtf = new GobangOnlineRoundSettleNtf();

            stSettleInfo settleInfo = m_room.roundInfo.settleInfo;
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            IPlayerRankRaceGrain playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());

            bool bWin = settleInfo.winRoleId == roleid;
            RankPosInfo oldRankPos = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.EGameType_GobangOnline, roleid);
            await playerRankRace.CheckRankChange(EGameType.EGameType_GobangOnline, bWin, oldRankPos);
            if (bWin)
            {
                var t1 = playerRankRace.RecordWinCount(EGameType.EGameType_GobangOnline, true);
            }
            else
            {
                var t2 = playerRankRace.RecordWinCount(EGameType.EGameType_GobangOnline, false);
            }
            settleNtf.settleInfo = settleInfo;
            settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();
            // If the old position was in the up-race and this role lost, the old position is
            // reported. Otherwise the rank grain is queried again after the rank change.
            settleNtf.selfRankPos = oldRankPos.BUpRace() && !bWin ? oldRankPos : await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.EGameType_GobangOnline, roleid); ;
            settleNtf.winCount = await playerRankRace.GetConsecutiveWinCount(EGameType.EGameType_GobangOnline);
            settleNtf.currentRaceSeason = await GrainFactory.GetGrain<IRank>(0).CurrentRaceSeason();
            var t3 = player.SendMsgToPlayer(settleNtf);
        }

        /// <summary>
        /// Robots produce no event. Humans send a ranked-mode EventPlayGameRoles holding only their
        /// own roleid to event sender grain 0, and the call is not awaited.
        /// </summary>
        public void RecordGameStart()
        {
            if (bRobot)
            {
                return;
            }
            EventPlayGameRoles ev = new EventPlayGameRoles();
            ev.gameType = EGameType.EGameType_GobangOnline;
            ev.playeModle = EPlayeModle.PM_Rank;
            ev.setTotalRoles.Add(roleid);

            IEventSender eventSender = GrainFactory.GetGrain<IEventSender>(0);
            eventSender.SendEvent(ev);

            
        }

        /// <summary>
        /// Queries the player grain even for a robot's roleid, then forces isOnline to true for
        /// robots.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            stRoleItem roleInfo = await player.GetRoleInfo();
            if (bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }

        /// <summary>
        /// Set only by Init and null before it.
        /// </summary>
        public GobangOnlineRoom m_room;
        
    }

    /// <summary>
    /// Keeps the board as a flat array for serialization, plus a lazily built two-dimensional view
    /// of it.
    /// </summary>
    [ProtoContract]
    public class RoomRoundInfo
    {
        private EChessType[,] chessTypes;
        /// <summary>
        /// The getter rebuilds the 2D view from chessTypesArray when it is null, as after
        /// deserialization, since chessTypes is not serialized. The setter writes the flat array
        /// back from the new 2D value.
        /// </summary>
        public EChessType[,] ChessTypes
        {
            get
            {
                if (chessTypes == null)
                {
                    chessTypes = HelpAsset.GobangHelp.GobangHelp.GetChessTypes(chessTypesArray);
                }
                return chessTypes;
            }
            set
            {
                chessTypes = value;
                chessTypesArray = HelpAsset.GobangHelp.GobangHelp.SetChessTypes(chessTypes);
            }
        }

        /// <summary>
        /// Gives a new empty 15 by 15 board, rebuilds both views and clears settleInfo. It resets
        /// chessid so the next successful move is numbered 1.
        /// </summary>
        public void Clear()
        {
            chessTypesArray = new EChessType[15 * 15];
            chessTypes = HelpAsset.GobangHelp.GobangHelp.GetChessTypes(chessTypesArray);
            settleInfo.Clear();
            chessid = 0;
        }

        [ProtoMember(1)]
        public stSettleInfo settleInfo = new stSettleInfo();

        /// <summary>
        /// 225 cells, one per board point.
        /// </summary>
        [ProtoMember(2)]
        public EChessType[] chessTypesArray = new EChessType[15 * 15];

        [ProtoMember(3)]
        public uint chessid = 0;
    }
}
