/*
 * Holds one player's or bot's state in a link-match room: its id, a state with the time it began,
 * and per-round tiles and pair count. The room's tick calls OnTick, which steps the robot and,
 * while loading, reports load finish once a ten-second allowance runs out. Outgoing messages go to
 * the robot's queue for bots or to the player grain for people. Settlement either sends the room's
 * result as it is (race rooms or bots), or first updates rank and win records through rank grains
 * and then adds rank position, win streak and season. Remove clears tile positions and counts
 * finished pairs.
 */
using GameLib;
using Orleans;
using Protocols;
using System;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using System.Collections.Generic;
using AdventureGrainInterfaces.PlayerGrain;
using Log;
using ProtoBuf;
using Protocols.LinkOnline;

namespace LinkPk
{
    //房间内的角色服务数据
    [ProtoContract]
    public class RoleRoundInfo
    {
        /// <summary>
        /// A removed position is set to FruitType.None rather than dropped, so every index keeps
        /// pointing at the same board cell.
        /// </summary>
        [ProtoMember(1)]
        public List<FruitType> fruitTypeList = new List<FruitType>();      // 剩余列表
        /// <summary>
        /// Incremented once per accepted Remove call, however many indices that call held.
        /// </summary>
        [ProtoMember(2)]
        public int finishPair = 0;      // 已经完成



        public void Clear()
        {
            fruitTypeList.Clear();
            finishPair = 0;
        }
    }

    [ProtoContract]
    public class LinkOnlineRole
    {
        /// <summary>
        /// Not serialized; it is set only by the constructor.
        /// </summary>
        IGrainFactory GrainFactory;

        /// <summary>
        /// Not serialized; Init must set it before any member that reads the room is used.
        /// </summary>
        public LinkOnlineRoom m_room;

        [ProtoMember(1)]
        public ulong roleid { get; set; }                       //角色id

        [ProtoMember(2)]
        public string nickName = "";                    //角色昵称

        [ProtoMember(3)]
        private ERoomRoleState _roleState = ERoomRoleState.None;     //角色状态

