/*
 * Simulates one robot bird in a two-seat bird race on the server. Room notifications create
 * footsteps, fireballs and snowballs, and each footstep and fireball gets a reaction window drawn
 * from the robot's rank config. Update advances the local bird and these objects and drops the
 * ones that have finished, while CheckPressJump decides when to jump. The On… methods handle
 * stand, crash, burn, pass and freeze events for the local bird and report them to the room.
 * EnterGame must run first to set the room, the role and both seats.
 */
using Log;
using System;
using System.Collections.Generic;
using System.Linq;
using GameLib;
using Utility;
using StaticData;
using Protocols.FlyBirdOnline;
using SharpDX;

namespace FlyBirdPk
{
    public class GameFoolishBirdMulti
    {
        ///  [start,end]
        private ValueTuple<float, float> JumpStoneCheckTime()
        {
            // Rank is capped at 30 so both the config lookup and the formulas below stay in the
            // 0–30 range.
            int lv = (int)m_role.robotRaceRank;
            if (lv > 30)
            {
                lv = 30;
            }
            t_race_robot_flybird cfg = StaticDataMgr.GetInstance().raceRobotFlyBirdConfig.GetConfig((uint)lv);
            if (null == cfg)
            {
                // With no config row for the rank, a fixed window of 0.08–0.15 is used.
                return (0.08f, 0.15f);
            }

            /// 失误情况
            if (RandomHelp.RandomFloat(100f) < cfg.f_error_percent)
            {
                /// 大部分是过早,少部分过晚
                if (RandomHelp.RandomInt(30) < lv)
                {
                    /// 过晚
                    return (0.4f, 0.6f);
                }
                else
                {
                    /// 过早
                    return (0.04f, 0.09f);
                }
            }

            /// 正常情况
            /// 计算中间值,0级玩家为0.25,满级玩家为0.4
            float middle = 0.25f + 0.15f * lv / 30f;

            /// 计算偏移值,0级玩家为0.12,满级玩家为0.02
            float offset = 0.1f * (30 - lv) / 30f + 0.02f;

            // Worked values: rank 0 gives (0.13, 0.37), rank 15 gives middle 0.325 and offset
            // 0.07, so (0.255, 0.395), and rank 30 gives (0.38, 0.42).
            return (middle - offset, middle + offset);
        }

        private ValueTuple<float, float> JumpFireCheckTime()
        {
            // Same rank capping and config lookup as the stone window; the error check here draws
            // an integer out of 100, not a float.
            int lv = (int)m_role.robotRaceRank;
            if (lv > 30)
            {
                lv = 30;
            }
            t_race_robot_flybird cfg = StaticDataMgr.GetInstance().raceRobotFlyBirdConfig.GetConfig((uint)lv);
            if (null == cfg)
            {
                return (0.08f, 0.15f);
            }

            /// 失误情况
            if (RandomHelp.RandomInt(100) < cfg.f_error_percent)
            {
                /// 大部分是过早,少部分过晚
                if (RandomHelp.RandomInt(30) < lv)
                {
                    /// 过晚
                    return (0.04f, 0.09f);
                }
                else
                {
                    /// 过早
                    return (0.3f, 0.5f);
                }
            }

            // Higher ranks more often get the narrower 0.10–0.15 window; the rest get 0.15–0.25.
            if (RandomHelp.RandomInt(80) < lv)
            {
                return (0.1f, 0.15f);
            }
            else
            {
                return (0.15f, 0.25f);
            }
        }

        /// <summary>
        /// Count of steps the local bird has climbed; footsteps are placed at this height and
        /// OnPlayerStandFootStep sets it to the stood step plus one.
        /// </summary>
        public uint selfCurStep = 0;
        public uint targetCurStep = 0;
        public ESeatPosition targetSeat = ESeatPosition.ESP_NONE;
        public ulong targetRoleId = 0;

