/*
 * Turns an object that exposes WriteData and GetData into a byte array and back, using an
 * in-memory stream. The object decides its own byte layout, so GetData must read exactly what
 * WriteData wrote, in the same order.
 */
using System.IO;
using System.Runtime.Serialization;

namespace WelmeTor.Format.Formatter
{
    public class Formatter
    {
        public static byte[] Serialize(ISerializable serializable)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new System.IO.BinaryWriter(stream))
                {
                    serializable.WriteData(writer);
                    return stream.ToArray();
                }
            }
        }

        public static T Deserialize<T>(byte[] content) where T : ISerializable
        {
            using (var stream = new MemoryStream(content))
            {
                using (var reader = new BinaryReader(stream))
                {
                    // GetUninitializedObject runs no constructor and no field initializer, so
                    // every field that GetData does not read stays at its zero or null default.
                    var tReturn = (ISerializable)FormatterServices.GetUninitializedObject(typeof(T));
                    tReturn.GetData(reader);
                    return (T)tReturn;
                }
            }
        }
    }
}
