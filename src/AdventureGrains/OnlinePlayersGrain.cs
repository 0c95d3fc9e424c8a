/*
 * Tracks which players are online in a dictionary keyed by player id, updated by OnPlayerOnline
 * and OnPlayerOffline. A timer registered at activation runs every minute. It drops entries that
 * are offline and whose online and offline times both fail a WithIn test against the current time
 * with a one-hour span. Queries and broadcasts read only the bOnline flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Utility;

namespace AdventureGrains
{
    public class OnlinePlayersGrain : Grain, IOnlinePlayersGrain
    {
        /// <summary>
        /// Built empty in the constructor and never loaded or saved, so a new activation starts
        /// with no players.
        /// </summary>
        public readonly OnlinePlayersGrainState State;
        private readonly ILogger logger;
        
        
       
        public OnlinePlayersGrain(
            IGrainActivationContext grainActivationContext,
            IRedisServiceClient redisServiceClient,
            ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<OnlinePlayersGrain>();

            State = new OnlinePlayersGrainState();
        }

        public class OnlineRoleItem
        {            
            public ulong playerId = 0;
            /// <summary>
            /// DateTime.MinValue marks a time that was never set, e.g. onlineTime for a player
            /// first seen through OnPlayerOffline.
            /// </summary>
            public DateTime onlineTime = DateTime.MinValue;
            public DateTime offlineTime = DateTime.MinValue;
            public bool bOnline = false;
        }
        public class OnlinePlayersGrainState
        {
            public Dictionary<ulong, OnlineRoleItem> mapPlayers = new Dictionary<ulong, OnlineRoleItem>();
        }
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromMinutes(1d), TimeSpan.FromMinutes(1d));
        }

        private Task HanlderTimer(object o)
        {
            TimeSpan span = TimeSpan.FromHours(1);
            var currentTime = DateTime.Now;
            // Ids are collected with ToList before removal so the dictionary is not changed while
            // its Values are enumerated. Entries flagged online are kept however old their times
            // are.
            var lstDelPlayerIds = State.mapPlayers.Values.Where(item => !item.bOnline && !item.offlineTime.WithIn(currentTime, span)
            && !item.onlineTime.WithIn(currentTime, span)).Select(item => item.playerId).ToList();
            State.mapPlayers.RemoveAll(lstDelPlayerIds);
            return Task.CompletedTask;
        }

        Task IOnlinePlayersGrain.OnPlayerOnline(ulong playerId)
        {
            // Creates the entry the first time a player is seen; after that it only updates the
            // time and the flag, so offlineTime keeps its last value.
            if (State.mapPlayers.ContainsKey(playerId))
            {
                State.mapPlayers[playerId].onlineTime = DateTime.Now;
                State.mapPlayers[playerId].bOnline = true;
            }
            else
            {
                var item = new OnlineRoleItem();
                item.playerId = playerId;
                item.onlineTime = DateTime.Now;
                item.bOnline = true;
                State.mapPlayers.Add(playerId, item);
            }
           
            return Task.CompletedTask;
        }

        Task IOnlinePlayersGrain.OnPlayerOffline(ulong playerId)
        {
            if (State.mapPlayers.ContainsKey(playerId))
            {
                State.mapPlayers[playerId].offlineTime = DateTime.Now;
                State.mapPlayers[playerId].bOnline = false;
            }
            else
            {
                // An offline event for an unknown player still creates an entry, which the timer
                // may drop once its times fall outside the hour window.
                var item = new OnlineRoleItem();
                item.playerId = playerId;
                item.offlineTime = DateTime.Now;
                item.bOnline = false;
                State.mapPlayers.Add(playerId, item);
            }
            return Task.CompletedTask;
        }

        Task<List<ulong>> IOnlinePlayersGrain.GetAllOnlinePlayerIds()
        {
            return Task.FromResult(State.mapPlayers.Values.Where(item => item.bOnline).Select(item => item.playerId).ToList());
        }

        Task<int> IOnlinePlayersGrain.GetOnlinePlayerCount()
        {
            return Task.FromResult(State.mapPlayers.Values.Count(item => item.bOnline));
        }

        Task IOnlinePlayersGrain.SendMsgToAllOnlinePlayers(ProtoMsg msg)
        {
            // Recipients are the players flagged online when the call runs; each gets the message
            // through its own player grain, keyed by the id as a string.
            var ids = State.mapPlayers.Values.Where(item=>item.bOnline).Select(item=>item.playerId).ToList();
            var tt = ids.WhenAll( playerId =>
            {
                return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).SendMsgToPlayer(msg);
            });
            
            return Task.CompletedTask;
        }
    }
}
