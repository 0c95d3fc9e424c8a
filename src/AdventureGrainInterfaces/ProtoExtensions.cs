using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace AdventureGrainInterfaces
{
    /// <summary>Protobuf bytes of the grain states and records saved to Redis.</summary>
    public static class ProtoExtensions
    {
        public static bool SerializeToBinary<T>(this T obj, out byte[] data)
        {
            data = null;
            if (obj == null) return false;
            using (var stream = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(stream, obj);
                data = stream.ToArray();
            }
            return true;
        }

        /// <summary>Reads the bytes into this object; false when there are none.</summary>
        public static bool SerializeFromBinary<T>(this T obj, byte[] data)
        {
            if (obj == null || data == null) return false;
            using (var stream = new MemoryStream(data))
            {
                RuntimeTypeModel.Default.Deserialize(stream, obj, obj.GetType());
            }
            return true;
        }
    }
}
