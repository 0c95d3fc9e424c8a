using ProtoBuf;

namespace Protocols
{
    /// <summary>The saved state of the coin data grain: the value of one TUSD.</summary>
    [ProtoContract]
    public class CoinDataGrainState
    {
        [ProtoMember(1)] public double TusdValue = 0d;
    }
}

namespace Protocols.gm
{
    /// <summary>The player count set for a gold match.</summary>
    [ProtoContract]
    public class stGoldMatchRoleItem
    {
        [ProtoMember(1)] public uint matchId = 0;
        [ProtoMember(2)] public int roleCount = 0;
    }
}
