using System;

namespace Utility
{
    public static class UuidHelp
    {
        /// <summary>A random positive 64-bit id (rooms and the like).</summary>
        public static long RandomUuidLong() => Random.Shared.NextInt64(1, long.MaxValue);
    }
}
