/*
 * Tracks chain cash requests in Redis: each request's status item is serialized under a key built
 * from its uuid, and the uuid moves through lists that stand for stages. A new request enters the
 * apply list, from there moves to either the confirm list or the refuse list, and from confirm
 * moves on to the ok or failed list. Moves touch only the lists, so the stored record has to be
 * changed separately through UpdateRecord. Each stage except refuse offers a count and a paged
 * read that loads records concurrently.
 */
using Orleans;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans.Runtime;
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using AdventureService;
using Redis;
using Protocols.gm;
using Utility;

namespace AdventureGrains
{
    public class ChainCashRecordGrain : Grain, IChainCashRecord
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public ChainCashRecordGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<ChainCashRecordGrain>();
        }

        Task IChainCashRecord.AddApplyRecord(stChainCashStatusItem item)
        {
            var dbkey = RedisName.chain_cash_item_ + item.cash_uuid;
            byte[] bin;
            // If serialization fails, neither the record nor its apply-list entry is written.
            if (!item.SerializeToBinary(out bin))
                return Task.CompletedTask;

            redisDb.SaveBinary(dbkey, bin);
            redisDb.ListAdd(RedisName.chain_cash_apply_list, item.cash_uuid);

            return Task.CompletedTask;
        }

        async Task<bool> IChainCashRecord.HasApplyRecord(string uuid)
        {
            // Reads the whole apply list (0 to -1 in Redis range terms) and searches it in memory,
            // so the cost grows with the number of pending requests.
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_cash_apply_list, 0, -1);

            return lstUuids.Contains(uuid);
        }

        async Task<stChainCashStatusItem> IChainCashRecord.GetRecord(string uuid)
        {
            return await this.GetRecord(uuid);
        }

        private async Task<stChainCashStatusItem> GetRecord(string uuid)
        {
            var item = new stChainCashStatusItem();

            var dbkey = RedisName.chain_cash_item_ + uuid;
            var arrData = await redisDb.Loadbinary(dbkey);
            // Null marks a uuid whose stored bytes did not deserialize.
            if (!item.SerializeFromBinary(arrData))
                return null;

            return item;
        }

        Task IChainCashRecord.UpdateRecord(stChainCashStatusItem item)
        {
            var dbkey = RedisName.chain_cash_item_ + item.cash_uuid;
            byte[] bin;
            if (!item.SerializeToBinary(out bin))
                return Task.CompletedTask;

            // Only the record is rewritten; the uuid stays in whichever list it is already in.
            redisDb.SaveBinary(dbkey, bin);

            return Task.CompletedTask;
        }

        Task IChainCashRecord.MoveRecordToConfirmList(string uuid)
        {
            // The add runs whether or not the remove found the uuid, so calling this for a uuid
            // that is not in the apply list still places it on the confirm list.
            redisDb.ListRemove(RedisName.chain_cash_apply_list, uuid);
            redisDb.ListAdd(RedisName.chain_cash_confirm_list, uuid);
            return Task.CompletedTask;
        }

        Task IChainCashRecord.MoveRecordToOkList(string uuid)
        {
            // Only confirm-list entries are taken out here, so this step follows
            // MoveRecordToConfirmList.
            redisDb.ListRemove(RedisName.chain_cash_confirm_list, uuid);
            redisDb.ListAdd(RedisName.chain_cash_ok_list, uuid);
            return Task.CompletedTask;
        }

        Task IChainCashRecord.MoveRecordToFailedList(string uuid)
        {
            // Like the ok move, this takes the uuid from the confirm list, whereas refused
            // requests leave from the apply list.
            redisDb.ListRemove(RedisName.chain_cash_confirm_list, uuid);
            redisDb.ListAdd(RedisName.chain_cash_failed_list, uuid);
            return Task.CompletedTask;
        }

        Task IChainCashRecord.MoveRecordToRefuseList(string uuid)
        {
            // Refusal happens at the apply stage, before confirmation.
            redisDb.ListRemove(RedisName.chain_cash_apply_list, uuid);
            redisDb.ListAdd(RedisName.chain_cash_refuse_list, uuid);

            return Task.CompletedTask;
        }

        async Task<int> IChainCashRecord.GetApplyRecordTotalCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.chain_cash_apply_list);

            return totalCount;
        }

        async Task<List<stChainCashStatusItem>> IChainCashRecord.GetApplyRecords(PageRange pageRange)
        {
            // Page bounds are one-based, so Start 1 and End 20 read indexes 0 through 19 of the
            // apply list.
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_cash_apply_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids, uuid => this.GetRecord(uuid));
            // Uuids whose record failed to load are dropped, so the page may be shorter than the
            // range.
            items.RemoveAll(item => item == null);

            return items;
        }

        async Task<List<string>> IChainCashRecord.GetApplyUuids()
        {
            // Returns every pending uuid in list order, with no paging.
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_cash_apply_list, 0, -1);

            return lstUuids;
        }

        async Task<int> IChainCashRecord.GetConfirmRecordTotalCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.chain_cash_confirm_list);

            return totalCount;
        }

        async Task<List<stChainCashStatusItem>> IChainCashRecord.GetConfirmRecords(PageRange pageRange)
        {
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_cash_confirm_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids, uuid => this.GetRecord(uuid));
            items.RemoveAll(item => item == null);

            return items;
        }

        async Task<int> IChainCashRecord.GetOkRecordTotalCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.chain_cash_ok_list);
            return totalCount;
        }

        async Task<List<stChainCashStatusItem>> IChainCashRecord.GetOkRecords(PageRange pageRange)
        {
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_cash_ok_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids, uuid => this.GetRecord(uuid));
            items.RemoveAll(item => item == null);

            return items;
        }

        async Task<int> IChainCashRecord.GetFailedRecordTotalCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.chain_cash_failed_list);

            return totalCount;
        }

        async Task<List<stChainCashStatusItem>> IChainCashRecord.GetFailedRecords(PageRange pageRange)
        {
            // Failed-list pages follow the same one-based bounds and drop records that fail to
            // load.
            var lstUuids = await redisDb.ListRangeStrings(RedisName.chain_cash_failed_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids, uuid => this.GetRecord(uuid));
            items.RemoveAll(item => item == null);

            return items;
        }
    }
}