        private ulong selfRoleId = 0;
        private LocalBird localBird = new LocalBird();
        /// <summary>
        /// Local footsteps still in play; CheckPressJump only looks at the last one added.
        /// </summary>
        List<FootStep> selfStepList = new List<FootStep>();
        Dictionary<uint, FireBall> fireballMap = new Dictionary<uint, FireBall>();
        /// <summary>
        /// Fire ids already counted as an obstacle, so NtfFireHit and OnFireballPass report each
        /// fireball to the room once between them.
        /// </summary>
        HashSet<uint> endFireballs = new HashSet<uint>();  // 已经完成的火球
        List<Snowball> snowballList = new List<Snowball>();
        /// <summary>
        /// The run of consecutive steps that stopped at the same X; each new match snaps the whole
        /// run to one shared X.
        /// </summary>
        List<FootStep> perfectStepList = new List<FootStep>();  // 完美路径包括相同的台阶

        private float lastStepStandPos = 0f;

        private FlyBirdOnlineRoom m_room;
        private FlyBirdOnlineRole m_role;

        private bool isGameEnd = false;
        public bool IsGameOver
        {
            get { return isGameEnd; }
        }

        /// <summary>
        /// Must run before Update or any notification, since every other method uses localBird,
        /// m_room and m_role.
        /// </summary>
        public void EnterGame(ESeatPosition selfSeat, FlyBirdOnlineRoom room, FlyBirdOnlineRole role, ulong targetRoleId)
        {
            localBird.Init(selfSeat, room, role);
            isGameEnd = false;
            lastStepStandPos = 0f;
            this.selfRoleId = role.roleid;
            this.m_room = room;
            this.m_role = role;
            // The opponent always gets the other of the two seats.
            if (selfSeat == ESeatPosition.ESP_ROLE_1)
            {
                targetSeat = ESeatPosition.ESP_ROLE_2;
            }
            else
            {
                targetSeat = ESeatPosition.ESP_ROLE_1;
            }
            this.targetRoleId = targetRoleId;
        }

        public void Update()
        {
            /// 本地小鸟自动更新
            if (null != localBird)
            {
                localBird.Update();
            }

            updateSteps();
            updateFire();
            updateSnowball();
        }

        List<FootStep> removeStepList = new List<FootStep>();
        private void updateSteps()
        {
            // Finished items are collected first and removed afterward so nothing is removed from
            // the list while it is being walked.
            removeStepList.Clear();
            for (int i = 0; i < selfStepList.Count; i++)
            {
                selfStepList[i].Update();
                /// 找出需要移除的步骤
                if (selfStepList[i].State == eFootStepState.destroy)
                {
                    removeStepList.Add(selfStepList[i]);
                }
            }

            /// 移除已经结束的步骤
            for (int i = 0; i < removeStepList.Count; i++)
            {
                selfStepList.Remove(removeStepList[i]);
            }
        }

        List<FireBall> removeFireList = new List<FireBall>();
        private void updateFire()
        {
            removeFireList.Clear();
            // Removing from the dictionary inside this foreach would throw, so destroyed fireballs
            // are removed in a second pass.
            foreach (KeyValuePair<uint, FireBall> kvp in fireballMap)
            {
                kvp.Value.Update();
                if (kvp.Value.State == eFireBallState.destroy)
                {
                    removeFireList.Add(kvp.Value);
                }
            }
            for (int i = 0; i < removeFireList.Count; i++)
            {
                fireballMap.Remove(removeFireList[i].ID);
            }
        }

        List<Snowball> removeSnowballList = new List<Snowball>();
        private void updateSnowball()
        {
            removeSnowballList.Clear();
            for (int i = 0; i < snowballList.Count; i++)
            {
                snowballList[i].Update();
                if (snowballList[i].State == eSnowballState.stop)
                {
                    removeSnowballList.Add(snowballList[i]);
                }
            }
            // A snowball that stops during this Update is removed in the same call.
            for (int i = 0; i < removeSnowballList.Count; i++)
            {
                removeSnowballList[i].Destroy();
                snowballList.Remove(removeSnowballList[i]);
            }
        }

