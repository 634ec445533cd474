/*
 * Holds one detail type's instance transforms and optional per-instance colours for a single
 * terrain cell, stored either as compressed matrices or as full matrices. It also sorts every
 * added instance into a 4×4 grid of Tiles by its position inside the cell. Callers append batches
 * through AddInstances until LockData is called; after that AddInstances throws and the Instances
 * and Colors accessors become readable. Move shifts the bounds and the uncompressed transforms by
 * a world offset, and per-camera LOD state is kept in a small list. Replace and Dispose run inside
 * a Lock on DataLock, so a replacement layer can be attached and released alongside this one.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Profiling;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature
{
    public class DetailLayer
    {
        /// <summary>
        /// Integer ids passed to Lock, with NameLookup mapping each id to a readable label. Within
        /// this class only Replace and Dispose are used; the other three entries carry labels
        /// naming other renderer classes.
        /// </summary>
        internal class LockIDs
        {
            public const int Replace = 1;
            public const int Dispose = 2;
            public const int CopyBuffers = 3;
            public const int RemoveDisposed = 4;
            public const int AddDeferred = 5;

            public static readonly Dictionary<int, string> NameLookup = new Dictionary<int, string>()
            {
                {Replace, "DetailLayer.Replace"},
                {Dispose, "DetailLayer.Dispose"},
                {CopyBuffers, "DetailRenderer.CopyBuffers"},
                {RemoveDisposed, "InstanceIndirectRenderer.RemoveDisposed"},
                {AddDeferred, "InstanceIndirectRenderer.AddDeferred"}
            };

        }
        
        /// <summary>
        /// Per-camera LOD range and the camera position it was recorded at. A CameraID of -1 is the
        /// not-found result of GetActiveLOD.
        /// </summary>
        internal struct ActiveLod
        {
            public int CameraID;
            public int MinLod;
            public int MaxLod;
            public Vector3 LastCameraPosition;
        }
        
        internal struct AddedBufferData
        {
            public ulong BufferId;
            public int RendererId;
        }

        /// <summary>
        /// Tiles per side, so each layer has 4 × 4 = 16 tiles, and CalculateTileIndex clamps
        /// indices into 0..3.
        /// </summary>
        internal const int TileCount = 4;
        public readonly TerrainDetail Detail;
        public readonly object DataLock = new object();
        /// <summary>
        /// Passed by reference to each Lock on DataLock together with the lock id.
        /// </summary>
        public int DataLockOwner;
        /// <summary>
        /// Fixed at construction. It selects which of the two storage arrays is used and which
        /// AddInstances overload is accepted.
        /// </summary>
        internal readonly bool IsCompressed;
        /// <summary>
        /// True when any mesh in any LOD has a material needing CPU colours. Both AddInstances
        /// overloads reject colour arrays when it is false.
        /// </summary>
        internal readonly bool RequiresCpuColor;
        /// <summary>
        /// Total instances appended so far. It is also the write offset for the next batch in the
        /// layer-wide arrays.
        /// </summary>
        internal int InstanceCount { get; private set; } = 0;

        internal MatrixList Instances
        {
            get
            {
                // Reading is allowed only after LockData, when no more batches can be appended.
                if (!_dataIsLocked) 
                    throw new InvalidOperationException();
                
                // Wraps whichever array matches the storage mode; AddInstances never allocates the
                // other one.
                return IsCompressed ? new MatrixList(_instancesCompressed) : new MatrixList(_instances);
            }
        }

        internal ref NativeArray<Vector4> Colors
        {
            get
            {
                // Returned by reference so callers see the live field. It stays not created when
                // no batch supplied colours.
                if (!_dataIsLocked) 
                    throw new InvalidOperationException();
                
                return ref _colors;
            }
        }

        internal ref Tile this[int x, int z] => ref _tiles[x, z];

        internal Bounds WorldBounds { get; private set; }
        internal bool IsDisposed { get; private set; }

        internal DetailLayer Replacement { get; private set; }

        private readonly int _layerIndex;
        private readonly Cell _cell;
        private readonly Tile[,] _tiles;
        private NativeArray<CompressedMatrix> _instancesCompressed;
        private NativeArray<Matrix4x4> _instances;
        private NativeArray<Vector4> _colors;
        private InstanceBuffer _buffer;
        private readonly List<ActiveLod> _activeLodPerCamera = new List<ActiveLod>();
        
        private bool _dataIsLocked;
        
        public DetailLayer(TerrainDetail detail, Cell cell, bool compress)
        {
            Detail = detail;
            _layerIndex = detail.Index;
            _cell = cell;
            _tiles = new Tile[TileCount, TileCount];
            IsCompressed = compress;
            WorldBounds = cell.WorldBounds;
            // Scans every mesh of every LOD; a single mesh that needs CPU colour is enough to set
            // the flag.
            foreach (var lod in Detail.Lods)
            {
                foreach (var mesh in lod.Meshes)
                {
                    if(mesh.GetProperty<MeshMaterial>().RequiresCpuColor)
                        RequiresCpuColor = true;
                }
            }
        }
        
        /// <summary>
        /// If the layer is collected without Dispose having run, the finalizer releases its pooled
        /// arrays.
        /// </summary>
        ~DetailLayer()
        {
            if (IsDisposed == false)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Equality compares only WorldBounds and the cell.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DetailLayer;
            return other != null && WorldBounds.Equals(other.WorldBounds) && EqualityComparer<Cell>.Default.Equals(_cell, other._cell);
        }

        /// <summary>
        /// Mixes the terrain, the cell's X and Z and the layer index using fixed multipliers and
        /// XOR, so different detail types in one cell hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = -881271036;
            hash = hash * -1521134295 ^ _cell.TerrainData.Terrain.GetHashCode();
            hash = hash * -324449 ^ _cell.X.GetHashCode();
            hash = hash * -3471899 ^ _cell.Z.GetHashCode();
            hash = hash * -5999471 ^ _layerIndex.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Extends the layer hash with a tile's coordinates, each offset by 2 before mixing.
        /// </summary>
        internal int GetHashCode(int x, int z)
        {
            var hash = GetHashCode();
            hash = hash * -4166287 ^ (x + 2).GetHashCode();
            hash = hash * -4999559 ^ (z + 2).GetHashCode();
            return hash;
        }

        /// <summary>
        /// Linear search by camera id. The struct is returned as a copy, so any change must be
        /// written back through SetActiveLOD.
        /// </summary>
        internal ActiveLod GetActiveLOD(int cameraID)
        {
            for (int i = 0; i < _activeLodPerCamera.Count; i++)
            {
                if (_activeLodPerCamera[i].CameraID == cameraID)
                    return _activeLodPerCamera[i];
            }

            // Sentinel for a camera with no recorded LOD yet.
            return new ActiveLod() {CameraID = -1};
        }

        /// <summary>
        /// Overwrites the entry for the same camera or appends a new one, keeping at most one entry
        /// per CameraID.
        /// </summary>
        internal void SetActiveLOD(ActiveLod lod)
        {
            for (int i = 0; i < _activeLodPerCamera.Count; i++)
            {
                if (_activeLodPerCamera[i].CameraID == lod.CameraID)
                {
                    _activeLodPerCamera[i] = lod;
                    return;
                }
            }
            _activeLodPerCamera.Add(lod);
        }
        
        /// <summary>
        /// One-way switch: nothing in this class resets it. After this call both AddInstances
        /// overloads throw, and Instances and Colors become readable.
        /// </summary>
        public void LockData()
        {
            _dataIsLocked = true;
        }

        /// <summary>
        /// Takes ownership of the incoming layer. If this layer is already disposed, the new one is
        /// disposed at once; otherwise any earlier replacement is disposed before being
        /// overwritten.
        /// </summary>
        internal void Replace(DetailLayer detailLayer)
        {
            using (new Lock(DataLock, ref DataLockOwner, LockIDs.Replace, LockIDs.NameLookup))
            {
                if (IsDisposed)
                {
                    detailLayer.Dispose();
                    return;
                }

                Replacement?.Dispose();
                Replacement = detailLayer;
            }
        }

        /// <summary>
        /// With clearCache, the LOD list is emptied, so GetActiveLOD returns the -1 sentinel for
        /// every camera until SetActiveLOD is called again. Any replacement is moved by the same
        /// offset so that it stays aligned.
        /// </summary>
        internal void Move(Vector3 offset, bool clearCache)
        {
            if(clearCache)
                _activeLodPerCamera?.Clear();
            
            WorldBounds = new Bounds(WorldBounds.center + offset, WorldBounds.size);

            // Compressed instances are relative to cell, so don't need to change transforms here.
            if (!IsCompressed)
            {
                // Pre-multiplying by a translation moves each instance in world space without
                // changing its rotation or scale. For example, offset (10,0,0) turns position
                // (5,0,3) into (15,0,3).
                var translation = Matrix4x4.Translate(offset);
                ProfilerSampleScope.Begin("Move Instances");
                for (var i = 0; i < InstanceCount; i++)
                    _instances[i] = translation * _instances[i];
                for (int x = 0; x < TileCount; x++)
                {
                    for (int z = 0; z < TileCount; z++)
                    {
                        // Tiles are structs, so each one is taken by ref to update it in place.
                        ref var tile = ref _tiles[x, z];
                        if (!tile.IsCreated)
                            continue;
                        for (var i = 0; i < tile.InstanceCount; i++)
                            tile.Instances[i] = translation * tile.Instances[i];
                        tile.WorldBounds = new Bounds(tile.WorldBounds.center + offset, tile.WorldBounds.size);
                    }
                }
                ProfilerSampleScope.End();
            }
            
            if (Replacement != null)
                Replacement.Move(offset, clearCache);
        }
        
        /// <summary>
        /// The IsDisposed check inside the lock makes repeat calls, including the finalizer's,
        /// return without freeing anything again. The arrays go back to MemoryPool.Shared, and each
        /// tile releases its own arrays.
        /// </summary>
        internal void Dispose()
        {
            using (new Lock(DataLock, ref DataLockOwner, LockIDs.Dispose, LockIDs.NameLookup))
            {
                if (IsDisposed)
                    return;
                IsDisposed = true;

                if (_instances.IsCreated)
                    MemoryPool.Shared.Free(ref _instances);
                if (_instancesCompressed.IsCreated)
                    MemoryPool.Shared.Free(ref _instancesCompressed);
                if (_colors.IsCreated)
                    MemoryPool.Shared.Free(ref _colors);
                for (int x = 0; x < TileCount; x++)
                {
                    for (int z = 0; z < TileCount; z++)
                        _tiles[x, z].Dipose();
                }
            }
        }

        /// <summary>
        /// Appends a batch to a compressed layer. Both compressedInstances and instances must hold
        /// at least count entries, because tile placement reads positions from the full matrices.
        /// Wrong mode or wrong colour use throws, while an empty batch or a disposed layer returns
        /// with no change.
        /// </summary>
        internal void AddInstances(NativeArray<CompressedMatrix> compressedInstances, NativeArray<Matrix4x4> instances, 
            NativeArray<Vector4> colors, int count, Matrix4x4 terrainMatrix)
        {
            if(_dataIsLocked)
                throw new InvalidOperationException();
                
            if(!IsCompressed)
                throw new InvalidOperationException("Can't add compressed instances to a non-compressed detail layer.");

            if (colors.IsCreated && !RequiresCpuColor)
                throw new InvalidOperationException("Can't add colors to a detail layer that uses GPU based colors");

            if (count <= 0)
                return;
            
            if (IsDisposed)
                return;
            
            // The first batch allocates exactly count slots; later batches resize to the new
            // total, e.g. 100 held plus 50 added gives 150.
            if (!_instancesCompressed.IsCreated)
                _instancesCompressed = MemoryPool.Shared.AllocNative<CompressedMatrix>(count);
            if (InstanceCount + count > _instancesCompressed.Length)
                _instancesCompressed.Resize(InstanceCount + count);
            
            ArrayExtensions.Copy(compressedInstances, 0, _instancesCompressed, InstanceCount, count);

            // Colours are copied before InstanceCount advances, so they land at the same offset as
            // their instances.
            if (colors.IsCreated)
                AddColors(colors, count);

            // startIndex lets AddInstancesToTiles find this batch's colours inside _colors.
            var startIndex = InstanceCount;
            InstanceCount += count;
            AddInstancesToTiles(instances, compressedInstances, colors, count, startIndex, terrainMatrix);
        }
        
        /// <summary>
        /// Same flow as the compressed overload, but it stores full matrices, and the tiles receive
        /// these same matrices.
        /// </summary>
        internal void AddInstances(NativeArray<Matrix4x4> instances, NativeArray<Vector4> colors, int count, 
            Matrix4x4 terrainMatrix)
        {
            if(_dataIsLocked)
                throw new InvalidOperationException();
                
            if(IsCompressed)
                throw new InvalidOperationException("Can't add non-compressed instances to a compressed detail layer.");

            if (colors.IsCreated && !RequiresCpuColor)
                throw new InvalidOperationException("Can't add colors to a detail layer that uses GPU based colors");

            if (count <= 0)
                return;
            
            if (IsDisposed)
                return;
            
            if (!_instances.IsCreated)
                _instances = MemoryPool.Shared.AllocNative<Matrix4x4>(count);
            if (InstanceCount + count > _instances.Length)
                _instances.Resize(InstanceCount + count);
            
            ArrayExtensions.Copy(instances, 0, _instances, InstanceCount, count);

            if (colors.IsCreated)
                AddColors(colors, count);

            var startIndex = InstanceCount;
            InstanceCount += count;
            AddInstancesToTiles(instances, default(NativeArray<CompressedMatrix>), colors, count, startIndex, 
                terrainMatrix);
        }

        /// <summary>
        /// Grows _colors to InstanceCount + count and copies the batch at the current
        /// InstanceCount, which the caller has not advanced yet.
        /// </summary>
        private void AddColors(NativeArray<Vector4> colors, int count)
        {
            if(!_colors.IsCreated)
                _colors = MemoryPool.Shared.AllocNative<Vector4>(count);
            if (InstanceCount + count > _colors.Length)
                _colors.Resize(InstanceCount + count);
            
            ArrayExtensions.Copy(colors, 0, _colors, InstanceCount, count);
        }
        
        /// <summary>
        /// Subtracts the terrain position and the cell's local minimum, divides by the cell size
        /// and scales by TileCount. With terrain x 100, cell min x 64 and width 32, world x 180
        /// gives (180−100−64)/32×4 = 2. World x 196 gives 4, which is clamped to 3.
        /// </summary>
        private void CalculateTileIndex(Vector3 worldPosition, in Vector3 terrainPosition, in Vector3 localBoundsMin, 
            in Vector3 localBoundsSize, out int x, out int z)
        {
            worldPosition.x = worldPosition.x - terrainPosition.x - localBoundsMin.x;
            worldPosition.z = worldPosition.z - terrainPosition.z - localBoundsMin.z;
            x = Mathf.FloorToInt((worldPosition.x / localBoundsSize.x) * TileCount);
            z = Mathf.FloorToInt((worldPosition.z / localBoundsSize.z) * TileCount);
            x = Mathf.Clamp(x, 0, TileCount - 1);
            z = Mathf.Clamp(z, 0, TileCount - 1);
        }
        
        /// <summary>
        /// Places the batch one instance at a time. A tile is created on first use, and its bounds
        /// start as a zero-size box at its first instance.
        /// </summary>
        private void AddInstancesToTiles(NativeArray<Matrix4x4> instances, NativeArray<CompressedMatrix> compressedInstances, 
            NativeArray<Vector4> colors, int count, int startIndex, Matrix4x4 terrainMatrix)
        {
            // Column 3 of the terrain matrix is its translation.
            var terrainPosition = terrainMatrix.GetColumn(3);
            // The cell's rect X and Y fill the x and z axes; y plays no part in tiling.
            var boundsMin = new Vector3(_cell.LocalBounds.X, 0, _cell.LocalBounds.Y);
            var boundsSize = new Vector3(_cell.LocalBounds.Width, 0, _cell.LocalBounds.Height);
            
            for (int i = 0; i < count; i++)
            {
                CalculateTileIndex(instances[i].GetColumn(3), terrainPosition, boundsMin, boundsSize, out var x, 
                    out var z);

                ref var tile = ref _tiles[x, z];

                if (!tile.IsCreated)
                    tile.Create(x, z, TileCount, IsCompressed, RequiresCpuColor);
                
                // Requests room for one more instance; Tile grows with 32 spare slots beyond the
                // request.
                tile.SetCapacity(tile.InstanceCount + 1);
                    
                if (IsCompressed) 
                    tile.InstancesCompressed[tile.InstanceCount] = compressedInstances[i];
                else 
                    tile.Instances[tile.InstanceCount] = instances[i];
                
                // _colors is indexed by the layer-wide position startIndex + i, which AddColors
                // has just filled.
                if (colors.IsCreated)
                    tile.Colors[tile.InstanceCount] = _colors[startIndex + i];

                // Bounds use the full matrix position even for compressed layers.
                if (tile.InstanceCount == 0)
                    tile.WorldBounds = new Bounds(instances[i].GetColumn(3), Vector3.zero);
                else
                    tile.WorldBounds.Encapsulate(instances[i].GetColumn(3));

                tile.InstanceCount++;
            }
        }

        /// <summary>
        /// Sets WorldBounds to the given bounds, grown by the largest scaled mesh dimension. For
        /// example, mesh size (1,2,1) with MaxScale (1.5,1.5,1.5) gives (1.5,3,1.5), so every axis
        /// grows by 3.
        /// </summary>
        internal void RecalculateBounds(in Bounds bounds)
        {
            //Bounds calculated from mesh, not full shader, so add a buffer for tolerance
            var meshBounds = Detail.CalculateBounds();
            meshBounds.size = Multiply(meshBounds.size, Detail.GetProperty<DetailSize>().MaxScale);
            
            var max = Mathf.Max(meshBounds.size.x, meshBounds.size.y);
            max = Mathf.Max(max, meshBounds.size.z);

            var max2 = bounds;
            max2.Expand(max);

            WorldBounds = max2;
        }

        /// <summary>
        /// Component-wise product, used to scale the mesh bounds per axis.
        /// </summary>
        private Vector3 Multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }
}
