using System.Linq;
using BrisaFen.Memory;
using Unity.Collections;
using Xunit;

namespace BrisaFen.Memory.Tests
{
    public class MemoryTests
    {
        /// <summary>
        /// Each call makes a new Persistent array holding the given values.
        /// </summary>
        private static NativeArray<int> Native(params int[] values) => new NativeArray<int>(values, Allocator.Persistent);

        [Fact]
        public void PooledArraysAreHandedBackAndReused()
        {
            var pool = new MemoryPool();
            var first = pool.AllocArray<int>(100, false);
            Assert.Equal(128, first.Length); // rounded up to a power of two
            first[5] = 42;
            pool.Free(first, true);
            // A freed array is kept in the pool rather than dropped, so it counts as pooled, not
            // in use.
            Assert.Equal(1, pool.ArraysInPool);

            // 70 also rounds up to 128, so the freed array fits and is handed back; the true
            // argument clears it, so 0 reads where 42 was written.
            var second = pool.AllocArray<int>(70, true);
            Assert.Same(first, second);
            Assert.Equal(0, second[5]);
            Assert.Equal(0, pool.ArraysInPool);
            Assert.Equal(1, pool.ArraysInUse);
            // an exact request takes no larger array from the pool
            pool.Free(second);
            // The pooled array holds 128 elements, not 70, so it cannot serve this request.
            Assert.NotSame(second, pool.AllocArray<int>(70, false, true));
        }

        [Fact]
        public void PooledListGrowsThroughThePool()
        {
            // Starting at capacity 2, ten adds force the list to grow several times; the values go
            // in descending so Sort has to reorder them all.
            var list = new PooledList<int>(2, new MemoryPool());
            for (var i = 0; i < 10; i++) list.Add(9 - i);
            list.Sort(System.Collections.Generic.Comparer<int>.Default);
            Assert.Equal(Enumerable.Range(0, 10), list);
        }

        [Fact]
        public void GroupedListsGroup()
        {
            using (var list = new GroupedList<int>(2))
            {
                var a = list.Add(Native(1, 2, 3));
                var b = list.Add(Native(4, 5));
                // Only elements 1 and 2 of the source (7 and 8) go in, so group c has size 2 and
                // Count is 3 + 2 + 2 = 7.
                var c = list.Add(Native(6, 7, 8, 9), 1, 2);
                Assert.Equal(7, list.Count);
                Assert.Equal(new[] { 3, 2, 2 }, new[] { a, b, c }.Select(list.SizeOfGroup));
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 7, 8 }, Enumerable.Range(0, list.Count).Select(i => list[i]));

                // removing a group in the middle moves the later groups down
                list.Remove(b);
                Assert.False(list.GroupExists(b));
                // b held offsets 3..4, so c moves down from 5 to 3.
                Assert.Equal(3, list.OffsetOfGroup(c));
                Assert.Equal(new[] { 1, 2, 3, 7, 8 }, Enumerable.Range(0, list.Count).Select(i => list[i]));

                // a new group takes the first free group index
                Assert.Equal(b, list.Add(Native(10)));
                // The reused index b now follows c: 3 + 2 = 5, not its old offset 3.
                Assert.Equal(5, list.OffsetOfGroup(b));
            }
        }

        [Fact]
        public void FragmentedGroupedListDefragments()
        {
            using (var list = new GroupedList<int>(8, true))
            {
                var a = list.Add(Native(1, 2));
                var b = list.Add(Native(3, 4, 5));
                var c = list.Add(Native(6));
                list.Remove(b);
                // Fragmentation is allowed here, so b leaves a hole at 2..4 and c stays at 5.
                Assert.True(list.IsFragmented);
                Assert.Equal(5, list.OffsetOfGroup(c));

                list.Defragment();
                Assert.False(list.IsFragmented);
                Assert.Equal(0, list.OffsetOfGroup(a));
                // Once the hole is closed, c follows a directly: 0 + 2 = 2.
                Assert.Equal(2, list.OffsetOfGroup(c));
                Assert.Equal(new[] { 1, 2, 6 }, Enumerable.Range(0, list.Count).Select(i => list[i]));

                // a group put into a hole leaves the end where it was: the next one follows the last group
                list.Remove(a);
                list.Add(Native(7, 8));
                // a's hole at 0..1 takes the new 2-element group, so the next group goes after c
                // at 2 + 1 = 3.
                Assert.Equal(3, list.OffsetOfGroup(list.Add(Native(9))));
            }
        }

        [Fact]
        public void UnmanagedArraysHoldWhatWasWritten()
        {
            using (var grid = new UnmanagedArray<int>(4, 3))
            using (var copy = new UnmanagedArray<int>(4, 3))
            {
                Assert.Equal("0, 0, 0, 0", grid.Print(4)); // cleared when made
                grid[1, 2] = 7;
                // Rows are 4 wide, so [x 1, y 2] is flat index 2 * 4 + 1 = 9.
                Assert.Equal(7, grid[2 * 4 + 1]);

                // a [y, x] source is flipped into [x, y] order
                grid.CopyFrom(new[,] { { 1, 2 }, { 3, 4 } }, 0, 0, 2, 2, 2, 0, 2, 2, true);
                // Source row 0 ({1, 2}) lands along x at y 0, from x 2.
                Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { grid[2, 0], grid[3, 0], grid[2, 1], grid[3, 1] });

                Assert.NotEqual(0, grid.Compare(copy));
                grid.Copy(copy, grid.Length);
                Assert.Equal(0, grid.Compare(copy));
                // The values from before the copy survive it, including the 7 written at [1, 2].
                Assert.Equal(7, copy[1, 2]);

                copy.Clear(1, 2, 3, 1);
                Assert.Equal(0, copy[1, 2]);
                Assert.Equal(1, copy[2, 0]);
                // x 2 plus width 3 runs past the 4-wide row, so this throws instead of wrapping
                // into the next row.
                Assert.Throws<System.IndexOutOfRangeException>(() => copy.Clear(2, 0, 3, 1));
            }
        }

        [Fact]
        public void NativeArraysResizeAndCopyThroughThePool()
        {
            var array = MemoryPool.Shared.AllocNative<int>(2, true);
            array[0] = 5;
            array[1] = 6;
            array.Resize(4);
            Assert.Equal(new[] { 5, 6 }, array.ToArray().Take(2));
            // Resize keeps the first two values and grows the length to 4.
            Assert.Equal(4, array.Length);

            var target = new int[3];
            array.Copy(1, target, 1, 2);
            // Copies array[1..2] into target[1..2]: the 6 and a grown slot that reads 0.
            Assert.Equal(new[] { 0, 6, 0 }, target);
            ArrayExtensions.Clear(ref array);
            Assert.All(array.ToArray(), v => Assert.Equal(0, v));
            // Passed by ref so the caller's struct is reset; IsCreated is false afterwards.
            MemoryPool.Shared.Free(ref array);
            Assert.False(array.IsCreated);
        }
    }
}