        private void calcFootstepPos(ESeatPosition seat, uint step, out Vector3 startPos, out Vector3 stopPos)
        {
            startPos = Vector3.Zero;
            stopPos = Vector3.Zero;
            // Each step raises Y by 48; for example ROLE_1 at step 2 gives start (-427, 315) and
            // stop (-87, 315). Seats other than the two roles leave both at zero.
            if (seat == ESeatPosition.ESP_ROLE_1)
            {
                startPos = new Vector3(-427, 219, 0);
                startPos.Y += 48 * step;
                stopPos = new Vector3(-87, 219, 0);
                stopPos.Y += 48 * step;
            }
            else if (seat == ESeatPosition.ESP_ROLE_2)
            {
                startPos = new Vector3(427, 219, 0);
                startPos.Y += 48 * step;
                stopPos = new Vector3(87, 219, 0);
                stopPos.Y += 48 * step;
            }
        }

        /// <summary>
        /// Stone types the opponent has been sent, keyed by stone id, so NtfStandOnStep can tell
        /// whether the opponent stood on a snow stone.
        /// </summary>
        private Dictionary<uint, EStoneType> mapTargetStoneTypes = new Dictionary<uint, EStoneType>();
        /// 生成台阶
        public void NtfCreateStoneStep(ulong roleId, uint stoneId, EStoneType type, float speed)
        {
            // Stones for the opponent are only recorded; the first type seen for an id is kept and
            // later ones are ignored.
            if (roleId != m_role.roleid)
            {
                if (!mapTargetStoneTypes.ContainsKey(stoneId))
                {
                    mapTargetStoneTypes.Add(stoneId, type);
                }
            }
            else
            {
                if (isGameEnd)
                    return;

                ESeatPosition seat = ESeatPosition.ESP_NONE;
                uint step = 0;
                if (roleId == selfRoleId)
                {
                    seat = localBird.Seat;
                    step = selfCurStep;
                }
                // Only normal, snow and spring stones become local footsteps; other types create
                // nothing here.
                if (type == EStoneType.ET_NORMAL
                    || type == EStoneType.ET_SNOW
                    || type == EStoneType.ET_SPRING)
                {
                    Vector3 startPos = Vector3.Zero;
                    Vector3 stopPos = Vector3.Zero;
                    calcFootstepPos(seat, step, out startPos, out stopPos);
                    if (seat == localBird.Seat)
                    {
                        FootStep fs = new FootStep();
                        fs.Init(stoneId, type, speed, startPos, stopPos.X, seat, step, localBird, m_room, m_role, this);
                        // maxTime is a random value inside the rank's window; CheckPressJump
                        // presses jump once the footstep's seconds-to-crash falls below it.
                        var time = JumpStoneCheckTime();
                        double t1 = RandomHelp.RandomDouble(time.Item1, time.Item2);
                        fs.maxTime = (float)t1;
                        selfStepList.Add(fs);
                    }
                }
            }
        }

        private void calcFirePos(ESeatPosition seat, uint step, out Vector3 startPos, out Vector3 stopPos, out Vector3 passPos)
        {
            startPos = Vector3.Zero;
            stopPos = Vector3.Zero;
            passPos = Vector3.Zero;
            if (seat == ESeatPosition.ESP_ROLE_1)
            {
                // Fire crosses the whole field from the sender's side to the far side at the
                // sender's step height; passPos marks the inner edge on the far side.
                startPos = new Vector3(-427, 219, 0);
                startPos.Y += 48 * step;
                stopPos = new Vector3(427, 219, 0);
                stopPos.Y = startPos.Y;
                passPos = new Vector3(87, 219, 0);
                passPos.Y += 48 * step;
            }
            else if (seat == ESeatPosition.ESP_ROLE_2)
            {
                startPos = new Vector3(427, 219, 0);
                startPos.Y += 48 * step;
                stopPos = new Vector3(-427, 219, 0);
                stopPos.Y = startPos.Y;
                passPos = new Vector3(-87, 219, 0);
                passPos.Y += 48 * step;
            }
        }

