/*
 * Lists the states a bird can be in, from idle and jumping through crashing to winning or losing.
 */
using ProtoBuf;
using Utility;

namespace FlyBirdPk
{
    public enum eBirdState
    {
        none,
        idle,
        jump,
        roll,

        //碰撞
        crash,
        //被烧死
        burn,
        //复生
        recover,
        //胜利
        win,
        //失败
        lose,
    }
}
