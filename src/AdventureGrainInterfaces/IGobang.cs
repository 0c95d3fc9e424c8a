using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The Gobang rank-race match center: pairs players of near rank positions, or a player with a robot once the wait expires.</summary>
    public interface IGobangRankMatchCenter : IGrainWithIntegerKey
    {
        Task HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos);
    }
}

// Named by a using of the Gobang room grain; it holds nothing the game uses.
namespace AdventureGrainInterfaces.Service
{
}
