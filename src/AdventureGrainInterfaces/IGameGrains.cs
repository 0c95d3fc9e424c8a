/*
 * Orleans grain contracts, each keyed by an integer, that the games share: rebate payment, the PK
 * match pool, the gold match pool and a store of global game values. Player ids are ulong, match
 * and race ids are uint, and gold amounts are doubles, while red packet cash values are longs. The
 * match pools give back player ids for callers to act on, such as those that have expired.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Event;
using Orleans;
using Protocols;
using Protocols.DiceKing;
using Protocols.DragonTigerFight;
using Protocols.gm;
using Protocols.HundredCattle;

namespace AdventureGrainInterfaces
{
    /// <summary>Pays a player's inviters their rebate on a currency event (three levels, then the team levels).</summary>
    public interface IHelpGrain : IGrainWithIntegerKey
    {
        /// <summary>
        /// The amount is a double and the kind of rebate is an ETusdChangeType.
        /// </summary>
        Task OnRoleCurrencyThreeRebate(ulong roleid, double money, ETusdChangeType rebateType);
    }

    /// <summary>The pool of players waiting for a PK (rank race) opponent.</summary>
    public interface IPkMatchGrain : IGrainWithIntegerKey
    {
        /// <summary>
        /// A player joins with its rank position, game type and own win ratio; GetRankRaceRoles
        /// takes the same game type and ratio, plus a position range and the number of roles
        /// wanted.
        /// </summary>
        Task AddPlayer(ulong playerId, int selfPosition, EGameType gameType, double sefWinRatio);
        Task RemovePlayer(ulong playerId);
        /// <summary>
        /// Expired players are asked for one game type per call.
        /// </summary>
        Task<List<ulong>> GetExpirePlayerIds(EGameType gameType);
        Task<List<ulong>> GetRankRaceRoles(ulong selfPlayerId, int rolecount, int minRacePos, int maxRacePos, EGameType gameType, double sefWinRatio);
    }

    /// <summary>The pool of players waiting in, and playing, the gold matches.</summary>
    public interface IGoldMatchGrain : IGrainWithIntegerKey
    {
        Task AddPlayer(UInt64 playerId, UInt32 matchid);
        Task<List<UInt64>> RemovePlayer(UInt64 playerId);
        Task<List<UInt64>> GetRoles(UInt32 matchid, int needCount);
        /// <summary>
        /// Takes several match ids at once and returns the expired players grouped by match id.
        /// </summary>
        Task<Dictionary<UInt32, List<UInt64>>> GetExpirePlayerIds(List<UInt32> lstMatchIds);
        /// <summary>
        /// Players in play are tracked apart from waiting ones, each with its match id and the
        /// bInRobotHome flag.
        /// </summary>
        Task AddGamingPlayer(UInt64 playerId, UInt32 matchId, bool bInRobotHome);
        Task DelGamingPlayer(UInt64 playerId);
        Task DelGamingPlayers(List<UInt64> lstPlayerIds);
        Task<Dictionary<UInt32, int>> GetGamingCount(List<UInt32> lstMatchIds);
        Task<(int, int)> GetGamingRobotCount(UInt32 matchId);
    }

    /// <summary>Global values of the games: gold pools and the robot behaviour drawn from them, robot and match settings.</summary>
    public interface IGlobalThingsGrain : IGrainWithIntegerKey
    {
        Task SetDefaultBigV(ulong playerId);
        Task<ulong> DefaultBigV();
        /// <summary>
        /// Each game's gold info is a tuple of current, minimum and maximum gold. The QueShen,
        /// XueLiu and ThreeLandlord tuples add robot percentages, a win count, a total count and a
        /// change of gold.
        /// </summary>
        Task<(double currentGold, double minGold, double maxGold)> GetDiceKingGoldInfo();
        Task<(double currentGold, double minGold, double maxGold)> GetHundredCattleGoldInfo();
        Task<(double currentGold, double minGold, double maxGold)> GetDragonTigerFightGoldInfo();
        Task<(double currentGold, double minGold, double maxGold)> GetRedpacketDeminingGoldInfo();
        Task<(double currentGold, double minGold, double maxGold, double robotNewCardPercent, double robotHuPercent, int winCount, int totalCount, double changeGold)> GetQueShenGoldInfo();
        Task<(double currentGold, double minGold, double maxGold, double robotNewCardPercent, double robotHuPercent, int winCount, int totalCount, double changeGold)> GetXueLiuGoldInfo();
        Task<(double currentGold, double minGold, double maxGold, double changeCardPercent, int winCount, int totalCount, double changeGold)> GetThreeLandlordGoldInfo();
        /// <summary>
        /// Profit ranges are set per game as a minimum and a maximum gold.
        /// </summary>
        Task SetDiceKingProfitRange(double minGold, double maxGold);
        Task SetDragonTigerFightProfitRange(double minGold, double maxGold);
        Task SetRedpacketDeminingProfitRange(double minGold, double maxGold);
        Task SetHundredCattleProfitRange(double minGold, double maxGold);
        Task SetQueShenProfitRange(double minGold, double maxGold);
        Task SetQueShenRobotPercent(double newCardPercent, double huPercent);
        Task SetXueLiuProfitRange(double minGold, double maxGold);
        Task SetXueLiuRobotPercent(double newCardPercent, double huPercent);
        Task SetThreeLandlordRobotPercent(double changeCardPercent);
        Task SetThreeLandlordProfitRange(double minGold, double maxGold);
        Task AddDiceKingCurrentGold(double gold);
        Task AddQueShenGold(double gold);
        Task AddXueLiuGold(double gold);
        Task AddXueLiuGameCount(double gold);
        Task AddThreeLandlordGold(double gold);
        Task AddHundredCattleGold(double gold);
        Task AddDragonTigerFightGold(double gold);
        Task AddRedpacketDeminingGold(double gold);
        Task<EDiceKingRobotExpect> GetDiceKingRobotExpect();
        Task<EHundredCattleRobotExpect> GetHundredCattleRobotExpect();
        Task<EDragonTigerFightRobotExpect> GetDragonTigerRobotExpect();
        Task<ERedpacketDeminingRobotExpect> GetRedpacketDeminingRobotExpect();
        /// <summary>
        /// Group race robot settings hold a minimum count, a maximum count and a difficulty per
        /// race id, and can be read per race or read and replaced as a whole list.
        /// </summary>
        Task SetGroupRaceRobotCount(uint raceId, int robotMinCount, int robotMaxCount, int robotDifficulty);
        Task SetGoldMatchRoleCount(uint matchId, int roleCount);
        Task<List<stGroupRaceRobotItem>> GetGroupRaceRobotItems();
        Task SetGroupRaceRobotItems(List<stGroupRaceRobotItem> lstItems);
        Task<List<stGoldMatchRoleItem>> GetGoldMatchRoleItems();
        Task<int> GetGoldMatchRoleCount(uint matchId);
        Task SetGoldMatchRoleItems(List<stGoldMatchRoleItem> lstItems);
        Task<(int robotMinCount, int robotMaxCount, int robotDifficulty)> GetGroupRaceRobotCount(uint raceId);
        /// <summary>
        /// Difficulty items are set per uint level, using the same percentages as that game's robot
        /// settings.
        /// </summary>
        Task SetQueShenDifficultyItem(uint level, double newPercent, double huPercent);
        Task SetXueLiuDifficultyItem(uint level, double newPercent, double huPercent);
        Task SetThreeLandlordDifficultyItem(uint level, double changeCardPercent);
        Task<List<stQueShenRobotDifficultyItem>> GetQueShenDifficultyItems();
        Task<List<stXueLiuRobotDifficultyItem>> GetXueLiuDifficultyItems();
        Task<List<stThreeLandlordRobotDifficultyItem>> GetThreeLandlordDifficultyItems();
        Task SetThreeLordNextWinPercent(double value);
        Task<double> GetThreeLordNextWinPercent();
        /// <summary>
        /// The red packet cash day limit uses long values: set the limit, check a value against it,
        /// add to the day's total and clear that total; GetRedPacketCashDayLimit returns two longs.
        /// </summary>
        Task SetRedPacketCashDayLimit(long value);
        Task<bool> CheckRedPacketCashDayLimit(long value);
        Task AddRedPacketCashDayValue(long value);
        Task ClearRedPacketCashDayValue();
        Task<(long, long)> GetRedPacketCashDayLimit();
        /// <summary>
        /// Player buff settings are four lines per match id, read either for all matches or for
        /// one.
        /// </summary>
        Task SetXueLiuPlayerBuffOperantInfo(uint matchId, double winBuffLine, double loseBuffLine, double disabledWinBuffLine, double disabledLoseBuffLine);
        Task<List<stXueLiuPlayerBuffOperantInfo>> GetXueLiuPlayerBuffOperantInfo();
        Task<stXueLiuPlayerBuffOperantInfo> GetXueLiuPlayerBuffOperantInfo(uint matchId);
        Task SetQueShenPlayerBuffOperantInfo(uint matchId, double winBuffLine, double loseBuffLine, double disabledWinBuffLine, double disabledLoseBuffLine);
        Task<List<stQueShenPlayerBuffOperantInfo>> GetQueShenPlayerBuffOperantInfo();
        Task<stQueShenPlayerBuffOperantInfo> GetQueShenPlayerBuffOperantInfo(uint matchId);
    }
}
