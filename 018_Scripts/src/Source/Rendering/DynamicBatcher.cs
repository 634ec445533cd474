/*
 * Spreads instance buffers across DynamicBatch objects, placing each buffer in the first batch
 * with room and creating a new batch when none fits. Buffers above the batch limit are cut into
 * slices that are added one by one; the parent buffer's entry then lists its slices instead of a
 * batch and group. A dictionary keyed by buffer id records where each buffer went, so Remove can
 * undo it. Emptied slice lists are pooled for reuse. Changes to the batches, the dictionary and
 * the pool happen inside a Lock scope on the batcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Threading;

namespace BrisaFen.Rendering
{
    public class DynamicBatcher : IDisposable
    {      
        private readonly bool _allocateColors;
        private bool _isDisposed;               
        
        /// <summary>
        /// Batches are only appended, and only Dispose clears the list, so a stored index stays a
        /// valid BatchID. Batches emptied by Remove stay in place, and CountNonEmpty leaves them
        /// out.
        /// </summary>
        private readonly List<DynamicBatch> _dynamicBatches = new List<DynamicBatch>();
        /// <summary>
        /// Maps a buffer id to its batch index and group id or, for a sliced buffer, to its list of
        /// slices.
        /// </summary>
        private readonly Dictionary<ulong, BufferInfo> _buffers = new Dictionary<ulong, BufferInfo>();
        private readonly Stack<List<InstanceBuffer>> _listPool = new Stack<List<InstanceBuffer>>();

        private struct BufferInfo
        {
            public int BatchID;
            public int GroupID;
            public List<InstanceBuffer> Slices;        
        }
        
        public int Count => _dynamicBatches.Count;
        public int CountNonEmpty => _dynamicBatches.Count(b => b.InstanceCount > 0);

        public DynamicBatch this[int index] => _dynamicBatches[index];

        public DynamicBatcher(bool allocateColors)
        {
            _allocateColors = allocateColors;
        }

        public void Dispose()
        {            
            using (var _ = new Lock(this))
            {
                // A second Dispose returns without touching the batches again.
                if (_isDisposed) return;
                _isDisposed = true;

                foreach (var dynamicBatch in _dynamicBatches)
                    dynamicBatch.Dispose();
                _dynamicBatches.Clear();
                _listPool.Clear();
            }
        }        
        
        public void Add(InstanceBuffer buffer)
        {            
            if (buffer.Count == 0) return;

            // For a 2500-instance buffer at offset 0, the loop yields slices of 1023, 1023 and 454
            // starting at 0, 1023 and 2046. Each slice goes through the unsliced path below and is
            // then appended to the parent's slice list.
            if (buffer.Count > DynamicBatch.BatchSize)
            {
                for (int i = buffer.Offset; i < buffer.Offset + buffer.Count; i+= DynamicBatch.BatchSize)
                {
                    var countToAdd = Mathf.Min(DynamicBatch.BatchSize, buffer.Offset + buffer.Count - i);
                    var slice = buffer.Slice(i, countToAdd, true);
                    Add(slice);
                    using (var _ = new Lock(this))
                    {
                        RegisterSlicedBuffer(buffer, slice);
                    }
                }               
            }
            else
            {
                DynamicBatch dynamicBatch = null;
                int batchID = -1;
                using (var _ = new Lock(this))
                {
                    // First fit: the first batch with enough free space is taken, even if a later
                    // one has more room.
                    for (int i = 0; i < _dynamicBatches.Count; i++)
                        if (_dynamicBatches[i].CanAdd(buffer.Count))
                        {
                            dynamicBatch = _dynamicBatches[i];
                            batchID = i;
                            break;
                        }
                    if (dynamicBatch == null)
                    {
                        dynamicBatch = new DynamicBatch(_allocateColors);
                        _dynamicBatches.Add(dynamicBatch);
                        batchID = _dynamicBatches.Count - 1;
                    }
                    RegisterBuffer(buffer, batchID, dynamicBatch.Add(buffer));
                }
            }
        }
        
        public bool Remove(InstanceBuffer buffer)
        {                        
            using (var _ = new Lock(this))
            {
                // Returns false for buffers never added, including empty ones that Add skipped.
                if (_buffers.TryGetValue(buffer.Id, out var info))
                {
                    UnregisterBuffer(buffer);
                    if (info.Slices != null)
                    {
                        // Each slice was registered under its own id by the recursive Add, so
                        // removing it takes it out of its batch and the dictionary. The emptied
                        // list then goes back to the pool.
                        foreach (var slice in info.Slices)
                            Remove(slice);
                        info.Slices.Clear();
                        _listPool.Push(info.Slices);
                        info.Slices = null;
                    }
                    else _dynamicBatches[info.BatchID].Remove(info.GroupID);
                    return true;   
                }

                return false;
            }
        }
        
        private void RegisterBuffer(InstanceBuffer buffer, int batchID, int groupID)
        {
            var info = GetCreateBufferInfo(buffer);
            info.BatchID = batchID;
            info.GroupID = groupID;
            _buffers[buffer.Id] = info;
        }

        private void UnregisterBuffer(InstanceBuffer buffer)
        {
            _buffers.Remove(buffer.Id);
        }
        
        private void RegisterSlicedBuffer(InstanceBuffer buffer, InstanceBuffer slice)
        {
            var info = GetCreateBufferInfo(buffer);
            // BufferInfo is a struct, so a newly attached list must be written back into the
            // dictionary. Later slices reach the same List object through the stored copy and need
            // no write-back.
            if (info.Slices == null)
            {                
                if (_listPool.Count > 0)
                {
                    info.Slices = _listPool.Pop();
                    info.Slices.Clear();
                }
                else info.Slices = new List<InstanceBuffer>();
                _buffers[buffer.Id] = info;
            }
            info.Slices.Add(slice);
        }
        
        private BufferInfo GetCreateBufferInfo(InstanceBuffer buffer)
        {
            // A missing id gets a default entry stored, and that default is returned for the
            // caller to fill in and store again.
            if (!_buffers.TryGetValue(buffer.Id, out var info))
            {
                _buffers[buffer.Id] = new BufferInfo();
            }

            return info;
        }
    }
}
