/*
 * Stores development-game items in Redis. Each item is serialized under a key built from its
 * develop_uuid, and a shared list of those uuids serves as the index. Adding writes the record and
 * appends the uuid; removing deletes both, so the list and the keys stay paired. Reads go through
 * the list first, then load every listed record concurrently through GetDevelopGameItem, dropping
 * any that fail to deserialize.
 */
using System;
using System.Collections.Generic;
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
    public class DevelopGameGrain : Orleans.Grain, IDevelopGameRecord
    {
        private readonly AdventureService.IRedisServiceClient redisDb;
        private ILogger logger;
        public DevelopGameGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<DevelopGameGrain>();
        }

        Task IDevelopGameRecord.AddDevelopGameItem(stDevelopGameItem item)
        {
            var key = RedisName.develop_game_item_ + item.develop_uuid;
            // If serialization fails, nothing is written and the uuid is not indexed, yet the
            // caller still gets a completed task with no record stored.
            if(!item.SerializeToBinary(out var data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(key, data);
            redisDb.ListAdd(develop_game_list, item.develop_uuid);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when the stored bytes do not deserialize; both list readers rely on that
        /// null to filter the entry out.
        /// </summary>
        async private Task<stDevelopGameItem> GetDevelopGameItem(string uuid)
        {
            var item = new stDevelopGameItem();
            var dbkey = RedisName.develop_game_item_ + uuid;
            byte[] value = await redisDb.Loadbinary(dbkey);

            if (!item.SerializeFromBinary(value))
            {
                return null;
            }
            return item;
        }

        Task IDevelopGameRecord.RemoveDevelopGameItem(string uuid)
        {
            var key = RedisName.develop_game_item_ + uuid;
            redisDb.KeyDelete(key);
            redisDb.ListRemove(develop_game_list, uuid);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Counts uuids in the index list rather than loadable records, so it can exceed what
        /// GetDevelopItems returns.
        /// </summary>
        async Task<int> IDevelopGameRecord.GetDevelopTotalCount()
        {
            var result = await redisDb.ListLength(develop_game_list);
            return result;
        }

        async Task<List<stDevelopGameItem>> IDevelopGameRecord.GetDevelopItems()
        {
            var lstUuids = await redisDb.ListRangeStrings(develop_game_list, 0, -1);
            var items = await TaskEx.WhenAll(lstUuids, 
                                            uuid => GetDevelopGameItem(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }

        async Task<List<stDevelopGameItem>> IDevelopGameRecord.GetDevelopItems(PageRange pageRange)
        {
            // PageRange is 1-based with an inclusive end; Start 1, End 10 becomes indexes 0 to 9,
            // which is ten uuids.
            var lstUuids = await redisDb.ListRangeStrings(develop_game_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids,
                                            uuid => GetDevelopGameItem(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }
    }
}
