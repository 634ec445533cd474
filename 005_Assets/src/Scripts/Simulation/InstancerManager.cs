/*
 * Keeps a shared registry of prefab clones and switches each prefab between ordinary mesh
 * rendering and GPU Instancer rendering, depending on how many of its clones are live.
 * MakeSureSceneGameObject registers each clone in the static allAssets table, keyed by the
 * prefab's instance ID. AddInstancerIfNeed and RemoveInstancerIfNeed compare that entry's child
 * count with userInstancerNum to create or tear down a runtime prefab prototype. Editor delete and
 * restore events from ExposeToEditor feed the same two methods. A separate path scatters detail
 * instances over a collider with downward raycasts and hands their matrices straight to the
 * instancer.
 */
using System.Collections;
using System.Collections.Generic;
using GPUInstancer;
using Battlehub.RTCommon;
using UnityEngine;
using WelmeTor.UnityApp.AssetsLibrary;
using System.Linq;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// The negative execution order runs this Awake before default-order scripts, so Instance and
    /// prefabManager are set before their Awake or Start code reads them.
    /// </summary>
    [DefaultExecutionOrder(-99)]
    public class InstancerManager : MonoBehaviour
    {
        private void Awake()
        {
            // A later InstancerManager's Awake replaces this reference, so only one manager per
            // run is expected.
            Instance = this;
            // This overwrites any inspector assignment with the component on this same GameObject,
            // or with null if there is none.
            this.prefabManager = GetComponent<GPUInstancerPrefabManager>();
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.F2))
            {
                this.ToggleInfo();
            }
            if (Input.GetKeyUp(KeyCode.F3))
            {
                // Disabling the prefab manager stops GPU-instanced drawing for every prototype at
                // once, without touching the registry.
                this.prefabManager.enabled = !this.prefabManager.enabled;
                Debug.Log(this.prefabManager.enabled);
            }
        }

        private void ToggleInfo()
        {
            this.info.enabled = !this.info.enabled;
        }

        public void OnDestroying(ExposeToEditor exposeToEditor)
        {
        }

        public void OnEnabled(ExposeToEditor exposeToEditor)
        {
        }

        public void OnDisabled(ExposeToEditor exposeToEditor)
        {
        }

        public void OnMarkAsDestroyedChanged(ExposeToEditor exposeToEditor)
        {
        }

        /// <summary>
        /// The argument must be a SceneGameObjectInstancer, because the cast result is dereferenced
        /// unchecked in the restore branch. A true MarkAsDestroyed drops the clone from instancing,
        /// and a false one puts it back.
        /// </summary>
        public void OnMarkAsDestroyedChanging(ExposeToEditor exposeToEditor)
        {
            SceneGameObjectInstancer sceneGameObjectInstancer = exposeToEditor as SceneGameObjectInstancer;
            bool markAsDestroyed = exposeToEditor.MarkAsDestroyed;
            if (markAsDestroyed)
            {
                this.RemoveInstancerIfNeed(sceneGameObjectInstancer);
            }
            else
            {
                long key = sceneGameObjectInstancer.templateInstanceID;
                // The Contains check keeps a restored clone from being listed twice when it was
                // never removed from Children.
                if (key != long.MaxValue && !allAssets[key].Children.Contains(sceneGameObjectInstancer))
                {
                    allAssets[key].Children.Add(sceneGameObjectInstancer);
                }
                // Passing a null template is allowed because AddInstancerIfNeed does not read it.
                this.AddInstancerIfNeed(sceneGameObjectInstancer, null);
            }
        }

        public SceneGameObjectInstancer InstantiateInstancer(GameObject prefab, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent, SourceApplication sourceApplication = SourceApplication.Simulation, ModelTemplate template = null)
        {
            GameObject gameObject = Object.Instantiate<GameObject>(prefab, parent);
            gameObject.transform.SetPositionAndRotation(position, rotation);
            gameObject.transform.localScale = scale;
            // The clone must be registered first, because AddInstancerIfNeed reads the prefab's
            // entry and counts this clone among its children.
            SceneGameObjectInstancer sceneGameObjectInstancer = MakeSureSceneGameObject(prefab, gameObject, sourceApplication);
            this.AddInstancerIfNeed(sceneGameObjectInstancer, template);
            return sceneGameObjectInstancer;
        }

        public void InstantiateInstancers(GameObject prefab, List<TransformValue> transforms, Transform parent, SourceApplication sourceApplication = SourceApplication.Simulation, ModelTemplate template = null)
        {
            List<GameObject> list = new List<GameObject>();
            // Each entry gives one clone, placed as in InstantiateInstancer: world position and
            // rotation, then local scale.
            foreach (TransformValue transformValue in transforms)
            {
                GameObject gameObject = Object.Instantiate<GameObject>(prefab, parent);
                gameObject.transform.SetPositionAndRotation(transformValue.position, transformValue.rotation);
                gameObject.transform.localScale = transformValue.scale;
                list.Add(gameObject);
            }
        }

        public static SceneGameObjectInstancer MakeSureSceneGameObject(GameObject prefab, GameObject sceneObject, SourceApplication sourceApplication)
        {
            // GetInstanceID returns an int, so the widened key can never equal long.MaxValue, the
            // value the other methods treat as having no template.
            long instanceID = prefab.GetInstanceID();
            if (!allAssets.ContainsKey(instanceID))
            {
                allAssets[instanceID] = new SceneObjectRecord(prefab);
            }
            SceneGameObjectInstancer sceneGameObjectInstancer;
            // An object that already carries the component keeps its stored templateInstanceID and
            // type. It is still added under this prefab's key.
            if (!sceneObject.TryGetComponent<SceneGameObjectInstancer>(out sceneGameObjectInstancer))
            {
                sceneGameObjectInstancer = sceneObject.AddComponent<SceneGameObjectInstancer>();
                sceneGameObjectInstancer.templateInstanceID = instanceID;
                sceneGameObjectInstancer.assstType = sourceApplication;
            }
            // The add is unconditional, so calling this twice for one object lists it twice and
            // inflates the count used for the render switch.
            allAssets[instanceID].Children.Add(sceneGameObjectInstancer);
            return sceneGameObjectInstancer;
        }

        public void AddInstancerIfNeed(SceneGameObjectInstancer instancer, ModelTemplate template)
        {
            long instanceID = instancer.templateInstanceID;
            if (!(instanceID == long.MaxValue))
            {
                // The count already includes this instancer. With userInstancerNum 6, clones 1 to
                // 6 keep mesh rendering, and the 7th (count 7) switches to GPU rendering.
                if (allAssets[instanceID].Children.Count <= this.userInstancerNum)
                {
                    instancer.SetName(allAssets[instanceID].SceneObject.name + "_UnityMeshRender_" + allAssets[instanceID].Children.Count.ToString(), false);
                }
                else
                {
                    instancer.SetName(allAssets[instanceID].SceneObject.name + "_GPUIRender_" + allAssets[instanceID].Children.Count.ToString(), false);
                    List<GameObject> list = new List<GameObject>();
                    // Only the crossing into GPU mode builds the prototype. The prototype is
                    // defined from the registered prefab, not the clone, and is configured for
                    // runtime add and remove with automatic transform updates.
                    if (allAssets[instanceID].Prototype == null)
                    {
                        GPUInstancerPrefabPrototype gpuinstancerPrefabPrototype = GPUInstancerAPI.DefineGameObjectAsPrefabPrototypeAtRuntime(this.prefabManager, allAssets[instanceID].SceneObject, false);
                        gpuinstancerPrefabPrototype.enableRuntimeModifications = true;
                        gpuinstancerPrefabPrototype.autoUpdateTransformData = true;
                        gpuinstancerPrefabPrototype.addRemoveInstancesAtRuntime = true;
                        gpuinstancerPrefabPrototype.addRuntimeHandlerScript = true;
                        gpuinstancerPrefabPrototype.frustumOffset = 0f;
                        gpuinstancerPrefabPrototype.minCullingDistance = 30f;
                        gpuinstancerPrefabPrototype.useCustomShadowDistance = true;
                        gpuinstancerPrefabPrototype.maxDistance = 2000f;
                        gpuinstancerPrefabPrototype.shadowDistance = 1000f;
                        gpuinstancerPrefabPrototype.cullShadows = true;
                        allAssets[instanceID].Prototype = gpuinstancerPrefabPrototype;
                        // All earlier children are renamed and collected so they join the
                        // prototype together with this one. The instancer itself is left out here
                        // and appended below, so it is not added twice.
                        foreach (SceneGameObject sceneGameObject in allAssets[instanceID].Children)
                        {
                            sceneGameObject.SetName(sceneGameObject.name.Replace("_UnityMeshRender_", "_GPUIRender_"), false);
                            if (sceneGameObject != instancer)
                            {
                                list.Add(sceneGameObject.gameObject);
                            }
                        }
                    }
                    // Once a prototype exists, each later call adds only this one clone.
                    list.Add(instancer.gameObject);
                    GPUInstancerAPI.AddInstancesToPrefabPrototypeAtRuntime(this.prefabManager, allAssets[instanceID].Prototype, list);
                }
            }
        }

        /// <summary>
        /// The clone leaves Children whatever it was rendered with, but only a GPU-rendered clone,
        /// identified by its GPUInstancerPrefab component, triggers instancer cleanup.
        /// </summary>
        public void RemoveInstancerIfNeed(SceneGameObjectInstancer instancer)
        {
            long key = instancer.templateInstanceID;
            if (!(key == long.MaxValue))
            {
                allAssets[key].Children.Remove(instancer);
                GPUInstancerPrefab component = instancer.GetComponent<GPUInstancerPrefab>();
                if (component != null)
                {
                    GPUInstancerAPI.RemovePrefabInstance(this.prefabManager, component, true);
                    // The component's GetComponent call returns that same component, so the
                    // clone's own instancer marker is destroyed.
                    Object.Destroy(component.GetComponent<GPUInstancerPrefab>());
                    // Dropping back to the threshold demotes the whole prefab. For example, 7
                    // children minus one leaves 6, so the remaining clones are renamed, removed
                    // from the manager, and the prototype is discarded.
                    if (allAssets[key].Children.Count <= this.userInstancerNum && allAssets[key].Prototype != null)
                    {
                        foreach (SceneGameObject sceneGameObject in allAssets[key].Children)
                        {
                            sceneGameObject.SetName(sceneGameObject.name.Replace("_GPUIRender_", "_UnityMeshRender_"), false);
                            GPUInstancerAPI.RemovePrefabInstance(this.prefabManager, sceneGameObject.GetComponent<GPUInstancerPrefab>(), true);
                        }
                        Debug.Log("Remove Prototype <" + allAssets[key].SceneObject.name + ">");
                        GPUInstancerAPI.RemovePrototypeAtRuntime(this.prefabManager, allAssets[key].Prototype);
                        allAssets[key].Prototype = null;
                    }
                    if (allAssets[key].Children.Count == 0)
                    {
                        allAssets[key].Prototype = null;
                    }
                }
            }
        }

        /// <summary>
        /// As an iterator, the body runs only while the result is enumerated. It yields after every
        /// grid cell, so stepping it once per frame spreads the raycasts out, and the prototype
        /// upload at the end happens only after the last step. Spacing must be positive, or the
        /// loops never advance.
        /// </summary>
        public IEnumerable CreateDetailAsync(GameObject sourceObject, GameObject prefabObject, float spacing)
        {
            Collider collider;
            if (!sourceObject.TryGetComponent<Collider>(out collider))
            {
                // The added MeshCollider supplies the bounds and the only collider that hits are
                // kept from.
                collider = sourceObject.AddComponent<MeshCollider>();
            }
            Bounds bounds = collider.bounds;
            // The sampling grid is widened to whole units. For example, x bounds of -2.3 to 3.7
            // with spacing 1 give columns at -3 through 4, eight in all.
            Vector2 min = new Vector2(Mathf.FloorToInt(bounds.min.x), Mathf.FloorToInt(bounds.min.z));
            Vector2 max = new Vector2(Mathf.CeilToInt(bounds.max.x), Mathf.CeilToInt(bounds.max.z));
            int num = Mathf.CeilToInt(bounds.max.y);
            List<Matrix4x4> particleGenList = new List<Matrix4x4>();
            for (float num2 = min.x; num2 <= max.x; num2 += spacing)
            {
                for (float num3 = min.y; num3 <= max.y; num3 += spacing)
                {
                    // Rays start at the rounded-up top of the bounds and are filtered to this
                    // collider, so other objects on LayerMask do not block or produce samples.
                    IEnumerable<RaycastHit> hits = Physics.RaycastAll(new Ray(new Vector3(num2, num, num3), Vector3.down), 10000f, this.LayerMask).Where(c => c.collider == collider);
                    if (hits != null && hits.Any())
                    {
                        RaycastHit rch = hits.FirstOrDefault();
                        Vector3 point = rch.point;
                        // The jitter of up to half the spacing on x and z keeps the hit's height,
                        // so the jittered point is not re-projected onto the surface.
                        Vector3 position = new Vector3(point.x + Random.Range(-spacing / 2f, spacing / 2f), point.y, point.z + Random.Range(-spacing / 2f, spacing / 2f));
                        Quaternion rotation = Quaternion.LookRotation(Vector3.Cross(rch.normal, Vector3.Cross(sourceObject.transform.forward, rch.normal)));
                        // Assigning eulerAngles replaces the whole rotation, so each instance ends
                        // with only a random yaw around world up.
                        rotation.eulerAngles = new Vector3(0f, Random.Range(0f, 360f), 0f);
                        // Each axis is scaled independently between 0.5 and 1.5, so instances are
                        // generally non-uniform.
                        Matrix4x4 item = Matrix4x4.TRS(position, rotation, new Vector3(Random.Range(0.5f, 1.5f), Random.Range(0.5f, 1.5f), Random.Range(0.5f, 1.5f)));
                        particleGenList.Add(item);
                    }
                    yield return null;
                }
            }
            // The first call for a prefab defines its prototype and stores this list. Later calls
            // append, so the detail set grows with every call.
            if (!this.detailPrototypes.ContainsKey(prefabObject))
            {
                GPUInstancerPrefabPrototype gpuinstancerPrefabPrototype = GPUInstancerAPI.DefineGameObjectAsPrefabPrototypeAtRuntime(this.prefabManager, prefabObject, true);
                gpuinstancerPrefabPrototype.enableRuntimeModifications = true;
                // Transform updates are off because positions come only from the uploaded
                // matrices, not from scene objects.
                gpuinstancerPrefabPrototype.autoUpdateTransformData = false;
                gpuinstancerPrefabPrototype.addRemoveInstancesAtRuntime = true;
                gpuinstancerPrefabPrototype.maxDistance = 100f;
                gpuinstancerPrefabPrototype.frustumOffset = 0f;
                this.detailPrototypes[prefabObject] = gpuinstancerPrefabPrototype;
                this.detailMatrices[prefabObject] = particleGenList;
            }
            else
            {
                this.detailMatrices[prefabObject].AddRange(particleGenList);
            }
            Matrix4x4[] array = this.detailMatrices[prefabObject].ToArray();
            Debug.Log("Instance Count : " + array.Length.ToString());
            // The full accumulated matrix array is uploaded each time, and the instance count is
            // set to match, so earlier and new details all render.
            GPUInstancerUtility.InitializeWithMatrix4x4Array(this.prefabManager, this.detailPrototypes[prefabObject], array);
            GPUInstancerAPI.SetInstanceCount(this.prefabManager, this.detailPrototypes[prefabObject], array.Length);
        }

        /// <summary>
        /// This table is static, so it is shared by every manager and persists across scene loads
        /// until cleared. Each record holds the prefab, its live clones and, while in GPU mode, its
        /// prototype.
        /// </summary>
        public static Dictionary<long, SceneObjectRecord> allAssets = new Dictionary<long, SceneObjectRecord>();

        /// <summary>
        /// This is the number of clones per prefab that stay on ordinary mesh rendering before the
        /// prefab switches to GPU instancing.
        /// </summary>
        public int userInstancerNum = 6;
        private Dictionary<GameObject, GPUInstancerPrefabPrototype> detailPrototypes = new Dictionary<GameObject, GPUInstancerPrefabPrototype>();
        /// <summary>
        /// The accumulated detail matrices per prefab, kept so that each CreateDetailAsync run
        /// re-uploads all of them.
        /// </summary>
        private Dictionary<GameObject, List<Matrix4x4>> detailMatrices = new Dictionary<GameObject, List<Matrix4x4>>();
        public static InstancerManager Instance;
        public GPUInstancerGUIInfo info;
        public GPUInstancerPrefabManager prefabManager;
        public LayerMask LayerMask;
    }
}
