using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces.Communal
{
    /// <summary>The Tetris PK (rank race) match center: pairs players from the PK pool, or a waiter with a robot.</summary>
    public interface ITetrisRankMatchCenter : IGrainWithIntegerKey
    {
        Task HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos);
    }
}
