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

        /// <summary>A number from min up to max, max left out.</summary>
        public static int RandomInt(int min, int max) => Random.Shared.Next(min, max);

        public static double RandomDouble(double min, double max) => min + Random.Shared.NextDouble() * (max - min);

        /// <summary>True with the chance of percent in a hundred.</summary>
        public static bool IsHit(double percent) => Random.Shared.NextDouble() * 100 < percent;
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

        /// <summary>Removes each of the items once.</summary>
        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                list.Remove(item);
            }
        }
    }

    public static class ListExtension
    {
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
