/*
 * On start, writes a small per-material vector into the "_ZFightingVertexOffset" shader property
 * for every mesh renderer under this object. It then handles each test map in turn. Active
 * children of the map's root that have a mesh filter are turned into position, rotation and
 * uniform-scale entries and then hidden. The resulting list goes to the instancer manager together
 * with the map's prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class TestSceneGameObject : MonoBehaviour
    {
        public List<TestMap> testMaps;

        private static readonly int ZFightingVertexOffset = Shader.PropertyToID("_ZFightingVertexOffset");

        private void Start()
        {
            // Passing true also reaches inactive children; a material shared by several renderers
            // is simply set again to the same value.
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                MeshRenderer meshRenderer = child.GetComponent<MeshRenderer>();
                if (meshRenderer == null)
                {
                    continue;
                }

                foreach (Material material in meshRenderer.sharedMaterials)
                {
                    int id = Mathf.Abs(material.GetInstanceID());
                    // Each component lies in [0, 0.001) and depends only on the material's
                    // instance ID.
                    Vector3 offset = new Vector3(id * 2.73356f % 0.001f, id * 3.23256f % 0.001f, id * 2.53296f % 0.001f);
                    material.SetVector(ZFightingVertexOffset, offset);
                }
            }

            foreach (TestMap testMap in testMaps)
            {
                List<TransformValue> transforms = new List<TransformValue>();
                // Only active children are collected here.
                foreach (Transform item in testMap.root.GetComponentsInChildren<Transform>(false))
                {
                    MeshFilter meshFilter = item.GetComponent<MeshFilter>();
                    if (meshFilter == null)
                    {
                        continue;
                    }

                    Mesh mesh = meshFilter.mesh;
                    float prefabHeight = testMap.prefab.GetComponent<BoxCollider>().size.y;
                    // For example, mesh height 2 with local y scale 1.5 against a prefab collider
                    // height of 3 gives a scale of 1, applied on all three axes.
                    float scale = mesh.bounds.size.y * item.localScale.y / prefabHeight;
                    Vector3 scaleVector = new Vector3(scale, scale, scale);
                    transforms.Add(new TransformValue(item.position, item.rotation, scaleVector));
                    item.gameObject.SetActive(false);
                }

                // One call per map, with all of that map's collected transforms.
                InstancerManager.Instance.InstantiateInstancers(testMap.prefab, transforms, Sim_RuntimeManager.UserAssetsContainer, SourceApplication.Simulation, null);
            }
        }
    }
}
