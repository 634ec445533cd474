/*
 * Keeps a uniform grid index of instance ids. Each position is snapped to the lower corner of its
 * cell, and that cell key maps to a set of ids. A reverse map records the cell each id was filed
 * under, so an id can be removed without knowing its position. Both maps are created on the first
 * AddInstance, so lookups made before that report nothing found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Task = System.Threading.Tasks.Task;
using Vector3 = UnityEngine.Vector3;
using RenderSettings = UnityEngine.RenderSettings;
using WelmeTor.FileStream;
using System.Diagnostics;
using UniRx;
using UnityEngine.Assertions;


namespace WelmeTor.UnityApp
{
    public class DynamicLoader
    {
        private Vector3Int _cellSize;
        private Dictionary<Tuple<int, int, int>, HashSet<Guid>> _spatialIndex;
        private Dictionary<Guid, Tuple<int, int, int>> _reverseIndex;
        public Vector3Int CellSize { get => _cellSize; }
        

        /// <summary>
        /// Floors each axis to its cell and scales back, giving the cell's minimum corner in world
        /// units. With cell size (10,10,10), the position (-3, 25.5, 10) maps to (-10, 20, 10).
        /// </summary>
        public Tuple<int, int, int> GetKey(Vector3 pos)
        {
            return new Tuple<int, int, int>(
                       Mathf.FloorToInt(pos.x / CellSize.x) * CellSize.x,
                       Mathf.FloorToInt(pos.y / CellSize.y) * CellSize.y,
                       Mathf.FloorToInt(pos.z / CellSize.z) * CellSize.z);
        }
        
        public bool TryGetInstances(Vector3 pos , out HashSet<Guid> meshInstances)
        {
            return TryGetInstances(GetKey(pos), out meshInstances);
        }
        
        /// <summary>
        /// Returns false with a null set until the first AddInstance has built the index.
        /// </summary>
        public bool TryGetInstances(Tuple<int,int,int> key ,out HashSet<Guid> meshInstances)
        {
            meshInstances = null;
            return _spatialIndex != null && _spatialIndex.TryGetValue(key, out meshInstances);
        }


        public DynamicLoader(Vector3Int cellSize)
        {
            _cellSize = cellSize;
        }
        
        /// <summary>
        /// Adding an id that is already in the same cell only logs a warning. If the same id is
        /// added at a position in another cell, it is also filed there, and the reverse map then
        /// records only the newer cell.
        /// </summary>
        public void AddInstance(Vector3 pos ,Guid id)
        {
            _spatialIndex ??= new Dictionary<Tuple<int, int, int>, HashSet<Guid>>();
            _reverseIndex ??= new Dictionary<Guid, Tuple<int, int, int>>();
            var key = GetKey(pos);
            if (!_spatialIndex.ContainsKey(key))
                _spatialIndex[key] = new HashSet<Guid>();
            if (!_spatialIndex[key].Contains(id))
            {
                _spatialIndex[key].Add(id);
                _reverseIndex[id] = key;
                Debug.Log("[Dynamic loader] Instance added with id: " + id);
            }
            else
            {
                Debug.LogWarning("[Dynamic loader] Instance already registered with id: " + id);
            }
        }
        
        /// <summary>
        /// Finds the id's cell through the reverse map and then drops the id from both maps. Each
        /// failed check logs a warning and returns with both maps unchanged. A cell whose set
        /// becomes empty is kept as an empty set.
        /// </summary>
        void RemoveInstance (Guid id)
        {
            if(_reverseIndex == null)
            {
                Debug.LogWarning("[Dyanmic loader] Reverse Instance map is not built: "  );
                return;
            }
            if (!_reverseIndex.ContainsKey(id))
            {
                Debug.LogWarning("[Dyanmic loader] Unable to find instance with id: " + id);
                return;
            }
            var key = _reverseIndex[id];
            if (_spatialIndex == null)
            {
                Debug.LogWarning("[Dyanmic loader] Spatial index is not built");
                return;
            }
            if (!_spatialIndex.ContainsKey(key))
            {
                Debug.LogWarning("[Dynamic loader] Instance pos record not found with: " + key);
                return;
            }
            if (!_spatialIndex[key].Contains(id))
            {
                Debug.LogWarning("[Dyanmic loader] Given instance is not found the map key");
                return;
            }
            _spatialIndex[key].Remove(id);
            _reverseIndex.Remove(id);
        }
    }
}
