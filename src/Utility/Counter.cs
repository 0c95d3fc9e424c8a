/*
 * Keeps counts per ECounterType that lapse at the end of the current day, week or month. Each add
 * stamps the entry with the end of the period its method names, and a read of an entry whose end
 * has passed yields 0. The map is the protobuf-saved state.
 */
using System;
using System.Collections.Generic;
using Protocols;
using ProtoBuf;

namespace Utility
{
    /// <summary>Counters that start again from 0 each day, week or month, as each was last added to.</summary>
    [ProtoContract]
    public class Counter
    {
        [ProtoContract]
        public class CounterItem
        {
            [ProtoMember(1)] public int value;
            [ProtoMember(2)] public DateTime expireTime;
        }

        [ProtoMember(1)]
        public Dictionary<ECounterType, CounterItem> mapCounters = new Dictionary<ECounterType, CounterItem>();

        public int GetCounter(ECounterType id)
        {
            // An expired entry is left in the map, and the next add overwrites it.
            if (!mapCounters.TryGetValue(id, out var item) || item.expireTime <= DateTime.Now)
            {
                return 0;
            }
            return item.value;
        }

        public bool AddCounterDay(ECounterType id, int num) => AddCounter(id, num, DateTime.Today.AddDays(1));

        public bool AddCounterWeek(ECounterType id, int num) => AddCounter(id, num, DateTime.Today.FirstDayOfWeek().AddDays(7));

        public bool AddCounterMonth(ECounterType id, int num) =>
            AddCounter(id, num, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1));

        private bool AddCounter(ECounterType id, int num, DateTime periodEnd)
        {
            if (num <= 0)
            {
                return false;
            }
            // Adding after expiry starts again, so a value of 5 that lapsed at midnight plus 2
            // gives 2, not 7.
            var value = GetCounter(id);
            mapCounters[id] = new CounterItem { value = value + num, expireTime = periodEnd };
            return true;
        }
    }
}
