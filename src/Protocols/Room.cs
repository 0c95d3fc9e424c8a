using ProtoBuf;

namespace Protocols
{
    /// <summary>A role of the room went offline or came back online (with its address).</summary>
    [ProtoContract]
    public class RoomRoleOnlineOfflineNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bOnline;
        [ProtoMember(3)] public string clientIp = "";
    }

    /// <summary>What a room is made for: a match of the rank match center, or a game of a race.</summary>
    public enum ERoomType
    {
        MatchRoom = 1,
        RaceRoom = 2,
    }
}
