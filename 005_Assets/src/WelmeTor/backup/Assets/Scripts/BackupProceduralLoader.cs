/*
 * A singleton that files mesh instances into a grid of 10-unit cells keyed by each cell's minimum
 * corner. Only instances that pass a size-or-density test are admitted. When the tracked position
 * enters a new cell, it gathers the ids in that cell and its eight horizontal neighbours and
 * passes them to OnRequireLoadMeshInstances. The same request is repeated for the current cell
 * whenever the scene update stream emits a value above 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using UnityEngine.Assertions;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// Concurrent loader
    /// </summary>
    public class ProceduralLoader
    {
        /// <summary>
        /// Callback to load mesh
        /// </summary>
        public Action<HashSet<Guid>> OnRequireLoadMeshInstances;

        /// <summary>
        /// The cell edge length in world units, used both for keys and for neighbour offsets.
        /// </summary>
        [SerializeField] private readonly Int32 _GRIDSIZE = 10;
        [SerializeField] private readonly Single _CRITERIA = 6f;

        /// <summary>
        /// Starts at int.MaxValue on every axis, so the first UpdatePosition call differs from it
        /// and triggers a load.
        /// </summary>
        private Vector3Int _currentKey = Vector3Int.one * int.MaxValue;
        private readonly ConcurrentDictionary<Vector3Int, HashSet<Guid>> _partition;


        #region Singleton

        private static ProceduralLoader _instance;
        public static ProceduralLoader Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProceduralLoader();
                }

                return _instance;
            }
        }

        #endregion


        private ProceduralLoader()
        {
            this._partition = new ConcurrentDictionary<Vector3Int, HashSet<Guid>>();

            BIMManager.Instance.SceneUpdateStream.Where(x => x > 1).Subscribe(x => { UpdateCurrentKey(_currentKey); });
        }

        /// <summary>
        /// The value named bPerimeter is the box's surface area, 2(xy + xz + yz). An instance is
        /// admitted if that area is under 6, or if the area per vertex is under 0.5. A 1x1x1 box
        /// has area 6, which fails the first test, but with 20 vertices gives 6/20 = 0.3 and is
        /// admitted. With zero vertices the float division gives Infinity or NaN, so only the first
        /// test can admit it.
        /// </summary>
        private Boolean ShouldAdd(Bounds bound, Int32 vertCount)
        {
            Single bPerimeter = bound.size.x * bound.size.y * 2 + bound.size.x * bound.size.z * 2 +
                                bound.size.y * bound.size.z * 2;
            return bPerimeter < this._CRITERIA || bPerimeter / vertCount < (_CRITERIA / 12f);
        }

        private Vector3Int GetKey(Vector3 pos)
        {
            return new Vector3Int(
                Mathf.FloorToInt(pos.x / this._GRIDSIZE) * this._GRIDSIZE,
                Mathf.FloorToInt(pos.y / this._GRIDSIZE) * this._GRIDSIZE,
                Mathf.FloorToInt(pos.z / this._GRIDSIZE) * this._GRIDSIZE);
        }

        /// <summary>
        /// Removes the id first so that an update moves it to its new cell. If the instance fails
        /// ShouldAdd, it stays removed and false is returned.
        /// </summary>
        public Boolean TryAddOrUpdateMeshInstance(Guid guid, Vector3 pos, Bounds bound, Int32 vertCount)

        {
            this.RemoveMeshInstance(guid);
            if (this.ShouldAdd(bound, vertCount))
            {
                Vector3Int key = GetKey(pos);
                if (!this._partition.TryGetValue(key, out _))
                    this._partition[key] = new HashSet<Guid>();

                if (this._partition.ContainsKey(key)) this._partition[key].Add(guid);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans every cell, because no reverse map records where an id was filed.
        /// </summary>
        public void RemoveMeshInstance(Guid guid)
        {
            foreach (var entry in this._partition.Where(x => x.Value.Contains(guid)))
                entry.Value.Remove(guid);
        }

        /// <summary>
        /// Neighbours are taken only in x and z, so the cells directly above and below are not
        /// included. For key (0,0,0) they run from (±10,0,0) and (0,0,±10) to the diagonals
        /// (±10,0,±10). Each call hands the callback a fresh set.
        /// </summary>
        private void UpdateCurrentKey(Vector3Int key)
        {
            this._currentKey = key;
            HashSet<Guid> ids = new HashSet<Guid>();
            if (this._partition.TryGetValue(key, out HashSet<Guid> bag))
                foreach (Guid x in bag) ids.Add(x);
            var neighbours = new List<Vector3Int>
            {
                this._GRIDSIZE * new Vector3Int(1, 0, 0) + key,
                this._GRIDSIZE * new Vector3Int(-1, 0, 0) + key,
                this._GRIDSIZE * new Vector3Int(0, 0, 1) + key,
                this._GRIDSIZE * new Vector3Int(0, 0, -1) + key,
                this._GRIDSIZE * new Vector3Int(1, 0, 1) + key,
                this._GRIDSIZE * new Vector3Int(-1, 0, -1) + key,
                this._GRIDSIZE * new Vector3Int(1, 0, -1) + key,
                this._GRIDSIZE * new Vector3Int(-1, 0, 1) + key
            };
            foreach (Vector3Int neighbour in neighbours)
            {
                if (this._partition.TryGetValue(neighbour, out var newBag))
                {
                    foreach (Guid x in newBag) ids.Add(x);
                }
            }

            Debug.Log($"[Procedural] Require to load {ids.Count} instances at {key}");
            OnRequireLoadMeshInstances?.Invoke(ids);
        }

        /// <summary>
        /// The scene offset is added before keying, so keys are in offset space. When the cell
        /// changes, the offset is subtracted again to draw a red wire box around the cell, centred
        /// by half a cell and kept for 10 seconds.
        /// </summary>
        public void UpdatePosition(Vector3 pos)
        {
            if (this._partition == null)
                return;
            var key = this.GetKey(pos + BIMManager.SceneOffSet);
            Debug.Log($"{pos} {key}");
            if (this._currentKey == key)
                return;
            VRCGOUtil.DrawWireBox(key - BIMManager.SceneOffSet + Vector3.one * this._GRIDSIZE / 2f,
                Vector3.one * this._GRIDSIZE, Color.red, 10f);
            this.UpdateCurrentKey(key);
        }
    }
    
    
}
