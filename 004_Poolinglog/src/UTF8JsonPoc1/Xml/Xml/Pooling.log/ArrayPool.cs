/*
 * Forwards a deprecated static Shared property to MemoryPool.Shared.
 */
namespace BrisaFen.Pooling
{
    using BrisaFen.Memory;

    public class ArrayPool
    {
        /// <summary>
        /// Each read re-evaluates MemoryPool.Shared rather than caching it.
        /// </summary>
        [System.Obsolete("Use MemoryPool.Shared instead")]
        public static MemoryPool Shared => MemoryPool.Shared;
    }
}
