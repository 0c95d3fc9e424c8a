using System.Threading.Tasks;
using Orleans;
using Protocols.gm;

namespace AdventureGrainInterfaces
{
    /// <summary>The chain water bills, by transaction hash.</summary>
    public interface IWaterBillRecord : IGrainWithIntegerKey
    {
        Task AddRecord(stChainWaterBillItem item);
        Task<bool> HasRecord(string uuid);
    }
}
