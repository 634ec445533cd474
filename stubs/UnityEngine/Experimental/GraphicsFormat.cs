// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat: the formats the project names.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4, R16G16B16A16_SFloat = 48 }
}
