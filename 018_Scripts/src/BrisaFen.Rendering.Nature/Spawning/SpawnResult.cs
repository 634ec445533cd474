using Unity.Collections;
using UnityEngine;

namespace BrisaFen.Rendering.Nature.Spawning
{
    /// <summary>The instances that a spawner placed (terrain-local matrices), their count and the bounds they lie in.</summary>
    public struct SpawnResult
    {
        public Bounds Bounds;
        public int Count;
        public NativeArray<Matrix4x4> Instances;
    }
}
