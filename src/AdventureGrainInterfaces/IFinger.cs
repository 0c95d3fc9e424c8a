using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The Finger (rock-paper-scissors) rank-race match center: pairs players of near rank positions, or a player with a robot once the wait expires.</summary>
    public interface IFingerRankMatchCenter : IGrainWithIntegerKey
    {
        Task HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos);
    }
}

// Named by a using of the Finger room and role; it holds nothing the game uses.
namespace Logger
{
}