        /// 生成火球
        public void NtfCreateFire(ulong roleId, uint fireId, float speed)
        {
            // Fireballs are created for either player, using the local seat and step or the
            // opponent's seat and step.
            if (isGameEnd)
                return;

            ESeatPosition seat = ESeatPosition.ESP_NONE;
            uint step = 0;
            if (roleId == selfRoleId)
            {
                seat = localBird.Seat;
                step = selfCurStep;
            }
            else
            {
                seat = targetSeat;
                step = targetCurStep;
            }
            Vector3 startPos = Vector3.Zero;
            Vector3 stopPos = Vector3.Zero;
            Vector3 passPos = Vector3.Zero;
            calcFirePos(seat, step, out startPos, out stopPos, out passPos);

            FireBall fb = new FireBall();
            fb.Init(fireId, seat, startPos, stopPos.X, passPos.X, localBird, speed, m_room, m_role, this);
            var time = JumpFireCheckTime();
            double t1 = RandomHelp.RandomDouble(time.Item1, time.Item2);
            fb.maxTime = (float)t1;
            // Dictionary.Add throws on a duplicate fireId, and the robot's Update catches nothing.
            fireballMap.Add(fireId, fb);
        }

        public bool alreadyJump = false;

        public void CheckPressJump()
        {
            // Only the newest footstep is checked; it triggers one press, when its time to crash
            // is above 0.01 s and below its maxTime, and alreadyJump keeps it from pressing again.
            if (selfStepList.Count > 0)
            {
                FootStep step = selfStepList[selfStepList.Count - 1];
                if (step.State == eFootStepState.move)
                {
                    float sec = step.CheckCrashSeconds();
                    if (sec > 0.01f && sec < step.maxTime)
                    {
                        if (!step.alreadyJump)
                        {
                            step.alreadyJump = true;
                            OnPressJump();
                        }
                    }
                }
            }

            // Keys are copied so that the loop does not enumerate the live dictionary; the first
            // key found missing ends the whole method.
            foreach (uint key in fireballMap.Keys.ToList())
            {
                if (!fireballMap.ContainsKey(key))
                {
                    return;
                }
                FireBall fireball = fireballMap[key];
                if (fireball.State == eFireBallState.move)
                {
                    float sec = fireball.CheckHitRemainSecond();
                    if (sec > 0.01f && sec < fireball.maxTime)
                    {
                        if (!fireball.alreadyJump)
                        {
                            fireball.alreadyJump = true;
                            OnPressJump();
                        }
                    }
                }
            }
        }

        public void OnPressJump()
        {
            // A press is dropped unless the bird is idle and not frozen, so a trigger during a
            // jump or freeze is lost; the triggering item stays marked as jumped.
            if (localBird.CanJump)
            {
                m_room.OnClientJumpStart(m_role.roleid);
                localBird.Jump();
            }
        }

        public void OnPlayerCrashFootStep(FootStep stoneStep)
        {
            // A crash is only reported when the stone is on the local seat and the bird is in a
            // state that allows rolling off.
            if (stoneStep.Seat == localBird.Seat)
            {
                if (localBird.CanRollFly)
                {
                    m_room.OnClientHitByStone(m_role.roleid, stoneStep.ID, stoneStep.Type, stoneStep.StepCount);
                    localBird.RollFly(stoneStep.Seat);
                }
            }
        }

