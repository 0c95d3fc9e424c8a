/*
 * Holds one participant of a two-player scissors/paper/stone room: its id, name, per-round choice,
 * win count, robot flag and a state whose setter timestamps every change. The owning
 * FingerOnlineRoom builds each role and calls Init to link the role back to it. The room then
 * drives the role through OnTick, and a role left in Load for ten seconds is reported to the room
 * as loaded. Outgoing messages go either to the attached robot or to the player's grain. At
 * settlement, human players in non-race rooms get rank, streak and season data gathered from rank
 * grains, while race rooms and robots just receive the room's settle info.
 */
using System;
using System.Threading.Tasks;
using Logger;
using ProtoBuf;

using Event;
using Protocols;
using Protocols.Rank;
using Protocols.FingerOnline;
using GameLib;
using Orleans;

using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;

namespace FingerPk
{
    /// <summary>
    /// GrainFactory and m_room carry no ProtoMember tag, so they are not part of the serialized
    /// state and must come from the constructor and Init.
    /// </summary>
    [ProtoContract]
    public class FingerOnlineRole
    {
        IGrainFactory GrainFactory;

        public FingerOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }


        /// <summary>
        /// Must run before any member that reads m_room, such as robotRaceRank, CheckTickLoading
        /// and SendSettleNtf. It also hands the room and this role to the robot.
        /// </summary>
        public void Init(FingerOnlineRoom room)
        {
            m_room = room;
            robot.Init(room, this);
        }

        [ProtoMember(1)]
        public ulong roleid { get; set; }

