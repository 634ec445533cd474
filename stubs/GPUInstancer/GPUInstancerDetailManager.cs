// Stand-in for GPU Instancer's detail manager: one detail prototype per detail layer of a terrain.
namespace GPUInstancer
{
    public class GPUInstancerDetailManager : GPUInstancerManager
    {
        public UnityEngine.Terrain terrain;
    }
}
