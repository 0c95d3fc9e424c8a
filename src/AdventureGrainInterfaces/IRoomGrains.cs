using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols;

namespace AdventureGrainInterfaces
{
    // The rooms of the games, as far as the player events reach them: a player going offline or coming back online.
    public interface IFlyBirdPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ulong raceUuid);
    }

    public interface ITetrisPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IGobangPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface ILandlordPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, ulong raceUuid);
    }

    public interface IChineseChessPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface ILinkPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, ulong raceUuid);
    }

    public interface IStarlistPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, ulong raceUuid);
    }

    public interface IFingerPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task RaceFirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, ulong raceUuid);
    }

    public interface IMJQueShenRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IMJXueLiuRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IThreeLandlordRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IHundredCattleRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IRedpacketDeminingRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }
}
