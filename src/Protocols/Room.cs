using ProtoBuf;

namespace Protocols
{
    /// <summary>The kind of a game room: which way its players came in.</summary>
    public enum ERoomType
    {
        None = 0,
        GoldMatch = 1,
        Race = 2,
        RankMatch = 3,
    }

    /// <summary>A player of the room went offline or came back online.</summary>
    [ProtoContract]
    public class RoomRoleOnlineOfflineNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bOnline;
        [ProtoMember(3)] public string clientIp = "";
    }
}
