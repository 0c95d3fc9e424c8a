/*
 * Holds one shared TUSD value for the whole game, stored as a binary blob under the single Redis
 * key coin_data. The value is loaded once in OnActivateAsync, read by the two getters, and written
 * back to Redis after every ChangeTusdValue, so Redis and memory stay in step only while every
 * change goes through that method.
 */
using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;
using Utility;
using Protocols;
using AdventureGrainInterfaces;
using Redis;
using ProtoBuf;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans.Streams;
using Orleans.Providers;
using GameLib;
using Event;
using AdventureService;
using Microsoft.Extensions.Logging;
using StaticData;


namespace AdventureGrains
{
    public class CoinDataGrain : Orleans.Grain, ICoinDataGrain
    {
        readonly IRedisServiceClient redisDb;  
        private readonly CoinDataGrainState State;
        private ILogger logger = null;
        public CoinDataGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<CoinDataGrain>();
            State = new CoinDataGrainState();
        }

        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            var dbkey = "coin_data";
            // A null result leaves the freshly constructed state untouched, so a missing key
            // starts from the default TusdValue.
            var data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }
        private void SaveDb()
        {
            var dbkey = "coin_data";
            byte[] buf;
            State.SerializeToBinary(out buf);
            redisDb.SaveBinary(dbkey, buf);
        }

        Task<double> ICoinDataGrain.GetTusdValue()
        {
            return Task.FromResult(State.TusdValue);
        }

        /// <summary>
        /// 人民币价格，注意有浮动
        /// </summary>
        Task<long> ICoinDataGrain.GetTusdRMBPrice()
        {
            // Converts to a whole count of hundredths: a TusdValue of 6.79 gives 679, and
            // Math.Round's default rounds exact halves to the even neighbour.
            return Task.FromResult((long)Math.Round(State.TusdValue * 100));
        }

        Task ICoinDataGrain.ChangeTusdValue(double value)
        {
            // Rounds to two decimals by formatting and reparsing, so 6.789 becomes 6.79, before
            // persisting.
            State.TusdValue = double.Parse(value.ToString("F2"));
            SaveDb();
            return Task.CompletedTask;
        }
    }   //CoinDataGrain
}   //AdventureGrains
