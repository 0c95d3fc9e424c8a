/*
 * Orleans grain contract for the chain withdrawal records, keyed by an integer, where each record
 * is an stChainCashStatusItem found by its uuid string. A record enters through AddApplyRecord and
 * is then moved by uuid between the status lists. Most lists have a total count and a page read
 * through a PageRange.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.gm;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The chain withdrawals: applied, confirmed, then ok or failed; or refused.</summary>
    public interface IChainCashRecord : IGrainWithIntegerKey
    {
        Task AddApplyRecord(stChainCashStatusItem item);
        Task<bool> HasApplyRecord(string uuid);
        Task<stChainCashStatusItem> GetRecord(string uuid);
        Task UpdateRecord(stChainCashStatusItem item);
        /// <summary>
        /// The Move methods take only a uuid, while UpdateRecord takes the whole item.
        /// </summary>
        Task MoveRecordToConfirmList(string uuid);
        Task MoveRecordToOkList(string uuid);
        Task MoveRecordToFailedList(string uuid);
        Task MoveRecordToRefuseList(string uuid);
        Task<int> GetApplyRecordTotalCount();
        Task<List<stChainCashStatusItem>> GetApplyRecords(PageRange pageRange);
        Task<List<string>> GetApplyUuids();
        Task<int> GetConfirmRecordTotalCount();
        Task<List<stChainCashStatusItem>> GetConfirmRecords(PageRange pageRange);
        Task<int> GetOkRecordTotalCount();
        Task<List<stChainCashStatusItem>> GetOkRecords(PageRange pageRange);
        Task<int> GetFailedRecordTotalCount();
        Task<List<stChainCashStatusItem>> GetFailedRecords(PageRange pageRange);
    }
}
