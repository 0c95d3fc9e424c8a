using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The QueShen gold match: seats two players of a match id (a robot fills in after the wait) in a room.</summary>
    public interface IMJQueShenGoldMatchCenter : IGrainWithIntegerKey
    {
        Task<List<ulong>> HandleMatch(ulong accountId, uint matchId);
    }
}
