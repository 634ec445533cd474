/*
 * Maps vertices of combined meshes back to the object instances they came from, and maps instances
 * to their vertex spans. RegisterMesh records the start vertex of each instance block in a
 * per-mesh SortedIndex, and records each instance's (mesh, start) pairs packed into one ulong.
 * LookUpObjectId finds the block that holds a vertex; LookUpVertexRanges unpacks an instance's
 * pairs and asks each index where the block ends. All state sits in two static dictionaries shared
 * by every caller, and Write and Read store and restore both in one binary layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeTor.Integration.Unity
{
    public class SortedIndex
    {
        /// <summary>
        /// Start vertex index mapped to instance id, kept in ascending key order so each block ends
        /// where the next begins.
        /// </summary>
        private SortedList<int, int> _list = new SortedList<int, int>();
        
        public void Add(int index, int instanceId)
        {
            // For some reason, some meshes have an invalid starting vertex index.
            if (index < 0)
            {
                return;
            }
            // SortedList.Add throws on a duplicate key, so registering the same start twice for
            // one mesh fails.
            _list.Add(index, instanceId);
        }
    
    
        /// <summary>
        /// Left is the largest start not above index, and instanceId is its owner; right is one
        /// less than the next start, or -1 when index lies in the last block, whose end is open.
        /// With starts 0, 100 and 250, index 120 gives (100, 249) and 300 gives (250, -1). An empty
        /// list or an index below the first start returns false.
        /// </summary>
        public bool TryGet(int index, out Tuple2<int,int> range, out int instanceId)
        {
            if(_list.Count==0 || _list.First().Key>index)
            {
                range = null;
                instanceId = 0;
                return false;
            }
            int left = 0;
            int right = -1;
            
            instanceId = 0;
            foreach (var kvp in _list)
            {
                if (kvp.Key > index)
                {
                    right = kvp.Key-1;
                    break;
                }
    
                left = kvp.Key;
                instanceId=kvp.Value;
            }
    
            range = new Tuple2<int, int>(left, right);
            return true;
        }

        /// <summary>
        /// Writes the count, then each start and instance id as Int32 in ascending start order;
        /// VertexLookUp.Read reads this layout back.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(_list.Count);
            foreach (var kvp in _list)
            {
                writer.Write(kvp.Key);
                writer.Write(kvp.Value);
            }
        }
    }
    
    
    public class VertexLookUp
    {
        /// <summary>
        /// Packs as first * 1000000000 + second, e.g. (3, 42) gives 3000000042; unpacking is exact
        /// only while second lies between 0 and 999999999.
        /// </summary>
        public static ulong GetCompositeKey(int first, int second)
        {
            ulong composite = ((ulong)first) * 1000000000 + ((ulong)second);
            return composite;
        }
    
        public static Tuple2<int, int> GetDecompositeKeys(ulong key)
        {
            // Reading the key as signed undoes the wraparound of a negative first part: (-2, 5)
            // packs to the bits of -1999999995, which divides to -1 with remainder -999999995 and
            // is corrected to -2 and 5.
            var signedKey = (long)key;
            var firstPart = signedKey / 1000000000;
            var secondPart = signedKey % 1000000000;
            if (secondPart < 0)
            {
                secondPart += 1000000000;
                firstPart -= 1;
            }
            var first = (int)firstPart;
            var second = (int)secondPart;
            return new Tuple2<int, int>(first, second);
        }
    
        private static Dictionary<int, SortedIndex> _vertexIndexes = new Dictionary<int, SortedIndex>();
        private static Dictionary<int, List<ulong>> _objectID2Indexes = new Dictionary<int, List<ulong>>();
    
        public static bool LookUpObjectId(int unityMeshId, int vertexId, out int instanceId)
        {
            SortedIndex sortedIndex;
            if(!_vertexIndexes.TryGetValue(unityMeshId, out sortedIndex))
            {
                instanceId = 0;
                return false;
            }
    
            Tuple2<int, int> range;
            if(!sortedIndex.TryGet(vertexId, out range, out instanceId))
            {
                instanceId = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each range is (mesh id, start vertex, end vertex), with end -1 for a block that runs to
        /// the end of the mesh. A pair with a negative start was never added to the index, so
        /// TryGet fails and that pair is skipped.
        /// </summary>
        public static bool LookUpVertexRanges(int instanceId, out List<Tuple3<int,int,int>> ranges)
        {
            List<ulong> composites;
            if (!_objectID2Indexes.TryGetValue(instanceId, out composites))
            {
                ranges = null;
                return false;
            }

            ranges = new List<Tuple3<int, int, int>>();
            foreach (var ulongKey in composites)
            {
                var keys = GetDecompositeKeys(ulongKey);
                var sortedIndex= _vertexIndexes[keys.Item1];
                
                if (!sortedIndex.TryGet(keys.Item2, out var range, out _))
                {
                    continue;
                }
                var toVertex = range.Item2;
                ranges.Add(new Tuple3<int,int,int>(keys.Item1, keys.Item2, toVertex));
            }

            return true;
        }

        /// <summary>
        /// Updates both dictionaries for one block; a negative start is dropped by SortedIndex.Add,
        /// but its packed key is still recorded for the instance.
        /// </summary>
        public static void RegisterMesh(int unityMeshId, int startVertexIndex, int instanceId)
        {
            SortedIndex sortedIndex;
            if (!_vertexIndexes.TryGetValue(unityMeshId, out sortedIndex))
            {
                sortedIndex = new SortedIndex();
                _vertexIndexes[unityMeshId] = sortedIndex;
            }
    
            sortedIndex.Add(startVertexIndex, instanceId);

            List<ulong> composites;
            if (!_objectID2Indexes.TryGetValue(instanceId, out composites))
            {
                composites = new List<ulong>();
                _objectID2Indexes[instanceId] = composites;
            }
            composites.Add(VertexLookUp.GetCompositeKey(unityMeshId, startVertexIndex));
        }
        
        
        /// <summary>
        /// Layout: mesh count, then each mesh id with its SortedIndex data; then instance count,
        /// then each instance id, its key count and each key as 8 bytes.
        /// </summary>
        public static void Write(BinaryWriter writer)
        {
            writer.Write(_vertexIndexes.Count);
            foreach (var vi in _vertexIndexes)
            {
                writer.Write(vi.Key);
                vi.Value.Write(writer);
            }
            
            writer.Write(_objectID2Indexes.Count);
            foreach(var key in _objectID2Indexes.Keys)
            {
                var value = _objectID2Indexes[key];
                writer.Write(key);
                writer.Write(value.Count);
                foreach(var ulongKey in value)
                {
                    writer.Write(ulongKey);
                }
            }
        }

        /// <summary>
        /// Assigns entries by key without clearing first, so entries with other ids survive. The id
        /// read in the second loop is the instance id, and keys written as ulong are read as Int64
        /// and cast back with the same bits.
        /// </summary>
        public static void Read(BinaryReader br)
        {
            var sizeVertices = br.ReadInt32();
            for (int i = 0; i < sizeVertices; ++i)
            {
                var meshId = br.ReadInt32();
                var sortedIndex=new SortedIndex();
                var mapSize=br.ReadInt32();
                for (int j = 0; j < mapSize; ++j)
                {
                    sortedIndex.Add(br.ReadInt32(), br.ReadInt32());
                }

                _vertexIndexes[meshId] = sortedIndex;
            }
            
            var sizeComp = br.ReadInt32();
            for (int i = 0; i < sizeComp; ++i)
            {
                var meshId = br.ReadInt32();
                var size = br.ReadInt32();
                var list = new List<ulong>();
                for (int j = 0; j < size; ++j)
                {
                    list.Add((ulong)br.ReadInt64());
                }
                _objectID2Indexes[meshId] = list;
            }
        }
    }
    
}
