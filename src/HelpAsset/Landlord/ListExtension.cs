using System.Collections.Generic;
using System.Linq;

namespace Landlord
{
    /// <summary>The list helpers the landlord card analysis uses.</summary>
    public static class LandlordListExtension
    {
        /// <summary>Removes each of the items once; returns the list.</summary>
        public static List<T> RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                list.Remove(item);
            }
            return list;
        }

        public static void ReverseSelf<T>(this List<T> list)
        {
            list.Reverse();
        }
    }
}

namespace LandlordPk
{
    /// <summary>The list helpers the landlord room uses.</summary>
    public static class LandlordPkListExtension
    {
        /// <summary>Removes each of the items once; returns the list.</summary>
        public static List<T> RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                list.Remove(item);
            }
            return list;
        }

        /// <summary>Shuffles the list in place; returns it.</summary>
        public static List<T> Random<T>(this List<T> list)
        {
            Utility.ListExtension.Random(list);
            return list;
        }
    }
}
