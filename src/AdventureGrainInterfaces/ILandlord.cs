using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Pairs the players asking for a landlord rank PK, or a waiting player with a robot once the wait expires.</summary>
    public interface ILandlordRankMatchCenter : IGrainWithIntegerKey
    {
        Task HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos);
    }

    /// <summary>Pairs the players of a landlord gold match (or a player with a robot once the wait expires); returns the players matched so far.</summary>
    public interface ILordGoldMatchCenter : IGrainWithIntegerKey
    {
        Task<List<ulong>> HandleMatch(ulong accountId, uint matchId);
    }
}
