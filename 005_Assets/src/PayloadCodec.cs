// The decoder of a vector tile's payload (gzip-compressed, as the vector tile services send it): declared nowhere in
// 005. Data that is not gzip is returned as it is.
using System.IO;
using System.IO.Compression;

public static class PayloadCodec
{
    public static byte[] Decode(byte[] data)
    {
        // Gzip data starts with the bytes 0x1f 0x8b. Null, one-byte or non-gzip data is returned
        // unchanged, as the same array.
        if (data == null || data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b) return data;
        // The whole payload is decompressed into memory in one go.
        using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
        using (MemoryStream output = new MemoryStream())
        {
            gzip.CopyTo(output);
            return output.ToArray();
        }
    }
}
