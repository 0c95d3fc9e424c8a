/*
 * Declares protobuf-net contracts for the game box: an empty sub-type enum, notices for a red
 * package award and for the gold match player count, and, in the Race namespace, a player's
 * signed-up race and a near-race invitation.
 */
using ProtoBuf;
using GameLib;

namespace Protocols.GameBox
{
    /// <summary>
    /// With no named members, every value of this enum is unnamed.
    /// </summary>
    public enum EGameSubType
    {
    }

    [ProtoContract]
    public class GameBoxRmbRedPackageNtf : ProtoBody
    {
        [ProtoMember(1)] public bool bInvitor;
        [ProtoMember(2)] public long awardCount;
        [ProtoMember(3)] public string nickName = "";
    }

    [ProtoContract]
    public class GoldMatchRoleChangeNtf : ProtoBody
    {
        [ProtoMember(1)] public int currentRoleCount;
    }
}

namespace Protocols.GameBox.Race
{
    /// <summary>A race a player has signed up for.</summary>
    [ProtoContract]
    public class stRoleRaceItem
    {
        [ProtoMember(1)] public ulong raceUuid;
        [ProtoMember(2)] public ERaceType raceType;
        [ProtoMember(3)] public uint raceId;
        [ProtoMember(4)] public bool raceNear;
    }

    [ProtoContract]
    public class InviteRaceNearNtf : ProtoBody
    {
        [ProtoMember(1)] public uint raceId;
        [ProtoMember(2)] public ERaceType raceType;
        [ProtoMember(3)] public bool bNear;
    }
}
