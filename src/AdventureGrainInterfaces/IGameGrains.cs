using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Event;
using Orleans;
using Protocols;
using Protocols.gm;

namespace AdventureGrainInterfaces
{
    /// <summary>Pays a player's inviters their rebate on a currency event (three levels, then the team levels).</summary>
    public interface IHelpGrain : IGrainWithIntegerKey
    {
        Task OnRoleCurrencyThreeRebate(ulong roleid, double money, ETusdChangeType rebateType);
    }

    /// <summary>The pool of players waiting for a PK (rank race) opponent.</summary>
    public interface IPkMatchGrain : IGrainWithIntegerKey
    {
        Task AddPlayer(ulong playerId, int selfPosition, EGameType gameType, double sefWinRatio);
        Task RemovePlayer(ulong playerId);
        Task<List<ulong>> GetExpirePlayerIds(EGameType gameType);
        Task<List<ulong>> GetRankRaceRoles(ulong selfPlayerId, int rolecount, int minRacePos, int maxRacePos, EGameType gameType, double sefWinRatio);
    }

    /// <summary>The pool of players waiting in, and playing, the gold matches.</summary>
    public interface IGoldMatchGrain : IGrainWithIntegerKey
    {
        Task AddPlayer(UInt64 playerId, UInt32 matchid);
        Task<List<UInt64>> RemovePlayer(UInt64 playerId);
        Task<List<UInt64>> GetRoles(UInt32 matchid, int needCount);
        Task<Dictionary<UInt32, List<UInt64>>> GetExpirePlayerIds(List<UInt32> lstMatchIds);
        Task AddGamingPlayer(UInt64 playerId, UInt32 matchId, bool bInRobotHome);
        Task DelGamingPlayer(UInt64 playerId);
        Task DelGamingPlayers(List<UInt64> lstPlayerIds);
        Task<Dictionary<UInt32, int>> GetGamingCount(List<UInt32> lstMatchIds);
        Task<(int, int)> GetGamingRobotCount(UInt32 matchId);
    }

    /// <summary>Global values of the games: gold pools and robot settings.</summary>
    public interface IGlobalThingsGrain : IGrainWithIntegerKey
    {
        Task AddDiceKingCurrentGold(double gold);
        Task AddHundredCattleGold(double gold);
        Task AddDragonTigerFightGold(double gold);
        Task AddRedpacketDeminingGold(double gold);
    }

    public interface IRaceRecord : IGrainWithIntegerKey
    {
        Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev);
    }

    public interface IInviteRace : IGrainWithStringKey
    {
        Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev);
    }

    public interface IGroupRace : IGrainWithStringKey
    {
        Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev);
    }
}
