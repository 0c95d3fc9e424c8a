using Protocols.gm;
using ProtoBuf;

namespace AdventureGrainInterfaces.PlayerGrain
{
    /// <summary>A player this player invited, and the reward for it.</summary>
    [ProtoContract]
    public class AwardInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public double gold;
        [ProtoMember(3)] public bool bPlayFirst;
        [ProtoMember(4)] public bool bWinFirst;
    }

    /// <summary>An agent's pending level-up: whether one is due, and to which level.</summary>
    [ProtoContract]
    public class UpgradeCondition
    {
        [ProtoMember(1)] public bool bUpLevel;
        [ProtoMember(2)] public EAgentLevel upAgentLevel;

        public bool GetbUpLevel() => bUpLevel;

        public void SetUpAgentLevel(EAgentLevel upAgentLevel)
        {
            this.upAgentLevel = upAgentLevel;
            bUpLevel = true;
        }

        public void Clear()
        {
            bUpLevel = false;
            upAgentLevel = EAgentLevel.eNone;
        }
    }
}
