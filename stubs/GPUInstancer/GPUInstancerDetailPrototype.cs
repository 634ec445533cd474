// Stand-in for GPU Instancer's detail prototype (a terrain detail layer).
namespace GPUInstancer
{
    public class GPUInstancerDetailPrototype : GPUInstancerPrototype
    {
        public bool useCustomHealthyDryNoiseTexture;
        public int detailPrototypeIndex;
    }
}
