/*
 * Simulates the robot's own bird as a small state machine advanced by Update: idle, jump, roll,
 * crash, recover and burn, with freezing tracked separately so it can overlap any of them. A jump
 * uses a fixed starting velocity and gravity and ends on the recover height. A stone hit rolls the
 * bird off to one side, holds it, drops it, then puts it back at its recover point. Recovery and
 * burning both end by reporting an obstacle to the room. Init must run first to place the bird and
 * set its start point.
 */
using Log;
using System;
using Protocols.FlyBirdOnline;
using SharpDX;
using Utility;

namespace FlyBirdPk
{
    public class LocalBird
    {
        public Vector3 Position { get { return _position; } set { _position = value; } }

        public ESeatPosition Seat = ESeatPosition.ESP_ROLE_1;
        private Vector3 _position = Vector3.Zero;
        public eBirdState State = eBirdState.none;
        private float velocity_y = 0;

        private float height;  // Y轴上Update()要移动的大小
        private Vector3 RecoverPos = Vector3.Zero;
        private Vector3 StartPos = Vector3.Zero;

        /// <summary>
        /// Jumping needs the idle state and no freeze.
        /// </summary>
        public bool CanJump
        {
            get
            {
                if (State == eBirdState.idle
                    && !isForzen)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True when the state is idle, jump, burn or lose.
        /// </summary>
        public bool CanRollFly
        {
            get
            {
                if (!(State != eBirdState.idle
                    && State != eBirdState.jump
                    && State != eBirdState.burn)
                    || State == eBirdState.lose)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True when the state is idle, jump or burn.
        /// </summary>
        public bool CanBurn
        {
            get
            {
                if (!(State != eBirdState.idle
                    && State != eBirdState.jump)
                    || State == eBirdState.burn)
                    return true;
                return false;
            }
        }

        FlyBirdOnlineRoom m_room;
        FlyBirdOnlineRole m_role;

        public void Init(ESeatPosition selfSeat, FlyBirdOnlineRoom room, FlyBirdOnlineRole role)
        {
            Seat = selfSeat;
            m_room = room;
            m_role = role;
            // 先生成位置
            if (selfSeat == ESeatPosition.ESP_ROLE_1)
            {
                // Seats other than ROLE_1 are placed on the right at X 87.
                Position = new Vector3(-87, 240, 0);
            }
            else
            {
                Position = new Vector3(87, 240, 0);
            }
            State = eBirdState.idle;
            RecoverPos = Position;
            StartPos = Position;
        }

        public void Update()
        {
            /// 正常跳跃
            if (State == eBirdState.jump)
                updateJump();

            /// 死亡滚动出去
            else if (State == eBirdState.roll)
                updateRoll();

            /// 撞到滚落
            else if (State == eBirdState.crash)
                updateCrash();

            /// 烧烤状态
            else if (State == eBirdState.burn)
                updateBurn();

            /// 冻结状态
            if (isForzen)
                updateFrozen();

            CheckRecover();
        }

        public void Jump()
        {
            State = eBirdState.jump;
            // With gravity 2400 a jump from 700 peaks after about 0.29 s at roughly 102 units
            // above the start.
            velocity_y = 700;
        }

        private void updateJump()
        {
            height = (velocity_y) * Time.deltaTime;
            velocity_y += -2400 * Time.deltaTime;

            movePos = Position;
            movePos.Y += height;
            // Landing is detected as falling to or below the recover height, so the bird never
            // ends up under its current step.
            if (movePos.Y <= RecoverPos.Y)
            {
                // 强行将跳过的高度拉到正确的高度
                movePos.Y = RecoverPos.Y;
                Idle();
            }
            Position = movePos;
        }

        public void Idle()
        {
            State = eBirdState.idle;
        }


        Vector3 movePos = Vector3.Zero;
        Vector3 crashPos = Vector3.Zero;
        bool isRollRight = true;
        public void RollFly(ESeatPosition footstepSeat)
        {
            crashPos = Position;
            // A stone from ROLE_1 sends the bird to X 300, one from ROLE_2 to X -300, in both
            // cases 350 units above its current height.
            if (footstepSeat == ESeatPosition.ESP_ROLE_1)
            {
                crashPos.X = 300;
                isRollRight = true;
            }
            else if (footstepSeat == ESeatPosition.ESP_ROLE_2)
            {
                crashPos.X = -300;
                isRollRight = false;
            }
            crashPos.Y += 350;
            State = eBirdState.roll;
        }

        private void updateRoll()
        {
            // Moves at 1000 units per second toward crashPos until X reaches ±300.
            var dir = Vector3.Normalize(crashPos - Position);
            Position += dir * 1000f * Time.deltaTime;
            if (isRollRight)
            {
                if (Position.X >= 300)
                    Crash(isRollRight);
            }
            else
            {
                if (Position.X <= -300)
                    Crash(isRollRight);
            }
        }

        float crashtime = 0;
        float falltime = 0;
        Vector3 fallPos = Vector3.Zero;
        public void Crash(bool rollRight)
        {
            Position = crashPos;
            State = eBirdState.crash;
            crashtime = 0;
            falltime = 0;
        }

        private void updateCrash()
        {
            // The crash holds still for 0.5 s, then falls at 160 units per second for about 0.5 s
            // before recovering.
            crashtime += Time.deltaTime;
            if (crashtime >= 0.5f)
            {
                if (falltime <= 0.5f)
                {
                    fallPos = Position;
                    fallPos.Y += -160 * Time.deltaTime;
                    Position = fallPos;
                    falltime += Time.deltaTime;
                }
                else Recover();
            }
        }

        bool canRecover = false;
        DateTime nextTime = DateTime.Now;
        public void Recover()
        {
            State = eBirdState.recover;
            Position = RecoverPos;
            canRecover = true;
            // The recover state lasts one wall-clock second, counted with DateTime rather than the
            // frame delta.
            nextTime = DateTime.Now.AddSeconds(1);
        }

        private void CheckRecover()
        {
            if (!canRecover) return;
            if (DateTime.Now < nextTime) return;
            canRecover = false;
            State = eBirdState.idle;
            // After recovery the bird is idle again and the room is told an obstacle was taken.
            m_room.OnClientGetObstacle(m_role.roleid);
        }

        float burnTime = 0;
        public void Burn()
        {
            State = eBirdState.burn;
            Position = RecoverPos;
            burnTime = 0;
        }

        private void updateBurn()
        {
            burnTime += Time.deltaTime;
            // Burning lasts 2 seconds of accumulated delta, then the bird is idle and the obstacle
            // is reported.
            if (burnTime >= 2)
            {
                Idle();
                m_room.OnClientGetObstacle(m_role.roleid);
            }
        }

        public void StepOn(uint step)
        {
            // Example: with the start height at 240, step 3 puts the recover height at 240 + 144 =
            // 384.
            RecoverPos.Y = StartPos.Y + step * 48;
            Position = RecoverPos;
            Idle();
        }

        bool isForzen = false;
        float frozenTime = 0;
        int countTime = 0;
        public void Frozen()
        {
            // A new freeze restarts the timer rather than adding to it.
            isForzen = true;
            frozenTime = 0;
        }

        private void updateFrozen()
        {
            frozenTime += Time.deltaTime;

            // The cast truncates toward zero, so at 5.9 s the count is still 1 and the freeze ends
            // only when frozenTime reaches 6.
            countTime = 1 + (int)(5 - frozenTime);
            if (countTime < 1)
            {
                isForzen = false;
            }
        }
    }
}
