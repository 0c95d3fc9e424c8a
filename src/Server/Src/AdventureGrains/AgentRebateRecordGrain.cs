/*
 * Stores agent rebate events in Redis and reads them back by page, either across all events or
 * over a range of days. Each event is serialized under its own key built from its uuid, and that
 * uuid is appended both to one overall list and to a list for the event's date. Paged reads return
 * uuids from those lists, and GetAgentRebateAsync loads the full record for a uuid. Date-range
 * queries first count each day's list so that one page can span several day lists.
 */
using Orleans;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans.Runtime;
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using AdventureService;
using Redis;
using Protocols;
using Utility;
using GameLib;

namespace AdventureGrains
{ 
    public class AgentRebateRecordGrain : Grain, IAgentRebateRecord
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public AgentRebateRecordGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<AgentRebateRecordGrain>();
        }

        private async Task<List<string>> GetRecordList(string dbkey, PageRange pageRange)
        {
            // Page bounds are shifted down by one, so a page with Start 1 and End 10 reads list
            // indexes 0 through 9.
            var lstUuids = await redisDb.ListRangeStrings(dbkey, pageRange.Start - 1, pageRange.End - 1);

            return lstUuids;
        }

        private async Task<int> GetRecordCount(string dbkey)
        {
            var totalCount = await redisDb.ListLength(dbkey);

            return totalCount;
        }

        Task IAgentRebateRecord.HandleEventAgentRebate(stAgentRebateEventItem item)
        {
            var key = RedisName.agent_rebate.MergeKey(item.uuid);

            byte[] bin;
            // If serialization fails the event is dropped, and neither the record nor any list
            // entry is written.
            if (!item.SerializeToBinary(out bin))
                return Task.CompletedTask;

            redisDb.SaveBinary(key, bin);

            // total item
            redisDb.ListAdd(RedisName.agent_rebate_list, item.uuid);

            // day item
            var _date = item.dateTime.ToDate();
            // The key comes from the date of the event's own timestamp, which is what the
            // date-range queries below look up.
            var day_key = RedisName.agent_rebate_day. MergeKey(_date);
            redisDb.ListAdd(day_key, item.uuid);

            return Task.CompletedTask;
        }

        async Task<List<string>> IAgentRebateRecord.GetAgentRebateTotalList(PageRange pageRange)
        {
            var dbkey = RedisName.agent_rebate_list;

            return await this.GetRecordList(dbkey, pageRange);
        }

        async Task<int> IAgentRebateRecord.GetAgentRebateCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.agent_rebate_list);

            return totalCount;
        }

        async Task<List<string>> IAgentRebateRecord.GetAgentRebateTotalList(DateRange dateRange, PageRange pageRange)
        {
            var lst = new List<string>();

            var lstKeys = RedisName.agent_rebate_day.MergeKey(dateRange.GetAllDates());
            // Each day key is paired with the length of its list. GetAllRanges maps the requested
            // page onto (key, range) pairs, and each range goes through GetRecordList, so it uses
            // the same one-based form.
            var lstDates = await TaskEx.WhenAll(lstKeys, GetRecordCount);
            var lstKeysAndDates = lstKeys.CombimeKeys(lstDates);

            var groupRanges = lstKeysAndDates.GetAllRanges(pageRange);

            var arrResults = await TaskEx.WhenAll(groupRanges, item => this.GetRecordList(item.Item1, item.Item2));
            lst = arrResults.Combine();

            return lst;
        }

        async Task<int> IAgentRebateRecord.GetAgentRebateCount(DateRange dateRange)
        {
            var lstKeys = RedisName.agent_rebate_day.MergeKey(dateRange.GetAllDates());
            var arrResults = await TaskEx.WhenAll(lstKeys, GetRecordCount);
            // The count over a date range is the sum of the day list lengths; for example, days
            // holding 3, 0 and 5 events give 8.
            var totalCount = arrResults.Sum();

            return totalCount;
        }

        async Task<stAgentRebateEventItem> IAgentRebateRecord.GetAgentRebateAsync(string uuid)
        {
            var item = new stAgentRebateEventItem();

            var dbkey = RedisName.agent_rebate.MergeKey(uuid);
            var arrData = await redisDb.Loadbinary(dbkey);
            // Null signals that the stored bytes could not be deserialized into an item.
            if (!item.SerializeFromBinary(arrData))
                return null;

            return item;
        }
    }
}
