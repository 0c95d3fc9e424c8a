/*
 * Keeps chain-collect records in Redis. Each record is stored as a serialized binary blob under a
 * per-uuid key, and its uuid is appended to one shared list. That list is the index for counting
 * and paging. GetRecords reads a page of uuids from the list and then loads each blob through
 * GetRecord.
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
using System.Threading.Tasks;
using Utility;

namespace AdventureGrains
{
    public class ChainCollectRecordGrain : Orleans.Grain, IChainCollectRecord
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public ChainCollectRecordGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<ChainCollectRecordGrain>();
        }

        /// <summary>
        /// If serialization fails, nothing is written and the call still completes normally.
        /// Otherwise the blob and the list entry are both keyed by collect_uuid.
        /// </summary>
        async Task IChainCollectRecord.AddRecord(stChainCollectRecordItem item)
        {
            var dbkey = RedisName.chain_collect_ + item.collect_uuid;
            if (ProtoExtensions.SerializeToBinary(item, out byte[] bytes) == false)
            {
                await Task.CompletedTask;
                return;
            }

            // Both Redis calls are started without being awaited. The method can return before
            // either write has finished, and any error they raise is not observed here.
            _ = redisDb.SaveBinary(dbkey, bytes);
            _ = redisDb.ListAdd(RedisName.chain_collect_list, item.collect_uuid);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns null rather than throwing when the stored bytes cannot be deserialized into a
        /// record.
        /// </summary>
        private async Task<stChainCollectRecordItem> GetRecord(string uuid)
        {
            var result = new stChainCollectRecordItem();

            var dbkey = RedisName.chain_collect_ + uuid;
            var value = await redisDb.Loadbinary(dbkey);
            if (ProtoExtensions.SerializeFromBinary(result, value) == false)
            {
                return null;
            }

            return result;
        }

        async Task<int> IChainCollectRecord.GetRecordTotalCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.chain_collect_list);
            return totalCount;
        }

        async Task<List<stChainCollectRecordItem>> IChainCollectRecord.GetRecords(PageRange pageRange)
        {
            // The page range is 1-based, while the Redis list indexes are 0-based and inclusive.
            // For example, Start=1 and End=10 reads indexes 0 through 9, which is ten uuids.
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_collect_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids, uuid => GetRecord(uuid));
            // Any uuid whose blob failed to load is dropped, so a page can hold fewer items than
            // requested.
            items.RemoveAll(item => item == null);

            return items;
        }
    }
}
