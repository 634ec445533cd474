/*
 * Describes one placed mesh, linking a mesh id and a material id (both Guid.Empty until set) with
 * a transform that starts at identity.
 */
using System;

namespace WelmeTor.FileStream
{
    public class MeshInstance : Resource
    {
        public Guid meshId = Guid.Empty;
        public Guid materialId = Guid.Empty;

        public Transform transform = Transform.identity;

        public MeshInstance() : base(ResourceType.MeshInstance) { }

        /// <summary>
        /// The data length is the sum of the sizes of the two ids and the transform.
        /// </summary>
        public override uint ComputeDataLength()
        {
            return 0 + meshId.ComputeDataLength() + materialId.ComputeDataLength() + transform.ComputeDataLength();
        }
    }
}
