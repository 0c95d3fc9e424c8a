/*
 * Declares an integer-keyed grain that stores invite race champion items and returns them one
 * PageRange at a time, with a total count for paging.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.versus;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The champions of the invite races.</summary>
    public interface IInviteChampionRecord : IGrainWithIntegerKey
    {
        Task AddRecord(stInviteRaceChampionItem item);
        Task<int> GetRecordTotalCount();
        Task<List<stInviteRaceChampionItem>> GetRecords(PageRange pageRange);
    }
}
