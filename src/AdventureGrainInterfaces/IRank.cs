/*
 * Declares the rank ids and the integer-keyed rank grain. Scores are doubles per role id. Game
 * rank lists are chosen by EGameType and EGameRankType, and the other lists by ERankid; both kinds
 * are read back as sRankInfo entries between a start and a stop position. Race rank positions, the
 * roles near a player and the race season are read per game type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols;

namespace AdventureGrainInterfaces
{
    /// <summary>The rank lists kept by id (not by game).</summary>
    public enum ERankid
    {
        /// <summary>
        /// Members carry explicit values starting at 1; none is 0, so a default ERankid matches no
        /// member.
        /// </summary>
        ECurrencyGold = 1,
        ECalculation = 2,
        EEthereumTUSD = 3,
        RankJeton = 4,
        TotalTusd = 5,
    }

    public enum EGameRankType
    {
        /// <summary>
        /// ERank is the only member, with value 1; a default EGameRankType of 0 matches none.
        /// </summary>
        ERank = 1,
    }

    /// <summary>A player's place in a rank list: rank counted from 1.</summary>
    public class sRankInfo
    {
        /// <summary>
        /// score is a double, the same type that the rank grain's Add, Del and Change calls take.
        /// </summary>
        public ulong roleid;
        public double score;
        public int rank;
    }

    /// <summary>The rank lists of the games and the rank-race seasons.</summary>
    public interface IRank : IGrainWithIntegerKey
    {
        Task OnClockCallback();
        Task AddWinTimes(EGameType gameType, ulong roleid, double score);
        Task DelWinTimes(EGameType gameType, ulong roleid, double score);
        Task ChangeMaxScore(EGameType gameType, ulong roleid, double score);
        Task AddScore(ERankid rankid, ulong roleid, double score);
        Task ChangeScore(ERankid rankid, ulong roleid, double score);
        Task<sRankInfo> GetRankInfoByRoleIdAsync(EGameType gameType, EGameRankType rankType, ulong roleid);
        Task<RankPosInfo> GetRaceRankPosInfoAsync(EGameType gameType, ulong roleid);
        Task<List<ulong>> GetRaceRankRolesByRankRange(EGameType gameType, ulong selfPlayerId);
        Task<List<sRankInfo>> GetRankListAsync(EGameType gameType, EGameRankType rankType, int start, int stop);
        Task<List<sRankInfo>> GetRankLstAsync(ERankid rankid, int start, int stop);
        Task<int> GetRankLstLengthAsync(ERankid rankid);
        Task<int> CurrentRaceSeason();
    }
}
