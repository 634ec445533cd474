/*
 * Creates scene instances from each stored GPU instance template's per-mesh matrices, parented
 * under this object, and then registers its descendant objects as scene objects, skipping ones
 * named as templates.
 */
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// Before Play/Setup, call InstanceTemplateMeshes()
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class UserAssetRoot : MonoBehaviour
    {
        public GameObject gpuInstanceTemplatesRoot;
        public List<GPUInstances> gpuInstanceTemplates = new();

        private void Awake()
        {
        }

        private void InstanceTemplateMeshes()
        {
            foreach (var gpuInstanceTemplate in gpuInstanceTemplates)
            {
                GameObject instanceTemplate = gpuInstanceTemplate.template.gameObject;

                for (int j = 0; j < gpuInstanceTemplate.meshInstanceInfos.Length; j++)
                {
                    var info = gpuInstanceTemplate.meshInstanceInfos[j];
                    // Position is read from the matrix's fourth column, so a matrix with m03=5,
                    // m13=0, m23=2 places the instance at (5, 0, 2).
                    Vector3 pos = new Vector3(info.Matrix[0, 3], info.Matrix[1, 3], info.Matrix[2, 3]);
                    Quaternion rot = info.Matrix.rotation;
                    Vector3 scale = info.Matrix.lossyScale;

                    // Parenting to this transform puts each new instance under this object, so the
                    // child scan below also covers it.
                    var instance = InstancerManager.Instance.InstantiateInstancer(instanceTemplate, pos, rot, scale,
                        transform, SourceApplication.Revit, null);
                    // Appending the index keeps names distinct within one template, so the third
                    // matrix gives "_2".
                    instance.SetName(instance.name + "_" + j, false);
                }
            }
            // Passing true includes inactive children, and the list also holds this object's own
            // transform.
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name.EndsWith("_Template") || t.name.EndsWith("_Templates")) continue;
                InstancerManager.MakeSureSceneGameObject(null, t.gameObject, SourceApplication.Revit);
            }
        }
    }
}
