using ProtoBuf;

namespace Protocols
{
    /// <summary>A player of the room went offline or came back online.</summary>
    [ProtoContract]
    public class RoomRoleOnlineOfflineNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public bool bOnline;
        [ProtoMember(3)] public string clientIp = "";
    }
}
