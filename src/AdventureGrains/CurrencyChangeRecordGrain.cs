/*
 * Records currency (tusd) change events in Redis and serves paged and date-filtered queries over
 * them. Each event updates the TotalTusd rank in the rank grain and is stored as a binary blob
 * under its uuid. Its uuid is then appended to an all-time list and to a per-day list. The query
 * methods page through these uuid lists, and callers load individual events by uuid with
 * GetTusdChangeAsync.
 */
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans.Runtime;
using Protocols;
using Protocols.db;
using Protocols.gm;
using Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace AdventureGrains
{
    public class CurrencyChangeRecordGrain : Orleans.Grain, ICurrencyChangeRecord
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public CurrencyChangeRecordGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<CurrencyChangeRecordGrain>();
        }

        /// <summary>
        /// The rank score is set to the balance after the change (AfterTusd), not to the delta.
        /// That call and the Redis writes are all started without being awaited.
        /// </summary>
        async Task ICurrencyChangeRecord.HandleEventTusdChange(stTusdChangeEventItem item)
        {
            this.GrainFactory.GetGrain<IRank>(0).ChangeScore(ERankid.TotalTusd, item.playerId, item.AfterTusd);

            var dbkey = RedisName.tusd_change.MergeKey(item.uuid);
            if (ProtoExtensions.SerializeToBinary(item, out byte[] bytes) == false)
            {
                await Task.CompletedTask;
                return;
            }

            _ = redisDb.SaveBinary(dbkey, bytes);
            _ = redisDb.ListAdd(RedisName.tusd_change_list, item.uuid);

            //增加到每天的列表中
            var keyDay = RedisName.tusd_change_day.MergeKey(item.dateTime.ToDate());
            _ = redisDb.ListAdd(keyDay, item.uuid);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Converts the 1-based page range to 0-based inclusive Redis indexes. For example,
        /// Start=11 and End=20 reads indexes 10 through 19.
        /// </summary>
        private async Task<List<string>> GetRecordList(string dbkey, PageRange pageRange)
        {
            return await redisDb.ListRangeStrings(dbkey, pageRange.Start - 1, pageRange.End - 1);
        }

        private async Task<int> GetRecordCount(string dbkey)
        {
            var length = await redisDb.ListLength(dbkey);
            return length;
        }

        async Task<List<string>> ICurrencyChangeRecord.GetTusdChangeTotalList(PageRange pageRange)
        {
            var dbkey = RedisName.tusd_change_list;
            return await GetRecordList(dbkey, pageRange);
        }

        async Task<int> ICurrencyChangeRecord.GetTusdChangeCount()
        {
            var length = await redisDb.ListLength(RedisName.tusd_change_list);
            return length;
        }

        /// <summary>
        /// Covers the whole date range by treating the per-day lists as one sequence. It first
        /// counts every day's list, then pairs each key with its count. The global page is split
        /// into ranges on the individual day lists, and the uuids from those ranges are joined into
        /// one result.
        /// </summary>
        async Task<List<string>> ICurrencyChangeRecord.GetTusdChangeTotalList(DateRange dateRange, PageRange pageRange)
        {
            var lstUuids = new List<string>();

            //从具体的某一天里面获取
            var lstKeys = dateRange.GetAllDates().Select(item => RedisName.tusd_change_day + "_" + item).ToList();
            // Day lists that do not exist in Redis are expected to count as zero. The page split
            // relies on these counts being in the same order as the keys.
            var lstResults = await TaskEx.WhenAll(lstKeys, dbkey => GetRecordCount(dbkey));

            var keycountResults = lstKeys.CombimeKeys(lstResults);
            // The page is mapped across the per-day lists using their lengths. Each range it
            // yields is a key paired with a page range, which GetRecordList then reads.
            var allRanges = keycountResults.GetAllRanges(pageRange);
            var arrResult2 = await TaskEx.WhenAll(allRanges, item => GetRecordList(item.Item1, item.Item2));
            lstUuids = arrResult2.Combine();

            return lstUuids;
        }

        /// <summary>
        /// The total for the range is the sum of the lengths of every per-day list within it.
        /// </summary>
        async Task<int> ICurrencyChangeRecord.GetTusdChangeCount(DateRange dateRange)
        {
            var lstKeys = RedisName.tusd_change_day.MergeKey(dateRange.GetAllDates());
            var arrResults = await TaskEx.WhenAll(lstKeys, dbkey => GetRecordCount(dbkey));
            var length = arrResults.Sum();
            return length;
        }

        /// <summary>
        /// Returns null when the stored bytes cannot be deserialized, so callers must check the
        /// result before using it.
        /// </summary>
        async Task<stTusdChangeEventItem> ICurrencyChangeRecord.GetTusdChangeAsync(string uuid)
        {
            var result = new stTusdChangeEventItem();

            var dbkey = RedisName.tusd_change.MergeKey(uuid);
            var value = await redisDb.Loadbinary(dbkey);
            if (ProtoExtensions.SerializeFromBinary(result, value) == false)
            {
                return null;
            }

            return result;
        }
    }
}
