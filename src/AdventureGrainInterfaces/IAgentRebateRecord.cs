using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The agents' rebates: all of them in one list, and one list a day.</summary>
    public interface IAgentRebateRecord : IGrainWithIntegerKey
    {
        Task HandleEventAgentRebate(stAgentRebateEventItem item);
        Task<List<string>> GetAgentRebateTotalList(PageRange pageRange);
        Task<int> GetAgentRebateCount();
        Task<List<string>> GetAgentRebateTotalList(DateRange dateRange, PageRange pageRange);
        Task<int> GetAgentRebateCount(DateRange dateRange);
        Task<stAgentRebateEventItem> GetAgentRebateAsync(string uuid);
    }
}
