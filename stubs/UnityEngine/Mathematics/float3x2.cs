// Stand-in for Unity.Mathematics.float3x2: two float3 columns.
namespace Unity.Mathematics
{
    public struct float3x2
    {
        public float3 c0;
        public float3 c1;

        public float3x2(float3 c0, float3 c1) { this.c0 = c0; this.c1 = c1; }
    }
}
