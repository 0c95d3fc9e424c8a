using System;
using AdventureSilo;
using Microsoft.Extensions.Configuration;
using Orleans;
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
            var address = Environment.GetEnvironmentVariable("Redis") ?? SiloConfig.DefaultRedis;
            using (var redis = ConnectionMultiplexer.Connect(address + ",allowAdmin=true"))
            {
                redis.GetServer(address).FlushDatabase();
            }
            var builder = new TestClusterBuilder(1);
            builder.Properties["Redis"] = address;
            builder.AddSiloBuilderConfigurator<SiloConfigurator>();
            builder.AddClientBuilderConfigurator<ClientConfigurator>();
            Cluster = builder.Build();
            Cluster.Deploy();
        }

        public void Dispose() => Cluster.StopAllSilos();

        /// <summary>A key no earlier run has used, so tests do not meet old Redis data.</summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N");


        private class SiloConfigurator : ISiloConfigurator
        {
            public void Configure(ISiloBuilder siloBuilder) => SiloConfig.Configure(siloBuilder);
        }

        private class ClientConfigurator : IClientBuilderConfigurator
        {
            public void Configure(IConfiguration configuration, IClientBuilder clientBuilder) =>
                clientBuilder.AddSimpleMessageStreamProvider("NtfMsg");
        }
    }

    [CollectionDefinition(Name)]
    public class ClusterCollection : ICollectionFixture<ClusterFixture>
    {
        public const string Name = "Cluster";
    }
}
