using ProtoBuf;

namespace Protocols.gm
{
    [ProtoContract]
    public class stChainWaterBillItem
    {
        [ProtoMember(1)] public string tx_hash = "";
    }
}
