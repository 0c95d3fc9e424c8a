using System;

namespace Utility
{
    public static class UuidHelp
    {
        /// <summary>A random positive 64-bit id (rooms and the like).</summary>
        public static long RandomUuidLong()
        {
            long value;
            do
            {
                value = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
            } while (value == 0);
            return value;
        }
    }
}
