using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    /// <summary>Keys of records kept in one Redis list a day, and pages read across those lists.</summary>
    public static class RecordListExtension
    {
        /// <summary>prefix_value, the key of one record or of one day's list.</summary>
        public static string MergeKey(this string prefix, object value) => prefix + "_" + value;

        public static List<string> MergeKey(this string prefix, IEnumerable<Date> dates) => dates.Select(date => prefix.MergeKey(date)).ToList();

        /// <summary>Pairs each list key with the number of records in it.</summary>
        public static List<Tuple<string, int>> CombimeKeys(this List<string> keys, List<int> counts) =>
            keys.Select((key, index) => Tuple.Create(key, counts[index])).ToList();

        /// <summary>
        /// The page, counted from 1 across the lists one after the other, cut into a range of each list it touches.
        /// </summary>
        public static List<Tuple<string, PageRange>> GetAllRanges(this List<Tuple<string, int>> keyCounts, PageRange pageRange)
        {
            var ranges = new List<Tuple<string, PageRange>>();
            int before = 0;
            foreach (var keyCount in keyCounts)
            {
                int first = Math.Max(pageRange.Start, before + 1);
                int last = Math.Min(pageRange.End, before + keyCount.Item2);
                if (first <= last)
                {
                    ranges.Add(Tuple.Create(keyCount.Item1, new PageRange(first - before, last - before)));
                }
                before += keyCount.Item2;
            }
            return ranges;
        }

        public static List<T> Combine<T>(this IEnumerable<List<T>> lists) => lists.SelectMany(list => list).ToList();
    }
}
