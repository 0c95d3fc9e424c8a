using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Utility
{
    public static class RandomHelp
    {
        /// <summary>A number from 0 up to max, max left out.</summary>
        public static int RandomInt(int max) => Random.Shared.Next(max);

        /// <summary>A number from min to max, both included (the callers roll dice with RandomInt(1, 6)).</summary>
        public static int RandomInt(int min, int max) => Random.Shared.Next(min, max + 1);

        public static double RandomDouble(double min, double max) => min + Random.Shared.NextDouble() * (max - min);

        /// <summary>A number from 0 up to max, max left out.</summary>
        public static double RandomDouble(double max) => RandomDouble(0, max);
        public static float RandomFloat(float max) => (float)(Random.Shared.NextDouble() * max);

        /// <summary>A number from min up to max.</summary>
        public static float RandomFloat(float min, float max) => min + (float)(Random.Shared.NextDouble() * (max - min));


        /// <summary>One key drawn at random, each with the chance of its weight among all weights.</summary>
        public static int GetRandomTypeByWeight(Dictionary<int, int> weights)
        {
            int roll = RandomInt(weights.Values.Sum());
            foreach (var item in weights)
            {
                if (roll < item.Value) return item.Key;
                roll -= item.Value;
            }
            return weights.Keys.LastOrDefault();
        }

        /// <summary>True with a chance of percent in a hundred.</summary>
        public static bool IsHit(int percent) => Random.Shared.Next(100) < percent;

        /// <summary>True with a chance of rate (0 to 1).</summary>
        public static bool IsHit(double rate) => Random.Shared.NextDouble() < rate;
    }

    public static class CollectionExtension
    {
        public static T FindFirst<T>(this List<T> list, Predicate<T> match) => list.Find(match);

        public static bool Contains<T>(this List<T> list, Predicate<T> match) => list.Exists(match);

        /// <summary>The items of the page (counted from 1), as far as the list reaches.</summary>
        public static List<T> SafeGetRange<T>(this List<T> list, PageRange pageRange)
        {
            int start = Math.Max(pageRange.Start, 1) - 1;
            int end = Math.Min(pageRange.End, list.Count);
            return start >= end ? new List<T>() : list.GetRange(start, end - start);
        }

        public static void RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> map, IEnumerable<TKey> keys)
        {
            foreach (var key in keys.ToList())
            {
                map.Remove(key);
            }
        }

        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            set.UnionWith(items);
        }

        /// <summary>Removes each of the items from the list.</summary>
        public static List<T> RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                list.Remove(item);
            }
            return list;
        }
    }

    public static class ListExtension
    {
        /// <summary>Takes count items at random out of the list; none when it holds fewer
        /// (the group race fills a team of the players left over with robots).</summary>
        public static List<T> RandomAndDel<T>(this List<T> list, int count)
        {
            var taken = new List<T>();
            while (taken.Count < count && list.Count >= count - taken.Count)
            {
                int index = RandomHelp.RandomInt(list.Count);
                taken.Add(list[index]);
                list.RemoveAt(index);
            }
            return taken;
        }

        /// <summary>Puts the items in a random order, in place.</summary>
        public static void Random<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = RandomHelp.RandomInt(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>One item picked at random; default when the list is empty.</summary>
        public static T RandomOne<T>(this List<T> list) =>
            list.Count == 0 ? default : list[RandomHelp.RandomInt(list.Count)];
    }

    public static class DoubleExtension
    {
        /// <summary>Whether the two numbers are equal but for floating point noise.</summary>
        public static bool IsEqual(this double value, double other) => Math.Abs(value - other) < 1e-6;
    }

    public static class StringExtension
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>The number in the string, 0 when there is none.</summary>
        public static ulong ToUint64(this string value) => ulong.TryParse(value, out var result) ? result : 0;

        public static string ToMD5String(this byte[] data) => Convert.ToHexString(MD5.HashData(data));
    }

    public static class TimeExtension
    {
        /// <summary>Whether the two times are no further apart than span.</summary>
        public static bool WithIn(this DateTime time, DateTime other, TimeSpan span) => (time - other).Duration() <= span;
    }
}

namespace Utility
{
    public static class EnumHelp
    {
        /// <summary>Every value of the enum once (aliases count once).</summary>
        public static System.Collections.Generic.List<T> GetList<T>() where T : struct, System.Enum =>
            System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(System.Enum.GetValues<T>()));
    }
}
