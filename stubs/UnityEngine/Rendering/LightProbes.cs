// Stand-in for UnityEngine.LightProbes: no probes are baked in the stand-in scene, so each position gets the ambient
// probe (RenderSettings' ambient light, here none: zero coefficients) and full occlusion (1, 1, 1, 1: unshadowed).
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class LightProbes : Object
    {
        public static void CalculateInterpolatedLightAndOcclusionProbes(Vector3[] positions, SphericalHarmonicsL2[] lightProbes, Vector4[] occlusionProbes)
        {
            if (positions == null) throw new ArgumentNullException(nameof(positions));
            for (var i = 0; i < positions.Length; i++)
            {
                // Shorter arrays are only partly filled here; Unity throws ArgumentException.
                if (lightProbes != null && i < lightProbes.Length) lightProbes[i] = default(SphericalHarmonicsL2);
                if (occlusionProbes != null && i < occlusionProbes.Length) occlusionProbes[i] = new Vector4(1, 1, 1, 1);
            }
        }
    }
}
