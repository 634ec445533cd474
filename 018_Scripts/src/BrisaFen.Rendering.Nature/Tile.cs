/*
 * A value type that holds one tile's share of a detail layer: its instance transforms in full or
 * compressed form, optional colours, a count and world bounds, all in pooled native arrays. Create
 * allocates small arrays and a fresh buffer id, SetCapacity grows them, and Dipose returns them to
 * the pool. Once disposed, Create and SetCapacity do nothing.
 */
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Profiling;

namespace BrisaFen.Rendering.Nature
{
    internal struct Tile
    {
        public const float TileSize = 8;
        
        public int X;
        public int Z;
        public Bounds WorldBounds;
        public ulong InstancesId;
        public NativeArray<Matrix4x4> Instances;
        public NativeArray<CompressedMatrix> InstancesCompressed;
        public NativeArray<Vector4> Colors;
        public int InstanceCount;

        private bool _isDisposed;
        
        /// <summary>
        /// A tile counts as created once either instance array exists; a colour array alone does
        /// not count.
        /// </summary>
        public bool IsCreated => Instances.IsCreated || InstancesCompressed.IsCreated;

        public void Dipose()
        {
            if(_isDisposed)
                return;
            _isDisposed = true;

            if (Instances.IsCreated)
                MemoryPool.Shared.Free(ref Instances);
            if(InstancesCompressed.IsCreated)
                MemoryPool.Shared.Free(ref InstancesCompressed);
            if(Colors.IsCreated)
                MemoryPool.Shared.Free(ref Colors);
        }

        /// <summary>
        /// Grows each allocated array only when capacity exceeds its length, adding 32 spare slots.
        /// For example, a tile made with 4 slots that needs a fifth is resized to 37.
        /// </summary>
        public void SetCapacity(int capacity)
        {
            if(_isDisposed)
                return;

            if(Instances.IsCreated)
                if(capacity > Instances.Length)
                    Instances.Resize(capacity + 32);
            if (InstancesCompressed.IsCreated)
                if(capacity > InstancesCompressed.Length)
                    InstancesCompressed.Resize(capacity + 32);
            if (Colors.IsCreated)
                if(capacity > Colors.Length)
                    Colors.Resize(capacity + 32);
        }
        /// <summary>
        /// Starts with 4 slots in the matching instance array, and in Colors when cpuColors is set.
        /// Each call takes a new InstancesId from InstanceBuffer.
        /// </summary>
        public void Create(int x, int z, int tileCount, bool compressed, bool cpuColors)
        {
            if(_isDisposed)
                return;
            
            InstancesId = InstanceBuffer.NewId();
            X = x;
            Z = z;
            if(compressed)
                InstancesCompressed = MemoryPool.Shared.AllocNative<CompressedMatrix>(4);
            else
                Instances = MemoryPool.Shared.AllocNative<Matrix4x4>(4);
            if(cpuColors)
                Colors = MemoryPool.Shared.AllocNative<Vector4>(4);
        }
    }
}
