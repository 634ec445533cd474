using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// A table of random values in [0, 1), made once with a fixed seed, so that a hash always picks the same values
    /// (details are placed the same way each time a cell is built).
    /// </summary>
    public static class RandomCache
    {
        private const int Size = 4096;
        private static Vector4[] _values;

        public static void Initialize()
        {
            if (_values != null) return;
            var random = new System.Random(5381);
            var values = new Vector4[Size];
            for (var i = 0; i < Size; i++)
                values[i] = new Vector4((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());
            _values = values;
        }

        public static Vector4 Get(RandomHash hash)
        {
            Initialize();
            return _values[(hash.Value & int.MaxValue) % Size];
        }
    }
}
