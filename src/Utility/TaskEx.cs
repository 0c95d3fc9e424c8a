using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Utility
{
    public static class TaskEx
    {
        /// <summary>Runs func on every item at once; the results keep the items' order.</summary>
        public static async Task<List<TResult>> WhenAll<TResult, T>(this IEnumerable<T> items, Func<T, Task<TResult>> func)
        {
            var results = await Task.WhenAll(items.Select(func));
            return results.ToList();
        }

        /// <summary>Runs func on every item at once.</summary>
        public static Task WhenAll<T>(this IEnumerable<T> items, Func<T, Task> func)
        {
            return Task.WhenAll(items.Select(func));
        }
    }
}
