/*
 * Keeps exchange-goods records in Redis, each serialized under a key made from its uuid, and
 * tracks them through two uuid lists: an apply list for pending records and a confirm list for
 * handled ones. A record is added to the apply list, may be rewritten in place with UpdateRecord,
 * and is then moved by MoveRecordToConfirmList. The data key never changes when a record moves, so
 * GetRecord finds it in either state. Counts and pages each read one list and load the listed
 * records concurrently, skipping any that fail to deserialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using Orleans.Concurrency;
using Microsoft.Extensions.Logging;
using Protocols.cg;
using Protocols.gm;
using Protocols.versus;
using Redis;
using static AdventureService.Myredis;
using static Redis.RedisName;
using Protocols;
using Utility;
using GameLib;
using AdventureGrainInterfaces;

namespace AdventureGrains
{
    public class ExchagneGoodsRecordGrain : Orleans.Grain, IExchangeGoodsRecord
    {
        private readonly AdventureService.IRedisServiceClient redisDb;
        private ILogger logger;
        public ExchagneGoodsRecordGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<ExchagneGoodsRecordGrain>();
        }

        Task IExchangeGoodsRecord.AddApplyRecord(stExchangeGoodsItem item)
        {
            var key = RedisName.exchange_goods_item_ + item.uuid;
            // On a serialization failure the method returns without writing the record or indexing
            // its uuid.
            if (!item.SerializeToBinary(out var data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(key, data);
            redisDb.ListAdd(exchange_goods_apply_list, item.uuid);

            return Task.CompletedTask;
        }

        async Task<bool> IExchangeGoodsRecord.HasApplyRecord(string uuid)
        {
            // Fetches the whole apply list and scans it, so the cost grows with the pending
            // backlog; a uuid already moved to the confirm list reports false.
            var lstUuids = await redisDb.ListRangeStrings(exchange_goods_apply_list, 0, -1);
            return lstUuids.Contains(uuid);
        }

        async Task<stExchangeGoodsItem> IExchangeGoodsRecord.GetRecord(string uuid)
        {
            return await GetRecord(uuid);
        }

        /// <summary>
        /// Shared by the public GetRecord and both page readers; a null result means the stored
        /// bytes did not deserialize.
        /// </summary>
        async private Task<stExchangeGoodsItem> GetRecord(string uuid)
        {
            var item = new stExchangeGoodsItem();
            var dbkey = RedisName.exchange_goods_item_ + uuid;
            byte[] value = await redisDb.Loadbinary(dbkey);

            if (!item.SerializeFromBinary(value))
            {
                return null;
            }
            return item;
        }

        /// <summary>
        /// Rewrites only the stored data and leaves list membership as it is.
        /// </summary>
        Task IExchangeGoodsRecord.UpdateRecord(stExchangeGoodsItem item)
        {
            var key = RedisName.exchange_goods_item_ + item.uuid;
            if (!item.SerializeToBinary(out var data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(key, data);
            return Task.CompletedTask;
        }

        Task IExchangeGoodsRecord.MoveRecordToConfirmList(string uuid)
        {
            // Only the index lists change here; the record key stays put, so the same data is read
            // after the move.
            redisDb.ListRemove(exchange_goods_apply_list, uuid);
            redisDb.ListAdd(exchange_goods_confirm_list, uuid);
            return Task.CompletedTask;
        }

        async Task<int> IExchangeGoodsRecord.GetApplyRecordTotalCount()
        {
            var result = await redisDb.ListLength(exchange_goods_apply_list);
            return result;
        }
        async Task<List<stExchangeGoodsItem>> IExchangeGoodsRecord.GetApplyRecords(PageRange pageRange)
        {
            // Page bounds are 1-based and inclusive: Start 11, End 20 reads indexes 10 to 19 of
            // the apply list.
            var lstUuids = await redisDb.ListRangeStrings(exchange_goods_apply_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids,
                                            uuid => GetRecord(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }

        async Task<int> IExchangeGoodsRecord.GetConfirmRecordTotalCount()
        {
            var result = await redisDb.ListLength(exchange_goods_confirm_list);
            return result;
        }

        async Task<List<stExchangeGoodsItem>> IExchangeGoodsRecord.GetConfirmRecords(PageRange pageRange)
        {
            var lstUuids = await redisDb.ListRangeStrings(exchange_goods_confirm_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids,
                                            uuid => GetRecord(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }
    }
}
