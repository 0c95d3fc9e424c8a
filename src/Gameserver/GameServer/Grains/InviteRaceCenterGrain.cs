/*
 * Keeps the uuid set of invite races, stored as a protobuf blob under the invite_races Redis key,
 * and forwards queries and commands to the invite race grain whose key is the uuid string.
 * AddInviteRace, which the auto-start scheduler calls, picks a free five-digit uuid, starts the
 * race grain's initialization, and records and saves the uuid. DelRace forgets a uuid.
 * OnServerStart asks races opening within ten minutes to close but does not remove them from the
 * set. Lookups return nothing for uuids outside the set.
 */
using ProtoBuf;
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using ServerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureService;
using Protocols;
using Redis;
using Protocols.GameBox;
using Protocols.gm;
using Utility;
using stRaceItem = Protocols.GameBox.Race.stRaceItem;

namespace AdventureGrains
{
    public class InviteRaceCenterGrain : Grain, IInviteRaceCenter
    {
        private readonly IRedisServiceClient redisDb;
        private readonly GrainState State;
        private ILogger logger;

        public InviteRaceCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<InviteRaceCenterGrain>();
            this.State = new GrainState();
        }

        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            string dbkey = RedisName.invite_races;
            var data = await redisDb.Loadbinary(dbkey);

            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        void SaveDb()
        {
            string dbkey = RedisName.invite_races;
            byte[] data;
            State.SerializeToBinary(out data);

            redisDb.SaveBinary(dbkey, data);
        }

        public async Task OnServerStart()
        {
            var setItems = State.setRaceUuids.ToList();
            foreach (var raceUuid in setItems)
            {
                //服务器启动后，等待10分钟开启的比赛场，都要关闭掉，退回报名费
                var IRace = GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString());
                // A race opening within ten minutes of now, or already past its open time, is sent
                // HandleAccidentClose.
                if (DateTime.Now.AddMinutes(10) >= await IRace.GetOpenTime())
                {
                    // The close task is started and not awaited, so startup carries on while races
                    // close.
                    var task1 = GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).HandleAccidentClose();
                }
            }
        }

        public Task AddInviteRace(DateTime openTime, int robotExpectCount, uint raceId, int robotDifficulty)
        {
            ulong raceUuid = RandomRaceUuid();
            // Initialization is not awaited; the uuid is recorded and saved right away, so the set
            // can list a race whose init is still running.
            var t = GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).InitInviteRace(raceUuid, openTime, raceId, robotExpectCount, robotDifficulty);
            State.setRaceUuids.Add(raceUuid);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task DelRace(ulong raceUuid)
        {
            State.setRaceUuids.Remove(raceUuid);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task<bool> HasRaceItem(ulong raceUuid)
        {
            return Task.FromResult(State.setRaceUuids.Contains(raceUuid));
        }

        public async Task<stRaceItem> FindRaceItem(ulong raceUuid)
        {
            stRaceItem stItem = null;

            if (!State.setRaceUuids.Contains(raceUuid))
            {
                return stItem;
            }

            stItem = await GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).GetRaceItem();
            return stItem;
        }

        /// <summary>
        /// Only tracked uuids are forwarded; the close call is fired without awaiting, and the uuid
        /// stays in the set.
        /// </summary>
        public Task HandleAccidentClose(ulong raceUuid)
        {
            if (!State.setRaceUuids.Contains(raceUuid))
            {
                return Task.CompletedTask;
            }

            GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).HandleAccidentClose();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Race grains are queried one after another over a copy of the set, and null answers are
        /// dropped.
        /// </summary>
        public async Task<List<stRaceItem>> GetInviteRaceItemLst(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost)
        {
            var result = new List<stRaceItem>();

            var setItems = State.setRaceUuids.ToList();
            foreach (var raceUuid in setItems)
            {
                var stItem = await GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).GetInviteRaceItem(bGameAll, gameType, bSignUpAll, signUpCost);
                if (stItem == null)
                    continue;

                result.Add(stItem);
            }
            return result;
        }

        /// <summary>
        /// Lists record items only for races whose IsOpen is false, making two calls to each such
        /// race grain.
        /// </summary>
        public async Task<List<stRaceRecordItem>> GetNotStartRaceLst()
        {
            var result = new List<stRaceRecordItem>();

            var setItems = State.setRaceUuids.ToList();
            foreach (var raceUuid in setItems)
            {
                bool bIsOpen = await GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).IsOpen();
                if (bIsOpen)
                    continue;

                stRaceRecordItem stItem = await GrainFactory.GetGrain<IInviteRace>(raceUuid.ToString()).GetRaceRecordItem();
                result.Add(stItem);
            }

            return result;
        }


        private bool randomRaceUuid(ref ulong raceUuid)
        {
            // Candidates come from RandomInt(10000, 99999), a smaller pool than the group
            // center's, so draws hit taken uuids more often as the set fills.
            raceUuid = (ulong)RandomHelp.RandomInt(10000, 99999);

            if (State.setRaceUuids.Contains(raceUuid))
            {
                return false;
            }

            return true;
        }

        private ulong RandomRaceUuid()
        {
            ulong raceUuid = 0;
            // No retry limit; the loop ends only when a draw is not in the set.
            while (!randomRaceUuid(ref raceUuid))
            {

            }
            return raceUuid;
        }

        /// <summary>
        /// Only uuids are persisted here; all other race data is read from the race grains.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public HashSet<ulong> setRaceUuids = new HashSet<ulong>();
        }
    }
}
