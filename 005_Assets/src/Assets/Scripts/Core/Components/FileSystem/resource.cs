/*
 * Base for serialized assets. Each instance gets a fresh Guid, a ResourceType tag set through the
 * subclass constructor, a feature bitmask and a stored data length, and subclasses supply
 * ComputeDataLength.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelmeTor.FileStream
{

    public abstract class Resource : IEnumerable
    {
        public enum ResourceType : int
        {
            Unknown = 0,
            Mesh,
            MeshInstance,
            Material,
            TextureData,
            BimData
        }

        public Guid id = System.Guid.NewGuid();
        public ResourceType resourceType;
        public ushort featureMask;
        public uint dataLength;

        public abstract uint ComputeDataLength();

        /// <summary>
        /// Returns true when any bit of mask is also set in featureMask. With featureMask 0b0101,
        /// mask 0b0100 gives true and mask 0b1010 gives false.
        /// </summary>
        public bool HasFeatures(ushort mask)
        {
            return (featureMask & mask) > 0;
        }

        protected Resource(ResourceType resourceType)
        {
            this.resourceType = resourceType;
        }

        /// <summary>
        /// A subclass that itself implements IEnumerator is returned as its own enumerator. Any
        /// other resource gets an empty array's enumerator, so foreach runs zero times.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return (this as IEnumerator) ?? new object[0].GetEnumerator();
        }

    }
}
