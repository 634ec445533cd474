// Stand-in for HDRP's RayCastingMode.
namespace UnityEngine.Rendering.HighDefinition
{
    public enum RayCastingMode
    {
        RayMarching,
        RayTracing,
        Mixed,
    }
}
