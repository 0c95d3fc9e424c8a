using System;

namespace Utility
{
    /// <summary>Ids for new rooms and the like.</summary>
    public static class UuidHelp
    {
        /// <summary>A random positive 64-bit id.</summary>
        public static long RandomUuidLong() => Random.Shared.NextInt64(1, long.MaxValue);
    }
}
