/*
 * Keeps static maps between mesh vertex ranges and object instance ids. RegisterMesh records where
 * an instance's vertices start inside a merged mesh. The lookups then map a vertex back to its
 * instance, or an instance to its vertex ranges. Write serializes both maps. All state is static
 * and shared, so registrations from every caller add up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Optimizer.Meta
{
    /// <summary>
    /// Maps each run's start vertex index to an instance id, kept in ascending order. A run ends
    /// just before the next start. Negative starts are ignored. A duplicate start throws, because
    /// SortedList.Add rejects repeated keys.
    /// </summary>
    public class SortedIndex
    {
        private readonly SortedList<int, int> _list = new SortedList<int, int>();

        public void Add(int index, int instanceId)
        {
            if (index < 0)
                return;
            _list.Add(index, instanceId);
        }
        /// <summary>
        /// Finds the last start at or below index. With starts 0→A, 100→B, 250→C: index 120 gives
        /// range (100, 249) and B, index 300 gives (250, -1) and C, and index -5 returns false.
        /// </summary>
        public bool TryGet(int index, out Tuple<int, int> range, out int instanceId)
        {
            if (_list.Count == 0 || _list.First().Key > index)
            {
                range = null;
                instanceId = 0;
                return false;
            }

            var start = 0;
            var end = -1;
            instanceId = 0;
            foreach (var pairs in _list)
            {
                if (pairs.Key > index)
                {
                    // An end of -1 means the run goes to the end of the mesh, because no later
                    // start exists.
                    end = pairs.Key - 1;
                    break;
                }
                start = pairs.Key;
                instanceId = pairs.Value;
            }
            range = new Tuple<int, int>(start, end);
            return true;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(_list.Count);
            foreach (var pairs in _list)
            {
                writer.Write(pairs.Key);
                writer.Write(pairs.Value);
            }
        }
    }

    public class VertexLookUp
    {
        private static readonly Dictionary<int, SortedIndex> _vertexIndexes = new Dictionary<int, SortedIndex>();
        private static readonly Dictionary<int, List<ulong>> _objectID2Indexes = new Dictionary<int, List<ulong>>();

        public static ulong GetCompositeKey(int first, int second)
        {
            // Packs two ints in base 1e9. For example, (3, 42) gives 3000000042.
            return ((ulong)first * 1000000000) + ((ulong)second);
        }

        public static Tuple<int, int> GetDecompositeKeys(ulong key)
        {
            // The double modulo keeps the remainder non-negative. The key 3000000042 splits back
            // into second 42 and then first 3.
            var second = (int)(((long)key % 1000000000 + 1000000000) % 1000000000);
            var first = (int)(((long)key - second) / 1000000000);
            return new Tuple<int, int>(first, second);
        }

        public static bool LookUpObjectId(int unityMeshId, int vertexId, out int instanceId)
        {
            instanceId = 0;
            if (!_vertexIndexes.TryGetValue(unityMeshId, out var dic))
                return false;
            if (!dic.TryGet(vertexId, out _, out instanceId))
                return false;
            return true;
        }

        public static bool LookUpVertexRanges(int instanceId, out List<Tuple<int, int, int>> ranges)
        {
            if (!_objectID2Indexes.TryGetValue(instanceId, out var subIndexes))
            {
                ranges = null;
                return false;
            }

            ranges = new List<Tuple<int, int, int>>();
            foreach (var cIndex in subIndexes)
            {
                var fineIndices = GetDecompositeKeys(cIndex);
                var unityMeshId = fineIndices.Item1;
                var vertexIndex = fineIndices.Item2;
                // A registered start is its own lookup key, so it finds its run. Each result holds
                // the mesh id, start vertex and end index, where -1 means open-ended.
                if (!_vertexIndexes[unityMeshId].TryGet(vertexIndex, out var range, out var _))
                    continue;
                var endIndex = range.Item2;
                ranges.Add(new Tuple<int, int, int>(unityMeshId, vertexIndex, endIndex));
            }
            return true;
        }

        /// <summary>
        /// Fills both maps together, so every run can be found by vertex and by instance.
        /// </summary>
        public static void RegisterMesh(int unityMeshId, int startVertexIndex, int instanceId)
        {
            if (!_vertexIndexes.TryGetValue(unityMeshId, out var list))
            {
                list = new SortedIndex();
                _vertexIndexes[unityMeshId] = list;
            }
            list.Add(startVertexIndex, instanceId);

            if (!_objectID2Indexes.TryGetValue(instanceId, out var subIndexes))
            {
                subIndexes = new List<ulong>();
                _objectID2Indexes[instanceId] = subIndexes;
            }
            subIndexes.Add(GetCompositeKey(unityMeshId, startVertexIndex));
        }

        /// <summary>
        /// Layout: mesh count, then per mesh its id and sorted runs; next the instance count, then
        /// per instance its id, key count and ulong keys.
        /// </summary>
        public static void Write(BinaryWriter writer)
        {
            writer.Write(_vertexIndexes.Count);
            foreach (var pair in _vertexIndexes)
            {
                writer.Write(pair.Key);
                pair.Value.Write(writer);
            }

            writer.Write(_objectID2Indexes.Count);
            foreach (var pair in _objectID2Indexes)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.Count);
                foreach (var cIndex in pair.Value)
                    writer.Write(cIndex);
            }
        }
    }
}
