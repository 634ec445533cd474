/*
 * Merges instance matrices, and optionally colors, from several buffers into one set capped at
 * 1023 instances. Each added buffer becomes a group whose id later removes it from both lists.
 * Each Add or Remove raises the dirty flag.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Threading;

namespace BrisaFen.Rendering
{
    public class DynamicBatch
    {
        /// <summary>
        /// Upper limit on merged instances. CanAdd compares against it, and DynamicBatcher slices
        /// larger buffers to fit.
        /// </summary>
        internal const int BatchSize = 1023;
        public int InstanceCount => MergedInstances.Count;
        public GroupedMatrixList MergedInstances { get; private set; }

        public GroupedList<Vector4> MergedColors { get; private set; }

        public bool PropertiesAreDirty { get; set; }

        public MaterialPropertyBlock Properties { get; internal set; }

        public DynamicBatch(bool allocateColors)
        {
            MergedInstances = new GroupedMatrixList(false, 4, true);
            if (allocateColors) MergedColors = new GroupedList<Vector4>(4, false);
        }      
        
        public bool CanAdd(int instanceCount)
        {
            return InstanceCount + instanceCount <= BatchSize;
        }

        public int Add(InstanceBuffer buffer)
        {            
            var groupID = MergedInstances.Add(buffer.Instances, buffer.Offset, buffer.Count);            
            // Colors use the same offset and count as the instances. Remove passes the instance
            // group id to the color list as well.
            MergedColors?.Add(buffer.Colors, buffer.Offset, buffer.Count);
            PropertiesAreDirty = true;
            return groupID;
        }
        
        public void Remove(int groupID)
        {
            MergedInstances.Remove(groupID);
            MergedColors?.Remove(groupID);
            PropertiesAreDirty = true;            
        }

        public void Dispose()
        {                        
            MergedInstances?.Dispose();
            MergedColors?.Dispose();            
        }        
    }
}
