/*
 * Packs variable-length groups of T end to end in one pooled NativeArray and hands back a stable
 * group index for each, which later calls use to find, size or remove that group. Each index maps
 * to a GroupData holding a start and length in _data, and a start of -1 marks a freed index that
 * the next Add reuses. Without fragmentation, Remove closes the gap by shifting later data left.
 * With fragmentation, Remove leaves a hole in _removedGroups that FindStartIndex can refill and
 * Defragment later compacts. Public mutators run inside a Lock on the instance; Dispose returns
 * the buffer and lists to MemoryPool.Shared, and the finalizer calls it if it was skipped.
 */
using Unity.Collections;
using BrisaFen.Threading;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Memory
{
    public class GroupedList<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Holes left over after a partial refill that are this many elements or fewer are dropped
        /// from _removedGroups rather than kept for reuse.
        /// </summary>
        private const int _minFragmentSize = 100;

        private NativeArray<T> _data = default;
        public bool IsFragmented { get; private set; } = false;

        public int Count { get; private set; } = 0;
        /// <summary>
        /// End of the used region of _data. With fragmentation it includes holes (FragmentedCount);
        /// otherwise it equals Count, the number of live elements. New groups are appended here,
        /// and capacity checks use it.
        /// </summary>
        protected int AppliedCount => IsFragmented ? FragmentedCount : Count;
        /// <summary>
        /// High-water mark of the used region while fragmented; Defragment resets it to Count.
        /// </summary>
        protected int FragmentedCount { get; private set; } = 0;
        /// <summary>
        /// Number of live groups, unlike the length of _groups, which also holds freed indices.
        /// </summary>
        public int GroupCount { get; private set; } = 0;
        public T this[int index]
        {
            // Indexes raw element positions in _data, not group indices; OffsetOfGroup gives where
            // a group starts.
            get { return _data[index]; }
        }

        /// <summary>
        /// Returns the current NativeArray struct. An Add that grows the list disposes this array
        /// and swaps in a larger one, so a buffer obtained earlier is invalid after such growth.
        /// </summary>
        public NativeArray<T> Buffer
        {
            get
            {
                using (new Lock(this))
                {
                    return _data;
                }
            }
        }
        
        /// <summary>
        /// Indexed by group index; freed entries stay with StartIndex -1 so that other indices
        /// never shift.
        /// </summary>
        private readonly PooledList<GroupData> _groups;
        /// <summary>
        /// Holes left by Remove in fragmented mode; an entry with StartIndex -1 has been used up.
        /// </summary>
        private readonly PooledList<GroupData> _removedGroups;
        /// <summary>
        /// Scratch list for Defragment, refilled on each call.
        /// </summary>
        private readonly PooledList<SortedGroupData> _sortedGroups;

        private readonly Comparer<SortedGroupData> _comparer = Comparer<SortedGroupData>.Default;

        private readonly bool _allowFragmentation = false;
        private bool _isDisposed = false;

        /// <summary>
        /// The initial buffer is not cleared. Each bookkeeping list asks for capacity 10, which the
        /// pool rounds up to 16.
        /// </summary>
        public GroupedList(int capacity, bool allowFragmentation = false)
        {
            _data = MemoryPool.Shared.AllocNative<T>(capacity);
            _allowFragmentation = allowFragmentation;

            _groups = new PooledList<GroupData>(10, MemoryPool.Shared);
            _removedGroups = new PooledList<GroupData>(10, MemoryPool.Shared);
            _sortedGroups = new PooledList<SortedGroupData>(10, MemoryPool.Shared);
        }

        ~GroupedList()
        {
            using (new Lock(this))
            {
                if(!_isDisposed)
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// A second call returns at once. After disposal, Clear, Defragment, Add and Remove throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            using(new Lock(this))
            {
                if (_isDisposed) return;

                _isDisposed = true;
                _groups?.Dispose();
                _removedGroups?.Dispose();
                _sortedGroups?.Dispose();        
                MemoryPool.Shared.Free(ref _data);
            }
        }

        /// <summary>
        /// Forgets every group and hole but keeps the buffer and its capacity. Element data is not
        /// zeroed, and group indices start again from 0.
        /// </summary>
        public void Clear()
        {
            using (new Lock(this))
            {
                if (_isDisposed) throw new ObjectDisposedException("Grouped List");
                Count = 0;
                FragmentedCount = 0;
                GroupCount = 0;
                IsFragmented = false;
                _groups.Clear();
                _removedGroups.Clear();
                _sortedGroups.Clear();
            }
        }

        /// <summary>
        /// Compacts live groups to the front of _data in order of their current start while keeping
        /// each group index, so AppliedCount equals Count again and all holes are gone. Does
        /// nothing unless a fragmented Remove happened since the last compaction.
        /// </summary>
        public void Defragment()
        {
            using (new Lock(this))
            {
                if (_isDisposed) throw new ObjectDisposedException("Grouped List");
                if (!IsFragmented) return;
                IsFragmented = false;
                _sortedGroups.Clear();
                for (int i = 0; i < _groups.Count; i++)
                    if (_groups[i].StartIndex > -1)
                        _sortedGroups.Add(new SortedGroupData(i, _groups[i]));

                // Sorting by StartIndex lets runs of adjacent groups be found by comparing each
                // group's end with the next one's start.
                _sortedGroups.Sort(_comparer);

                var currentIndex = 0;
                var firstSliceIndex = 0;
                var lastSliceIndex = -1;
                // Each pass moves one run of touching groups as a single block down to
                // currentIndex. Example: for live groups [0,10), [10,20) and [50,60), the first
                // run starts at 0, equal to currentIndex, so nothing is copied and currentIndex
                // becomes 20. The second run is then moved from 50 to 20, and currentIndex ends at
                // 30. Source and target may overlap, which the NativeArray Copy handles with
                // MemMove.
                do
                {
                    firstSliceIndex = lastSliceIndex + 1;
                    lastSliceIndex = FindNextSlice(_sortedGroups, lastSliceIndex + 1);
                    // -1 means every group has been placed; the loop also ends at once when there
                    // are no live groups.
                    if (lastSliceIndex == -1) break;

                    var sourceStartIndex = _sortedGroups[firstSliceIndex].StartIndex;
                    var sourceEndIndex = _sortedGroups[lastSliceIndex].StartIndex + _sortedGroups[lastSliceIndex].Length;
                    var sliceLength = sourceEndIndex - sourceStartIndex;

                    // Check to see if we can skip copying because we're at the correct index already
                    if (sourceStartIndex != currentIndex)
                        ArrayExtensions.Copy(_data, sourceStartIndex, _data, currentIndex, sliceLength);

                    // New starts are assigned in sorted order, so each group follows directly
                    // after the one before it.
                    for (var j = firstSliceIndex; j <= lastSliceIndex; j++)
                    {
                        _sortedGroups[j] = new SortedGroupData(_sortedGroups[j])
                        {
                            StartIndex = currentIndex
                        };
                        currentIndex += _sortedGroups[j].Length;
                    }
                } while (lastSliceIndex != -1);
                
                // Index maps each sorted entry back to its slot in _groups, so callers' group
                // indices stay valid after compaction.
                for (int i = 0; i < _sortedGroups.Count; i++)
                    _groups[_sortedGroups[i].Index] = new GroupData(_sortedGroups[i].StartIndex, _sortedGroups[i].Length);

                FragmentedCount = Count;
                _removedGroups.Clear();
            }
        }

        /// <summary>
        /// Returns the sorted position of the last group in the run of touching groups that begins
        /// at startIndex, or -1 when startIndex is past the end. For [0,10), [10,20), [50,60) it
        /// returns 1 from startIndex 0 and 2 from startIndex 2.
        /// </summary>
        private int FindNextSlice(PooledList<SortedGroupData> groups, int startIndex)
        {
            var index = startIndex;
            while (index < groups.Count)
            {
                if (index == groups.Count - 1) return index;
                if (groups[index].StartIndex + groups[index].Length != groups[index + 1].StartIndex) return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// A freed index returns -1; GroupExists tests an index first.
        /// </summary>
        public int OffsetOfGroup(int group)
        {
            using (new Lock(this))
            {
                return _groups[group].StartIndex;
            }
        }

        public int SizeOfGroup(int group)
        {
            using (new Lock(this))
            {
                return _groups[group].Length;
            }
        }

        public bool GroupExists(int group)
        {
            using (new Lock(this))
            {
                return group > -1 && group < _groups.Count && _groups[group].StartIndex != -1;
            }
        }

        /// <summary>
        /// Copies length elements of group, starting at offset, into the list and returns the group
        /// index to keep. The index is the lowest freed one if any exists, otherwise a new one at
        /// the end of _groups.
        /// </summary>
        public int Add(NativeArray<T> group, int offset, int length)
        {
            using (new Lock(this))
            {
                if (_isDisposed) throw new ObjectDisposedException("Grouped List");
                if (!group.IsCreated) throw new ArgumentNullException();
                if (length <= 0) throw new IndexOutOfRangeException();
                if (offset < 0) throw new ArgumentOutOfRangeException();
                if (offset + length > group.Length) throw new ArgumentOutOfRangeException();

                // Make sure the list is large enough
                if (AppliedCount + length > _data.Length)
                {
                    // Growth doubles the needed end: with AppliedCount 90, length 20 and capacity
                    // 100, the buffer becomes 220. The check uses the append position even when
                    // FindStartIndex will later refill a hole.
                    ArrayExtensions.Resize(ref _data, (AppliedCount + length) * 2);
                }
                
                var newGroupIndex = -1;
                for (var i = 0; i < _groups.Count; i++)
                {
                    if (_groups[i].StartIndex == -1)
                    {
                        newGroupIndex = i;
                        break;
                    }
                }

                // Picks a hole or the append position; this may shrink or use up an entry in
                // _removedGroups.
                var newStartIndex = FindStartIndex(length);
                if (newGroupIndex == -1)
                {
                    _groups.Add(new GroupData(newStartIndex, length));
                    newGroupIndex = _groups.Count - 1;
                }
                else
                {
                    _groups[newGroupIndex] = new GroupData(newStartIndex, length);
                }

                ArrayExtensions.Copy(group, offset, _data, newStartIndex, length);
                
                Count += length;
                // While fragmented, the used end only grows when the group lands past it, so a
                // group placed in a hole leaves it unchanged.
                FragmentedCount = IsFragmented ? Math.Max(FragmentedCount, newStartIndex + length) : Count;
                GroupCount++;

                return newGroupIndex;
            }
        }

        /// <summary>
        /// Adds the whole array as one group.
        /// </summary>
        public int Add(NativeArray<T> group)
        {
            return Add(group, 0, group.Length);
        }

        /// <summary>
        /// Frees a group index for reuse and releases its elements, either by shifting later data
        /// left or, with fragmentation allowed, by recording a hole. Throws for an index outside
        /// _groups or one already removed.
        /// </summary>
        public void Remove(int groupIndex)
        {
            using (new Lock(this))
            {
                if (_isDisposed) throw new ObjectDisposedException("Grouped List");
                if(groupIndex < 0 || groupIndex >= _groups.Count) throw new ArgumentOutOfRangeException($"groupIndex: {groupIndex}. Valid range: 0-{_groups.Count - 1}");
                
                var groupStartIndex = _groups[groupIndex].StartIndex;
                if(groupStartIndex == -1) throw new ArgumentException($"Group was already removed");

                if (groupStartIndex < -1) throw new IndexOutOfRangeException(string.Format("Start Index '{0}' < -1", groupStartIndex));
                var groupLength = _groups[groupIndex].Length;
                if(groupLength == 0)
                {
                    _groups[groupIndex] = new GroupData(_groups[groupIndex])
                    {
                        StartIndex = -1
                    };
                    return;
                }

                // If we are at the end of the list / active part of the list, we can just tell the list the index is smaller than it was.
                if (groupStartIndex + groupLength == AppliedCount)
                {
                    // Example: with groups [0,10) and [10,25) and Count 25, removing the second
                    // leaves Count 10 and no data moves.
                    Count -= _groups[groupIndex].Length;
                    _groups[groupIndex] = new GroupData(_groups[groupIndex])
                    {
                        StartIndex = -1
                    };
                }
                // We are, however, inside of the non-empty part of the list
                else
                {
                    // Number of elements after the group up to the used end. Example: for groups A
                    // [0,10), B [10,15) and C [15,30), removing B gives 15. C's 15 elements then
                    // move from 15 to 10, C's start becomes 10, and Count ends at 25.
                    var nextIndex = AppliedCount - (groupStartIndex + groupLength);
                    if (!_allowFragmentation) // Not allowed, we need to copy 
                    {
                        // Source and target overlap when the group is shorter than the tail, as in
                        // the example above; the NativeArray Copy moves with MemMove.
                        ArrayExtensions.Copy(_data, groupStartIndex + groupLength, _data, groupStartIndex, nextIndex);
                        
                        // Every group starting after the removed one moves down by its length.
                        // Freed indices have StartIndex -1, so they never match here.
                        for (var i = 0; i < _groups.Count; i++)
                            if (_groups[i].StartIndex > groupStartIndex)
                                _groups[i] = new GroupData(_groups[i].StartIndex - groupLength, _groups[i].Length);
                    }
                    else
                    {
                        IsFragmented = true;
                        // The hole keeps its old start and length. Count drops but the used end
                        // does not, so AppliedCount still covers the hole.
                        _removedGroups.Add(new GroupData(_groups[groupIndex]));
                    }
                    Count -= groupLength;
                    _groups[groupIndex] = new GroupData(_groups[groupIndex]) // Set start index to -1 to denote this group has been removed, rather than being at index 0.
                    {
                        StartIndex = -1
                    };
                }

                GroupCount--;
            }
        }

        // Either returns AppliedCount --> append, or finds an empty spot to fill
        private int FindStartIndex(int length)
        {
            // First pass: a hole of exactly the requested length is taken whole, and its entry is
            // marked used with StartIndex -1.
            for (var i = 0; i < _removedGroups.Count; i++)
            {
                if (_removedGroups[i].StartIndex == -1) continue;
                if (_removedGroups[i].Length == length)
                {
                    var startIndex = _removedGroups[i].StartIndex;
                    _removedGroups[i] = new GroupData()
                    {
                        StartIndex = -1
                    };
                    return startIndex;
                }
            }

            // Second pass: the first larger hole in list order is used from its front and shrunk.
            // Example: a hole at 200 of length 150 serves 40 elements at 200 and becomes 240 with
            // length 110. A later request for 20 takes 240 and leaves 90, which is at most
            // _minFragmentSize, so that remainder is dropped until Defragment compacts the data.
            for (var i = 0; i < _removedGroups.Count; i++)
            {
                if (_removedGroups[i].StartIndex == -1) continue;
                if (_removedGroups[i].Length >= length)
                {
                    var startIndex = _removedGroups[i].StartIndex;
                    _removedGroups[i] = new GroupData(_removedGroups[i].StartIndex + length, _removedGroups[i].Length - length);
                    if (_removedGroups[i].Length <= _minFragmentSize)
                        _removedGroups[i] = new GroupData()
                        {
                            StartIndex = -1
                        };
                    return startIndex;
                }
            }

            return AppliedCount;
        }

        /// <summary>
        /// A live group together with its slot in _groups, ordered by StartIndex during Defragment.
        /// </summary>
        private struct SortedGroupData : IComparable<SortedGroupData>
        {
            public int Index;
            public int StartIndex;
            public int Length;

            public SortedGroupData(SortedGroupData other)
            {
                Index = other.Index;
                StartIndex = other.StartIndex;
                Length = other.Length;
            }

            public SortedGroupData(int index, GroupData group)
            {
                Index = index;
                StartIndex = group.StartIndex;
                Length = group.Length;
            }

            public int CompareTo(SortedGroupData other)
            {
                return StartIndex.CompareTo(other.StartIndex);
            }
        }
        /// <summary>
        /// Location of one group in _data; StartIndex -1 marks a freed index in _groups or a
        /// used-up entry in _removedGroups.
        /// </summary>
        private struct GroupData
        {
            public int StartIndex;
            public int Length;

            public GroupData(int startIndex, int length)
            {
                StartIndex = startIndex;
                Length = length;
            }

            public GroupData(GroupData other)
            {
                StartIndex = other.StartIndex;
                Length = other.Length;
            }
        }
    }
}