        /// <summary>
        /// Gives the opponent's raceTotalPosition capped at 30, or 0 when the room holds no other
        /// role. For example, an opponent at 45 gives 30 and one at 12 gives 12.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                var exRole = m_room.GetExRole(roleid);
                if (exRole != null)
                {
                    return exRole.raceTotalPosition > 30 ? 30 : exRole.raceTotalPosition;
                }
                return 0;
            }
        }

        public FingerOnlineRoom m_room;

        [ProtoMember(2)]
        public string nickName = "";
        [ProtoMember(3)]
        ERoomRoleState _roleState = ERoomRoleState.None;

        /// <summary>
        /// Setting the state also restarts stateStartTime, so RemainSecond counts from the latest
        /// assignment, even when the same state is assigned again.
        /// </summary>
        public ERoomRoleState roleState
        {
            get
            {
                return _roleState;
            }
            set
            {
                _roleState = value;
                stateStartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// True in either hand-out state, meaning a round is running for this role.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return roleState == ERoomRoleState.Handout || roleState == ERoomRoleState.HandoutOver;
            }
        }

        public bool IsLoadState
        {
            get
            {
                if (roleState != ERoomRoleState.Load) return false;
                return true;
            }
        }

        public bool IsOverloadState
        {
            get
            {
                if (roleState != ERoomRoleState.Overload) return false;
                return true;
            }
        }

        public bool IsSettleState
        {
            get
            {
                if (roleState != ERoomRoleState.Settle) return false;
                return true;
            }
        }

        [ProtoMember(4)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();
        [ProtoMember(5)]
        public DateTime stateStartTime = DateTime.MinValue;
        [ProtoMember(6)]
        public bool bRobot = false;
        [ProtoMember(7)]
        public FingerOnlineRobot robot = new FingerOnlineRobot();
        [ProtoMember(8)]
        public int raceTotalPosition = 0;
        [ProtoMember(9)]
        public int winCount = 0;

        /// <summary>
        /// Called by the room on each tick. Only the Load state has a timeout here, while the robot
        /// is updated on every tick whatever the state.
        /// </summary>
        public void OnTick()
        {
            if (IsLoadState)
            {
                CheckTickLoading();
            }

            robot.Update();
        }

        /// <summary>
        /// Treats the role as loaded once the ten-second window has passed. OnClientLoadFinish
        /// moves the role out of Load, so this fires at most once per Load period.
        /// </summary>
        void CheckTickLoading()
        {
            if (RemainSecond == 0)
            {
                m_room.OnClientLoadFinish(roleid);
                return;
            }
        }

        /// <summary>
        /// Gives the whole seconds left in the current state's window, truncated: 10 seconds for
        /// Load and 0 for any other state. For example, 3.6 s into Load gives (int)6.4 = 6, and
        /// after 10 s it returns 0.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long seconds = 0;
                if (IsLoadState)
                {
                    seconds = 10;
                }

                DateTime maxEndTime = stateStartTime.AddSeconds(seconds);
                if (DateTime.Now < maxEndTime)
                {
                    return (int)(maxEndTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }

        /// <summary>
        /// Builds the snapshot used in room info: id, state, win count and the current round's
        /// finger choice.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo info = new stRoomRoleInfo();
                info.roleid = roleid;
                info.roleState = roleState;
                info.winCount = winCount;

                info.fingerType = roundInfo.fingerType;
                return info;
            }
        }

        /// <summary>
        /// Robots get the message in-process; humans get it through the player grain keyed by the
        /// role id as a string.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                robot.SendMsgToRobot((ProtoMsg)proto);
            }
            else
            {
                var playGrain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                playGrain.SendMsgToPlayer((ProtoMsg)proto);
            }
        }

        /// <summary>
        /// Only human players are sent back to the play state; robots return at once.
        /// </summary>
        public void HandleLeaveRoom()
        {
            if (bRobot) return;

            var playGrain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            playGrain.EnterPlayState();

        }

        /// <summary>
        /// Race rooms and robots get only the room's settle info, with no rank lookups.
        /// </summary>
        public async Task SendSettleNtf()
        {
            if (m_room.config.bRace || bRobot)
            {
                var settleNtf = new FingerOnlineRoundSettleNtf();
                settleNtf.settleInfo = m_room.settleInfo;

                SendMsgToClient(settleNtf);
            }
            else
            {
                var settleInfo = m_room.settleInfo;

                var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());

                var bWin = settleInfo.winRoleId == roleid;

                // Read before CheckRankChange, so it holds the rank position from before this
                // result.
                var oldRankPos = await GrainFactory.GetGrain<AdventureGrainInterfaces.IRank>(0).GetRaceRankPosInfoAsync(EGameType.Finger, roleid);

                await playerRankRace.CheckRankChange(EGameType.Finger, bWin, oldRankPos);

                if (bWin)
                {
                    _ = playerRankRace.RecordWinCount(EGameType.Finger, true);
                }
                else
                {
                    _ = playerRankRace.RecordWinCount(EGameType.Finger, false);
                }
                
                var settleNtf = new FingerOnlineRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;
                settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();

                RankPosInfo useRankPos;
                // A player in a promotion race who lost is shown the pre-match position. Every
                // other case re-reads the position after CheckRankChange has applied the result.
                if (oldRankPos.BUpRace() && !bWin)
                {
                    useRankPos = oldRankPos;
                }
                else
                {
                    useRankPos = await GrainFactory.GetGrain<AdventureGrainInterfaces.IRank>(0).GetRaceRankPosInfoAsync(EGameType.Finger, roleid);
                }

                settleNtf.selfRankPos = useRankPos;

                var winCount = await playerRankRace.GetConsecutiveWinCount(EGameType.Finger);
                settleNtf.winCount = winCount;

                var currentRaceSeason = await GrainFactory.GetGrain<AdventureGrainInterfaces.IRank>(0).CurrentRaceSeason();
                settleNtf.currentRaceSeason = currentRaceSeason;

                _ = player.SendMsgToPlayer(settleNtf);
            }
        }

        /// <summary>
        /// Robots record nothing; each human sends one one-versus-one play event naming only
        /// itself.
        /// </summary>
        public void RecordGameStart()
        {
            if (bRobot)
            {
                return;
            }

            var eventRecord = new EventPlayGameRoles();
            eventRecord.gameType = EGameType.Finger;
            eventRecord.playeModle = EPlayeModle.OneVsOne;
            eventRecord.setTotalRoles.Add(roleid);

            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventRecord);
        }

        /// <summary>
        /// Robots also resolve through a player grain keyed by their id, and their info is forced
        /// to report online.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()
        {
            var player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            var roleInfo = await player.GetRoleInfo();

            if (bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }
    }

    /// <summary>
    /// Room-level round timer. A startTime of DateTime.MinValue means no hand-out window is
    /// running, and the room's CheckHandOut then does nothing.
    /// </summary>
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public DateTime startTime = DateTime.MinValue;

        [ProtoMember(2)]
        public bool bShowHand = false;

        public void Clear()
        {
            bShowHand = false;
            startTime = DateTime.MinValue;
        }
    }


}
