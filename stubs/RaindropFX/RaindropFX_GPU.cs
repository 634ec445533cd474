// Stand-in for RaindropFX's RaindropFX_GPU volume component (rain drops on the lens).
using UnityEngine.Rendering;

namespace RaindropFX
{
    public class RaindropFX_GPU : VolumeComponent
    {
        public VolumeParameter<float> StaticSpawnRate = new VolumeParameter<float>(0f);
    }
}
