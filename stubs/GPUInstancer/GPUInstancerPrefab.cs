// Stand-in for GPU Instancer's prefab component: marks a GameObject as an instance of a prototype.
using UnityEngine;

namespace GPUInstancer
{
    public class GPUInstancerPrefab : MonoBehaviour
    {
        public GPUInstancerPrefabPrototype prefabPrototype;
    }
}
