/*
 * Orleans grain contract, keyed by an integer, for development game items that are added whole and
 * removed by uuid, then read all at once or as a PageRange page with a total count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.gm;
using Utility;

namespace AdventureGrainInterfaces
{
    /// <summary>The games in development.</summary>
    public interface IDevelopGameRecord : IGrainWithIntegerKey
    {
        Task AddDevelopGameItem(stDevelopGameItem item);
        Task RemoveDevelopGameItem(string uuid);
        Task<int> GetDevelopTotalCount();
        Task<List<stDevelopGameItem>> GetDevelopItems();
        Task<List<stDevelopGameItem>> GetDevelopItems(PageRange pageRange);
    }
}
