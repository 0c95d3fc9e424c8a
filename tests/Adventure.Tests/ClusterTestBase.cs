using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using Xunit;

namespace Adventure.Tests
{
    [Collection(ClusterCollection.Name)]
    public abstract class ClusterTestBase
    {
        protected readonly ClusterFixture Fixture;
        protected IClusterClient Client => Fixture.Client;

        protected ClusterTestBase(ClusterFixture fixture)
        {
            Fixture = fixture;
        }

        /// <summary>Deactivates every idle grain, so the next call reads its state anew from Redis.</summary>
        protected Task DeactivateAll() =>
            Client.GetGrain<IManagementGrain>(0).ForceActivationCollection(TimeSpan.Zero);
    }
}
