using Protocols.FlyBirdOnline;
using System;
using GameLib;
using SharpDX;

namespace FlyBirdPk
{
#if FIREBALLSTATE_SECOND_COPY // out of the build: FlyBirdPk.eFireBallState stands twice; the copy in Server/GameLib/FlyBirdPk/FlyBirdPkRoom.cs (same members and values) builds
    public enum eFireBallState
    {
        none = 0,
        move,
        stop,
        hit,
        destroy,
    }
#endif

    public class FireBall
    {
        public uint ID;                //火球ID

        public ESeatPosition Seat = ESeatPosition.SEAT_NONE;
        public eFireBallState State = eFireBallState.none;
        private bool isPass = false;

        // 物体属性
        public Vector3 Position = Vector3.Zero;

        LocalBird localBird;
        private float speed;                // 运动速度
        private float x_stop;                // 停止的位置
        private float x_pass;        // 穿越线

        Vector3 movePos = Vector3.Zero;

        FlyBirdOnlineRoom m_room;
        FlyBirdOnlineRole m_role;
        GameFoolishBirdMulti m_game;

        public bool alreadyJump = false;        //是否已经跳跃

        public float maxTime = 0;

        public void Init(uint id, ESeatPosition seat, Vector3 startPos, float stopPos, float passPos, LocalBird self, float _speed
            , FlyBirdOnlineRoom room, FlyBirdOnlineRole role, GameFoolishBirdMulti game)
        {
            ID = id;
            Seat = seat;
            Position = startPos;
            x_stop = stopPos;
            x_pass = passPos;
            localBird = self;            
            State = eFireBallState.move;
            speed = _speed;
            if (seat == ESeatPosition.SEAT_RIGHT)
            {
                speed = -speed;
            }
            isPass = false;

            m_room = room;
            m_role = role;
            m_game = game;
        }

        // 移动,削阻挡位置,然后检查是否碰到人,最后进行更新
        public void Update()
        {
            if (State == eFireBallState.move)
            {
                updateMove();
                if (State == eFireBallState.move && checkHitPlayer())
                {
                    hit();
                    m_game.OnPlayerFireBurn(this);
                }
            }
            else if (State == eFireBallState.hit)
                updateHit();
        }

        void updateMove()
        {
            movePos = Position;
            movePos.X = Position.X + Time.deltaTime * speed;
            Position = movePos;

            if (!isPass)
            {
                if (Seat == ESeatPosition.SEAT_LEFT)
                {
                    if (Position.X >= x_pass)
                    {
                        isPass = true;
                        m_game.OnFireballPass(this);
                    }
                }
                else if (Seat == ESeatPosition.SEAT_RIGHT)
                {
                    if (Position.X <= x_pass)
                    {
                        isPass = true;
                        m_game.OnFireballPass(this);
                    }
                }
            }

            // 检查是否碰到阻挡,碰到阻挡,则状态变成stop
            if (checkStop())
            {
                movePos = Position;
                movePos.X = x_stop;
                Position = movePos;

                State = eFireBallState.stop;

                // 碰到阻挡,需要销毁自己
                Destroy();
            }
        }


        // 检查是否碰到阻挡
        bool checkStop()
        {
            if (Seat == ESeatPosition.SEAT_LEFT)
            {
                if (Position.X >= x_stop)
                    return true;
            }
            else if (Seat == ESeatPosition.SEAT_RIGHT)
            {
                if (Position.X <= x_stop)
                    return true;
            }

            return false;
        }

        // 检查是否碰到人
        bool checkHitPlayer()
        {
            if (Math.Abs(Position.X - localBird.Position.X) < 50 && Math.Abs(Position.Y - localBird.Position.Y) < 53)
                return true;
            else
                return false;
        }

        //撞击剩余时间
        public float CheckHitRemainSecond()
        {
            float distance = Math.Abs(Position.X - localBird.Position.X);
            if (distance < 50)
            {
                return 0;
            }
            return (distance - 50) / Math.Abs(speed);
        }

        void hit()
        {
            State = eFireBallState.hit;
        }

        public void NotifyHit()
        {
            if (State != eFireBallState.hit && State != eFireBallState.destroy)
            {
                State = eFireBallState.hit;
            }
        }

        // 状态变成碰到人后销毁
        void updateHit()
        {
            // 移除火球
            Destroy();
        }

        public void Destroy()
        {
            State = eFireBallState.destroy;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get
            {
                return _delaTime;
            }
        }

        public static void SetDeltaTime(float time)
        {
            _delaTime = time;
        }

        static float _delaTime = 0;
    }
}
