/*
 * Declares three integer-keyed grains: a mail center that adds, lists and deletes MsgItem messages
 * by string uuid and sends notices, a register of online player ids fed by online and offline
 * calls, and a player counter per game name and play mode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLib;
using Orleans;
using Protocols;

namespace AdventureGrainInterfaces
{
    /// <summary>Mail messages for all players, and notices to everyone online.</summary>
    public interface IMsgCenter : IGrainWithIntegerKey
    {
        Task<bool> ContainMsg(string msgUuid);
        Task<List<MsgItem>> GetRefreshMsgs(DateTime lastRefreshTime);
        Task<bool> AddMsg(MsgItem msg);
        Task<List<MsgItem>> GetMsgToAll();
        Task DeleteMsg(string msguuid);
        Task SendNotice(ENoticeType noticeType, string x, string y, string z, string n);
    }

    public interface IOnlinePlayersGrain : IGrainWithIntegerKey
    {
        Task OnPlayerOnline(ulong playerId);
        Task OnPlayerOffline(ulong playerId);
        Task<List<ulong>> GetAllOnlinePlayerIds();
        Task<int> GetOnlinePlayerCount();
        Task SendMsgToAllOnlinePlayers(ProtoMsg msg);
    }

    public interface IPlayerCountGrain : IGrainWithIntegerKey
    {
        /// <summary>
        /// A count is kept per pair of EGameName and EPlayeModle; AddPlayerCount takes no amount.
        /// </summary>
        Task AddPlayerCount(EGameName gameName, EPlayeModle playeModle);
        Task<int> GetPlayerCount(EGameName gameName, EPlayeModle playModle);
    }
}
