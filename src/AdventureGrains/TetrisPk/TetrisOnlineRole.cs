/*
 * Runs a server-side robot that plays one seat of an online Tetris PK room, and holds the per-role
 * and per-room round state the room uses for scoring and speed. The room ticks each role through
 * OnTick, which updates the robot. The robot reads the messages queued for it, keeps its own
 * BlockHall board in step, asks TetrisAI_Analyse where to place each group, and spaces its moves
 * out through a time-keyed callback list. Every step is reported back to the room through the same
 * OnClient* calls a human client would trigger. TetrisOnlineRole sends messages either to the
 * robot's inbox or to the player grain, and it turns cleared lines into garbage counts and speed
 * increases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Protocols.TetrisOnline;
using Orleans;
using Protocols;
using System.Threading.Tasks;
using Log;
using GameLib;
using Event;
using Protocols.Tetris;
using Utility;


namespace TetrisPk
{
    /// <summary>
    /// A bot player that simulates one board locally and reports every rotate, move, put, line
    /// clear and game over to the room under its role id.
    /// </summary>
    [ProtoContract]
    public class TetrisOnlineRobot
    {
        private TetrisOnlineRoom m_room;
        private TetrisOnlineRole m_role;

        /// <summary>
        /// Seconds per one-row gravity step: speed 1 gives 15/15 = 1.0 s and speed 10 gives 6/15 =
        /// 0.4 s. Speed 16 returns 0, which UpdateRobot takes as one undivided slice and
        /// UpdateCurBlockGroup takes as an instant drop.
        /// </summary>
        public double dropSecond
        {
            get
            {
                if (speed == 16) return 0;

                return (16-speed) / 15.0f;
            }
        }

        /// <summary>
        /// Upcoming block groups, filled from the round start list and from each successful put
        /// response; Peek is sent along with every put report.
        /// </summary>
        private Queue<BlockGroupInfo> queuePreBlocks = new Queue<BlockGroupInfo>();
        /// <summary>
        /// Changed only by the speed change notice; the starting value 0 gives a dropSecond of
        /// 16/15.
        /// </summary>
        public int speed = 0;

        private TetrisAI_Analyse analyse = new TetrisAI_Analyse();

        /// <summary>
        /// The robot's own board; the room learns its state only from the OnClient* reports.
        /// </summary>
        private BlockHall blockHall = new BlockHall();

        /// <summary>
        /// Inbox filled by SendMsgToRobot and drained on the next Update, so the robot reacts one
        /// tick after a message is sent.
        /// </summary>
        private List<ProtoMsg> lstMsg = new List<ProtoMsg>();
        /// <summary>
        /// Latched once the board reports game over; it stops gravity, garbage handling and put
        /// responses.
        /// </summary>
        private bool GameOver = false;

        /// <summary>
        /// Timer list of (due time, action). Each entry runs on the first InnerUpdate at or after
        /// its due time, so real delays are rounded up to the tick interval.
        /// </summary>
        private List<(DateTime, Action)> callbacks = new List<(DateTime, Action)>();

        /// <summary>
        /// Start of the elapsed-time measure for UpdateRobot; because it is set at construction,
        /// the first update also counts the time spent waiting before it.
        /// </summary>
        private DateTime lastTime = DateTime.Now;
        /// <summary>
        /// Gravity time gathered since the last successful one-row drop.
        /// </summary>
        private double time_down_count = 0;
        /// <summary>
        /// Lock delay: time spent resting on the landing row, locked at 1 s; each reported rotate
        /// or move subtracts 0.2 s, clamped at 0.
        /// </summary>
        private double time_put_count = 0;

        public TetrisOnlineRobot() {}

        /// <summary>
        /// Must run before Update or any message, because every handler and callback dereferences
        /// m_room and m_role; TetrisOnlineRole.Init calls it.
        /// </summary>
        public void Init(TetrisOnlineRoom room, TetrisOnlineRole role)
        {
            m_room = room;
            m_role = role;
        }

        public void SendMsgToRobot(ProtoMsg msg) {
            lstMsg.Add(msg);
        }

        /// <summary>
        /// Any exception from message handling, gravity or callbacks is logged and turned into the
        /// robot leaving the room, rather than passing to the caller of OnTick.
        /// </summary>
        public void Update() {
            try
            {
                InnerUpdate();
            }
            catch (Exception e)
            {
                Log.LogSys.Warn("[TetrisOnlineRobot][Update],异常错误,机器人离开房间,e.Message={0},e.StackTrace={1}",
                e.Message,
                e.StackTrace);
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
            
        }

        public void InnerUpdate() {
            // Walks a copy so handlers can add to lstMsg without breaking the enumeration; the
            // Clear below also removes anything added during the loop.
            foreach (var msg in lstMsg.ToList()) {
                HandleMessage(msg);
            }
            lstMsg.Clear();

            // Gravity runs before the due callbacks, so a put made by gravity in this tick happens
            // before any planned move due in the same tick.
            if (!GameOver) UpdateRobot();
            //队列回调
            var readyCallbacks = callbacks.Where(item => item.Item1 <= DateTime.Now).ToList();
            // Due entries are picked into a snapshot and removed before any of them runs. Entries
            // that a callback schedules, even with a zero delay, therefore wait for the next tick.
            callbacks.RemoveRange(readyCallbacks);

            foreach (var item in readyCallbacks) {
                item.Item2();
            }
        }

        /// <summary>
        /// Cuts the elapsed time into dropSecond slices so a long tick still drops one row per
        /// slice. For example, with dropSecond 0.4 and 1.0 s elapsed, the slices are 0.4, 0.4 and
        /// 0.2. When dropSecond is 0, the whole delta goes in one call.
        /// </summary>
        public void UpdateRobot() {
            TimeSpan deltaSpan = DateTime.Now - lastTime;
            double deltaTime = deltaSpan.TotalSeconds;
            lastTime = DateTime.Now;

            while (deltaTime > 0) {
                if (this.dropSecond > 0 && deltaTime >= this.dropSecond) {
                    UpdateCurBlockGroup(dropSecond);
                    
                    deltaTime -= this.dropSecond;
                }
                else {
                    UpdateCurBlockGroup(deltaTime);
                    deltaTime = 0;
                }
            }
            
        }

        /// <summary>
        /// No current group exists between a put and the put response that creates the next one, so
        /// gravity and lock delay pause then.
        /// </summary>
        private void UpdateCurBlockGroup(double deltaTime) {
            if (this.blockHall.CurrGroup == null) return;

            int putPosY;
            // putPosY is the centre row where the group would land; a larger Y is higher, so Y >
            // putPosY means the group is still falling.
            this.blockHall.GetGroupPutPos(blockHall.CurrGroup, out putPosY);

            if (blockHall.CurrGroup.centerBlock.Y > putPosY)
            {
                if (this.speed < 16)
                {
                    time_down_count += deltaTime;
                    if (this.time_down_count >= this.dropSecond)
                    {
                        // The counter resets only when the step succeeds, so a refused step is
                        // tried again on the next slice.
                        if (blockHall.OnPressDown())
                        {
                            this.time_down_count = 0;
                            m_room.OnClientMoveBlock(m_role.roleid, this.blockHall.CurrGroup.Id, EMoveDirection.Down);
                        }
                    }
                }
                else blockHall.CurrGroup.PutDown(putPosY);
            }
            else
            {
                // Resting on the landing row: after 1 s of lock time, less 0.2 s for each reported
                // action, the group is committed.
                this.time_put_count += deltaTime;
                if (this.time_put_count >= 1)
                {
                    blockHall.PutDownGroup(putPosY);

                    // The group is reported before CurrGroup is nulled because the report reads
                    // its id, x and rotation. Peek throws on an empty queue, which Update turns
                    // into the robot leaving.
                    m_room.OnClientPutBlock(m_role.roleid, blockHall.CurrGroup.Id, blockHall.CurrGroup.centerBlock.X, blockHall.CurrGroup.CurrRotateLevel, queuePreBlocks.Peek());

                    // With CurrGroup null, UpdateCurBlockGroup returns early until
                    // HandleTetrisOnlinePutBlockGroupRsp creates the next group.
                    blockHall.CurrGroup = null;
                    this.time_put_count = 0;
                    // The all-clear check runs only when some lines were removed, and the room
                    // gets one report with the full list.
                    var lines = blockHall.CheckRemoveLine();
                    if (lines.Count > 0)
                    {
                        bool bAllRemove = blockHall.CheckAllClear();
                        this.m_room.OnClientRemoveLine(m_role.roleid,
                            lines, bAllRemove);
                    }
                    // The GameOver guard makes the room get OnClientGameOver at most once from
                    // this robot.
                    if (!this.GameOver && blockHall.CheckGameOver())
                    {
                        this.m_room.OnClientGameOver(m_role.roleid);
                        this.GameOver = true;
                    }
                }
            }
            
        }

        /// <summary>
        /// Dispatches on MsgId; other ids are ignored, and an `as` cast gives null when the body is
        /// not the expected type.
        /// </summary>
        private void HandleMessage(ProtoMsg msg) {
            if ((ERequestID)msg.MsgId == ERequestID.TETRISONLINE_MATCH_SUCCESS_NTF) {
                this.HandleTetrisOnlineMatchSuccessNtf(msg.protoBody as TetrisOnlineMatchSuccessNtf);
            }
            else if ((ERequestID)msg.MsgId == ERequestID.TETRISONLINE_ROUND_START_NTF)
            {
                this.HandleTetrisOnlineRoundStartNtf(msg.protoBody as TetrisOnlineRoundStartNtf);
            }
            else if ((ERequestID)msg.MsgId == ERequestID.TETRISONLINE_REMOVE_LINE_NTF)
            {
                this.HandleTetrisOnlineRemoveLineNtf(msg.protoBody as TetrisOnlineRemoveLineNtf);
            }
            else if ((ERequestID)msg.MsgId == ERequestID.TETRISONLINE_SPEED_CHANGE_NTF)
            {
                this.HandleTetrisOnlineSpeedChangeNtf(msg.protoBody as TetrisOnlineSpeedChangeNtf);
            }
            else if ((ERequestID)msg.MsgId == ERequestID.TETRISONLINE_PUT_BLOCKGROUP_RSP)
            {
                this.HandleTetrisOnlinePutBlockGroupRsp(msg.protoBody as TetrisOnlinePutBlockGroupRsp);
            }
        }

        /// <summary>
        /// Reports loading finished 1 s after the match is found, through the callback list rather
        /// than at once.
        /// </summary>
        private void HandleTetrisOnlineMatchSuccessNtf(TetrisOnlineMatchSuccessNtf nft) {
            DateTime time = DateTime.Now.AddSeconds(1);
            Action act = () => this.CallbackLoadFinish();
            (DateTime, Action) item = (time, act);
            this.callbacks.Add(item);
        }

        private void CallbackLoadFinish() {
            m_room.OnClientLoadFinish(m_role.roleid);
        }

        /// <summary>
        /// Queues the whole opening list, then starts the first group 1.7 s later.
        /// </summary>
        private void HandleTetrisOnlineRoundStartNtf(TetrisOnlineRoundStartNtf ntf)
        {
            for (int i = 0; i < ntf.blockGroupLst.Count; i++)
            {
                this.queuePreBlocks.Enqueue(ntf.blockGroupLst[i]);
            }

            DateTime time = DateTime.Now.AddSeconds(1.7);
            Action act = () => CallbackRoundStart();
            (DateTime, Action) item = (time, act);
            this.callbacks.Add(item);
        }

        /// <summary>
        /// Returns quietly when the queue is empty; otherwise the head becomes the current group,
        /// is reported as the first block, and its placement is planned.
        /// </summary>
        private void CallbackRoundStart() {
            if (this.queuePreBlocks.Count == 0) return;
            BlockGroupInfo info = queuePreBlocks.Dequeue();
            blockHall.CreateBlockGroup(info.type, info.id);
            //用于回调
            m_room.OnClientFirstBlock(m_role.roleid, info);

            this.ProcessBlockGroup(blockHall.CurrGroup, blockHall.BlocksGrid);
        }

        /// <summary>
        /// Before applying garbage, a group that CheckPutDownGroup accepts is reported as put and
        /// its lines are cleared, so the garbage goes under a committed board.
        /// </summary>
        private void HandleTetrisOnlineRemoveLineNtf(TetrisOnlineRemoveLineNtf ntf) {
            if (this.GameOver) return;
            if (blockHall.CheckPutDownGroup())
            {
                this.m_room.OnClientPutBlock(m_role.roleid, blockHall.CurrGroup.Id, blockHall.CurrGroup.centerBlock.X, blockHall.CurrGroup.CurrRotateLevel, queuePreBlocks.Peek());
                blockHall.CurrGroup = null;
                this.time_put_count = 0;
                var lines = blockHall.CheckRemoveLine();
                if (lines.Count > 0)
                {
                    bool bAllRemove = blockHall.CheckAllClear();
                    this.m_room.OnClientRemoveLine(m_role.roleid,
                        lines, bAllRemove);
                }
            }

            // Adds each garbage line locally and then tells the room to show the same list; game
            // over is checked only after all of them are added.
            for (int i = 0; i < ntf.garbageLineLst.Count; i++) {
                blockHall.CreateTrashLine(ntf.garbageLineLst[i]);

            }
            this.m_room.OnClientShowGarbageLine(m_role.roleid, ntf.garbageLineLst);

            if (!this.GameOver && blockHall.CheckGameOver())
            {
                this.m_room.OnClientGameOver(m_role.roleid);
                this.GameOver = true;
            }
        }

        /// <summary>
        /// On success the new group joins the tail and the head becomes current, so the queue keeps
        /// its length. On any error code only a warning is logged, CurrGroup stays null, and the
        /// robot waits.
        /// </summary>
        private void HandleTetrisOnlinePutBlockGroupRsp(TetrisOnlinePutBlockGroupRsp rsp) {
            if (this.GameOver) return;
            if(rsp.errorCode == TetrisOnlinePutBlockGroupRsp.ErrorID.NONE)
            {
                this.queuePreBlocks.Enqueue(rsp.blockGroupInfo);
                BlockGroupInfo blockGroup = this.queuePreBlocks.Dequeue();
                blockHall.CreateBlockGroup(blockGroup.type, blockGroup.id);

                this.ProcessBlockGroup(blockHall.CurrGroup, blockHall.BlocksGrid);
            }
            else
            {
                Log.LogSys.Warn("俄罗斯方块机器人放下方块失败.");
            }
            
        }

        /// <summary>
        /// Takes effect on the next UpdateRobot through dropSecond.
        /// </summary>
        private void HandleTetrisOnlineSpeedChangeNtf(TetrisOnlineSpeedChangeNtf ntf) {
            this.speed = ntf.speed;
        }

        /// <summary>
        /// Copies the board into a 10 by 23 occupancy grid (1 = filled), which needs blockGrid to
        /// be at least that large. It then asks for the best placement and schedules it as relative
        /// moves.
        /// </summary>
        private void ProcessBlockGroup(TetrisBlockGroup group, TetrisBlock[,] blockGrid)
        {
            var groupType = (int)group.Type;
            int[,] grid = new int[10, 23];

            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 23; j++)
                {
                    if (blockGrid[i, j] != null) grid[i, j] = 1;
                    else grid[i, j] = 0;
                }
            }

            var putInfo = analyse.GetBestPut(groupType, grid);

            var putOption = this.PutInfo2Option(putInfo, group.centerBlock.X, group.CurrRotateLevel);
            this.ExcuteOption(putOption);
        }

        /// <summary>
        /// Turns the absolute target into relative steps. Example: a target cx of 7 from x 4 gives
        /// deltaX 3, and a target of 2 rotations from level 0 gives rotateTime 2. A negative
        /// rotateTime runs no spins and adds no rotate delay.
        /// </summary>
        private TetrisAIOption PutInfo2Option(TetrisAI_Analyse.GroupPutInfo putInfo, int cx, int rotateLevel)
        {
            return new TetrisAIOption()
            {
                deltaX = putInfo.cx - cx,
                rotateTime = putInfo.rotateTimes - rotateLevel
            };
        }

        /// <summary>
        /// The reaction delay and miss chance come from config by rank, clamped to 30. The delay is
        /// drawn once per group, between minSecond and maxSecond.
        /// </summary>
        private void ExcuteOption(TetrisAIOption option) {
            // 表现延迟
            int robotRank = this.m_role.robotRaceRank;
            if (robotRank > 30)
            {
                // 超过30名 算30名
                robotRank = 30;
            }

            // These defaults apply when the rank has no config; with missRate 100, any roll below
            // 100 counts as a miss.
            float missRate = 100;
            float minSecond = 1.8f;
            float maxSecond = 2.0f;

            var config = StaticData.StaticDataMgr.GetInstance().raceRobotTetrisConfig.GetConfig(robotRank);
            if (config != null)
            {
                missRate = config.f_error_percent;
                minSecond = config.f_min_second;
                maxSecond = config.f_max_second;
            }

            //随机延迟
            float second = Utility.RandomHelp.RandomFloat(minSecond, maxSecond);

            //加入回调队列
            DateTime time = DateTime.Now.AddSeconds(second);
            // The lambda captures option and missRate, so the plan is fixed when the group
            // appears, even if the board changes before it runs.
            Action act = () => CallbackExcuteOption(option, missRate);
            (DateTime, Action) item = (time, act);
            this.callbacks.Add(item);
        }

        /// <summary>
        /// All spins are applied to the local board now, but reported to the room 0.1 s apart.
        /// Movement starts after rotateTime * 0.1 s so that reports of rotations come before
        /// reports of moves. Example, rotateTime 3: reports at 0, 0.1 and 0.2 s, and movement at
        /// 0.3 s.
        /// </summary>
        private void CallbackExcuteOption(TetrisAIOption option, float missRate) {
            bool miss = false;
            if (missRate > 0)
            {
                // 失误几率
                float rand = Utility.RandomHelp.RandomFloat(100);
                if (rand < missRate) miss = true;
            }
            

            // 旋转
            for (int i = 0; i < option.rotateTime; i++)
            {
                if (blockHall.OnPressSpin())
                {
                    // Only successful spins are reported, but a failed spin still uses up its 0.1
                    // s slot in the timing.
                    if (i == 0) CallbackRotateBlock();
                    else
                    {
                        
                        DateTime time = DateTime.Now.AddSeconds(0.1f * i);
                        Action act = () => CallbackRotateBlock();
                        (DateTime, Action) item = (time, act);
                        this.callbacks.Add(item);

                    }

                }

            }
            // The movement delay uses the planned spin count, not the number of spins that
            // succeeded.
            float TimeOffset = option.rotateTime * 0.1f;
            if (TimeOffset > 0)
            {
                DateTime time = DateTime.Now.AddSeconds(TimeOffset);
                Action act = () => CallbackMoveBlock(option, miss);
                (DateTime, Action) item = (time, act);
                this.callbacks.Add(item);
            }else CallbackMoveBlock(option, miss);

        }

        /// <summary>
        /// Reads CurrGroup when the callback runs. Since every spin was already applied, each
        /// report carries the final rotation level.
        /// </summary>
        private void CallbackRotateBlock()
        {
            this.m_room.OnClientRotateBlock(m_role.roleid,
                this.blockHall.CurrGroup.Id, this.blockHall.CurrGroup.CurrRotateLevel);
            
            // 操作重置落地时间
            this.time_put_count -= 0.2f;
            time_put_count = Math.Max(this.time_put_count, 0);
        }

        /// <summary>
        /// A miss shortens the move by one column toward zero. Example, deltaX 3: one step right
        /// now, then after 0.2 s two more steps and a drop; with a miss the total is two steps.
        /// </summary>
        private void CallbackMoveBlock(TetrisAIOption option, bool miss) {
            // 平移
            if (option.deltaX > 0)
            {
                if (miss) option.deltaX--;

                // If the first press fails, lastSecond stays 0 and the follow-up runs at once,
                // without the 0.2 s pause.
                float lastSecond = 0;
                // 首次移动
                if (blockHall.OnPressRight())
                {
                    // 推送客户端
                    m_room.OnClientMoveBlock(m_role.roleid,
                        blockHall.CurrGroup.Id, EMoveDirection.Right);

                    // 操作重置落地时间
                    this.time_put_count -= 0.2f;
                    time_put_count = Math.Max(this.time_put_count, 0);

                    lastSecond = 0.2f;
                }

                // 延时执行
                if( lastSecond > 0)
                {
                    DateTime time = DateTime.Now.AddSeconds(lastSecond);
                    Action act = () => CallbackOnMoveRightBlock(option);
                    (DateTime, Action) item = (time, act);
                    this.callbacks.Add(item);
                }
                else CallbackOnMoveRightBlock(option);
                
            }
            else if( option.deltaX < 0)
            {
                if (miss) option.deltaX++;

                // The left distance as a positive count; a deltaX of -4 gives 4, or 3 after a
                // miss.
                int delta = 0 - option.deltaX;

                float lastSecond = 0;
                // 首次移动
                if (blockHall.OnPressLeft())
                {
                    // 推送客户端
                    m_room.OnClientMoveBlock(m_role.roleid,
                        blockHall.CurrGroup.Id, EMoveDirection.Left);

                    // 操作重置落地时间
                    this.time_put_count -= 0.2f;
                    time_put_count = Math.Max(this.time_put_count, 0);

                    lastSecond = 0.2f;
                }

                if (lastSecond > 0)
                {
                    DateTime time = DateTime.Now.AddSeconds(lastSecond);
                    Action act = () => CallbackOnMoveLeftBlock(delta);
                    (DateTime, Action) item = (time, act);
                    this.callbacks.Add(item);
                }
                else CallbackOnMoveLeftBlock(delta);
            }
        }

        /// <summary>
        /// The first column was already moved, so deltaX - 1 more steps are applied locally at once
        /// and reported 0.04 s apart. The hard drop follows after (deltaX - 1) * 0.04 s. Example,
        /// deltaX 3: reports at 0 and 0.04 s, drop at 0.08 s.
        /// </summary>
        private void CallbackOnMoveRightBlock(TetrisAIOption option)
        {
            for (int i = 0; i < option.deltaX - 1; i++)
            {
                if (blockHall.OnPressRight())
                {
                    if (i == 0)
                        CallbackMoveRight();
                    else
                    {
                        DateTime time = DateTime.Now.AddSeconds(0.04f * i);
                        Action act = () => CallbackMoveRight();
                        (DateTime, Action) item = (time, act);
                        this.callbacks.Add(item);
                    }
                    
                }
            }
            float lastSecond = (option.deltaX - 1) * 0.04f;
            if (lastSecond > 0)
            {
                DateTime time = DateTime.Now.AddSeconds(lastSecond);
                Action act = () => CallbackPressStraight();
                (DateTime, Action) item = (time, act);
                this.callbacks.Add(item);
            }
            else
                CallbackPressStraight();
        }

        /// <summary>
        /// The mirror of CallbackOnMoveRightBlock for leftward moves, counted by the positive
        /// delta. A delta of 1 or less gives no further steps and an immediate drop.
        /// </summary>
        private void CallbackOnMoveLeftBlock(int delta)
        {
            for (int i = 0; i < delta - 1; i++)
            {
                if (blockHall.OnPressLeft())
                {
                    if (i == 0)
                        CallbackMoveLeft();
                    else
                    {
                        DateTime time = DateTime.Now.AddSeconds(0.04f * i);
                        Action act = () => CallbackMoveLeft();
                        (DateTime, Action) item = (time, act);
                        this.callbacks.Add(item);
                    }
                }
            }
            float lastSecond = (delta - 1) * 0.04f;
            if (lastSecond > 0)
            {
                DateTime time = DateTime.Now.AddSeconds(lastSecond);
                Action act = () => CallbackPressStraight();
                (DateTime, Action) item = (time, act);
                this.callbacks.Add(item);
            }
            else
                CallbackPressStraight();
        }

        ///<summary>
        ///@brief: 向右移动
        ///</summary>
        private void CallbackMoveRight()
        {
            // Reports a step that was already applied to blockHall, using whatever group is
            // current when the callback runs.
            m_room.OnClientMoveBlock(m_role.roleid,
                        blockHall.CurrGroup.Id, EMoveDirection.Right);

            // 操作重置落地时间
            this.time_put_count -= 0.2f;
            time_put_count = Math.Max(this.time_put_count, 0);
        }

        ///<summary>
        ///@brief: 向左移动
        ///</summary>
        private void CallbackMoveLeft()
        {
            m_room.OnClientMoveBlock(m_role.roleid,
                    blockHall.CurrGroup.Id, EMoveDirection.Left);

            // 操作重置落地时间
            this.time_put_count -= 0.2f;
            time_put_count = Math.Max(this.time_put_count, 0);
        }

        ///<summary>
        ///@brief: 直接放下
        ///</summary>
        private void CallbackPressStraight()
        {
            //直接丢下
            if (this.blockHall.OnPressStraight())
            {
                // The same put sequence as the lock-delay path in UpdateCurBlockGroup. If
                // OnPressStraight fails, nothing is reported and the group is left to gravity and
                // lock delay.
                m_room.OnClientPutBlock(m_role.roleid, blockHall.CurrGroup.Id, blockHall.CurrGroup.centerBlock.X, blockHall.CurrGroup.CurrRotateLevel, queuePreBlocks.Peek());

                blockHall.CurrGroup = null;
                this.time_put_count = 0;
                var lines = blockHall.CheckRemoveLine();
                if (lines.Count > 0)
                {
                    bool bAllRemove = blockHall.CheckAllClear();
                    this.m_room.OnClientRemoveLine(m_role.roleid,
                        lines, bAllRemove);
                }

                if (!this.GameOver && blockHall.CheckGameOver())
                {
                    this.m_room.OnClientGameOver(m_role.roleid);
                    this.GameOver = true;
                }

            }
        }
    }

    /// <summary>
    /// Per-role round statistics that drive the upcoming-block window, combos, garbage and speed
    /// steps.
    /// </summary>
    [ProtoContract]
    public class RoleRoundInfo
    {
        /// <summary>
        /// Window of upcoming groups: InitCurrentBlockGroupLst adds 4, and each put drops the head
        /// and appends one, so after setup the length stays the same.
        /// </summary>
        [ProtoMember(1)]
        public List<BlockGroupInfo> currentBlockGroupLst = new List<BlockGroupInfo>();

        [ProtoMember(2)]
        public int combo = 0;

        /// <summary>
        /// Puts since the last line clear; GetGarbageByCombo reads this and resets it to 0 on each
        /// clear.
        /// </summary>
        [ProtoMember(3)]
        public int putCountFromLastRemove = 0;

        [ProtoMember(4)]
        public int totalLine = 0;    // 消除总行数

        [ProtoMember(5)]
        public BlockGroupInfo lastBlockGroup = new BlockGroupInfo();

        /// <summary>
        /// Number of speed steps this role's line total has earned so far.
        /// </summary>
        [ProtoMember(6)]
        public int speedAdd = 0;

        /// <summary>
        /// Index passed to the room's GetNextBlockGroup, post-incremented on each fetch.
        /// </summary>
        [ProtoMember(7)]
        public int currentBlockRank = 0;

        public void Clear()
        {
            this.currentBlockGroupLst.Clear();
            this.combo = 0;
            this.putCountFromLastRemove = 0;
            this.totalLine = 0;
            this.lastBlockGroup = new BlockGroupInfo();
            this.speedAdd = 0;
            this.currentBlockRank = 0;
        }
        /// <summary>
        /// Does nothing on an empty window, so a put before the window is filled adds no group.
        /// </summary>
        public void SetNewBlockGroup(BlockGroupInfo blockGroupInfo)
        {

            if (this.currentBlockGroupLst.Count <= 0) return;

            this.currentBlockGroupLst.RemoveAt(0);
            this.currentBlockGroupLst.Add(blockGroupInfo);
            this.lastBlockGroup = blockGroupInfo;
        }
        /// <summary>
        /// Thresholds are 20, 40, 60 lines and so on, one step per call. Example: with totalLine 45
        /// and speedAdd 0, the first call sets speedAdd to 1; a second call with 45 sets it to 2.
        /// </summary>
        public bool CheckAddSpeed()
        {
            int config = 20;
            if (this.totalLine >= (this.speedAdd + 1) * config)
            {
                this.speedAdd++;
                return true;
            }
            else return false;
        }
    }

    /// <summary>
    /// 房间英雄信息
    /// </summary>
    [ProtoContract]
    public class TetrisOnlineRole
    {
        /// <summary>
        /// Reaches the player, rank-race and event grains, keyed by roleid as a string, or by 0 for
        /// the rank and event grains.
        /// </summary>
        private IGrainFactory GrainFactory;
        private TetrisOnlineRoom m_room;

        [ProtoMember(1)]
        public ulong roleid { get; set; }

        [ProtoMember(2)]
        public string nickName = "";                                    // 昵称

        [ProtoMember(3)]
        public ESeatPosition direction = ESeatPosition.East;            // 方向

        [ProtoMember(4)]
        private ERoomRoleState _roleState = ERoomRoleState.ERRS_NONE;   // 状态

        [ProtoMember(5)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();           // 信息

        /// <summary>
        /// Sends outgoing messages to the robot inbox and skips calls to the player grain.
        /// </summary>
        [ProtoMember(6)]
        public bool bRobot = false;

        /// <summary>
        /// OnTick updates it for every role. A human role's robot gets no messages through
        /// SendMsgToClient, so it never receives a group to play.
        /// </summary>
        [ProtoMember(7)]
        public TetrisOnlineRobot robot = new TetrisOnlineRobot();

        /// <summary>
        /// Reads the position from the room's extra role data, not from raceTotalPosition, clamped
        /// to 30; it gives 0 when that role is missing.
        /// </summary>
        public int robotRaceRank
        {
            get
            {
                var role = this.m_room.GetExRole(this.roleid);
                if (role != null)
                {
                    return role.raceTotalPosition > 30 ? 30 : role.raceTotalPosition;
                }
                else return 0;
            }
        }

        [ProtoMember(8)]
        public int raceTotalPosition = 0;

        //===============================================//

        public ERoomRoleState roleState
        {
            get { return _roleState; }
            set { _roleState = value; }
        }

        public bool isPlaying
        {
            get { return roleState == ERoomRoleState.ERRS_PLAY; }
        }

        public bool isSeating
        {
            get { return roleState == ERoomRoleState.ERRS_INTO; }
        }

        public bool IsReturnRoomCard
        {
            get
            {
                return false;
            }
        }

        public bool IsWaitRoundState
        {
            get
            {
                if (this.roleState != ERoomRoleState.ERRS_DIE)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsOverloadState
        {
            get
            {
                if (this.roleState != ERoomRoleState.ERRS_WAIT)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsSettleState
        {
            get
            {
                if (this.roleState != ERoomRoleState.ERRS_SETTLE)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Stored on the room's round info, so every role in the room shares one counter.
        /// </summary>
        public UInt32 blockGroupid
        {
            get => m_room.roundInfo.blockGroupid;
            set => m_room.roundInfo.blockGroupid = value;
        }

        //===============================================//
        public TetrisOnlineRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        /// <summary>
        /// Must run before OnTick or SendMsgToClient, since it wires the robot to this room and
        /// role.
        /// </summary>
        public void Init(TetrisOnlineRoom room)
        {
            m_room = room;
            robot.Init(room, this);
        }


        public void OnTick()
        {
            robot.Update();
        }

        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                var info = new stRoomRoleInfo();

                info.roleid = this.roleid;
                info.direction = this.direction;
                info.roleState = this.roleState;

                return info;
            }
        }

        /// <summary>
        /// A robot is always reported as online, whatever the player grain returns.
        /// </summary>
        public async Task<stRoleItem> GetRoleInfo()
        {
            var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(roleid.ToString());
            var roleInfo = await player.GetRoleInfo();
            if (this.bRobot)
            {
                roleInfo.isOnline = true;
            }
            return roleInfo;
        }

        /// <summary>
        /// The body is cast to ProtoMsg, which throws when it is not one. The call to the player
        /// grain is not awaited.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (this.bRobot)
            {
                // 机器人不发包
                this.robot.SendMsgToRobot((ProtoMsg)proto);
            }
            else
            {
                var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(roleid.ToString());
                player.SendMsgToPlayer((ProtoMsg)proto);
            }
        }

        /// <summary>
        /// Appends 4 groups, so it expects an empty window, for example after Clear.
        /// </summary>
        public void InitCurrentBlockGroupLst()
        {
            for (int i = 0; i < 4; i++)
            {
                this.roundInfo.currentBlockGroupLst.Add(this.m_room.GetNextBlockGroup(this.roundInfo.currentBlockRank++));
            }
        }

        /// <summary>
        /// Counts the put toward the combo rule and slides the window forward by one group.
        /// </summary>
        public void PutBlockGroup()
        {
            this.roundInfo.putCountFromLastRemove++;

            var m_blockGroup = this.m_room.GetNextBlockGroup(this.roundInfo.currentBlockRank++);
            this.roundInfo.SetNewBlockGroup(m_blockGroup);
        }

        /// <summary>
        /// Adds the lines to the total and may raise the room speed, then sums garbage from lines,
        /// combo and all-clear. Example: 3 lines on the first put since the last clear, combo 1
        /// becomes 2, so 2 + 2 + 0 = 4.
        /// </summary>
        public int GetGarbageLineCount(int lineCount, bool bAllRemove)
        {
            this.roundInfo.totalLine += lineCount;

            // Room speed rises only while below OnlineMaxSpeed and when this role crosses its next
            // 20-line threshold; the room then announces the change.
            if (this.m_room.roundInfo.speed < StaticData.StaticDataMgr.GetInstance().xmlData.tetrisConfig.OnlineMaxSpeed && this.roundInfo.CheckAddSpeed())
            {
                m_room.roundInfo.speed++;
                m_room.SendSpeedChangeNtf();
            }

            int garbageLineCount = 0;

            garbageLineCount += this.GetGarbageByLine(lineCount);
            garbageLineCount += this.GetGarbageByCombo();
            garbageLineCount += this.GetGarbageByAllRemove(bAllRemove);

            return garbageLineCount;
        }

        public int GetGarbageByLine(int lineCount)
        {
            // 1 line gives 0, 2 to 4 lines give lineCount - 1, and more than 4 give 0.
            int res = (lineCount > 1 && lineCount <= 4) ? lineCount - 1 : 0;
            return res;
        }

        public int GetGarbageByCombo()
        {
            int res = 0;

            // Clearing on the first put after the last clear raises the combo and returns it. Any
            // longer gap resets the combo to 0 and returns 0.
            if (this.roundInfo.putCountFromLastRemove == 1)
            {
                this.roundInfo.combo++;
                res = this.roundInfo.combo;
            }
            else
            {
                this.roundInfo.combo = 0;
            }
            this.roundInfo.putCountFromLastRemove = 0;

            return res;
        }

        public int GetGarbageByAllRemove(bool bAllRemove)
        {
            int res = bAllRemove ? 4 : 0;
            return res;
        }

        /// <summary>
        /// A robot only receives the settle info in its inbox. A human gets the rank read before
        /// the change, a rank change and win record, and their rank position, win streak and
        /// season, then the message.
        /// </summary>
        public async Task SendSettleNtf()
        {


            if (this.bRobot)
            {
                TetrisOnlineRoundSettleNtf settleNtf = new TetrisOnlineRoundSettleNtf();
                settleNtf.settleInfo = this.m_room.roundInfo.settleInfo;

                SendMsgToClient(settleNtf);
            }
            else
            {
                var settleInfo = this.m_room.roundInfo.settleInfo;
                var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(this.roleid.ToString());
                var playerRankRace = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerRankRaceGrain>(this.roleid.ToString());

                bool bWin = settleInfo.winRoleId == this.roleid;

                var oldRankPos = await GrainFactory.GetGrain<AdventureGrainInterfaces.IRank>(0).GetRaceRankPosInfoAsync(Protocols.EGameType.EGT_RUSSIAN_BLOCK, roleid);

                await playerRankRace.CheckRankChange(Protocols.EGameType.EGT_RUSSIAN_BLOCK, bWin, oldRankPos);

                if (bWin)
                {
                    // RecordWinCount is started but not awaited, so the win streak read below may
                    // not include it yet.
                    var t2 = playerRankRace.RecordWinCount(Protocols.EGameType.EGT_RUSSIAN_BLOCK, true);
                }
                else
                {
                    var t3 = playerRankRace.RecordWinCount(Protocols.EGameType.EGT_RUSSIAN_BLOCK, false);
                }

                var settleNtf = new TetrisOnlineRoundSettleNtf();
                settleNtf.settleInfo = settleInfo;
                settleNtf.settleInfo.bUpRace = oldRankPos.BUpRace();

                RankPosInfo selfRankPos;

                // After a loss during a promotion race, the rank read before the change is kept;
                // otherwise the rank is read again after CheckRankChange.
                if (oldRankPos.BUpRace() && !bWin)
                    selfRankPos = oldRankPos;
                else
                    selfRankPos = await GrainFactory.GetGrain<AdventureGrainInterfaces.IRank>(0).GetRaceRankPosInfoAsync(Protocols.EGameType.EGT_RUSSIAN_BLOCK, roleid);

                settleNtf.selfRankPos = selfRankPos;

                var winCount = await playerRankRace.GetConsecutiveWinCount(Protocols.EGameType.EGT_RUSSIAN_BLOCK);
                settleNtf.winCount = winCount;
                var season = await GrainFactory.GetGrain<AdventureGrainInterfaces.IRank>(0).CurrentRaceSeason();
                settleNtf.currentRaceSeason = season;

                var t4 = player.SendMsgToPlayer((ProtoMsg)settleNtf);
            }

            
        }

        /// <summary>
        /// 客户端离开处理.
        /// </summary>
        public async void HandleLeaveRoom()
        {
            if (bRobot)
                return;

            try
            {
                var player = GrainFactory.GetGrain<AdventureGrainInterfaces.PlayerGrain.IPlayerGrain>(roleid.ToString());
                await player.EnterPlayState();
            }
            catch (Exception e)
            {
                Log.LogSys.Warn("[TetrisOnlineRole][HandleLeaveRoom],e.Message={0},e.StackTrace={1}",
                e.Message,
                e.StackTrace);
            }
        }

        /// <summary>
        /// Humans only: sends a PK play event listing just this role.
        /// </summary>
        public void RecordGameStart()
        {
            if (bRobot)
            {
                return;
            }

            EventPlayGameRoles e = new EventPlayGameRoles();
            e.gameType = EGameType.EGT_RUSSIAN_BLOCK;
            e.playeModle = EPlayeModle.EPM_Pk;
            e.setTotalRoles.Add(this.roleid);

            this.GrainFactory.GetGrain<AdventureGrainInterfaces.IEventSender>(0).SendEvent(e);
        }
    }

    /// <summary>
    /// 局信息
    /// </summary>
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public stSettleInfo settleInfo = new stSettleInfo();        // 结算信息

        [ProtoMember(2)]
        public UInt32 blockGroupid = 0;        // 当前方块唯一标识	

        [ProtoMember(3)]
        public int speed = 1;          // 速度[1, 16]

        /// <summary>
        /// Cleared to a new empty list by Clear.
        /// </summary>
        [ProtoMember(4)]
        public List<Protocols.Tetris.EBlockGroupType> randomBlockGroupLst = new List<Protocols.Tetris.EBlockGroupType>();

        /// <summary>
        /// Clear leaves this value as it is.
        /// </summary>
        [ProtoMember(5)]
        public Protocols.Tetris.EBlockGroupType lastBlockGroup = Protocols.Tetris.EBlockGroupType.I;

        /// <summary>
        /// Resets the settle info, the shared block id, the speed (back to 1) and the random list
        /// for a new round.
        /// </summary>
        public void Clear()
        {
            this.settleInfo.Clear();
            blockGroupid = 0;
            speed = 1;
            randomBlockGroupLst = new List<Protocols.Tetris.EBlockGroupType>();
        }
    }
}
