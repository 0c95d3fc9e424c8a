using System.Collections.Generic;
using Utility;

namespace GameLibCore
{
    /// <summary>How the robots of a RedpacketDemining room keep red packets coming: at least minKeepSendCount of their
    /// packets wait in the queue, topped up to a random count, each send of one or two packets of a random value.</summary>
    public class RedpacketDeminingAISendPacketSettingInfo
    {
        public int minKeepSendCount = 2;
        public int maxKeepSendCount = 3;
        public int minSendCount = 1;
        public int maxSendCount = 2;
        public int minSendValue = 5;
        public int maxSendValue = 50;

        public int GetRandomKeepCount() => RandomHelp.RandomInt(minKeepSendCount, maxKeepSendCount);

        public int GetRandomSendCount() => RandomHelp.RandomInt(minSendCount, maxSendCount);

        /// <summary>A whole value from minSendValue to maxSendValue.</summary>
        public double GetRandomSendValue() => RandomHelp.RandomInt(minSendValue, maxSendValue);

        /// <summary>A mine digit, 0 to 9.</summary>
        public int GetRandomMineCode() => RandomHelp.RandomInt(0, 9);
    }

    public static class CopyExtension
    {
        /// <summary>A deep copy of the list and its items.</summary>
        public static List<T> Copy<T>(this List<T> list) => ProtoBuf.Serializer.DeepClone(list);
    }
}
