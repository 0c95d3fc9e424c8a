/*
 * Orleans grain contract, keyed by an integer, with one SendEvent overload per event type, so the
 * event's static type chooses which overload is called. Each call hands over only the event and
 * returns a Task with no result.
 */
using System.Threading.Tasks;
using Event;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>Routes each event to the grains that record or act on it.</summary>
    public interface IEventSender : IGrainWithIntegerKey
    {
        Task SendEvent(EventRaceRoundSettle ev);
        Task SendEvent(EventRoleGoldThreeRebate ev);
        Task SendEvent(EventRoleAddGold ev);
        Task SendEvent(EventRoleDelGold ev);
        Task SendEvent(EventSystemBackWaterGold ev);
        Task SendEvent(EventGameStartSuccess ev);
        Task SendEvent(EventCreateRole ev);
        Task SendEvent(EventOneDayActiveRoles ev);
        Task SendEvent(EventWinGoldMatchGame ev);
        Task SendEvent(EventPlayGameRoles ev);
        Task SendEvent(EventRoleOnline ev);
        Task SendEvent(EventRoleOffline ev);
    }
}