        public void OnPlayerStandFootStep(ESeatPosition seat, uint step, FootStep footStep)
        {
            if (seat == localBird.Seat)
            {
                // 完美停止了,需要修正坐标
                selfCurStep = step + 1;

                // Example: after a stand at X 100.0, a stand at 100.6 is within 1 unit, so it is
                // reported at 100.0 and joins the run; a stand at 140 starts a new run.
                var standPosX = footStep.Position.X;
                if (Math.Abs(footStep.Position.X - lastStepStandPos) < 1f)
                {
                    standPosX = lastStepStandPos;
                    perfectStepList.Add(footStep);
                    for (int i = 0; i < perfectStepList.Count; i++)
                        perfectStepList[i].PerfectStop(standPosX);
                }
                else
                {
                    lastStepStandPos = standPosX;
                    perfectStepList.Clear();
                    perfectStepList.Add(footStep);
                }

                // The room gets the snapped X, not the footstep's raw X.
                m_room.OnClientStandStone(m_role.roleid, footStep.ID, footStep.Type, standPosX);

                // Moves the bird up to the new step and sets it idle, which also ends a jump in
                // progress.
                localBird.StepOn(selfCurStep);
            }
        }

        public void OnPlayerFireBurn(FireBall fireball)
        {
            /// 自己在烧,而且没验证过点击过
            if (localBird.CanBurn)
            {
                // The bird burns before the room is told, and CanBurn lets an already burning bird
                // be hit again, which restarts its burn timer.
                localBird.Burn();
                m_room.OnClientHitByFire(m_role.roleid, fireball.ID, selfCurStep, fireball.Seat);
            }
        }

        /// 这些都是和别人玩的情况,所以不需要加交战逻辑
        public void NtfFireHit(uint fireId, ulong roleId, uint step, ESeatPosition seat)
        {
            // Only hits reported for the opponent matter; one landing on the local seat counts as
            // an obstacle once per fire id.
            if (roleId == targetRoleId)
            {
                if (seat == localBird.Seat)
                {
                    if (!endFireballs.Contains(fireId))
                    {
                        m_room.OnClientGetObstacle(m_role.roleid);
                        endFireballs.Add(fireId);
                    }
                }
                // Any local copy of that fireball is told it hit, whichever seat it was on.
                if (fireballMap.ContainsKey(fireId))
                    fireballMap[fireId].NotifyHit();
            }
        }

        public void OnFireballPass(FireBall fireball)
        {
            if (fireball.Seat == localBird.Seat)
            {
                if (!endFireballs.Contains(fireball.ID))
                {
                    m_room.OnClientGetObstacle(m_role.roleid);
                    endFireballs.Add(fireball.ID);
                }
            }
        }

        /// 其他人站在台阶上,这里
        public void NtfStandOnStep(ulong roleId, uint stoneId, float standPos, uint step, EStoneType type)
        {
            // Records the opponent's step; the stone type recorded at creation takes precedence
            // over the one passed in.
            if (roleId == targetRoleId)
            {
                targetCurStep = step;
                if (mapTargetStoneTypes.ContainsKey(stoneId))
                {
                    type = mapTargetStoneTypes[stoneId];
                }
                if (type == EStoneType.ET_SNOW)
                {
                    Vector3 startPos = Vector3.Zero;
                    Vector3 stopPos = Vector3.Zero;
                    calcFootstepPos(targetSeat, targetCurStep, out startPos, out stopPos);
                    startPos.X = standPos;
                    // The snowball starts 43 units above the point where the opponent stood on the
                    // snow stone.
                    Vector3 offset = new Vector3(0, 43, 0);
                    startPos += offset;
                    OnThrowSnowball(startPos);
                }
            }
        }

        public void OnThrowSnowball(Vector3 pos)
        {
            // The target is the local bird's position at the time of the throw; the snowball does
            // not follow the bird afterward.
            Vector3 local = localBird.Position;
            Snowball snowball = new Snowball();
            snowball.Init(pos, local, targetSeat, m_room, m_role, this);
            snowballList.Add(snowball);
        }

        /// 寒冰冻住某人
        public void OnFrozenPlayer(Snowball snowball)
        {
            // OnThrowSnowball stamps every snowball with the opponent's seat, so this check
            // freezes the local bird for each snowball that arrives.
            if (snowball.Seat == targetSeat)
            {
                localBird.Frozen();
            }
        }
    }
}
