/*
 * Tracks one participant in a two-player star-removal match: their load/play/settle state, their
 * current star layout, combo count and running score. The owning room creates it, calls Init, then
 * drives it through OnTick and the client-event handlers. Every assignment to roleState restarts
 * the state timer, and the 10-second loading timeout is measured from that. Outgoing messages go
 * to the local robot for bots, or to the player grain keyed by roleid for humans. At settlement it
 * either forwards the room's shared settle info, or for ranked human matches first updates rank
 * and win records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using ProtoBuf;
using Protocols;
using Protocols.StarlistOnline;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;

namespace StarlistPk
{
    [ProtoContract]
    public class StarlistOnlineRole
    {
        /// <summary>
        /// Grain factory passed in by the room; every player, rank and event grain lookup goes
        /// through it.
        /// </summary>
        IGrainFactory GrainFactory;
        /// <summary>
        /// Back-reference set by Init and used for opponent lookup, load completion and settle
        /// info, so Init must run before OnTick, robotRaceRank or SendSettleNtf.
        /// </summary>
        public StarlistOnlineRoom m_room;
        [ProtoMember(1)]
        public UInt64 roleid { get; set; }
        [ProtoMember(2)]
        public string nickName = string.Empty;

        /// <summary>
        /// 角色状态
        /// </summary>
        [ProtoMember(3)]
        private ERoomRoleState _roleState;

        /// <summary>
        /// 回合信息
        /// </summary>
        [ProtoMember(4)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();

        /// <summary>
        /// 状态开始时间
        /// </summary>
        [ProtoMember(5)]
        public DateTime stateStartTime = DateTime.MinValue;

        /// <summary>
        /// 机器人标记
        /// </summary>
        [ProtoMember(6)]
        public bool bRobot = false;

        /// <summary>
        /// 机器人
        /// </summary>
        [ProtoMember(7)]
        public StarlistOnlineRobot robot = new StarlistOnlineRobot();


        /// <summary>
        /// 该房间的总位置
        /// </summary>
        [ProtoMember(8)]
        public int raceTotalPosition = 0;

        /// <summary>
        /// Only stores the factory; the room still has to call Init and set roleid before the role
        /// can be used.
        /// </summary>
        public StarlistOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        public void Init(StarlistOnlineRoom room)
        {
            m_room = room;
            //机器人初始化
            robot.Init(room, this);
        }

        /// <summary>
        /// Reads the opponent's race position (GetExRole returns the first role whose id differs
        /// from this one) and caps it at 30, e.g. 42 becomes 30 and 17 stays 17; returns 0 when no
        /// other role exists.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                StarlistOnlineRole otherRole = m_room.GetExRole(roleid);
                if (otherRole != null)
                {
                    return otherRole.raceTotalPosition > 30 ? 30 : otherRole.raceTotalPosition;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// 房间角色状态
        /// </summary>
        public ERoomRoleState roleState
        {
            get => _roleState;
            // Stamping stateStartTime here is what RemainSecond counts from, so even re-assigning
            // the same state restarts the timer.
            set
            {
                _roleState = value;
                stateStartTime = System.DateTime.Now;
            }
        }


        /// <summary>
        /// 是否处于玩耍状态
        /// </summary>
        public bool IsPlaying => roleState == ERoomRoleState.PLAY;


        /// <summary>
        /// 是否处于加载状态
        /// </summary>
        public bool IsLoadState
        {
            get
            {
                if (roleState != ERoomRoleState.LOAD) return false;
                return true;
            }
        }


        /// <summary>
        /// 是否处于配置超时状态
        /// </summary>
        public bool IsOverloadState
        {
            get
            {
                if (roleState != ERoomRoleState.OVER_LOAD) return false;
                return true;
            }
        }


        /// <summary>
        /// 是否处于结算状态
        /// </summary>
        public bool IsSettleState
        {
            get
            {
                if (roleState != ERoomRoleState.SETTLE) return false;
                return true;
            }
        }


        /// <summary>
        /// Runs every room tick, robots included, and only checks loading while the role is still
        /// in LOAD.
        /// </summary>
        public void OnTick()
        {
            //如果机器人启动了
            robot.Update();

            if (IsLoadState)
            {
                //自我检测加载
                CheckTickLoading();
            }
        }


        /// <summary>
        /// Once the load window runs out, finishes loading on the client's behalf, so a client that
        /// never reports readiness cannot stall the room.
        /// </summary>
        void CheckTickLoading()
        {
            if (RemainSecond != 0) return;
            m_room.OnClientLoadFinish(roleid);
        }


        /// <summary>
        /// 填充当前角色状态的剩余秒数，仅加载状态需要
        /// </summary>
        public int RemainSecond
        {
            // Only LOAD gets a 10-second window; in any other state endTime equals stateStartTime,
            // which is already past, so the result is 0. The cast truncates, so with 0.6 s left it
            // already returns 0 and the forced load finish fires.
            get
            {
                long totalSecond = 0;

                if (IsLoadState)
                {
                    totalSecond = 10;
                }

                DateTime endTime = stateStartTime.AddSeconds(totalSecond);
                if (DateTime.Now < endTime)
                {
                    return (int)(endTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }


        /// <summary>
        /// Builds a fresh snapshot for RoomInfo; the star list is shared by reference, not copied.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo roomRoleInfo = new stRoomRoleInfo();
                roomRoleInfo.roleid = roleid;
                roomRoleInfo.roleState = roleState;

                roomRoleInfo.starLst = roundInfo.starLst;
                roomRoleInfo.totalScore = roundInfo.totalScore;

                return roomRoleInfo;
            }
        }

        /// <summary>
        /// The message is cast to ProtoMsg on both paths, so callers must pass a ProtoMsg-derived
        /// body.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                robot.SendMsgToRobot((ProtoMsg)proto);
            }
            else
            {
                IPlayerGrain playerGrain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                playerGrain.SendMsgToPlayer((ProtoMsg)proto);
            }
        }
        /// <summary>
        /// 发送离开房间消息到客户端
        /// </summary>
        public void HandleLeaveRoom()
        {
            if (bRobot)
            {
            }
            else
            {
                IPlayerGrain playerGrain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                playerGrain.EnterPlayState();
            }
        }

        /// <summary>
        /// Race rooms and robots get only the room's settle info. Ranked human games read the rank
        /// position before the result, apply the win or loss, then send the updated position. When
        /// the old position reports BUpRace and the player lost, the old position is sent instead
        /// of a fresh lookup.
        /// </summary>
        public async Task SendSettleNtf()
        {
            if (m_room.config.bRace || bRobot)
            {
                StarlistOnlineRoundSettleNtf settleNtf = new StarlistOnlineRoundSettleNtf();
                settleNtf.settleInfo = m_room.roundInfo.settleInfo;
                this.SendMsgToClient(settleNtf);
            }
            else
            {
                stSettleInfo settleInfo = m_room.roundInfo.settleInfo;

                IPlayerGrain playerGrain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                IPlayerRankRaceGrain playerRankRaceGrain = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());

                bool bWin = settleInfo.winRoleId == roleid;
                // Read before CheckRankChange so the pre-game position can be compared with the
                // result.
                RankPosInfo rankPosInfoOld = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.AD_STARLIST_PK, roleid);
                await playerRankRaceGrain.CheckRankChange(EGameType.AD_STARLIST_PK, bWin, rankPosInfoOld);
                //记录胜负
                if (bWin)
                {
                    playerRankRaceGrain.RecordWinCount(EGameType.AD_STARLIST_PK, true);
                }
                else
                {
                    playerRankRaceGrain.RecordWinCount(EGameType.AD_STARLIST_PK, false);
               }

                StarlistOnlineRoundSettleNtf settleNtf = new StarlistOnlineRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;
                settleNtf.settleInfo.bUpRace = rankPosInfoOld.BUpRace();
                settleNtf.selfRankPos = rankPosInfoOld.BUpRace() && !bWin ? rankPosInfoOld : await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.AD_STARLIST_PK, roleid);
                int winCount = await playerRankRaceGrain.GetConsecutiveWinCount(EGameType.AD_STARLIST_PK);
                settleNtf.winCount = winCount;
                int raceSeason = await GrainFactory.GetGrain<IRank>(0).CurrentRaceSeason();
                settleNtf.currentRaceSeason = raceSeason;
                playerGrain.SendMsgToPlayer(settleNtf);
            }
        }

        /// <summary>
        /// Robots are skipped, so only human players produce a P2P game-start event.
        /// </summary>
        public void RecordGameStart()
        {
            if (bRobot) return;

            EventPlayGameRoles eventGame = new EventPlayGameRoles();
            eventGame.gameType = EGameType.AD_STARLIST_PK;
            eventGame.playeModle = EPlayeModle.P2P;
            eventGame.setTotalRoles.Add(roleid);
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventGame);
        }

        /// <summary>
        /// Robots are also looked up through the player grain by their id; their result is then
        /// forced to show them as online.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()
        {
            IPlayerGrain playerGrain = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            stRoleItem roleInfo = await playerGrain.GetRoleInfo();

            if (bRobot)
            {
                roleInfo.isOnline = true;
            }

            return roleInfo;
        }

        /// <summary>
        /// Replaces the star layout with the client's list, then updates the combo: a combo move
        /// adds 1 and any other move resets it to 0. The score uses the updated combo, e.g. combo 7
        /// plus a combo move gives 8, which doubles the points.
        /// </summary>
        public (int score,int totalScore) Remove(List<StarBlockType> starLst, int count, bool bCombo)
        {
            roundInfo.starLst = starLst;
            if (bCombo) roundInfo.combo++;
            else roundInfo.combo = 0;
            int score = GetScore(count, roundInfo.combo);
            roundInfo.totalScore += score;
            return (score, roundInfo.totalScore);
        }

        public void Change(List<StarBlockType> starLst)
        {
            roundInfo.starLst = starLst;
        }

        /// <summary>
        /// Fewer than 3 stars score nothing. Three stars give 30, and each extra star adds 20, 25,
        /// 30 and so on, e.g. count 5 gives 30+20+25=75. Combo 8–14 doubles that, 15–24 triples it
        /// and 25+ quadruples it, so 5 stars at combo 15 give 225.
        /// </summary>
        public int GetScore(int count,int combo)
        {
            if (count < 3) return 0;
            int score = 30;
            for (int i = 1; i <= count - 3; i++)
            {
                score += 20 + (i - 1) * 5;
            }

            if (combo >= 8 && combo < 15)
            {
                score = score * 2;
            }
            else if (combo >= 15 && combo < 25)
            {
                score = score * 3;
            }
            else if (combo >= 25)
            {
                score = score * 4;
            }
            return score;
        }

    }
}
