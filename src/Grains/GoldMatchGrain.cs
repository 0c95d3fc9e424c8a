/*
 * Keeps two per-match player rosters in memory: players waiting to be paired, each with a
 * one-second expiry, and players already in a game, each flagged by whether they sit in a robot
 * room. AddPlayer queues a waiter. GetRoles pulls a group off the front of the queue,
 * GetExpirePlayerIds drains waiters whose second has passed, and RemovePlayer withdraws one
 * waiter. Gaming entries are added and dropped by the Gaming methods, and GetGamingCount sums both
 * rosters for each match. Nothing is written to storage, so both maps start empty on every
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AdventureGrainInterfaces;
using AdventureService;
using Utility;
using Protocols;
using Orleans;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;

namespace AdventureGrains
{
    public class GoldMatchGrain : Grain, IGoldMatchGrain
    {
        /// <summary>
        /// Waiting entry; AddPlayer sets expireTime, and GetExpirePlayerIds compares it against
        /// DateTime.Now.
        /// </summary>
        private class stMatchRoleItem
        {
            public UInt64 playerId = 0;
            public DateTime expireTime = DateTime.MinValue;
        }

        /// <summary>
        /// Entry for a player in a running game; bInRobotHome decides which of
        /// GetGamingRobotCount's two totals it counts toward.
        /// </summary>
        private class stGameRoleItem
        {
            public UInt64 playerId = 0;
            public bool bInRobotHome = false;
        }


        private ILogger logger;

        /// <summary>
        /// Waiting players per match id, in arrival order; GetRoles takes from the front of each
        /// list.
        /// </summary>
        private Dictionary<UInt32, List<stMatchRoleItem>> mapGoldRoleItems = new Dictionary<UInt32, List<stMatchRoleItem>>();
        /// <summary>
        /// Players in a game per match id; a list emptied by the Del methods stays in the map as a
        /// key.
        /// </summary>
        private Dictionary<UInt32, List<stGameRoleItem>> mapGamingPlayers  = new Dictionary<UInt32, List<stGameRoleItem>>();

        public GoldMatchGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<IGoldMatchGrain>();
        }

        Task IGoldMatchGrain.AddPlayer(UInt64 playerId, UInt32 matchid)
        {
            stMatchRoleItem item = new stMatchRoleItem();
            item.playerId = playerId;
            // The entry counts as expired one second after queuing: added at time t, it is
            // returned and removed by any GetExpirePlayerIds call at t+1s or later.
            item.expireTime = DateTime.Now.AddSeconds(1);


            // There is no duplicate check, so a second call for the same player and match queues a
            // second entry.
            if(mapGoldRoleItems.ContainsKey(matchid))
            {
                mapGoldRoleItems[matchid].Add(item);
            }
            else
            {
                List<stMatchRoleItem> lstItems = new List<stMatchRoleItem>();
                mapGoldRoleItems.Add(matchid, lstItems);

                mapGoldRoleItems[matchid].Add(item);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the first match list found holding the player, in dictionary order, is changed. The
        /// result is the ids still waiting in that match, or an empty list if the player was not
        /// queued anywhere.
        /// </summary>
        Task<List<UInt64>> IGoldMatchGrain.RemovePlayer(UInt64 playerId)
        {
            List<UInt64> lstMatchRolds = new List<ulong>();          

            foreach(KeyValuePair<UInt32,List<stMatchRoleItem>> pair in mapGoldRoleItems)
            {
                if(pair.Value.Select(item=>item.playerId).Contains(playerId))
                {
                    // RemoveAll drops every copy of the player in that list, including repeats
                    // queued by AddPlayer.
                    pair.Value.RemoveAll(item => item.playerId == playerId);
                    lstMatchRolds = pair.Value.Select(item => item.playerId).ToList();
                    return Task.FromResult<List<UInt64>>(lstMatchRolds);
                }

            }
            return Task.FromResult<List<UInt64>>(lstMatchRolds);
        }

        Task<List<UInt64>> IGoldMatchGrain.GetRoles(UInt32 matchid, int needCount)
        {
            List<UInt64> lstResults = new List<ulong>();
            if(!mapGoldRoleItems.ContainsKey(matchid))
            {
                 return Task.FromResult<List<UInt64>>(lstResults);
            }

            // When fewer than needCount wait, every waiting id is returned but none is removed;
            // for example, 2 waiting with needCount 3 returns both and leaves both queued.
            if(mapGoldRoleItems[matchid].Count < needCount)
            {
                lstResults = mapGoldRoleItems[matchid].Select(item => item.playerId).ToList();
                return Task.FromResult<List<UInt64>>(lstResults);
            }

            // With 5 waiting and needCount 3, the first three ids are returned and the other two
            // stay; a count equal to needCount takes the whole list.
            lstResults = mapGoldRoleItems[matchid].Select(item => item.playerId).ToList().GetRange(0,needCount);
             

            // Removal is by id, so any later duplicate entry of a chosen player is removed too.
            mapGoldRoleItems[matchid].RemoveAll(item=> lstResults.Contains(item.playerId));
            return Task.FromResult<List<UInt64>>(lstResults);
        }

        /// <summary>
        /// Match ids not in the map are absent from the result, while known ids map to a list that
        /// may be empty.
        /// </summary>
        Task<Dictionary<UInt32, List<UInt64>>> IGoldMatchGrain.GetExpirePlayerIds(List<UInt32> lstMatchIds)
        {
            Dictionary<UInt32, List<UInt64>> mapResults = new Dictionary<uint, List<ulong>>();
            foreach (UInt32 matchid in lstMatchIds)
            {
                if(mapGoldRoleItems.ContainsKey(matchid))
                {
                    // Entries whose expireTime is at or before the current time are taken.
                    List<UInt64> lstResults = mapGoldRoleItems[matchid].Where(item => DateTime.Now >= item.expireTime).Select(item=>item.playerId).ToList();
                    // TryAdd keeps the first list if lstMatchIds repeats an id; a repeat would
                    // find nothing left to expire anyway.
                    mapResults.TryAdd(matchid,lstResults);

                    mapGoldRoleItems[matchid].RemoveAll(item => lstResults.Contains(item.playerId));
                }
            }
            Task<Dictionary<UInt32, List<UInt64>>> t =  Task.FromResult<Dictionary<UInt32, List<UInt64>>>(mapResults);
            return t;
        }

        /// <summary>
        /// Appends without a duplicate check; the first call for a match creates its list.
        /// </summary>
        Task IGoldMatchGrain.AddGamingPlayer(UInt64 playerId, UInt32 matchId, bool bInRobotHome)
        {
            if (this.mapGamingPlayers.ContainsKey(matchId))
            {
                stGameRoleItem item = new stGameRoleItem();
                item.playerId = playerId;
                item.bInRobotHome = bInRobotHome;
                this.mapGamingPlayers[matchId].Add(item);
            }
            else
            {
                List<stGameRoleItem> lstItems = new List<stGameRoleItem>();
                stGameRoleItem item = new stGameRoleItem();
                item.playerId = playerId;
                item.bInRobotHome = bInRobotHome;
                lstItems.Add(item);
                this.mapGamingPlayers.Add(matchId, lstItems);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the player from every match's gaming list, not just one.
        /// </summary>
        Task IGoldMatchGrain.DelGamingPlayer(UInt64 playerId)
        {
            foreach (var itera in this.mapGamingPlayers)
            {
                itera.Value.RemoveAll(itemn => playerId == itemn.playerId);
            }


            Task task = Task.CompletedTask;
            return task;
        }
    

        /// <summary>
        /// Does the same as DelGamingPlayer for each id, and each id scans every match.
        /// </summary>
        Task IGoldMatchGrain.DelGamingPlayers(List<UInt64> lstPlayerIds)
        {
           
            foreach (var playerId in lstPlayerIds)
            {
                foreach (var itera in this.mapGamingPlayers)
                {
                    itera.Value.RemoveAll(itemn => playerId == itemn.playerId);
                }
            }

            Task task = Task.CompletedTask;
            return task;
        }

        /// <summary>
        /// Totals waiting plus gaming entries for each requested match; ids known to neither map
        /// report 0.
        /// </summary>
        Task<Dictionary<UInt32, int>> IGoldMatchGrain.GetGamingCount(List<UInt32> lstMatchIds)
        {
            Dictionary<UInt32, int> mapGoldCount = new Dictionary<UInt32, int>();
            foreach (UInt32 matchid in lstMatchIds)
            {
                // Match ids must be distinct, because Dictionary.Add throws ArgumentException on a
                // repeated key.
                mapGoldCount.Add(matchid,0);

                if (this.mapGoldRoleItems.ContainsKey(matchid))
                {
                    mapGoldCount[matchid] += mapGoldRoleItems[matchid].Count;
                }

                if (this.mapGamingPlayers.ContainsKey(matchid))
                {
                    mapGoldCount[matchid] += mapGamingPlayers[matchid].Count;
                }
            }


            Task<Dictionary<UInt32, int>> task = Task.FromResult<Dictionary<UInt32, int>>(mapGoldCount);
            return task;
        }

        /// <summary>
        /// Returns (robot-room count, other count) for one match, or (0, 0) if the match has no
        /// gaming list.
        /// </summary>
        Task<(int, int)> IGoldMatchGrain.GetGamingRobotCount(UInt32 matchId)
        {
            if (!this.mapGamingPlayers.ContainsKey(matchId))
            {
                return Task.FromResult<(int, int)>((0, 0));
            }

            List<stGameRoleItem> lstRoleItems = this.mapGamingPlayers[matchId];
            int nGamingRobotCount = lstRoleItems.Where(item => item.bInRobotHome).Count();
            // For example, 5 entries with 2 in a robot room give (2, 3).
            int nGamingMatchCount = lstRoleItems.Count() - nGamingRobotCount;

            return Task.FromResult<(int, int)>((nGamingRobotCount, nGamingMatchCount));
        }

    }
}
