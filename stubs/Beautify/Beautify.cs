// Stand-in for Beautify HDRP's volume component: the parameters 005 sets (the vignette's blink).
using UnityEngine.Rendering;

namespace BeautifyHDRP
{
    public class Beautify : VolumeComponent, IPostProcessComponent
    {
        public ClampedFloatParameter vignettingBlink = new ClampedFloatParameter(0f, 0f, 1f);

        public bool IsActive() => active;
    }
}
