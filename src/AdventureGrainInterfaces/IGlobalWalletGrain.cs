using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The game's TUSD totals: chain recharges, collects, cash-outs, address transfers and taxes.</summary>
    public interface IGlobalWalletGrain : IGrainWithIntegerKey
    {
        Task AddChainRechargeTusd(double value);
        Task AddChainCollectTusd(double value);
        Task AddChainCashTusd(double value);
        Task CollectAddrTransferOut(double value);
        Task DistributeAddrTransferIn(double value);
        Task AddTaxTusd(double baseTax, double extraTax);
        /// <summary>Total recharged, already collected, can collect, collect record, distribute record, base tax, extra tax.</summary>
        Task<(double, double, double, double, double, double, double)> GetTusdInfo();
    }
}
