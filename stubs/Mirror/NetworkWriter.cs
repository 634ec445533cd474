// Stand-in for Mirror's NetworkWriter: a binary writer over a growing buffer.
using System.IO;
using System.Text;

namespace Mirror
{
    public class NetworkWriter
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private readonly BinaryWriter m_Writer;

        public NetworkWriter() { m_Writer = new BinaryWriter(m_Stream, Encoding.UTF8); }

        public void WriteString(string value)
        {
            m_Writer.Write(value != null);
            if (value != null) m_Writer.Write(value);
        }

        public void WriteBytesAndSize(byte[] buffer)
        {
            m_Writer.Write(buffer == null ? -1 : buffer.Length);
            if (buffer != null) m_Writer.Write(buffer);
        }

        public void WriteInt32(int value) => m_Writer.Write(value);

        public byte[] ToArray() { m_Writer.Flush(); return m_Stream.ToArray(); }
    }
}
