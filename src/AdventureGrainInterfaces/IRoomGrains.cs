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
    }

    public interface ITetrisPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
        Task FirstInit(ulong roomUuid, List<stRoomRoleItem> lstPlayerItems);
        Task<Protocols.TetrisOnline.RoomInfo> GetRoomInfo();
        Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync();
        Task<bool> IsInPlayState();
        Task<bool> CanChangeTable(ulong playerId);
        Task<bool> RoleIsPlaying(ulong playerId);
        Task<bool> IsSettleState(ulong playerId);
        Task SendRoomMsg(ProtoBody msg);
        Task SendRoomMsgEx(ulong roleid, ProtoBody msg);
        Task OnClientLoadFinish(ulong playerId);
        Task OnClientNextStep(ulong playerId);
        Task OnClientLeaveRoom(ulong playerId);
        Task OnClientFirstBlock(ulong playerId, Protocols.Tetris.BlockGroupInfo firstBlockGroup);
        Task OnClientMoveBlock(ulong playerId, uint blockid, Protocols.Tetris.EMoveDirection moveDirection);
        Task OnClientRotateBlock(ulong playerId, uint blockid, int rotateDirection);
        Task OnClientPutBlock(ulong playerId, uint blockid, int blockPostion, int rotateDirection, Protocols.Tetris.BlockGroupInfo productBlockGroup);
        /// <summary>The lines the player removed; gives the player's combo.</summary>
        Task<int> OnClientRemoveLine(ulong playerId, List<int> removeLine, bool bAllRemove);
        Task OnClientShowGarbageLine(ulong playerId, List<int> garbageLineLst);
        Task OnClientGameOver(ulong playerId);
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
    }

    public interface IStarlistPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
    }

    public interface IFingerPkRoomGrain : IGrainWithStringKey
    {
        Task OnRoleOffline(ulong playerId);
        Task OnRoleOnline(ulong playerId, string clientIp);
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
