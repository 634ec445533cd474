/*
 * Pairs a bare file name with its bytes: "textures/wood.png" is stored as "wood.png".
 */
using System.IO;

namespace WelmeTor.FileStream
{
    public class Asset
    {
        public string Name;
        public byte[] Data;

        public Asset(string fileName)
            : this(fileName, new byte[] { }) { }

        public Asset(string fileName, byte[] data)
        {
            Name = Path.GetFileName(fileName);
            Data = data;
        }
    }
}
