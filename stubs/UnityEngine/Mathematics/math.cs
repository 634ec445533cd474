// Stand-in for Unity.Mathematics.math: the functions AutoCombiner calls.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static float4 mul(float4x4 a, float4 b) => new float4(
            a.c0.x * b.x + a.c1.x * b.y + a.c2.x * b.z + a.c3.x * b.w,
            a.c0.y * b.x + a.c1.y * b.y + a.c2.y * b.z + a.c3.y * b.w,
            a.c0.z * b.x + a.c1.z * b.y + a.c2.z * b.z + a.c3.z * b.w,
            a.c0.w * b.x + a.c1.w * b.y + a.c2.w * b.z + a.c3.w * b.w);

        public static float3 min(float3 a, float3 b) => new float3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static float3 max(float3 a, float3 b) => new float3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float length(float3 a) => (float)Math.Sqrt(dot(a, a));
        public static float3 normalize(float3 a) => a / length(a);
    }
}
