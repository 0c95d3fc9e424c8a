using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Event;
using GameLib;
using Orleans;
using Protocols;
using Protocols.GameBox.Race;
using Protocols.gm;

namespace AdventureGrainInterfaces
{
    /// <summary>The races under way, with the rooms of their rounds.</summary>
    public interface IRaceRecord : IGrainWithIntegerKey
    {
        Task<List<Race.RaceRecordItem>> AllRaceLst();
        Task<Race.RaceRecordItem> GetRaceItem(ERaceType raceType, ulong raceUuid);
        Task HandleEventRaceStart(EventRaceStart ev);
        Task HandleEventRaceRoundStart(EventRaceRoundStart ev);
        Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev);
        Task HandleEventRaceSettle(EventRaceSettle ev);
    }

    /// <summary>The group races not finished yet; a new one is made from the race config when one opens.</summary>
    public interface IGroupRaceCenter : IGrainWithIntegerKey
    {
        Task OnServerStart();
        Task<bool> HasRaceItem(ulong raceUuid);
        Task<stRaceItem> FindRaceItem(ulong raceUuid);
        Task<List<stRaceItem>> GetGroupRaceItemLst(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost);
        Task AddGroupRace(DateTime openTime, uint raceId);
        Task DelRace(ulong raceUuid);
    }

    /// <summary>A group race: its players sign up, at its open time they are put in teams that play their rounds. Keyed by the race uuid.</summary>
    public interface IGroupRace : IGrainWithStringKey
    {
        Task InitGroupRace(ulong raceUuid, DateTime openTime, uint raceId);
        Task<DateTime> GetOpenTime();
        Task<uint> GetRaceId();
        Task<stRaceItem> GetGroupRaceItem(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost);
        Task<stRaceItem> GetGroupRaceItem();
        Task AddPlayer(ulong playerid, bool bRobot);
        Task DelPlayer(ulong playerid);
        Task HandleAccidentClose();
        Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev);
    }

    /// <summary>A team of a group race: its players meet in rooms of the race's game, round after round. Keyed by the team uuid.</summary>
    public interface IGroupRaceTeam : IGrainWithStringKey
    {
        Task Init(string teamUuid, uint raceId, ulong raceUuid, EOutType outType, List<stRaceRankItem> lstPlayers);
        Task StartRace();
        Task<bool> ContainPlayerId(ulong playerId);
        Task HandlePlayerSettle(ulong playerId, bool bWin, bool bye);
        Task HandlePlayerSettleByScore(ulong playerId, bool bWin, int score, bool bye);
        Task<bool> IsFinish();
        Task DelDb();
    }

    /// <summary>The invite races not finished yet.</summary>
    public interface IInviteRaceCenter : IGrainWithIntegerKey
    {
        Task OnServerStart();
        Task AddInviteRace(DateTime openTime, int robotExpectCount, uint raceId, int robotDifficulty);
        Task DelRace(ulong raceUuid);
        Task<bool> HasRaceItem(ulong raceUuid);
        Task<stRaceItem> FindRaceItem(ulong raceUuid);
        Task HandleAccidentClose(ulong raceUuid);
        Task<List<stRaceItem>> GetInviteRaceItemLst(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost);
        Task<List<stRaceRecordItem>> GetNotStartRaceLst();
    }

    /// <summary>An invite race: at its open time its players play their rounds in rooms of the race's game. Keyed by the race uuid.</summary>
    public interface IInviteRace : IGrainWithStringKey
    {
        Task InitInviteRace(ulong raceUuid, DateTime openTime, uint raceId, int robotExpectCount, int robotDifficulty);
        Task<DateTime> GetOpenTime();
        Task<stRaceItem> GetRaceItem();
        Task<stRaceItem> GetInviteRaceItem(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost);
        Task<bool> IsOpen();
        Task<stRaceRecordItem> GetRaceRecordItem();
        Task HandleAccidentClose();
        Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev);
    }

    /// <summary>The invite races that start by themselves at their time of day.</summary>
    public interface IAutoStartInviteRace : IGrainWithIntegerKey
    {
        Task OnClockCallback();
        Task AddAutoStartRaceItem(int openHour, int openMinute, uint raceId, int robotMinCount, int robotMaxCount, int robotDifficulty, bool bInterval);
        Task RemoveAutoStartRaceItem(string uuid);
        Task<bool> HasItem(string uuid);
        Task<List<AutoStartRaceItem>> GetAllItems();
    }
}
