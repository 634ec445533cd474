// Stand-in for Mirror's NetworkReader: reads what NetworkWriter wrote.
using System.IO;
using System.Text;

namespace Mirror
{
    public class NetworkReader
    {
        private readonly BinaryReader m_Reader;

        public NetworkReader(byte[] buffer) { m_Reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }

        public string ReadString() => m_Reader.ReadBoolean() ? m_Reader.ReadString() : null;

        public byte[] ReadBytesAndSize()
        {
            var length = m_Reader.ReadInt32();
            return length < 0 ? null : m_Reader.ReadBytes(length);
        }

        public int ReadInt32() => m_Reader.ReadInt32();
    }
}
