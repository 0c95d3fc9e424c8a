/*
 * Records on-chain water bill items in Redis under keys built from their transaction hash, and
 * answers whether a given hash is already recorded. Adding an item saves its serialized form and
 * appends the hash to a list of all hashes. The existence check loads and deserializes the stored
 * value.
 */
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols.gm;
using System;
using System.Threading.Tasks;
using Redis;

namespace AdventureGrains
{
    public class WaterBillRecordGrain : Grain, IWaterBillRecord
    {
        readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public WaterBillRecordGrain( IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {

            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<WaterBillRecordGrain>();
        }

        Task IWaterBillRecord.AddRecord(stChainWaterBillItem item)
        {
            string dbkey = RedisName.chain_waterbill_ + item.tx_hash;
            // When serialization fails, nothing is saved and the hash is not added to the list.
            if (!item.SerializeToBinary(out byte[] data))
            {
                return Task.CompletedTask;
            }
            redisDb.SaveBinary(dbkey, data);

            redisDb.ListAdd(RedisName.all_chain_waterbills, item.tx_hash);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The uuid must be the transaction hash, because GetRecord builds the same key that
        /// AddRecord writes.
        /// </summary>
        async Task<bool> IWaterBillRecord.HasRecord(string uuid)
        {
            stChainWaterBillItem item = await GetRecord(uuid);
            return item != null;
        }

        private async Task<stChainWaterBillItem> GetRecord(string uuid)
        {
            stChainWaterBillItem item = new stChainWaterBillItem();
            string dbkey = RedisName.chain_waterbill_ + uuid;
            byte[] value = await redisDb.Loadbinary(dbkey);
            // A failed deserialization of the loaded value returns null, which HasRecord reports
            // as false.
            if (!item.SerializeFromBinary(value))
            {
                return null;
            }
            return item;
        }
    }
}
