/*
 * Declares the state enums for footsteps, fireballs and snowballs in the bird game; each starts
 * with none, so a default-initialized field reads as none.
 */
using Protocols;
using System.Timers;
using Utility;
using GameLib;
using ProtoBuf;
using StaticData;

namespace FlyBirdPk
{
    public enum eFootStepState
    {
        none,

        //移动
        move,

        //碰撞
        crash,

        destroy,

        //站立
        stand,

        //静止
        stop,
    }

    public enum eFireBallState
    {
        none,

        //移动
        move,

        //静止
        stop,

        hit,

        destroy,
    }

    public enum eSnowballState
    {
        none,

        //移动
        move,

        //静止
        stop,
    }
}
