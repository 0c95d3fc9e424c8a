/*
 * Keeps a persisted list of daily schedule entries and, on each OnClockCallback, asks the
 * invite-race center grain to create a race for every entry that is due. Entries are added and
 * removed by uuid. Each change, and each clock pass, rewrites the whole list as one protobuf blob
 * under a fixed Redis key. OnActivateAsync loads that blob, and when nothing is stored the list
 * starts empty.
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
using System.Threading.Tasks;
using Protocols;
using Protocols.GameBox;
using Protocols.gm;
using AdventureService;
using StaticData;
using Utility;
using Redis;
using Log;

namespace AdventureGrains
{
    public class AutoStartInviteRaceGrain : Grain, IAutoStartInviteRace
    {
        private readonly IRedisServiceClient redisDb;
        /// <summary>
        /// Holds the schedule in memory and is the only thing SaveDb serializes, so any change to
        /// itemLst needs a following SaveDb to survive reactivation.
        /// </summary>
        private readonly GrainState State;
        private ILogger logger;

        public AutoStartInviteRaceGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<AutoStartInviteRaceGrain>();
            this.State = new GrainState();
        }

        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            // SaveDb uses the same literal key, and the two must match or saved entries are not
            // found on activation.
            string dbkey = "all_autostart_race";
            var data = await redisDb.Loadbinary(dbkey);

            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        /// <summary>
        /// Serializes the whole list and writes it under the fixed key; the task returned by
        /// SaveBinary is not awaited, so callers do not wait for the write.
        /// </summary>
        void SaveDb()
        {
            string dbkey = "all_autostart_race";
            byte[] data;
            State.SerializeToBinary(out data);

            redisDb.SaveBinary(dbkey, data);
        }

        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public List<AutoStartRaceItem> itemLst = new List<AutoStartRaceItem>();
        }

        public async Task OnClockCallback()
        {
            foreach (var item in State.itemLst)
            {
                // Builds today's open time from the entry's hour and minute; for example, openHour
                // 20 and openMinute 30 give 20:30 today, and if that moment has already passed
                // when the callback runs, the entry is skipped.
                DateTime startTime = DateTime.Now.Date.AddHours(item.openHour).AddMinutes(item.openMinute);
                if (startTime == DateTime.MinValue || startTime < DateTime.Now)
                {
                    LogSys.Warn("[AutoStartRaceController][OnClockCallback],开启时间有误");
                    continue;
                }

                // An entry whose raceId is missing from the cup invite configuration is skipped
                // with a warning and creates no race.
                bool hasAward = StaticDataMgr.GetInstance().cupInviteConfig.HasItem(item.raceId);
                if (hasAward == false)
                {
                    LogSys.Warn("[AutoStartRaceController][OnClockCallback],无该比赛场");
                    continue;
                }

                // With bInterval set, the entry is skipped when its last run date plus one day is
                // today, so an entry that fired yesterday does not fire today.
                if (item.bInterval == true)
                {
                    if (item.lastDateTime.ToDate().AddDays(1) == Date.Today)
                    {
                        continue;
                    }
                }

                // The robot count is drawn from the entry's min and max before the race is handed
                // to the invite-race center grain at key 0.
                int robotCount = RandomHelp.RandomInt(item.robotMinCount, item.robotMaxCount);
                await GrainFactory.GetGrain<IInviteRaceCenter>(0).AddInviteRace(startTime, robotCount, item.raceId, item.robotDifficulty);

                // Set only after the race is added, and read by the bInterval check on later
                // passes.
                item.lastDateTime = DateTime.Now;
            }

            // Saved once after the loop, so every updated lastDateTime is persisted, even when no
            // entry fired.
            SaveDb();
        }

        public Task AddAutoStartRaceItem(int openHour, int openMinute, uint raceId, int robotMinCount, int robotMaxCount, int robotDifficulty, bool bInterval)
        {
            AutoStartRaceItem item = new AutoStartRaceItem();
            // The fresh GUID string is the identity that RemoveAutoStartRaceItem and HasItem match
            // on.
            item.uuid = Guid.NewGuid().ToString();
            item.raceId = raceId;
            item.openHour = openHour;
            item.openMinute = openMinute;
            item.robotMinCount = robotMinCount;
            item.robotMaxCount = robotMaxCount;
            item.robotDifficulty = robotDifficulty;
            item.bInterval = bInterval;

            State.itemLst.Add(item);

            SaveDb();

            return Task.CompletedTask;
        }

        /// <summary>
        /// An unknown uuid leaves the list unchanged, but the state is still saved.
        /// </summary>
        public Task RemoveAutoStartRaceItem(string uuid)
        {
            var item = State.itemLst.Find(x => x.uuid == uuid);
            if (item != null)
            {
                State.itemLst.Remove(item);
            }

            SaveDb();
            return Task.CompletedTask;
        }

        public Task<bool> HasItem(string uuid)
        {
            foreach (var v in State.itemLst)
            {
                if (v.uuid == uuid)
                {
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }

        public Task<List<AutoStartRaceItem>> GetAllItems()
        {
            return Task.FromResult(State.itemLst);
        }
    }
}
