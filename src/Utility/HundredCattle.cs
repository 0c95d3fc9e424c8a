using System.Collections.Generic;

namespace Utility
{
    public static class ListRemoveExtension
    {
        /// <summary>Removes each of the items from the list.</summary>
        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in new List<T>(items))
            {
                list.Remove(item);
            }
        }
    }
}
