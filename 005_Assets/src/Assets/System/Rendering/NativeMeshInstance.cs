/*
 * Places a mesh by id, with a material id and a transform.
 */
using System;

using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class NativeMeshInstance
    {
        public Guid Id;
        public Guid MeshId;
        public Guid MaterialId;
        public NativeTransform Transform;
    }
}
