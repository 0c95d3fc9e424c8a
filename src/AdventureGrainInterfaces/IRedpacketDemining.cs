using System.Threading.Tasks;
using Event;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Keeps one RedpacketDemining room a match id, and replaces the robots that leave rooms.</summary>
    public interface IRedpacketDeminingCenter : IGrainWithIntegerKey
    {
        Task HandleEventRedpacketDeminingRobotLeaveRoom(EventRedpacketDeminingRobotLeaveRoom ev);
        Task<ulong> GetOneRoomUuid(uint matchId);
    }
}
