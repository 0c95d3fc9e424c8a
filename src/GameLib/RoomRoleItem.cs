using Protocols;
using ProtoBuf;

namespace GameLib
{
    /// <summary>A player as a match center hands it to a room (the files name it GameLib.stRoomRoleItem).</summary>
    [ProtoContract]
    public class stRoomRoleItem
    {
        [ProtoMember(1)] public ulong playerId;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public string weixinHeadImgUrl = "";
        [ProtoMember(4)] public double gold;
        [ProtoMember(5)] public ERoleSex sex;
        [ProtoMember(6)] public bool isOffline;
        [ProtoMember(7)] public bool isRobot;
        /// <summary>The player's rank-race position, counted over all rank types from 1.</summary>
        [ProtoMember(8)] public int raceTotalPosition;
        /// <summary>Whether the player is one of the robot home's robots.</summary>
        [ProtoMember(9)] public bool bInRobotHome;
    }
}
