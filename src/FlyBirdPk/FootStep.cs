/*
 * A footstep platform for one seat that slides horizontally toward a stop X and decides whether
 * the local bird crashed into it or landed on it. Init sets position, direction, target and the
 * room, role and game it reports to. Each Update advances a moving step, clamps it at the stop
 * point, and reports a crash or a landing to the game; a stopped step can still be landed on but
 * no longer causes crashes.
 */
using System;
using SharpDX;
using Protocols.FlyBirdOnline;

namespace FlyBirdPk
{
    public class FootStep
    {
        public uint ID;
        public eFootStepState State = eFootStepState.none;
        public ESeatPosition Seat = ESeatPosition.Position_None;
        public EStoneType Type = EStoneType.Type_Normal;

        public Vector3 Position = Vector3.Zero;
        /// <summary>
        /// Scratch copy of Position: Vector3 is a struct, so X is changed on a copy that is then
        /// assigned back.
        /// </summary>
        private Vector3 movePos = Vector3.Zero;
        /// <summary>
        /// Set when the bird was horizontally over the step but too far away vertically to hit it;
        /// while set no crash can occur and a landing becomes possible.
        /// </summary>
        private bool isDown = false;
        public bool alreadyJump = false;

        public float maxTime = 0;


        /// <summary>
        /// Signed: left-seat steps move toward +X, right-seat steps toward -X.
        /// </summary>
        private float speed;
        public uint StepCount;
        private bool isLocal;
        private float x_stop;
        LocalBird localBird;

        FlyBirdOnlineRoom m_room;
        FlyBirdOnlineRole m_role;
        GameFoolishBirdMulti m_game;

        public void Init(uint id, EStoneType type, float _speed, Vector3 startPos, float stopPosX, ESeatPosition seat, uint step, LocalBird localBird, FlyBirdOnlineRoom room, FlyBirdOnlineRole role, GameFoolishBirdMulti game)
        {
            ID = id;
            Type = type;
            Position = startPos;
            Seat = seat;
            x_stop = stopPosX;
            StepCount = step;
            this.localBird = localBird;
            speed = _speed;
            // Right-seat steps slide leftward, so the speed is negated; an input of 200 becomes
            // -200.
            if (seat == ESeatPosition.Position_Right)
                speed = 0 - _speed;
            State = eFootStepState.move;
            isDown = false;
            // isDown is cleared so the step starts in crash-checking mode, and isLocal is set so
            // Update runs the collision checks.
            isLocal = true;

            m_room = room;
            m_role = role;
            m_game = game;

        }


        public void Update()
        {
            if (State == eFootStepState.move)
            {
                updateMove();
                if (isLocal)
                {
                    //if localbird crash with footstep, means crash
                    if (checkCrash())
                    {
                        // crash() immediately replaces this state with destroy, and Update has no
                        // branch for destroy, so the step goes inert.
                        State = eFootStepState.crash;

                        crash();

                        m_game.OnPlayerCrashFootStep(this);
                    }
                    //if localbird stand on footstep, means full score
                    if (checkStand())
                    {
                        State = eFootStepState.stand;
                        m_game.OnPlayerStandFootStep(Seat, StepCount, this);
                    }
                }
            }
            else if (State == eFootStepState.stop)
            {
                // A stopped step no longer moves, so only landing is checked.
                if (isLocal)
                {
                    //if localbird stand on footstep, means full score
                    if (checkStand())
                    {
                        State = eFootStepState.stand;

                        m_game.OnPlayerStandFootStep(Seat, StepCount, this);
                    }
                }
            }
        }


        private void updateMove()
        {
            movePos = Position;
            // Moves by speed times the frame delta; at speed 200 and a 0.03 s frame the step moves
            // 6 units.
            movePos.X = Position.X + Time.deltaTime * speed;
            Position = movePos;

            // Any overshoot past x_stop is clamped back to it exactly before the step is marked
            // stopped.
            if (checkStop())
            {
                movePos = Position;
                movePos.X = x_stop;
                Position = movePos;

                State = eFootStepState.stop;
            }

        }


        private bool checkCrash()
        {
            if (isDown)
                return false;

            // E.g. step at (0,0), bird at (50,100): the X gap of 50 overlaps, the Y gap of 100
            // misses, so isDown is set; if the bird then comes within 70 vertically while still
            // overlapping, checkStand reports a landing.
            if (Math.Abs(Position.X - localBird.Position.X) < FoolishBirdConst.footstep_hit_range_x)
            {
                if (Math.Abs(Position.Y - localBird.Position.Y) <= FoolishBirdConst.footstep_hit_range_y)
                    return true;
                else
                    isDown = true;

            }
            return false;
        }

        private bool checkStand()
        {
            if (isDown)
            {
                if (Math.Abs(Position.X - localBird.Position.X) < FoolishBirdConst.footstep_hit_range_x)
                {
                    if (Math.Abs(Position.Y - localBird.Position.Y) <= FoolishBirdConst.footstep_hit_range_y)
                        return true;
                }
                else
                    isDown = false;
            }
            return false;
        }

        public float CheckCrashSeconds()
        {
            // Time until the horizontal gap shrinks to the hit range: a gap of 208 at speed 200
            // gives (208 - 108) / 200 = 0.5 s, and a gap already inside the range gives 0; with
            // speed 0 the float division yields infinity.
            float distance = Math.Abs(Position.X - localBird.Position.X);
            if (distance < FoolishBirdConst.footstep_hit_range_x)
                return 0;
            return (distance - FoolishBirdConst.footstep_hit_range_x) / Math.Abs(speed);
        }

        private bool checkStop()
        {
            // A step whose seat is Position_None never stops.
            if (Seat == ESeatPosition.Position_Left)
            {
                if (Position.X >= x_stop)
                    return true;
            }
            else if (Seat == ESeatPosition.Position_Right)
            {
                if (Position.X <= x_stop)
                    return true;
            }
            return false;
        }

        private void crash()
        {
            Destroy();
        }

        public void Destroy()
        {
            State = eFootStepState.destroy;
        }
        /// <summary>
        /// Only X is overwritten; State and isDown stay as they are.
        /// </summary>
        public void PerfectStop(float stopPos)
        {

            Vector3 moved = Position;
            moved.X = stopPos;
            Position = moved;

        }



    }
}
