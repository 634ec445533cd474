/*
 * Helpers for byte buffers and binary streams. GetUncompressedBuffer checks for the GZip magic
 * bytes and inflates the buffer only when they are present. Non-GZip data passes through
 * untouched. ReadUTF8String reads exactly the format WriteUTF8String writes: a 32-bit byte count,
 * then that many UTF-8 bytes.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace WelmeTor.Common
{
    public static class BufferExtension
    {
        // Returns original buffer if buffer is not compressed
        // Returns inflated buffer if buffer is compressed
        public static byte[] GetUncompressedBuffer(this byte[] buffer)
        {
            const byte GZipId1 = 0x1f;
            const byte GZipId2 = 0x8b;

            // Fewer than two bytes cannot hold the two-byte GZip magic, so null and short buffers
            // come back as given.
            if (buffer == null || buffer.Length < 2)
            {
                return buffer;
            }

            // Look for the GZip identifiers at the beginning
            if (buffer[0] != GZipId1 || buffer[1] != GZipId2)
            {
                return buffer;
            }

            using (var compressed = new MemoryStream(buffer))
            using (var uncompressed = new MemoryStream())
            using (var stream = new GZipInputStream(compressed))
            {
                stream.CopyTo(uncompressed);
                return uncompressed.ToArray();
            }
        }

        public static string GetUTF8String(this byte[] buffer)
        {
            return Encoding.UTF8.GetString(buffer);
        }

        public static string ReadUTF8String(this BinaryReader reader)
        {
            // The prefix counts UTF-8 bytes, not characters: "é" is written with length 2.
            int strSize = reader.ReadInt32();
            var strBuffer = reader.ReadBytes(strSize);
            return Encoding.UTF8.GetString(strBuffer);
        }

        public static void WriteUTF8String(this BinaryWriter writer, string value)
        {
            var strBuffer = Encoding.UTF8.GetBytes(value);
            writer.Write(strBuffer.Length);
            writer.Write(strBuffer);
        }
    }
}
