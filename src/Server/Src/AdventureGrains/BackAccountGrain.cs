/*
 * Keeps one back-office account's name and password, loaded from Redis when the grain activates
 * and written back as a whole after each change. The grain's string key picks the record to load,
 * while saves use the account name held in state. FirstInit fills both fields for a new account
 * and SetPassword replaces the password, and each is followed by SaveDb.
 */
using AdventureGrainInterfaces;
using AdventureService;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Redis;
using ProtoBuf;
using System.Threading.Tasks;

namespace AdventureGrains
{
    /// <summary>
    /// Protobuf contract for the stored record; the member numbers fix the binary layout, so
    /// changing them would stop existing data from loading.
    /// </summary>
    [ProtoContract]
    public class BackAccountGrainState
    {
        [ProtoMember(1)]
        public string account = "";
        [ProtoMember(2)]
        public string password = "";
    }

    public class BackAccountGrain : Grain, IBackAccountGrain
    {
        private readonly IRedisServiceClient redisDb;
        public readonly BackAccountGrainState State;
        private ILogger logger;

        public BackAccountGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<BackAccountGrain>();
            this.State = new BackAccountGrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            var account = this.GetPrimaryKeyString();

            var dbkey = RedisName.back_account_ + account;
            var data = await this.redisDb.Loadbinary(dbkey);
            // With nothing stored, the state keeps its empty-string defaults.
            if (data == null) return;

            this.State.SerializeFromBinary(data);
        }

        private void SaveDb()
        {
            // The key is built from State.account, so FirstInit sets the account before its first
            // save.
            var dbkey = RedisName.back_account_ + this.State.account;
            byte[] data;
            this.State.SerializeToBinary(out data);
            this.redisDb.SaveBinary(dbkey, data);
        }

        Task<bool> IBackAccountGrain.IsGm()
        {
            return Task.FromResult(true);
        }

        Task IBackAccountGrain.FirstInit(string account, string password)
        {
            this.State.account = account;
            this.State.password = password;

            SaveDb();
            return Task.CompletedTask;
        }

        Task<string> IBackAccountGrain.GetPassword()
        {
            return Task.FromResult(this.State.password);
        }

        Task IBackAccountGrain.SetPassword(string password)
        {
            this.State.password = password;
            SaveDb();
            return Task.CompletedTask;
        }
    }
}
