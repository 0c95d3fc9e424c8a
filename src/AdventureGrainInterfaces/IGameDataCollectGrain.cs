using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Results of finished games (ThreeLandlord, MJ QueShen, MJ XueLiu), the last hundred of each, for robots to draw from.</summary>
    public interface IGameDataCollectGrain : IGrainWithIntegerKey
    {
        Task AddThreeLandlordData(int lordScore, int farmerScore1, int farmerScore2, int playSecond);
        Task<(int lordScore, int farmerScore1, int farmerScore2, int playSecond)> RandomOneThreeLandlordData();
        Task AddMJQueShen(int winScore, int loseScore, int playSecond);
        Task<(int winScore, int loseScore, int playSecond)> RandomOneMJQueShenData();
        Task AddMJXueLiu(int winScore, int loseScore, int playSecond);
        Task<(int winScore, int loseScore, int playSecond)> RandomOneMJXueLiuData();
    }
}
