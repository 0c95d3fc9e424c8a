using System;

namespace Utility
{
    public static class UuidHelp
    {
        /// <summary>A random positive 64-bit id (from a new Guid).</summary>
        public static long RandomUuidLong() => BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
    }
}
