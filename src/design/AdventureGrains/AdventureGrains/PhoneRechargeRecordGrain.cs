/*
 * Tracks phone recharge requests in Redis: each request is serialized under a key from its uuid,
 * and its uuid sits first in an apply list and later in a confirm list. New requests go to the
 * apply list, UpdateRecord rewrites the stored data without touching either list, and
 * MoveRecordToConfirmList shifts the uuid across while the data key stays the same. Count methods
 * read list lengths, while page methods load the listed uuids concurrently and omit records that
 * fail to deserialize, so counts can be larger than what pages return.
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
    public class PhoneRechargeRecordGrain : Orleans.Grain, IPhoneRechargeRecord
    {
        private readonly AdventureService.IRedisServiceClient redisDb;
        private ILogger logger;
        public PhoneRechargeRecordGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<PhoneRechargeRecordGrain>();
        }

        Task IPhoneRechargeRecord.AddApplyRecord(stPhoneRechargeItem item)
        {
            var key = RedisName.phone_recharge_item_ + item.uuid;
            // Nothing is stored or indexed when serialization fails, and the returned task still
            // completes normally.
            if (!item.SerializeToBinary(out var data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(key, data);
            redisDb.ListAdd(phone_recharge_apply_list, item.uuid);

            return Task.CompletedTask;
        }

        async Task<bool> IPhoneRechargeRecord.HasApplyRecord(string uuid)
        {
            // Reads the full apply list and checks membership in memory, so a request already
            // moved to the confirm list is reported absent.
            var lstUuids = await redisDb.ListRangeStrings(phone_recharge_apply_list, 0, -1);
            return lstUuids.Contains(uuid);
        }

        async Task<stPhoneRechargeItem> IPhoneRechargeRecord.GetRecord(string uuid)
        {
            return await GetRecord(uuid);
        }

        /// <summary>
        /// Both the interface GetRecord and the page readers call this; it yields null for bytes
        /// that do not deserialize.
        /// </summary>
        async private Task<stPhoneRechargeItem> GetRecord(string uuid)
        {
            var item = new stPhoneRechargeItem();
            var dbkey = RedisName.phone_recharge_item_ + uuid;
            byte[] value = await redisDb.Loadbinary(dbkey);

            if (!item.SerializeFromBinary(value))
            {
                return null;
            }
            return item;
        }

        Task IPhoneRechargeRecord.UpdateRecord(stPhoneRechargeItem item)
        {
            var key = RedisName.phone_recharge_item_ + item.uuid;
            if (!item.SerializeToBinary(out var data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(key, data);
            return Task.CompletedTask;
        }

        Task IPhoneRechargeRecord.MoveRecordToConfirmList(string uuid)
        {
            // Moving touches only the two lists, so GetRecord keeps returning the same stored data
            // afterwards.
            redisDb.ListRemove(phone_recharge_apply_list, uuid);
            redisDb.ListAdd(phone_recharge_confirm_list, uuid);
            return Task.CompletedTask;
        }

        async Task<int> IPhoneRechargeRecord.GetApplyRecordTotalCount()
        {
            var result = await redisDb.ListLength(phone_recharge_apply_list);
            return result;
        }
        async Task<List<stPhoneRechargeItem>> IPhoneRechargeRecord.GetApplyRecords(PageRange pageRange)
        {
            // PageRange counts from 1 with an inclusive end: Start 21, End 30 becomes indexes 20
            // to 29, which is at most ten uuids.
            var lstUuids = await redisDb.ListRangeStrings(phone_recharge_apply_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids,
                                            uuid => GetRecord(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }

        async Task<int> IPhoneRechargeRecord.GetConfirmRecordTotalCount()
        {
            var result = await redisDb.ListLength(phone_recharge_confirm_list);
            return result;
        }

        async Task<List<stPhoneRechargeItem>> IPhoneRechargeRecord.GetConfirmRecords(PageRange pageRange)
        {
            // Uses the same paging rule as the apply list, but reads from the confirm list
            // instead.
            var lstUuids = await redisDb.ListRangeStrings(phone_recharge_confirm_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids,
                                            uuid => GetRecord(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }
    }
}
