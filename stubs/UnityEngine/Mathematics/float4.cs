// Stand-in for Unity.Mathematics.float4.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }

        /// <summary>
        /// Get-only here, settable in Unity.Mathematics.
        /// </summary>
        public float3 xyz => new float3(x, y, z);

        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);
        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
    }
}
