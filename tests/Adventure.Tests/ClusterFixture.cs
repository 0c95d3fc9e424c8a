using System;
using AdventureSilo;
using Microsoft.Extensions.Configuration;
using Orleans;
using Orleans.Configuration;
using Orleans.Hosting;
using Orleans.TestingHost;
using StackExchange.Redis;
using Xunit;

namespace Adventure.Tests
{
    /// <summary>One in-process silo built by the program's own configuration, against the redis-server of the setting Redis
    /// (default 127.0.0.1:6379), emptied first.</summary>
    public class ClusterFixture : IDisposable
    {
        public TestCluster Cluster { get; }
        public IClusterClient Client => Cluster.Client;

        public ClusterFixture()
        {
            // The environment variable Redis overrides the default address.
            var address = Environment.GetEnvironmentVariable("Redis") ?? SiloConfig.DefaultRedis;
            // StackExchange.Redis allows FlushDatabase only on an admin connection.
            using (var redis = ConnectionMultiplexer.Connect(address + ",allowAdmin=true"))
            {
                // Empties the whole database at that address, not only keys written by these
                // tests.
                redis.GetServer(address).FlushDatabase();
            }
            var builder = new TestClusterBuilder(1);
            builder.Properties["Redis"] = address;
            builder.AddSiloBuilderConfigurator<SiloConfigurator>();
            // The client needs the stream provider NtfMsg for Listen to subscribe.
            builder.AddClientBuilderConfigurator<ClientConfigurator>();
            Cluster = builder.Build();
            Cluster.Deploy();
        }

        public void Dispose() => Cluster.StopAllSilos();

        /// <summary>A key no earlier run has used, so tests do not meet old Redis data.</summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N");


        /// <summary>The program's configuration. Tests force idle grains out (DeactivateAll), which can take a room out while
        /// its settlement (an async void in the room code) still waits for an answer; the answer is then lost, and a lost
        /// answer would throw into that async void, and end the process, once the response timeout ran out. The timeout
        /// here outlasts the test run.</summary>
        private class SiloConfigurator : ISiloConfigurator
        {
            public void Configure(ISiloBuilder siloBuilder)
            {
                SiloConfig.Configure(siloBuilder);
                siloBuilder.Configure<SiloMessagingOptions>(options => options.ResponseTimeout = TimeSpan.FromMinutes(30));
            }
        }

        private class ClientConfigurator : IClientBuilderConfigurator
        {
            public void Configure(IConfiguration configuration, IClientBuilder clientBuilder) =>
                clientBuilder.AddSimpleMessageStreamProvider("NtfMsg");
        }
    }

    /// <summary>
    /// All classes in this collection share one fixture, so one silo and one database; xUnit runs
    /// them one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ClusterCollection : ICollectionFixture<ClusterFixture>
    {
        public const string Name = "Cluster";
    }
}
