// Stand-in for GPU Instancer's prototype: what is drawn and how far.
using UnityEngine;

namespace GPUInstancer
{
    public class GPUInstancerPrototype : ScriptableObject
    {
        public GameObject prefabObject;
        public float maxDistance = 500f;
        public float minCullingDistance;
        public float frustumOffset;
        public bool isShadowCasting = true;
        public bool useCustomShadowDistance;
        public float shadowDistance;
        public bool cullShadows;
    }
}
