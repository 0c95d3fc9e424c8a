using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The TUSD changes of all players, kept in one list and one list a day.</summary>
    public interface ICurrencyChangeRecord : IGrainWithIntegerKey
    {
        Task HandleEventTusdChange(stTusdChangeEventItem item);
        Task<List<string>> GetTusdChangeTotalList(PageRange pageRange);
        Task<int> GetTusdChangeCount();
        Task<List<string>> GetTusdChangeTotalList(DateRange dateRange, PageRange pageRange);
        Task<int> GetTusdChangeCount(DateRange dateRange);
        Task<stTusdChangeEventItem> GetTusdChangeAsync(string uuid);
    }
}
