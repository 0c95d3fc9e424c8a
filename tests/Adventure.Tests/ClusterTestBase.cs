using System;
using System.Threading.Tasks;
using Orleans;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans.Runtime;
using Protocols;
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

        /// <summary>Waits until check holds: what grains send one another without awaiting lands a little later.</summary>
        protected static async Task Eventually(Func<Task<bool>> check)
        {
            for (int i = 0; i < 100 && !await check(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(await check());
        }

        /// <summary>A new player made the way a client makes one, once the player center's FirstInit (not awaited there) has run.</summary>
        protected async Task<IPlayerGrain> NewPlayer(string nickName = "nick")
        {
            var key = new AccountKey(EPID.OfficialFrom, ClusterFixture.Unique("acc"));
            var player = await Client.GetGrain<IPlayerCenter>(0).FindOrCreatePlayer(key, nickName, "pwd");
            await Eventually(async () => !await player.IsNull());
            return player;
        }

        /// <summary>Deactivates every idle grain, so the next call reads its state anew from Redis.</summary>
        protected Task DeactivateAll() =>
            Client.GetGrain<IManagementGrain>(0).ForceActivationCollection(TimeSpan.Zero);
    }
}
