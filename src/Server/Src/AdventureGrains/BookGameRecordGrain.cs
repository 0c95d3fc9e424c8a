/*
 * Stores book-game items in Redis, one serialized record per book uuid plus a list of uuids in the
 * order they were added. Adding writes both, while updating rewrites only the record, so an item
 * that was never added does not show in the count or the paged listing. Paged reads take a slice
 * of the uuid list and load the records concurrently.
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
    public class BookGameRecordGrain : Grain, IBookGameRecord
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public BookGameRecordGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<BookGameRecordGrain>();
        }

        Task IBookGameRecord.AddBookGameItem(stBookGameItem item)
        {
            var dbkey = RedisName.book_game_item_ + item.book_uuid;
            byte[] bin;
            // When serialization fails nothing is written, and the call still completes normally.
            if (!item.SerializeToBinary(out bin))
                return Task.CompletedTask;

            redisDb.SaveBinary(dbkey, bin);
            redisDb.ListAdd(RedisName.book_game_list, item.book_uuid);

            return Task.CompletedTask;
        }

        async Task<stBookGameItem> IBookGameRecord.GetBookGameItem(string uuid)
        {
            return await this.GetBookGameItem(uuid);
        }

        private async Task<stBookGameItem> GetBookGameItem(string uuid)
        {
            var item = new stBookGameItem();

            var dbkey = RedisName.book_game_item_ + uuid;
            var arrData = await redisDb.Loadbinary(dbkey);
            // Null marks a record whose stored bytes did not deserialize.
            if (!item.SerializeFromBinary(arrData))
                return null;

            return item;
        }

        Task IBookGameRecord.UpdateBookGameItem(stBookGameItem item)
        {
            var dbkey = RedisName.book_game_item_ + item.book_uuid;
            byte[] bin;
            if (!item.SerializeToBinary(out bin))
                return Task.CompletedTask;

            redisDb.SaveBinary(dbkey, bin);

            return Task.CompletedTask;
        }

        async Task<int> IBookGameRecord.GetBookTotalCount()
        {
            var totalCount = await redisDb.ListLength(RedisName.book_game_list);

            return totalCount;
        }

        async Task<List<stBookGameItem>> IBookGameRecord.GetBookItems(PageRange pageRange)
        {
            // One-based page bounds become list indexes; for example, Start 11 and End 20 read
            // indexes 10 through 19.
            var lstUuids = await redisDb.ListRangeStrings(RedisName.book_game_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids, uuid => this.GetBookGameItem(uuid));
            // Records that failed to load are dropped, so a page can hold fewer items than its
            // range asks for.
            items.RemoveAll(item => item == null);

            return items;
        }
    }
}
