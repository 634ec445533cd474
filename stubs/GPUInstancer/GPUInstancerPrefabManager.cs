// Stand-in for GPU Instancer's prefab manager: the instances registered for each prefab prototype.
using System.Collections.Generic;
using UnityEngine;

namespace GPUInstancer
{
    public class GPUInstancerPrefabManager : GPUInstancerManager
    {
        public readonly Dictionary<GPUInstancerPrefabPrototype, List<GPUInstancerPrefab>> instances = new Dictionary<GPUInstancerPrefabPrototype, List<GPUInstancerPrefab>>();
        public readonly Dictionary<GPUInstancerPrefabPrototype, Matrix4x4[]> matrices = new Dictionary<GPUInstancerPrefabPrototype, Matrix4x4[]>();
    }
}
