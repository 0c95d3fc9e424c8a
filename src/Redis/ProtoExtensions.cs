/*
 * Converts objects to and from protobuf bytes with protobuf-net; the race grains use it to save
 * and load their state in Redis.
 */
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Redis
{
    /// <summary>Protobuf bytes of the grain states and records saved to Redis.</summary>
    public static class ProtoExtensions
    {
        public static bool SerializeToBinary<T>(this T obj, out byte[] data)
        {
            // A null object gives null data and false.
            data = obj == null ? null : ToBinary(obj);
            return data != null;
        }

        /// <summary>Reads the bytes into this object; false when there are none.</summary>
        public static bool SerializeFromBinary<T>(this T obj, byte[] data)
        {
            if (obj == null || data == null) return false;
            using (var stream = new MemoryStream(data))
            {
                // Reads into the existing object by its runtime type: fields in the bytes
                // overwrite, and fields absent keep their values. An empty array reads nothing and
                // still returns true.
                RuntimeTypeModel.Default.Deserialize(stream, obj, obj.GetType());
            }
            return true;
        }

        public static byte[] ToBinary(object obj)
        {
            using (var stream = new MemoryStream())
            {
                // NonGeneric serializes by the object's runtime type.
                Serializer.NonGeneric.Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static T FromBinary<T>(byte[] data)
        {
            // Builds a new T. Null data throws from the MemoryStream constructor.
            using (var stream = new MemoryStream(data))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }
    }
}
