/*
 * Records invite race champion entries in Redis: each entry is serialized under a key built from
 * its uuid, and that uuid is appended to a shared list. The list gives the total count and drives
 * paged reads. Those reads load the listed entries concurrently and leave out any whose stored
 * bytes fail to deserialize, so a page can hold fewer items than its range.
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
    public class InviteChampionRecordGrain : Orleans.Grain, IInviteChampionRecord
    {
        private readonly AdventureService.IRedisServiceClient redisDb;
        private ILogger logger;
        public InviteChampionRecordGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<InviteChampionRecordGrain>();
        }

        Task IInviteChampionRecord.AddRecord(stInviteRaceChampionItem item)
        {
            var key = RedisName.invit_race_champion_ + item.uuid;
            // A serialization failure returns early, so neither the key nor the list entry is
            // written.
            if (!item.SerializeToBinary(out var data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(key, data);
            redisDb.ListAdd(invit_race_champion_list, item.uuid);

            return Task.CompletedTask;
        }

        async private Task<stInviteRaceChampionItem> GetRecord(string uuid)
        {
            var item = new stInviteRaceChampionItem();
            var dbkey = RedisName.invit_race_champion_ + uuid;
            byte[] value = await redisDb.Loadbinary(dbkey);

            // A null result marks an unreadable entry for the page reader to drop.
            if (!item.SerializeFromBinary(value))
            {
                return null;
            }
            return item;
        }

        async Task<int> IInviteChampionRecord.GetRecordTotalCount()
        {
            var result = await redisDb.ListLength(invit_race_champion_list);
            return result;
        }

        async Task<List<stInviteRaceChampionItem>> IInviteChampionRecord.GetRecords(PageRange pageRange)
        {
            // Converts the 1-based inclusive PageRange to list indexes; Start 1, End 5 reads
            // indexes 0 to 4.
            var lstUuids = await redisDb.ListRangeStrings(invit_race_champion_list, pageRange.Start - 1, pageRange.End - 1);
            var items = await TaskEx.WhenAll(lstUuids,
                                            uuid => GetRecord(uuid));
            items.RemoveAll(item => item == null);
            return items;
        }
    }
}
