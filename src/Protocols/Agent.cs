using System;
using ProtoBuf;

namespace Protocols
{
    /// <summary>One agent rebate, as recorded by AgentRebateRecordGrain.</summary>
    [ProtoContract]
    public class stAgentRebateEventItem
    {
        [ProtoMember(1)] public string uuid = "";
        [ProtoMember(2)] public DateTime dateTime;
    }
}
