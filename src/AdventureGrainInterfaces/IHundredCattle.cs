using System.Threading.Tasks;
using Event;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Finds or makes a HundredCattle room to enter, and replaces the robots that leave rooms.</summary>
    public interface IHundredCattleCenter : IGrainWithIntegerKey
    {
        Task HandleEventHundredCattleRobotLeaveRoom(EventHundredCattleRobotLeaveRoom ev);
        Task<ulong> GetOneRoomUuid();
    }
}
