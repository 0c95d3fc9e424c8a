using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The FlyBird rank PK match center: pairs a player with a waiting one, or after the wait with a robot.</summary>
    public interface IFlyBirdRankMatchCenter : IGrainWithIntegerKey
    {
        Task HandleMatch(ulong playerId, int selfPos, int minRacePos, int maxRacePos);
    }
}
