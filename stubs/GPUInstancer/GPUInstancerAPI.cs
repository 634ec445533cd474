// Stand-in for GPU Instancer's API: defines prototypes at runtime, adds and removes their instances, sets up terrain details.
using System.Collections.Generic;
using UnityEngine;

namespace GPUInstancer
{
    public static class GPUInstancerAPI
    {
        public static GPUInstancerPrefabPrototype DefineGameObjectAsPrefabPrototypeAtRuntime(GPUInstancerPrefabManager manager, GameObject prototypeGameObject, bool attachPrefabInstancerScript = true)
        {
            GPUInstancerPrefabPrototype prototype = ScriptableObject.CreateInstance<GPUInstancerPrefabPrototype>();
            prototype.prefabObject = prototypeGameObject;
            prototype.name = prototypeGameObject.name;
            manager.prototypeList.Add(prototype);
            manager.instances[prototype] = new List<GPUInstancerPrefab>();
            return prototype;
        }

        public static void AddInstancesToPrefabPrototypeAtRuntime(GPUInstancerPrefabManager manager, GPUInstancerPrefabPrototype prototype, IEnumerable<GameObject> instances)
        {
            foreach (GameObject go in instances)
            {
                GPUInstancerPrefab prefab = go.GetComponent<GPUInstancerPrefab>() ?? go.AddComponent<GPUInstancerPrefab>();
                prefab.prefabPrototype = prototype;
                if (!manager.instances[prototype].Contains(prefab)) manager.instances[prototype].Add(prefab); // an instance is drawn once
            }
        }

        public static void RemovePrefabInstance(GPUInstancerPrefabManager manager, GPUInstancerPrefab prefabInstance, bool setRenderersEnabled = true)
        {
            if (prefabInstance == null || prefabInstance.prefabPrototype == null) return;
            if (manager.instances.TryGetValue(prefabInstance.prefabPrototype, out List<GPUInstancerPrefab> list)) list.Remove(prefabInstance);
        }

        public static void RemovePrototypeAtRuntime(GPUInstancerPrefabManager manager, GPUInstancerPrefabPrototype prototype)
        {
            manager.prototypeList.Remove(prototype);
            manager.instances.Remove(prototype);
            manager.matrices.Remove(prototype);
        }

        public static void SetInstanceCount(GPUInstancerPrefabManager manager, GPUInstancerPrefabPrototype prototype, int count)
        {
            if (manager.matrices.TryGetValue(prototype, out Matrix4x4[] m) && m.Length != count) System.Array.Resize(ref m, count);
            manager.matrices[prototype] = m ?? new Matrix4x4[count];
        }

        public static void SetupManagerWithTerrain(GPUInstancerDetailManager manager, Terrain terrain)
        {
            manager.terrain = terrain;
            manager.prototypeList.Clear();
            int layers = terrain != null && terrain.terrainData != null && terrain.terrainData.detailPrototypes != null ? terrain.terrainData.detailPrototypes.Length : 0;
            for (int i = 0; i < layers; i++)
            {
                GPUInstancerDetailPrototype prototype = ScriptableObject.CreateInstance<GPUInstancerDetailPrototype>();
                prototype.detailPrototypeIndex = i;
                manager.prototypeList.Add(prototype);
            }
        }

        public static void InitializeGPUInstancer(GPUInstancerManager manager, bool forceNew = true, bool singleCamera = false)
        {
            manager.isInitialized = true;
        }
    }
}
