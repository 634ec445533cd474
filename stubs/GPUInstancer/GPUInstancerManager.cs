// Stand-in for GPU Instancer's manager: the prototypes it draws (no GPU drawing here: it holds the instances).
using System.Collections.Generic;
using UnityEngine;

namespace GPUInstancer
{
    public class GPUInstancerManager : MonoBehaviour
    {
        public List<GPUInstancerPrototype> prototypeList = new List<GPUInstancerPrototype>();
        public bool isOcclusionCulling = true;
        public bool isInitialized;
        public bool isFrustumCulling = true;
    }
}
