using System.Collections.Generic;
using System.Threading.Tasks;

namespace AdventureService
{
    /// <summary>
    /// The grains' access to Redis: strings, protobuf bytes, lists, sets and sorted sets.
    /// Sorted sets rank from the highest score down (rank 0 is the top).
    /// </summary>
    public interface IRedisServiceClient
    {
        Task<bool> SaveBinary(string key, byte[] data);
        Task<byte[]> Loadbinary(string key);
        Task SaveString(string key, string value);
        Task<string> LoadString(string key);
        Task<bool> KeyDelete(string key);

        Task<long> ListAdd(string key, string value);
        Task<long> ListAdd(string key, ulong value);
        Task<List<string>> ListRangeStrings(string key, long start, long stop);
        Task<List<ulong>> ListMembersUInt64(string key);
        Task<int> ListLength(string key);
        Task<long> ListRemove(string key, string value);

        Task<bool> SetAdd(string key, ulong value);
        Task<bool> SetRemove(string key, ulong value);
        Task<long> SetLength(string key);
        Task<List<ulong>> SetMembersUInt64(string key);

        Task<bool> SortedSetAdd(string key, ulong member, double score);
        Task<double> SortedSetIncrementAsync(string key, ulong member, double score);
        Task<double> SortedSetDecrementAsync(string key, ulong member, double score);
        Task<double?> SortedSetScoreAsync(string key, ulong member);
        Task<long?> SortedSetRankAsync(string key, ulong member);
        Task<long> SortedSetLengthAsync(string key);
        Task<List<ulong>> SortedSetRangeByRankAsync(string key, long start, long stop, bool ascending = false);
        Task<List<RankScore>> SortedSetRangeByRankWithScoresAsync(string key, long start, long stop);
    }

    /// <summary>One member of a sorted set with its score.</summary>
    public class RankScore
    {
        public ulong roleId;
        public double score;
    }
}
