/*
 * Wraps one Redis connection as async calls on strings, bytes, lists, sets and sorted sets. Every
 * call goes through Db, which asks the connection made in the constructor for its default
 * database, so all calls share that one connection. Ids of type ulong are stored as their decimal
 * text and parsed back when read. A missing string or byte key reads as null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace AdventureService
{
    /// <summary>IRedisServiceClient on StackExchange.Redis, against the address of the setting "Redis" (default 127.0.0.1:6379).</summary>
    public class RedisServiceClient : IRedisServiceClient
    {
        /// <summary>
        /// Opened once and kept for the life of the client; a multiplexer is built to be shared by
        /// concurrent calls.
        /// </summary>
        private readonly ConnectionMultiplexer connection;
        private IDatabase Db => connection.GetDatabase();

        public RedisServiceClient(string configuration)
        {
            // Connect runs synchronously, so building the client waits for the connection and
            // throws if the configuration lets no connection be made.
            connection = ConnectionMultiplexer.Connect(configuration);
        }

        public Task<bool> SaveBinary(string key, byte[] data) => Db.StringSetAsync(key, data);

        public async Task<byte[]> Loadbinary(string key)
        {
            var value = await Db.StringGetAsync(key);
            // A missing key gives a null RedisValue, which becomes null here rather than an empty
            // array.
            return value.IsNull ? null : (byte[])value;
        }

        public Task SaveString(string key, string value) => Db.StringSetAsync(key, value);

        public async Task<string> LoadString(string key)
        {
            var value = await Db.StringGetAsync(key);
            return value.IsNull ? null : value.ToString();
        }

        public Task<bool> KeyDelete(string key) => Db.KeyDeleteAsync(key);

        public Task<long> ListAdd(string key, string value) => Db.ListRightPushAsync(key, value);

        /// <summary>
        /// Pushes the decimal text (42 becomes "42"), the form that ListMembersUInt64 parses back.
        /// </summary>
        public Task<long> ListAdd(string key, ulong value) => Db.ListRightPushAsync(key, value.ToString());

        public async Task<List<string>> ListRangeStrings(string key, long start, long stop)
        {
            // start and stop are inclusive indexes and may be negative to count from the end, so 0
            // and -1 read the whole list.
            var values = await Db.ListRangeAsync(key, start, stop);
            return values.Select(v => v.ToString()).ToList();
        }

        public async Task<List<ulong>> ListMembersUInt64(string key)
        {
            var values = await Db.ListRangeAsync(key);
            // ulong.Parse throws FormatException on any entry that is not decimal text, such as
            // one pushed through the string overload of ListAdd.
            return values.Select(v => ulong.Parse(v.ToString())).ToList();
        }

        public async Task<int> ListLength(string key) => (int)await Db.ListLengthAsync(key);

        public Task<long> ListRemove(string key, string value) => Db.ListRemoveAsync(key, value);

        public Task<bool> SetAdd(string key, ulong value) => Db.SetAddAsync(key, value.ToString());

        public Task<bool> SetRemove(string key, ulong value) => Db.SetRemoveAsync(key, value.ToString());

        public Task<long> SetLength(string key) => Db.SetLengthAsync(key);

        public async Task<List<ulong>> SetMembersUInt64(string key)
        {
            var values = await Db.SetMembersAsync(key);
            return values.Select(v => ulong.Parse(v.ToString())).ToList();
        }

        public Task<bool> SortedSetAdd(string key, ulong member, double score) => Db.SortedSetAddAsync(key, member.ToString(), score);

        public Task<double> SortedSetIncrementAsync(string key, ulong member, double score) => Db.SortedSetIncrementAsync(key, member.ToString(), score);

        public Task<double> SortedSetDecrementAsync(string key, ulong member, double score) => Db.SortedSetDecrementAsync(key, member.ToString(), score);

        public Task<double?> SortedSetScoreAsync(string key, ulong member) => Db.SortedSetScoreAsync(key, member.ToString());

        /// <summary>
        /// Descending order gives the highest score rank 0; the result is null when the key or the
        /// member is absent.
        /// </summary>
        public Task<long?> SortedSetRankAsync(string key, ulong member) => Db.SortedSetRankAsync(key, member.ToString(), Order.Descending);

        public Task<long> SortedSetLengthAsync(string key) => Db.SortedSetLengthAsync(key);

        public async Task<List<ulong>> SortedSetRangeByRankAsync(string key, long start, long stop, bool ascending = false)
        {
            // Highest score first by default, so start 0 and stop 9 give the ten best-scored ids.
            var values = await Db.SortedSetRangeByRankAsync(key, start, stop, ascending ? Order.Ascending : Order.Descending);
            return values.Select(v => ulong.Parse(v.ToString())).ToList();
        }

        public async Task<List<RankScore>> SortedSetRangeByRankWithScoresAsync(string key, long start, long stop)
        {
            var values = await Db.SortedSetRangeByRankWithScoresAsync(key, start, stop, Order.Descending);
            return values.Select(v => new RankScore { roleId = ulong.Parse(v.Element.ToString()), score = v.Score }).ToList();
        }
    }
}
