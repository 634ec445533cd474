using System.IO;

namespace WelmeTor.Format.Formatter
{
    // Binary form of a format entity; isPipe adds the ids a stream to a live viewer needs.
    public interface ISerializable
    {
        void WriteData(BinaryWriter writer, bool isPipe = false);
        void GetData(BinaryReader reader, bool isPipe = false);
    }
}
