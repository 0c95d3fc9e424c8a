/*
 * Grain interface for booked-game items: each is added, fetched by uuid or updated one at a time,
 * and all are counted or listed a page at a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.gm;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The booked games.</summary>
    public interface IBookGameRecord : IGrainWithIntegerKey
    {
        Task AddBookGameItem(stBookGameItem item);
        Task<stBookGameItem> GetBookGameItem(string uuid);
        Task UpdateBookGameItem(stBookGameItem item);
        Task<int> GetBookTotalCount();
        Task<List<stBookGameItem>> GetBookItems(PageRange pageRange);
    }
}
