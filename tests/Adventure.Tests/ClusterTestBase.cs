using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using GameLib;
using Orleans.Streams;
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
            // Up to 100 tries 50 ms apart, about five seconds.
            for (int i = 0; i < 100 && !await check(); i++)
            {
                await Task.Delay(50);
            }
            // One more check after the loop fails the calling code if the condition never held.
            Assert.True(await check());
        }

        /// <summary>A new player made the way a client makes one, once the player center's FirstInit (not awaited there) has run.</summary>
        protected async Task<IPlayerGrain> NewPlayer(string nickName = "nick")
        {
            // A unique account name makes every call create a fresh player.
            var key = new AccountKey(EPID.OfficialFrom, ClusterFixture.Unique("acc"));
            var player = await Client.GetGrain<IPlayerCenter>(0).FindOrCreatePlayer(key, nickName, "pwd");
            await Eventually(async () => !await player.IsNull());
            return player;
        }

        /// <summary>Puts the player online and collects what its client is sent on the stream NtfMsg/PlayerMsg.</summary>
        protected async Task<Inbox> Listen(IPlayerGrain player)
        {
            var inbox = new Inbox();
            // Subscribes before going online, so messages sent while the player comes online are
            // kept.
            var stream = Client.GetStreamProvider("NtfMsg").GetStream<ProtoMsg>(await player.GetMsgStreamId(), "PlayerMsg");
            await stream.SubscribeAsync((msg, token) => { inbox.Messages.Enqueue(msg); return Task.CompletedTask; });
            await player.Online(ClusterFixture.Unique("session"), "127.0.0.1");
            return inbox;
        }

        /// <summary>A player in a game: its grain, its id and what its client is sent.</summary>
        protected class Side
        {
            public IPlayerGrain Player;
            public ulong Id;
            public Inbox Inbox;
        }

        /// <summary>A new player, online, whose client messages are collected.</summary>
        protected async Task<Side> NewSide()
        {
            var player = await NewPlayer();
            return new Side { Player = player, Id = await player.GetAccountId(), Inbox = await Listen(player) };
        }

        /// <summary>The messages a player's client has been sent, in order.</summary>
        protected class Inbox
        {
            /// <summary>
            /// A concurrent queue, because stream callbacks may run while Wait reads it.
            /// </summary>
            public readonly ConcurrentQueue<ProtoMsg> Messages = new ConcurrentQueue<ProtoMsg>();

            /// <summary>The bodies of type T received so far.</summary>
            public T[] All<T>() where T : ProtoBody => Messages.Select(msg => msg.protoBody).OfType<T>().ToArray();

            /// <summary>Waits for the first body of type T that matches.</summary>
            public async Task<T> Wait<T>(Func<T, bool> match = null, int seconds = 10) where T : ProtoBody
            {
                // Polls every 50 ms, seconds * 20 times: the default 10 seconds is 200 polls.
                for (int i = 0; i < seconds * 20; i++)
                {
                    // Searches everything received so far, so an earlier message counts and one
                    // message can satisfy several waits.
                    var found = All<T>().FirstOrDefault(body => match == null || match(body));
                    if (found != null) return found;
                    await Task.Delay(50);
                }
                throw new TimeoutException($"no {typeof(T).Name} arrived");
            }
        }

        /// <summary>Deactivates every idle grain, so the next call reads its state anew from Redis; first it lets the saves
        /// that grains send without waiting reach Redis.</summary>
        protected async Task DeactivateAll()
        {
            await Task.Delay(1000);
            // A zero age makes every idle activation eligible.
            await Client.GetGrain<IManagementGrain>(0).ForceActivationCollection(TimeSpan.Zero);
        }
    }
}
