/*
 * Stores recharge items in Redis and pages through them. Each incoming item is serialized and
 * saved under a key built from its uuid, and the uuid is appended both to an overall list and to a
 * list for the item's day. Reads take a page of uuids from the overall list or from the day lists
 * of a date range, then load and deserialize the item for each uuid. Counts come from list
 * lengths.
 */
using AdventureGrainInterfaces;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols.gm;
using AdventureService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;
using static Utility.TaskEx;
using Redis;

namespace AdventureGrains
{
    public class RechargeRecordGrain : Grain, IRechageRecord
    {
        readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public RechargeRecordGrain( IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {

          
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<RechargeRecordGrain>();
        }

        Task IRechageRecord.HandleEventUserRechargeData(stUserRechargeItem item)
        {
            string dbkey = RedisName.recharge_record.MergeKey(item.uuid);


            // If serialization fails, the method returns without saving anything, so the uuid is
            // added to neither list.
            if (!item.SerializeToBinary(out byte[] data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(dbkey, data);

            redisDb.ListAdd(RedisName.recharge_record_list, item.uuid);

            // The day list is chosen by the date of item.dateTime, which lets the date-range
            // queries find the record by its day.
            string daykey = RedisName.recharge_record_day.MergeKey(item.dateTime.ToDate());
            redisDb.ListAdd(daykey, item.uuid);

          
            return Task.CompletedTask;
        }
        private async Task<List<string>> GetRecordList(string dbkey ,PageRange pageRange)
        {
            // PageRange is 1-based and is shifted down by one: a page with Start 1 and End 10
            // requests list positions 0 through 9.
            return await redisDb.ListRangeStrings(dbkey, pageRange.Start - 1, pageRange.End - 1);
        }
        private async Task<int> GetRecordCount(string dbkey)
        {
            return await redisDb.ListLength(dbkey);
        }

        async Task<List<string>> IRechageRecord.GetRechargeRecordTotalList(PageRange pageRange)
        {
            string dbkey = RedisName.recharge_record_list;

            return await GetRecordList(dbkey, pageRange);
        }

        async Task<int> IRechageRecord.GetRechargeRecordCount()
        {
           return await redisDb.ListLength(RedisName.recharge_record_list);
           
        }
       
        
        async Task<List<stUserRechargeItem>> IRechageRecord.GetRechargeRecordTotalList(DateRange dateRange, PageRange pageRange)
        {
            // Builds one day-list key for each date in the range, made of the day prefix, an
            // underscore and the date.
            var lstDbkeys = dateRange.GetAllDates().Select(item => RedisName.recharge_record_day + "_" + item).ToList();
            var arrResults = await lstDbkeys.WhenAll(GetRecordCount);
            var dbkeyAndRecordCount = lstDbkeys.CombimeKeys(arrResults);
            // Turns the keys, their lengths and the page into (key, range) pairs. Each pair is
            // read concurrently through GetRecordList, and the per-key results are merged into one
            // list of uuids.
            var keyRanges = dbkeyAndRecordCount.GetAllRanges(pageRange);
            List<List<string>> results = await keyRanges.WhenAll(item => GetRecordList(item.Item1, item.Item2));
            List<string> lstUuids = results.Combine();



                // Loads each uuid concurrently. A record whose value fails to deserialize comes
                // back as null in the result.
                List<stUserRechargeItem> lstResult = await lstUuids.WhenAll(GetRechargeRecordAsync);
                return lstResult;
        }
        async Task<int> IRechageRecord.GetRechargeRecordCount(DateRange dateRange)
        {
            var lstDbkeys = dateRange.GetAllDates().Select(item => RedisName.recharge_record_day + "_" + item).ToList();
            var arrResults = await lstDbkeys.WhenAll(GetRecordCount);
            
            // The total is the sum of the day-list lengths. For example, lengths 3, 0 and 5 give
            // 8.
            return arrResults.Sum();
        }

        async Task<stUserRechargeItem> IRechageRecord.GetRechargeRecordAsync(string uuid)
        {
            return await GetRechargeRecordAsync(uuid);
        }

        public async Task<stUserRechargeItem> GetRechargeRecordAsync(string uuid)
        {
            stUserRechargeItem item = new stUserRechargeItem();
            string dbkey = RedisName.recharge_record.MergeKey(uuid);
            byte[] value = await redisDb.Loadbinary(dbkey);
            // When deserialization fails, the method returns null rather than the empty item.
            if (!item.SerializeFromBinary(value))
            {
                return null;
            }
            return item;
        }
    }
}
