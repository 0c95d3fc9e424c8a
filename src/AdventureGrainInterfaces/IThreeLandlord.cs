using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The gold match of the three-player landlord: seats three players (robots after the wait) at a room.</summary>
    public interface IThreeLordGoldMatchCenter : IGrainWithIntegerKey
    {
        Task<List<ulong>> HandleMatch(ulong accountId, uint matchId);
    }
}
