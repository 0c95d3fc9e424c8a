using System;

namespace Utility
{
    public static class UuidHelp
    {
        /// <summary>A random positive id (rooms, races): unique enough to key a grain.</summary>
        public static long RandomUuidLong() => Random.Shared.NextInt64(1, long.MaxValue);
    }
}
