using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The Link rank match center (key 0): pairs players from the PK match pool, or a waiting player with a robot.</summary>
    public interface ILinkPkRankMatchCenter : IGrainWithIntegerKey
    {
        Task HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos);
    }
}
