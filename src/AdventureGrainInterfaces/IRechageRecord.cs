using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.gm;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The players' recharges: all of them in one list, and one list a day.</summary>
    public interface IRechageRecord : IGrainWithIntegerKey
    {
        Task HandleEventUserRechargeData(stUserRechargeItem item);
        Task<List<string>> GetRechargeRecordTotalList(PageRange pageRange);
        Task<int> GetRechargeRecordCount();
        Task<List<stUserRechargeItem>> GetRechargeRecordTotalList(DateRange dateRange, PageRange pageRange);
        Task<int> GetRechargeRecordCount(DateRange dateRange);
        Task<stUserRechargeItem> GetRechargeRecordAsync(string uuid);
    }
}
