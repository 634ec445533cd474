namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// A hash built up from values in order (Combine gives a new hash); the same values give the same Value.
    /// </summary>
    public struct RandomHash
    {
        public readonly int Value;

        public RandomHash(int seed)
        {
            Value = seed;
        }

        public RandomHash Combine(int value)
        {
            unchecked
            {
                var hash = (uint)(Value * 0x27d4eb2d) ^ (uint)value;
                hash ^= hash >> 15;
                hash *= 0x85ebca6b;
                hash ^= hash >> 13;
                return new RandomHash((int)hash);
            }
        }
    }
}
