/*
 * Keeps a single running TUSD ledger for the whole game in one Redis key, loaded when the grain
 * activates and rewritten in full after every change. Recharges raise the total and the
 * collectable amount, and collections shift value from collectable to collected and into the
 * collect record. Transfers out of the collect address and cash-outs draw the collect and
 * distribute records down, while transfers into the distribute address raise the distribute
 * record. Taxes accumulate in two separate totals, and GetTusdInfo reports all seven values.
 */
using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using Orleans.Concurrency;
using Microsoft.Extensions.Logging;
using AdventureService;
using AdventureGrainInterfaces;
using Protocols;
using Protocols.cg;
using Protocols.gm;
using Protocols.versus;
using Redis;
using static AdventureService.Myredis;
using static Redis.RedisName;
using Utility;
using GameLib;
using ProtoBuf;

namespace AdventureGrains
{
    [ProtoContract]
    public class GlobalWalletGrainState
    {
        /// <summary>
        /// The ProtoMember numbers tag each field in the saved bytes, so keeping them stable keeps
        /// earlier saved state readable.
        /// </summary>
        [ProtoMember(1)]
        public double totalRechargeTusd = 0;

        [ProtoMember(2)]
        public double alreadyCollectTusd = 0;

        [ProtoMember(3)]
        public double canCollectTusd = 0;

        [ProtoMember(4)]
        public double collectRecordTusd = 0;

        [ProtoMember(5)]
        public double distributeRecordTusd = 0;

        [ProtoMember(6)]
        public double base_tax_tusd = 0;

        [ProtoMember(7)]
        public double extra_tax_tusd = 0;
    }

    public class GlobalWalletGrain : Orleans.Grain, IGlobalWalletGrain
    {
        private readonly IRedisServiceClient redisDb;
        public GlobalWalletGrainState State;
        private ILogger logger;

        public GlobalWalletGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<GlobalWalletGrain>();
            State = new GlobalWalletGrainState();
        }

        /// <summary>
        /// With no stored data, the zeroed state from the constructor stands, so a fresh ledger
        /// starts at zero.
        /// </summary>
        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            var dbkey = global_wallet;
            var data = await redisDb.Loadbinary(dbkey);
            if (data == null)
                return;

            State.SerializeFromBinary(data);
        }

        /// <summary>
        /// Called after each mutation; Orleans runs one call at a time on a non-reentrant grain, so
        /// each save writes a finished update.
        /// </summary>
        public void SaveDb()
        {
            State.SerializeToBinary(out var data);
            redisDb.SaveBinary(global_wallet, data);
        }

        Task IGlobalWalletGrain.AddChainRechargeTusd(double value)
        {
            State.totalRechargeTusd += (value);
            State.canCollectTusd += value;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Example: after a recharge of 100 and a collect of 30, canCollect is 70, alreadyCollect
        /// is 30 and collectRecord is 30; a later CollectAddrTransferOut of 20 leaves collectRecord
        /// at 10.
        /// </summary>
        Task IGlobalWalletGrain.AddChainCollectTusd(double value)
        {
            State.alreadyCollectTusd += value;
            State.canCollectTusd -= value;
            State.collectRecordTusd += value;
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lowers distributeRecordTusd, the same balance that DistributeAddrTransferIn raises; no
        /// other field changes.
        /// </summary>
        Task IGlobalWalletGrain.AddChainCashTusd(double value)
        {
            State.distributeRecordTusd -= value;
            SaveDb();
            return Task.CompletedTask;
        }

        Task IGlobalWalletGrain.CollectAddrTransferOut(double value)
        {
            State.collectRecordTusd -= value;
            SaveDb();
            return Task.CompletedTask;
        }

        Task IGlobalWalletGrain.DistributeAddrTransferIn(double value)
        {
            State.distributeRecordTusd += value;
            SaveDb();
            return Task.CompletedTask;
        }

        Task IGlobalWalletGrain.AddTaxTusd(double baseTax, double extraTax)
        {
            State.base_tax_tusd += baseTax;
            State.extra_tax_tusd += extraTax;
            SaveDb();
            return Task.CompletedTask;
        }

        Task<(double, double, double, double, double, double, double)> IGlobalWalletGrain.GetTusdInfo()
        {
            return Task.FromResult((State.totalRechargeTusd,
                State.alreadyCollectTusd,
                State.canCollectTusd,
                State.collectRecordTusd,
                State.distributeRecordTusd,
                State.base_tax_tusd,
                State.extra_tax_tusd));
        }
    }
}
