using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The XueLiu gold match: seats four players of a match id (robots fill in after the wait) in a room.</summary>
    public interface IMJXueLiuGoldMatchCenter : IGrainWithIntegerKey
    {
        Task<List<ulong>> HandleMatch(ulong accountId, uint matchId);
    }
}
