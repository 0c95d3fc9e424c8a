/*
 * Holds a queue per game type of players waiting for ranked matches and picks opponents from it.
 * AddPlayer queues a player with a random wait deadline. GetRankRaceRoles takes a group by
 * position range and win ratio and dequeues it. RemovePlayer and GetExpirePlayerIds let callers
 * drop players or find those whose wait has run out. Each successful pick is recorded for 30
 * seconds so the same players are not grouped again at once, and a one-second timer prunes those
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureService;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using StaticData;
using Utility;

namespace AdventureGrains
{
    public class PkMatchGrain : Grain, IPkMatchGrain
    {
        private readonly ILogger logger;

       
       
        /// <summary>
        /// Each list keeps insertion order, which decides who is picked first.
        /// </summary>
        private Dictionary<EGameType, List<stRoleItem>> mapRankRoleItems = new Dictionary<EGameType, List<stRoleItem>>();

        /// <summary>
        /// Recent groups; each set holds the picked players plus the requester.
        /// </summary>
        private List<stHistoryRoleItem> lstHistoryItems = new List<stHistoryRoleItem>();
        public PkMatchGrain(
            IGrainActivationContext grainActivationContext,
            IRedisServiceClient redisServiceClient,
            ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<IPkMatchGrain>();
        }
        
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }
        private Task HanlderTimer(object o)
        {
            lstHistoryItems.RemoveAll(item => item.expireTime < DateTime.Now);
            return Task.CompletedTask;
        }
        Task IPkMatchGrain.AddPlayer(ulong playerId, int selfPosition, EGameType gameType, double sefWinRatio)
        {
            var item = new stRoleItem();
            item.playerId = playerId;
            // The deadline is now plus RandomHelp.RandomInt(5, 11) seconds; GetExpirePlayerIds
            // reports the player once it has passed.
            item.expireTime = DateTime.Now.AddSeconds(RandomHelp.RandomInt(5, 11));
            item.selfPostion = selfPosition;
            item.winRatio = sefWinRatio;
            // There is no duplicate check, so queuing a player twice gives two entries;
            // RemovePlayer drops both.
            if (mapRankRoleItems.ContainsKey(gameType))
            {
                mapRankRoleItems[gameType].Add(item);
            }
            else
            {
                var lstItem = new List<stRoleItem>();
                mapRankRoleItems.Add(gameType, lstItem);
                mapRankRoleItems[gameType].Add(item);
            }
            return Task.CompletedTask;
        }
        class stRoleItem
        {
            public ulong playerId = 0;
            public DateTime expireTime = DateTime.MinValue;
            public int selfPostion = 0;
            public double winRatio = 0;
        }
        class stHistoryRoleItem
        {
            /// <summary>
            /// True only when both ids are in the same recorded group, so any two members of one
            /// group count as recent, not just pairs that include the requester.
            /// </summary>
            public bool ContainsAll(ulong selfPlayerId, ulong otherPlayerId)
            {
                if (!setRoleIds.Contains(selfPlayerId))
                {
                    return false;
                }
                if (!setRoleIds.Contains(otherPlayerId))
                {
                    return false;
                }
                return true;
            }
            public HashSet<ulong> setRoleIds = new HashSet<ulong>();
            public DateTime expireTime = DateTime.MinValue;
        }
        public bool IsInHistory(ulong selfPlayerId, ulong otherPlayerId)
        {
            foreach (var item in lstHistoryItems)
            {
                if (item.ContainsAll(selfPlayerId,otherPlayerId))
                {
                    return true;
                }
            }
            return false;
        }
        Task IPkMatchGrain.RemovePlayer(ulong playerId)
        {
            foreach (var kp in mapRankRoleItems)
            {
                // Every game type is scanned because the caller gives none.
                kp.Value.RemoveAll(item => item.playerId == playerId);
            }
            return Task.CompletedTask;
        }

        Task<List<ulong>> IPkMatchGrain.GetExpirePlayerIds(EGameType gameType)
        {
            List<ulong> lstExpirePlayerIds = new List<ulong>();
            if (mapRankRoleItems.ContainsKey(gameType))
            {
                // This only reports ids; the players stay queued until RemovePlayer or a pick
                // removes them.
                lstExpirePlayerIds = mapRankRoleItems[gameType].Where(item => DateTime.Now >= item.expireTime ).Select(item=>item.playerId).ToList();
            }
            return Task.FromResult(lstExpirePlayerIds);
        }

        Task<List<ulong>> IPkMatchGrain.GetRankRaceRoles(ulong selfPlayerId, int rolecount, int minRacePos, int maxRacePos, EGameType gameType, double sefWinRatio)
        {
            List<ulong> lstResults = new List<ulong>();
            if (!mapRankRoleItems.ContainsKey(gameType))
            {
                return Task.FromResult(lstResults);
            }

            // A requester above 0.3 can be matched with anyone in the position range; at or below
            // 0.3, only with players whose own winRatio is at most 0.3.
            if (sefWinRatio > 0.3)
            {
                lstResults = mapRankRoleItems[gameType].Where(item => item.selfPostion >= minRacePos && item.selfPostion <= maxRacePos).Select(item => item.playerId).ToList();
            }
            else
            {
                lstResults = mapRankRoleItems[gameType].Where(item => item.selfPostion >= minRacePos && item.selfPostion <= maxRacePos && item.winRatio <= 0.3).Select(item => item.playerId).ToList();
            }

            // Drops candidates who were in a recorded group with the requester during the last 30
            // seconds.
            lstResults.RemoveAll(playerId => IsInHistory(selfPlayerId, playerId));
            

            // All or nothing: with fewer than rolecount candidates, nothing is returned and the
            // queue is left unchanged.
            if (lstResults.Count < rolecount)
            {
                lstResults.Clear();
                return Task.FromResult(lstResults);
            }

            // Example: with rolecount 2 and candidates [A, B, C] in queue order, the call returns
            // [A, B], removes A and B from this game type's queue, and records {A, B, requester}
            // for 30 seconds.
            lstResults = lstResults.GetRange(0, rolecount);

            mapRankRoleItems[gameType].RemoveAll(item => lstResults.Contains(item.playerId));


            var lst = new stHistoryRoleItem();
            lst.expireTime = DateTime.Now.AddSeconds(30);
            lst.setRoleIds.AddRange(lstResults);
            lst.setRoleIds.Add(selfPlayerId);
            lstHistoryItems.Add(lst);

            return Task.FromResult(lstResults);

        }
    }
}
