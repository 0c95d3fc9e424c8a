using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The value of TUSD, kept to two decimals, and its price in RMB cents.</summary>
    public interface ICoinDataGrain : IGrainWithIntegerKey
    {
        Task<double> GetTusdValue();
        Task<long> GetTusdRMBPrice();
        Task ChangeTusdValue(double value);
    }
}
