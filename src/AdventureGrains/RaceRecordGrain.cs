/*
 * Keeps an in-memory register of running races and, within each race, of the rooms currently
 * playing a round. Race start and settle events add and drop records in lstRaces, found by the
 * pair of race type and race uuid. Round start and settle events add and drop rooms in the
 * matching record's roomMap, keyed by room uuid. Round events for a race that was never started,
 * or was already settled, are ignored, so a race must start before its rounds are tracked. Nothing
 * here writes the list to storage, so it lasts only as long as this activation.
 */
using System.Threading.Tasks;
using Orleans;
using Microsoft.Extensions.Logging;
using GameLib;
using Protocols;
using Protocols.GameBox;
using static GameLib.GameHelp;
using System.Collections.Generic;
using ProtoBuf;
using static AdventureGrainInterfaces.GrainHelp;
using static Protocols.GameBox.EGameSubType;
using Utility;
using static Redis.RedisName;
using AdventureService;
using Orleans.Runtime;

namespace AdventureGrains
{
    public class RaceRecordGrain : Grain, AdventureGrainInterfaces.IRaceRecord
    {

        private ILogger logger;
        /// <summary>
        /// Shared by every handler; a race is identified by raceType and raceUuid together, so two
        /// races may share a uuid if their types differ.
        /// </summary>
        List<Race.RaceRecordItem> lstRaces = new List<Race.RaceRecordItem>();
        public RaceRecordGrain(IGrainActivationContext grainActivationContext,  ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<RaceRecordGrain>();
        }

        #region interface
        Task<List<Race.RaceRecordItem>> AdventureGrainInterfaces.IRaceRecord.AllRaceLst()
        {
            return Task.FromResult(lstRaces);
        }

        Task<Race.RaceRecordItem> AdventureGrainInterfaces.IRaceRecord.GetRaceItem(ERaceType raceType, ulong raceUuid)
        {
            var item = GetRaceItem(raceType, raceUuid);
            return Task.FromResult< Race.RaceRecordItem>(item);

        }

        private Race.RaceRecordItem GetRaceItem(ERaceType raceType, ulong raceUuid)
        {
            var item = lstRaces.Find(item => (item.raceType == raceType && item.raceUuid == raceUuid));
            return item;
        }
        Task AdventureGrainInterfaces.IRaceRecord.HandleEventRaceRoundStart(Event.EventRaceRoundStart ev)
        {
            Race.RaceRecordItem item = GetRaceItem(ev.raceType, ev.raceUuid);
            if (item == null)
            {
                return Task.CompletedTask;
            }
            // A repeated round start for the same room keeps the existing room entry and its
            // player list instead of replacing it.
            if (item.roomMap.ContainsKey(ev.roomUuid))
            {
                return Task.CompletedTask;
            }
            var room = new Race.RaceRoomItem(ev.roomUuid, ev.playeridLst);
            
            item.roomMap.Add(ev.roomUuid, room); 
            return Task.CompletedTask;
        }

        Task AdventureGrainInterfaces.IRaceRecord.HandleEventRaceRoundSettle(Event.EventRaceRoundSettle ev)
        {
            Race.RaceRecordItem item = GetRaceItem(ev.raceType, ev.raceUuid);
            if (item == null)
            {
                return Task.CompletedTask;
            }
            if (!item.roomMap.ContainsKey(ev.roomUuid))
            {
                return Task.CompletedTask;
            }
            item.roomMap.Remove(ev.roomUuid);
            return Task.CompletedTask;

        }

        Task AdventureGrainInterfaces.IRaceRecord.HandleEventRaceStart(Event.EventRaceStart ev)
        {
            var newItem = new Race.RaceRecordItem();
            newItem.gameType = ev.gameType;
            newItem.raceName = ev.raceName;
            newItem.raceUuid = ev.raceUuid;
            newItem.raceType = ev.raceType;
            lstRaces.Add(newItem ); return Task.CompletedTask;
        }

        /// <summary>
        /// Removes every record that matches both type and uuid, together with any rooms still held
        /// in its roomMap.
        /// </summary>
        Task AdventureGrainInterfaces.IRaceRecord.HandleEventRaceSettle(Event.EventRaceSettle ev)
        { lstRaces.RemoveAll(item=> (item.raceType == ev.raceType && item.raceUuid == ev.raceUuid)); return Task.CompletedTask; }
        #endregion interface

    }
}
