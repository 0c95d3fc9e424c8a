/*
 * Keeps the registry of back-office account names as one list serialized under a single Redis key.
 * The list is loaded on activation, and AddBackAccount appends a name and rewrites the whole list.
 * FindBackAccount hands out a reference to the per-account grain only for names in the list, so an
 * account must be added here before it can be looked up.
 */
using AdventureGrainInterfaces;
using AdventureService;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Redis;
using ProtoBuf;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AdventureGrains
{
    [ProtoContract]
    public class BackAccountHomeGrainState
    {
        [ProtoMember(1)]
        public List<string> lstAccounts = new List<string>();
    }

    public class BackAccountHomeGrain : Grain, IBackAccountHomeGrain
    {
        private readonly IRedisServiceClient redisDb;
        public readonly BackAccountHomeGrainState State;
        private ILogger logger;

        public BackAccountHomeGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<BackAccountHomeGrain>();
            this.State = new BackAccountHomeGrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            var dbkey = RedisName.all_back_accounts;
            var data = await this.redisDb.Loadbinary(dbkey);
            // Without stored data the registry starts empty.
            if (data == null) return;

            this.State.SerializeFromBinary(data);
        }

        public void SaveDb()
        {
            var dbkey = RedisName.all_back_accounts;
            byte[] data;
            this.State.SerializeToBinary(out data);
            this.redisDb.SaveBinary(dbkey, data);
        }

        Task<IBackAccountGrain> IBackAccountHomeGrain.FindBackAccount(string account)
        {
            IBackAccountGrain grain = null;
            // An unregistered name yields a completed task holding null rather than an error.
            if (!this.State.lstAccounts.Contains(account))
                return Task.FromResult(grain);

            grain = this.GrainFactory.GetGrain<IBackAccountGrain>(account);
            return Task.FromResult(grain);
        }

        Task IBackAccountHomeGrain.AddBackAccount(string account)
        {
            // A name added twice is stored twice; lookups only test membership, so they are not
            // affected.
            this.State.lstAccounts.Add(account);
            SaveDb();
            return Task.CompletedTask;
        }
    }
}
