using System;

namespace Utility
{
    public static class UuidHelp
    {
        /// <summary>A random positive id (never 0), for rooms and the like.</summary>
        public static long RandomUuidLong()
        {
            long id;
            do
            {
                id = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
            } while (id == 0);
            return id;
        }
    }
}
