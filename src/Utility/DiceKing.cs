using System;

namespace Utility
{
    public static class UuidHelp
    {
        /// <summary>A new random id (room ids and the like), above 0.</summary>
        public static long RandomUuidLong() => Random.Shared.NextInt64(1, long.MaxValue);
    }
}
