/*
 * Tracks the set of live group races by numeric uuid, persisted as one protobuf blob under the
 * group_races Redis key, and passes per-race work to the group race grain whose key is that uuid
 * as a string. OnServerStart relies on activation having loaded the set. It closes and drops every
 * tracked race that opens within ten minutes, then gives each race in cupGroupConfig that lacks
 * one a new race. Rank games start at the next ten-minute mark and Performance games at the next
 * minute ending in five. Lookups and lists read through the set to each race grain, and DelRace
 * only drops a uuid.
 */
using AdventureGrainInterfaces;
using ProtoBuf;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using ServerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Redis;
using AdventureService;
using Utility;
using Protocols.GameBox;
using Protocols;
using StaticData;
using stRaceItem = Protocols.GameBox.Race.stRaceItem;

namespace AdventureGrains
{
    public class GroupRaceCenterGrain : Grain, IGroupRaceCenter
    {
        private readonly IRedisServiceClient redisDb;
        private readonly GrainState State;
        private ILogger logger;

        public GroupRaceCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<GroupRaceCenterGrain>();
            this.State = new GrainState();
        }

        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            string dbkey = RedisName.group_races;
            var data = await redisDb.Loadbinary(dbkey);

            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        public async Task OnServerStart()
        {
            // Iterates over a copy because the loop removes uuids from the set.
            var setItems = State.setRaceUuids.ToList();
            foreach (var raceUuid in setItems)
            {
                IGroupRace race = GrainFactory.GetGrain<IGroupRace>(raceUuid.ToString());
                // A race opening within ten minutes of startup, or already past its open time,
                // gets HandleAccidentClose and is removed from the set, with a save after each
                // removal.
                if (DateTime.Now.AddMinutes(10) >= await race.GetOpenTime())
                {
                    await race.HandleAccidentClose();

                    State.setRaceUuids.Remove(raceUuid);
                    SaveDb();
                }
            }

            // Collects the raceId of each surviving race, so the next loop can tell which
            // configured races still lack a tracked race.
            var lstRaceIds = await TaskEx.WhenAll(State.setRaceUuids, uuid => GrainFactory.GetGrain<IGroupRace>(uuid.ToString()).GetRaceId());

            var lstItems = StaticDataMgr.GetInstance().cupGroupConfig.mapItems.Values.ToList();
            foreach (var item in lstItems)
            {
                if (!lstRaceIds.Contains(item.raceId))
                {
                    if (item.gameType == EGameType.Rank)
                    {
                        // Minute becomes the next multiple of ten above the current minute, added
                        // to HourTime() of now: at minute 37 it is 37 - 7 + 10 = 40, and at minute
                        // 50 it is 60, which AddMinutes carries into the next hour.
                        int minute = DateTime.Now.Minute - DateTime.Now.Minute % 10 + 10;
                        DateTime openTime = DateTime.Now.HourTime().AddMinutes(minute);

                        AddGroupRace(openTime, item.raceId);
                    }
                    else if (item.gameType == EGameType.Performance)
                    {
                        // Aims at the next minute ending in five: at minute 37, 30 + 5 = 35 is
                        // earlier, so 10 is added to give 45; at minute 32 it stays 35; at minute
                        // 35 it stays 35, the current minute.
                        int minute = DateTime.Now.Minute - DateTime.Now.Minute % 10 + 5;
                        if(minute < DateTime.Now.Minute)
                        {
                            minute += 10;
                        }
                        DateTime openTime = DateTime.Now.HourTime().AddMinutes(minute);

                        AddGroupRace(openTime, item.raceId);
                    }
                }
            }
        }
        void SaveDb()
        {
            string dbkey = RedisName.group_races;
            byte[] data;
            State.SerializeToBinary(out data);

            redisDb.SaveBinary(dbkey, data);
        }

        /// <summary>
        /// Picks an unused uuid, starts the race grain's InitGroupRace without awaiting task t,
        /// then records the uuid and saves.
        /// </summary>
        private void AddGroupRace(DateTime openTime, uint raceId)
        {
            ulong raceUuid = RandomRaceUuid();
            var t = GrainFactory.GetGrain<IGroupRace>(raceUuid.ToString()).InitGroupRace(raceUuid, openTime, raceId);
            State.setRaceUuids.Add(raceUuid);
            SaveDb();
        }

        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public HashSet<ulong> setRaceUuids = new HashSet<ulong>();
        }

        public async Task<bool> HasRaceItem(ulong raceUuid)
        {
            return State.setRaceUuids.Contains(raceUuid);
        }

        /// <summary>
        /// Returns null for an untracked uuid, so no race grain outside the set is ever asked.
        /// </summary>
        public async Task<stRaceItem> FindRaceItem(ulong raceUuid)
        {
            stRaceItem item = null;

            if (!State.setRaceUuids.Contains(raceUuid))
            {
                return item;
            }

            item = await GrainFactory.GetGrain<IGroupRace>(raceUuid.ToString()).GetGroupRaceItem();
            return item;
        }

        /// <summary>
        /// Passes the filter arguments to each race grain in turn over a copy of the set, and keeps
        /// only the non-null results.
        /// </summary>
        public async Task<List<stRaceItem>> GetGroupRaceItemLst(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost)
        {
            var lstResults = new List<stRaceItem>();

            var setItems = State.setRaceUuids.ToList();
            foreach (var raceUuid in setItems)
            {
                IGroupRace race = GrainFactory.GetGrain<IGroupRace>(raceUuid.ToString());
                var raceItem = await race.GetGroupRaceItem(bGameAll, gameType, bSignUpAll, signUpCost);
                if (raceItem == null)
                    continue;

                lstResults.Add(raceItem);
            }
            return lstResults;
        }

        /// <summary>
        /// Explicit interface entry that runs the private AddGroupRace synchronously and then
        /// reports completion.
        /// </summary>
        Task IGroupRaceCenter.AddGroupRace(DateTime openTime, uint raceId)
        {
            AddGroupRace(openTime, raceId);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only forgets the uuid and saves; the race grain itself gets no call here.
        /// </summary>
        public Task DelRace(ulong raceUuid)
        {
            State.setRaceUuids.Remove(raceUuid);
            SaveDb();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws one candidate from RandomInt(1000000, 1999999) and returns false when the set
        /// already holds it.
        /// </summary>
        private bool randomRaceUuid(ref ulong raceUuid)
        {
            raceUuid = (ulong)RandomHelp.RandomInt(1000000, 1999999);

            if (State.setRaceUuids.Contains(raceUuid))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The loop has no retry limit and ends only when a draw misses the set.
        /// </summary>
        private ulong RandomRaceUuid()
        {
            ulong raceUuid = 0;
            while (!randomRaceUuid(ref raceUuid))
            {

            }
            return raceUuid;
        }
    }
}
