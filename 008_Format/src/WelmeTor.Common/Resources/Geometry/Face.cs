/*
 * Represents one triangle as three integer indices into a mesh's vertex list. Its binary form is
 * exactly three 32-bit integers in Index0, Index1, Index2 order, and WriteData and GetData must
 * keep that order to round-trip.
 */
using System.IO;
using WelmeTor.Format.Formatter;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    public class Face : ISerializable
    {
        public int Index0;
        public int Index1;
        public int Index2;

        public Face(int index0, int index1, int index2)
        {
            Index0 = index0;
            Index1 = index1;
            Index2 = index2;
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            writer.Write(Index0);
            writer.Write(Index1);
            writer.Write(Index2);
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            Index0 = reader.ReadInt32();
            Index1 = reader.ReadInt32();
            Index2 = reader.ReadInt32();
        }
    }
}
