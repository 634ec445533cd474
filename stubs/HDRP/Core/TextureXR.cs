// Stand-in for SRP core's TextureXR: the slice count and dimension of XR render targets (one 2D slice without XR).
namespace UnityEngine.Rendering
{
    public static class TextureXR
    {
        public static int slices => 1;
        public static TextureDimension dimension => TextureDimension.Tex2D;
    }
}
