using System;

namespace WelmeTor.Format.Util
{
    // Blittable arrays to and from their raw bytes (the machine's byte order, as BinaryWriter writes floats and ints).
    public static class FastArraySerializer
    {
        public static void AsByteArray(float[] data, Action<byte[]> callback) => callback(ToBytes(data, data.Length * sizeof(float)));

        public static void AsByteArray(int[] data, Action<byte[]> callback) => callback(ToBytes(data, data.Length * sizeof(int)));

        public static void AsFloatArray(byte[] data, Action<float[]> callback)
        {
            var floats = new float[data.Length / sizeof(float)];
            Buffer.BlockCopy(data, 0, floats, 0, floats.Length * sizeof(float));
            callback(floats);
        }

        public static void AsIntArray(byte[] data, Action<int[]> callback)
        {
            var ints = new int[data.Length / sizeof(int)];
            Buffer.BlockCopy(data, 0, ints, 0, ints.Length * sizeof(int));
            callback(ints);
        }

        private static byte[] ToBytes(Array data, int byteCount)
        {
            var bytes = new byte[byteCount];
            Buffer.BlockCopy(data, 0, bytes, 0, byteCount);
            return bytes;
        }
    }
}
