/*
 * Orleans grain contract, keyed by an integer, for stExchangeGoodsItem records found by uuid
 * string. A record is added to the apply list, can be read or updated, and is moved by uuid to the
 * confirm list. Each list has its own count and PageRange page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.cg;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The shop exchanges: applied, then confirmed.</summary>
    public interface IExchangeGoodsRecord : IGrainWithIntegerKey
    {
        Task AddApplyRecord(stExchangeGoodsItem item);
        Task<bool> HasApplyRecord(string uuid);
        Task<stExchangeGoodsItem> GetRecord(string uuid);
        Task UpdateRecord(stExchangeGoodsItem item);
        Task MoveRecordToConfirmList(string uuid);
        Task<int> GetApplyRecordTotalCount();
        Task<List<stExchangeGoodsItem>> GetApplyRecords(PageRange pageRange);
        Task<int> GetConfirmRecordTotalCount();
        Task<List<stExchangeGoodsItem>> GetConfirmRecords(PageRange pageRange);
    }
}
