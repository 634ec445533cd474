// Stand-in for GPU Instancer's utility: sets a prototype's instance transforms from matrices.
using UnityEngine;

namespace GPUInstancer
{
    public static class GPUInstancerUtility
    {
        public static void InitializeWithMatrix4x4Array(GPUInstancerPrefabManager manager, GPUInstancerPrefabPrototype prototype, Matrix4x4[] matrices)
        {
            manager.matrices[prototype] = (Matrix4x4[])matrices.Clone();
        }
    }
}
