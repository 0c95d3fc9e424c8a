using System;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureService;
using Microsoft.Extensions.DependencyInjection;
using Orleans;
using Orleans.Hosting;

namespace AdventureSilo
{
    /// <summary>
    /// The silo's configuration, used by Program and by the tests' TestCluster alike:
    /// grain storage PubSubStore, stream provider NtfMsg, the Redis client, and what runs at the start.
    /// </summary>
    public static class SiloConfig
    {
        /// <summary>The Redis address when the setting "Redis" is not given.</summary>
        public const string DefaultRedis = "127.0.0.1:6379";

        public static void Configure(ISiloBuilder siloBuilder)
        {
            siloBuilder
                .AddMemoryGrainStorage("PubSubStore")
                .AddSimpleMessageStreamProvider("NtfMsg")
                .ConfigureApplicationParts(parts => parts.AddApplicationPart(typeof(SiloConfig).Assembly).WithReferences())
                .ConfigureServices((context, services) =>
                {
                    var redis = context.Configuration["Redis"];
                    services.AddSingleton<IRedisServiceClient>(new RedisServiceClient(string.IsNullOrEmpty(redis) ? DefaultRedis : redis));
                })
                .AddStartupTask((services, cancellation) => OnServerStart(services.GetRequiredService<IGrainFactory>()));
        }

        /// <summary>What the server does once its silo is up.</summary>
        private static async Task OnServerStart(IGrainFactory grainFactory)
        {
            GrainHelp.GrainFactory = grainFactory;
            StaticData.StaticDataMgr.GetInstance();
            _ = RunDaily(() => grainFactory.GetGrain<IRank>(0).OnClockCallback());
            _ = RunDaily(() => grainFactory.GetGrain<IGuildRedPacketCenter>(0).OnClockCallbackGuildRedPacket());
            _ = RunDaily(() => grainFactory.GetGrain<IAutoStartInviteRace>(0).OnClockCallback());
            await grainFactory.GetGrain<IGroupRaceCenter>(0).OnServerStart();
            await grainFactory.GetGrain<IInviteRaceCenter>(0).OnServerStart();
        }

        /// <summary>Calls the clock callback at each midnight: the rank season rolls over on Sunday's; guild red packets
        /// expire after seven days and the day's red-packet cash total starts again; the day's auto-start invite races are made.</summary>
        private static async Task RunDaily(Func<Task> callback)
        {
            while (true)
            {
                await Task.Delay(DateTime.Today.AddDays(1) - DateTime.Now);
                try
                {
                    await callback();
                }
                catch (Exception e)
                {
                    Log.LogSys.Warn($"[SiloConfig][RunDaily] {e}");
                }
            }
        }
    }
}
