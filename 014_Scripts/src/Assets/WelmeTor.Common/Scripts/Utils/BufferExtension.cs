/*
 * Byte-buffer and binary-stream helpers: gzip inflation when a buffer looks compressed, and UTF-8
 * strings with a length prefix.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace WelmeTor.Common
{
    public static class BufferExtension
    {
        public static byte[] GetUncompressedBuffer(this byte[] buffer)
        {
            // Null or one-byte buffers cannot carry the two-byte gzip magic 1F 8B, so they pass
            // through unchanged, as does any buffer not starting with it.
            if (buffer == null || buffer.Length < 2)
            {
                return buffer;
            }

            //is not gzip
            if (buffer[0] != 0x1F || buffer[1] != 0x8B)
            {
                return buffer;
            }

            using (var input = new MemoryStream(buffer))
            using (var output = new MemoryStream())
            using (var gzip = new GZipInputStream(input))
            {
                // The whole decompressed payload is built in memory.
                gzip.CopyTo(output);
                return output.ToArray();
            }

    
        }
        
        public static string GetUTF8String(this byte[] buffer)
        {            
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Reads a 32-bit byte count and then that many bytes, the layout WriteUTF8String produces;
        /// the count is in bytes, not characters.
        /// </summary>
        public static string ReadUTF8String(this BinaryReader reader)
        {
            var length = reader.ReadInt32();
            var buffer = reader.ReadBytes(length);

            return Encoding.UTF8.GetString(buffer);
        }
        
        public static void WriteUTF8String(this BinaryWriter writer, string value)
        {
            var buffer = Encoding.UTF8.GetBytes(value);

            writer.Write(buffer.Length);
            writer.Write(buffer);
        }

    }
}