        [ProtoMember(4)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();     //本局信息


        [ProtoMember(5)]
        public DateTime stateStartTime = DateTime.MinValue;     //状态开始时间
        [ProtoMember(6)]
        public bool bRobot = false;                         //是否是机器人

        [ProtoMember(7)]
        public LinkOnlineRobot robot = new LinkOnlineRobot();

        [ProtoMember(8)]
        public int raceTotalPosition = 0;//排位标准分

        public LinkOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        public void Init(LinkOnlineRoom room)
        {
            m_room = room;
            robot.Init(room, this);
        }

        public int robotRaceRank
        {
            get
            {
                // Uses the raceTotalPosition of the role that GetExRole returns for this id,
                // capped at 30, or 0 when none is returned; for example, 45 gives 30.
                LinkOnlineRole role = m_room.GetExRole(roleid);
                if (role != null)
                {
                    return role.raceTotalPosition > 30 ? 30 : role.raceTotalPosition;
                }
                return 0;
            }
        }

        #region 状态
        //状态
        public ERoomRoleState roleState
        {
            get
            {
                return _roleState;
            }
            set
            {
                _roleState = value;
                // Every assignment, even to the same state, restarts stateStartTime and so
                // restarts the RemainSecond countdown.
                stateStartTime = DateTime.Now;
            }
        }

        //正在玩游戏中
        public bool IsPlaying { get { return roleState == ERoomRoleState.Playing; } }
        #endregion

        //角色tick
        public void OnTick()
        {
            robot.Update();
            if (IsLoadState) CheckTickLoading();
        }

        //房间加载中tick，时间到玩家自动加载成功
        void CheckTickLoading()
        {
            // Once the loading allowance runs out, the room is told this role finished loading,
            // whether or not the client reported it.
            if (RemainSecond != 0) return;
            m_room.OnClientLoadFinish(roleid);
        }

        #region 阶段判断

        public bool IsLoadState
        {
            get
            {
                if (roleState != ERoomRoleState.Loading) return false;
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
        #endregion

        #region 阶段剩余时间
        //当前阶段剩余时间
        public int RemainSecond
        {
            get
            {
                // Only the loading state has a duration; every other state returns 0.
                long seconds = 0;
                if (IsLoadState)
                {
                    seconds = 10;
                }
                DateTime end = stateStartTime.AddSeconds(seconds);
                if (DateTime.Now < end)
                {
                    // Truncates to whole seconds: 9.8 s left returns 9, and 0.5 s left already
                    // returns 0, so the loading timeout fires up to a second before the exact
                    // deadline.
                    return (int)(end - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }
        #endregion              

        public stRoomRoleInfo roomRoleInfo {
            get {
                stRoomRoleInfo roomRole = new stRoomRoleInfo();
                roomRole.roleid = roleid;
                roomRole.roleState = roleState;
                roomRole.fruitTypeList = roundInfo.fruitTypeList;
                roomRole.finishPair = roundInfo.finishPair;
                return roomRole;
            }
        }

        //发送到指定客户端
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                // Bots get the message in their queue and react only to match-success and
                // round-start notices.
                robot.SendMsgToRobot((ProtoMsg)proto);
            }
            else
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                player.SendMsgToPlayer((ProtoMsg)proto);
            }
        }
        //请求离开房间

        public void HandleLeaveRoom()
        {
            // Bots have no player grain to return to the play state.
            if (bRobot) return;

            // 玩家
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            player.EnterPlayState();
        }

        //发送结算逻辑通知
        public async Task SendSettleNtf()
        {
            // Race rooms and bots receive the room's settle info unchanged, and no rank or win
            // records are touched.
            if (m_room.config.bRace || bRobot)
            {
                LinkOnlineRoundSettleNtf settleNtf = new LinkOnlineRoundSettleNtf();
                settleNtf.settleInfo = m_room.roundInfo.settleInfo;
                SendMsgToClient(settleNtf);
            }
            else
            {
                stSettleInfo settleInfo = m_room.roundInfo.settleInfo;

                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                IPlayerRankRaceGrain playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());

                // Win is decided only by comparing the room's winner id with this role's id.
                bool bWin = settleInfo.winRoleId == roleid;

                // The position is read before CheckRankChange, so it is the rank from before this
                // result.
                RankPosInfo oldRankPos = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.LinkOline, roleid);
                await playerRankRace.CheckRankChange(EGameType.LinkOline, bWin, oldRankPos);

                if (bWin)
                {
                    // Both branches record the outcome, differing only in the win flag.
                    var task = playerRankRace.RecordWinCount(EGameType.LinkOline, true);
                }
                else
                {
                    var task = playerRankRace.RecordWinCount(EGameType.LinkOline, false);
                }

                LinkOnlineRoundSettleNtf settleNtf = new LinkOnlineRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;

                settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();
                // 晋级之后如果失败就要回到掉级之前的战区
                RankPosInfo selfRankPos;

                // Otherwise the position is read again after CheckRankChange, so it reflects this
                // result.
                if (oldRankPos.BUpRace() && !bWin)
                    selfRankPos = oldRankPos;
                else
                    selfRankPos = await GrainFactory.GetGrain<IRank>(0).GetRaceRankPosInfoAsync(EGameType.LinkOline, roleid);
                settleNtf.selfRankPos = selfRankPos;

                settleNtf.winCount = await playerRankRace.GetConsecutiveWinCount(EGameType.LinkOline);
                settleNtf.currentRaceSeason = await GrainFactory.GetGrain<IRank>(0).CurrentRaceSeason();
                // 发送到角色
                var task4 = player.SendMsgToPlayer((ProtoMsg)(ProtoBody)settleNtf);
            }
        }

        public void RecordGameStart()
        {
            // Bots are left out of game-start events.
            if (bRobot) return;

            Event.EventPlayGameRoles eventPlayGame = new Event.EventPlayGameRoles();
            eventPlayGame.gameType = EGameType.LinkOline;
            eventPlayGame.playeModle = EPlayeModle.Pk;
            eventPlayGame.setTotalRoles.Add(roleid);
            IEventSender sender = GrainFactory.GetGrain<IEventSender>(0);
            sender.SendEvent(eventPlayGame);
        }

        //角色信息
        public async Task<stRoleItem> GetRoleInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            stRoleItem roleInfo = await player.GetRoleInfo();
            // Bot info still comes from a player grain keyed by the bot's id; only the online flag
            // is forced true.
            if (bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }

        //消除
        public int Remove(List<int> indexLst)
        {

            // Each index is checked and cleared in turn, so a later bad index returns 0 while
            // earlier ones stay cleared: [3, 3] clears 3, then finds it None and returns 0 with no
            // pair counted.
            foreach (var index in indexLst)
            {
                //数量检查
                if(index < 0 || index >= roundInfo.fruitTypeList.Count)
                {
                    LogSys.Warn($"[LinkOnlineRole][Remove]连连看下标越界,index={index}");
                    return 0;
                }
                if (roundInfo.fruitTypeList[index] == FruitType.None)
                {
                    LogSys.Warn($"[LinkOnlineRole][Remove]该位置已被消除,index={index}");
                    return 0;
                }

                roundInfo.fruitTypeList[index] = FruitType.None;
            }

            // Returns the new pair count, and 0 always means the request was rejected; an empty
            // list still counts one pair.
            roundInfo.finishPair++;
            return roundInfo.finishPair;
        }
    }
}
