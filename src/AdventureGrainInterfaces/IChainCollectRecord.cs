/*
 * Orleans grain contract, keyed by an integer, that adds chain collect records one at a time and
 * reads them back as a total count or a PageRange page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.db;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The chain collects.</summary>
    public interface IChainCollectRecord : IGrainWithIntegerKey
    {
        Task AddRecord(stChainCollectRecordItem item);
        Task<int> GetRecordTotalCount();
        Task<List<stChainCollectRecordItem>> GetRecords(PageRange pageRange);
    }
}
