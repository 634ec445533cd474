/*
 * Turns the meshes, cylinders, texts and lights held in bridgeVeldeVo into Unity objects once the
 * base callback reports the end of loading. SceneLoadRoutine processes meshes in slices of about
 * 100 ms and yields a frame between slices so the loading screen can update. ProcessMesh either
 * replaces a mesh group with scaled copies of a matching prefab from assetsMap, or builds one
 * MeshFilter/MeshRenderer object per instance. Every object is filed in Catalog under its type
 * rounded down to the hundred. The built objects wait in lists until AssignChildToParentObject
 * adds marker components and empties the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;

using Battlehub.RTCommon;

using TMPro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

using WelmeTor.UnityApp.AssetsLibrary;
using WelmeTor.UnityApp.Bridge;
using Color = UnityEngine.Color;

using Random = UnityEngine.Random;
using Mesh = UnityEngine.Mesh;
using WelmeTor.UnityApp.BridgeVeldeVo;
using static SimulateSDK;

namespace WelmeTor.UnityApp.Simulation
{
    public class VeldeVoCallback : VeldeVoCallbackBase
    {
        /// <summary>
        /// Objects built from raw meshes; AssignChildToParentObject gives them
        /// AutoCombineRenderProxy and SceneGameObject.
        /// </summary>
        List<GameObject> DefaultMeshList = new List<GameObject>();
        /// <summary>
        /// Text objects; they receive SceneGameObject later.
        /// </summary>
        List<GameObject> DefaultList = new List<GameObject>();
        List<GameObject> PrefabList = new List<GameObject>();
        /// <summary>
        /// Prefab copies that replace meshes; they receive SceneGameObjectInstancer later.
        /// </summary>
        List<GameObject> instanceList = new List<GameObject>();

        /// <summary>
        /// When set, a mesh whose instance matrix is identity has its vertices recentred on the
        /// bounds centre, and its object is placed at that centre.
        /// </summary>
        public bool rebuildMeshInfo;
        public Material waterMaterialTemplate;
        public Material grassMaterialTemplate;

        public GameObject lightPrefab;

        /// <summary>
        /// Keys are the type with its last two digits dropped, for example 8524 becomes 8500. Each
        /// node holds the objects of every type in that hundred.
        /// </summary>
        public readonly SortedDictionary<int, SceneNode> Catalog = new SortedDictionary<int, SceneNode>();

        static readonly int AlbedoColor = Shader.PropertyToID("_AlbedoColor");

        /// <summary>
        /// 100 ms in ticks (100 × 10,000 = 1,000,000). tickEnd starts at MinValue, so Timeout_Met
        /// reports true until a deadline is set.
        /// </summary>
        private const long Timeout = 100 * TimeSpan.TicksPerMillisecond;
        private long tickEnd = long.MinValue;

        public static VeldeVoCallback Instance;

        public bool PMCameraMode = false;
        public bool NoPMModel = false;

        public bool replaceModel = false;

        public GameObject textPrefab;

        public Sim_SceneComponent sceneComponent;

        public VeldeVoAssetsMap assetsMap;

        /// <summary>
        /// Sets the static Instance. The loading screen is opened only in a player build; in the
        /// editor it returns early.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Instance = this;
            
            if(Application.isEditor)
                return;

            LoadingManager.Instance.Open();
            LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Pulling Data", null), -1f);
        }
        
        /// <summary>
        /// The camera input mapping is changed only when PMCameraMode is set, so the scene's
        /// default controls stay otherwise.
        /// </summary>
        private void Start()
        {
            if (PMCameraMode)
                SetVeldeVoMode(PMCameraMode);
        }

        public override void BeforeStart()
        {
            LoadingManager.Instance.Open();
            LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Pulling Data", null), -1f);
        }

        /// <summary>
        /// When NoPMModel is set, no geometry is built and the loading screen simply closes.
        /// Otherwise the scene is built across frames.
        /// </summary>
        public override void AfterEnd()
        {
            if (NoPMModel)
                StartCoroutine(CloseLoadingRoutine());
            else
            {
                StartCoroutine(SceneLoadRoutine());
            }
        }
        
        /// <summary>
        /// Waits two frame ends before closing, which lets pending UI draw first.
        /// </summary>
        IEnumerator CloseLoadingRoutine()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            LoadingManager.Instance.Close();
        }

        /// <summary>
        /// The loop runs only once because it ends with yield break. The one-second wait comes
        /// before any bridge data is read.
        /// </summary>
        IEnumerator SceneLoadRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                // Registers every known type with a null object, so catalog nodes exist even for
                // types that have no geometry.
                foreach (var comType in VeldeVo.Instance.ComTypes)
                    AddToCatalog(comType.Key, null);
                // After each mesh, the deadline is checked; once it passes, the deadline is reset,
                // progress is shown and a frame is yielded. With 500 meshes and 120 processed, the
                // bar shows 120/500, which is 0.24.
                tickEnd = DateTime.UtcNow.Ticks + Timeout;
                int processed = 0;
                foreach (var kvp in bridgeVeldeVo.BridgeMeshes)
                {
                    ProcessMesh(kvp.Value);
                    processed++;
                    if (!Timeout_Met()) continue;
                    tickEnd = DateTime.UtcNow.Ticks + Timeout;
                    LoadingManager.Instance.SetProgress($"{LocalizationExtensions.Localize("Processed Mesh", null)} {processed}/{bridgeVeldeVo.BridgeMeshes.Count}", (float) processed / bridgeVeldeVo.BridgeMeshes.Count);
                    yield return null;
                }
                foreach (var cylinder in bridgeVeldeVo.BridgeCylinders)
                {
                    // Cylinders become mesh groups and use the same time slicing, but they do not
                    // update the progress text.
                    ProcessMesh(CylinderToMesh.ConvertToBridgeMesh(cylinder));
                    if (!Timeout_Met()) continue;
                    tickEnd = DateTime.UtcNow.Ticks + Timeout;
                    yield return null;
                }
                
                // Texts and lights are added without yielding. This assumes there are few of them.
                foreach (var text in bridgeVeldeVo.BridgeTexts)
                {
                    AddTextObject(text);
                }

                foreach (var light in bridgeVeldeVo.BridgeLights)
                {
                    AddLightObject(light);
                }
                // Runs only after every kind of object exists, so that each list is complete
                // before it is tagged and cleared.
                AssignChildToParentObject();
                sceneComponent.FocusUserAssetsContainer();
                // Loads graphic settings from graphicSettings.json in the project folder before
                // the loading screen closes.
                IOC.Resolve<PanelContent_Graphic>().TryLoadSettingsFromPath(Path.Combine(VeldeVoCallback.Instance.bridgeVeldeVo.ProjectDirPath, "graphicSettings.json"));
        
                LoadingManager.Instance.Close();
                yield break;
            }
        }

        public void SetVeldeVoMode(bool pmCameraMode)
        {
            StartCoroutine(InputSetupRoutine(pmCameraMode));
        }

        /// <summary>
        /// Waits four frame ends so the scene input component can be found. This assumes one exists
        /// by then. PM mode gives left mouse for free and orbit movement and Q/E for up/down, and
        /// turns off selection and the grid. Otherwise it gives right mouse and E/Q, and turns
        /// selection and the grid on.
        /// </summary>
        IEnumerator InputSetupRoutine(bool pmCameraMode)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            Sim_SceneComponentInput componentInput = FindObjectOfType<Sim_SceneComponentInput>();
            sceneComponent = componentInput.SceneComponent;

            componentInput.FreeButton = pmCameraMode ? MouseButton.LeftMouse : MouseButton.RightMouse;
            componentInput.OrbitButton = pmCameraMode ? MouseButton.LeftMouse : MouseButton.RightMouse;

            componentInput.MoveUpKey = pmCameraMode ? KeyCode.Q : KeyCode.E;
            componentInput.MoveDownKey = pmCameraMode ? KeyCode.E : KeyCode.Q;

            sceneComponent.CanSelect = !pmCameraMode;
            sceneComponent.IsGridVisible = !pmCameraMode;
        }

        void ProcessMesh(BridgeSingleMaterialMeshGroup meshGroup)
        {
            //CreateMesh
            var bridgeSingleMaterialMesh = meshGroup.SingleMaterialMesh;
            // One mesh is built per group and shared by all of its instances. Bounds are
            // recalculated first because the prefab placement below reads them.
            var mesh = bridgeSingleMaterialMesh.GenerateAsSingleUnityMesh();
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            mesh.RecalculateNormals();
            mesh.Optimize();
            mesh.OptimizeIndexBuffers();
            mesh.OptimizeReorderVertexBuffer();
            //Read the Material

            if (bridgeVeldeVo.BridgeMaterials.TryGetValue(bridgeSingleMaterialMesh.MaterialId, out var bridgeMaterial))
            {
                var albedoMap = bridgeMaterial.AlbedoMap;
                if (albedoMap != null)
                {
                    // The lookup code is the first instance's type joined to the albedo file name
                    // without extension. For example, type 8524 with "Oak.png" gives "8524_Oak".
                    // That one code stands for the whole group.
                    var assetKey = Path.GetFileNameWithoutExtension(albedoMap.FilePath);

                    GameObject prefabObject = assetsMap.GetModelFromCode(string.Format("{0}_{1}", meshGroup.MeshInstances[0].VeldeVoComType, assetKey), out AssetScriptableObjectBase assetScriptableObject);
                    if (prefabObject != null)
                    {
                        for (var i = 0; i < meshGroup.MeshInstances.Count; i++)
                        {
                            BridgeMeshInstance instance = meshGroup.MeshInstances[i];
                            // Uses the bottom centre of the mesh bounds, moved by the instance
                            // matrix, so the prefab stands on the mesh's base.
                            Vector3 instancePosition = instance.Matrix.MultiplyPoint3x4(mesh.bounds.center - new Vector3(0, mesh.bounds.size.y / 2, 0));
                            Quaternion instanceRotation = instance.Matrix.rotation;
                            // Assigning eulerAngles replaces the matrix rotation with a random
                            // turn about Y only.
                            instanceRotation.eulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);
                            // Requires a BoxCollider on the prefab. Its height is used to match
                            // the prefab to the mesh height.
                            float componentSizeY = prefabObject.GetComponent<BoxCollider>().size.y;
                            float heightRatio = mesh.bounds.size.y / componentSizeY;
                            // Example: a mesh 6 high and a collider 2 high give a ratio of 3, so
                            // the uniform scale falls between 2.25 and 3.9.
                            float randomScale = Random.Range(0.75f, 1.3f) * heightRatio;
                            Vector3 instanceScale = new Vector3(randomScale, randomScale, randomScale);

                            var go = Instantiate(prefabObject);
                            go.transform.position = instancePosition;
                            go.transform.rotation = instanceRotation;
                            go.transform.localScale = instanceScale;

                            // Setting parent keeps the world pose that was just assigned.
                            go.transform.parent = GetUserAssetsContainer();

                            instanceList.Add(go);
                            
                            //Read the parent type
                            var VeldeVoComType = instance.VeldeVoComType;
                            // Integer division drops the last two digits.
                            var VeldeVoCatalogType = VeldeVoComType / 100 * 100;
                            //Read the Catalog
                            if (!Catalog.ContainsKey(VeldeVoCatalogType))
                            {
                                Catalog[VeldeVoCatalogType] = new SceneNode(VeldeVoCatalogType, null);
                            }
                            
                            Catalog[VeldeVoCatalogType].PlaceObjectUnder(VeldeVoComType, go);
                        }

                        // A matched prefab replaces the raw mesh entirely, so the fallback below
                        // is skipped.
                        return;
                    }
                }

            }
            
            //No match in Asset dictionary. Use original mesh.
            
            for (var i = 0; i < meshGroup.MeshInstances.Count; i++)
            {
                // Fallback: one plain object per instance, all sharing the same mesh.
                BridgeMeshInstance instance = meshGroup.MeshInstances[i];
                var newGo = new GameObject($"{mesh.name}");
                if (rebuildMeshInfo && instance.Matrix.isIdentity) //Y IS UP
                {
                    Vector3 center = mesh.bounds.center;
                    newGo.transform.position = center;
                    Vector3[] vertices = mesh.vertices;
                    for (int j = 0; j < vertices.Length; j++)
                        vertices[j] = vertices[j] - center;
                    mesh.vertices = vertices;
                }
                else
                {
                    // Position comes from the matrix's translation column, and rotation and scale
                    // are read from the matrix.
                    newGo.transform.SetPositionAndRotation(new Vector3(instance.Matrix[0, 3], instance.Matrix[1, 3], instance.Matrix[2, 3]), instance.Matrix.rotation);
                    newGo.transform.rotation = instance.Matrix.rotation;
                    newGo.transform.localScale = instance.Matrix.lossyScale;
                }

                //Read the parent type
                var VeldeVoComType = instance.VeldeVoComType;
                
                var material = GetUnityMaterial(bridgeSingleMaterialMesh.MaterialId);
                
                var filter = newGo.AddComponent<MeshFilter>();
                filter.sharedMesh = mesh;
                var meshRenderer = newGo.AddComponent<MeshRenderer>();

                // For type 8524, a mostly blue, partly transparent albedo is swapped for the water
                // template. For example, (0.05, 0.3, 0.8, 0.6) matches, while alpha 0.95 does not.
                if (VeldeVoComType == 8524)
                {
                    var color = material.GetColor("_AlbedoColor");
                    
                    if (color.r < 0.1f && color.b > 0.5f && color.a < 0.9f)
                        material = waterMaterialTemplate;
                }
                meshRenderer.sharedMaterial = material;
                
                DefaultMeshList.Add(newGo);

                var VeldeVoCatalogType = VeldeVoComType / 100 * 100;
                //Read the Catalog
                if (!Catalog.ContainsKey(VeldeVoCatalogType))
                {
                    Catalog[VeldeVoCatalogType] = new SceneNode(VeldeVoCatalogType, null);
                }

                Catalog[VeldeVoCatalogType].PlaceObjectUnder(VeldeVoComType, newGo);
                
            }
        }
        
        /// <summary>
        /// Font size is TextSize divided by 100, so 250 becomes 2.5. The colour comes from the
        /// material's albedo colour.
        /// </summary>
        void AddTextObject(BridgeText veldeVoText)
        {
            var mygo = Instantiate(textPrefab, GetUserAssetsContainer());
            var myText = mygo.GetComponentInChildren<TextMeshPro>();
            myText.text = veldeVoText.Text;
            myText.fontSize = (veldeVoText.TextSize / 100f);
            var mtr = GetUnityMaterial(veldeVoText.MaterialId);
            myText.color = mtr.GetColor(AlbedoColor);
            mygo.transform.SetPositionAndRotation(veldeVoText.Position, Quaternion.identity);
            // Forward is set first so the text faces against its normal. Setting right afterwards
            // turns it to follow the baseline, so the order of these two lines matters.
            mygo.transform.forward = -veldeVoText.Normal;
            mygo.transform.right = veldeVoText.Baseline;
            DefaultList.Add(mygo);
            
            AddToCatalog(veldeVoText.VeldeVoComType, mygo);
        }

        /// <summary>
        /// Only the position is taken from the light. The prefab supplies everything else.
        /// </summary>
        void AddLightObject(BridgeLight veldeVoLight)
        {
            var newGo = Instantiate(lightPrefab, GetUserAssetsContainer());
            newGo.transform.position = veldeVoLight.Position;
            PrefabList.Add(newGo);
            
            AddToCatalog(veldeVoLight.VeldeVoComType, newGo);
        }

        /// <summary>
        /// Used with a null object to create a node for a type, and with an object to file it.
        /// </summary>
        void AddToCatalog(int VeldeVoComType, GameObject go)
        {
            var VeldeVoCatalogType = VeldeVoComType / 100 * 100;

            //Read the Catalog
            if (!Catalog.ContainsKey(VeldeVoCatalogType))
            {
                Catalog[VeldeVoCatalogType] = new SceneNode(VeldeVoCatalogType, null);
            }
            Catalog[VeldeVoCatalogType].PlaceObjectUnder(VeldeVoComType, go);
        }
        
        /// <summary>
        /// The lists are cleared after tagging, so a later pass does not add the components to the
        /// same objects twice.
        /// </summary>
        void AssignChildToParentObject()
        {
            foreach (var mc in DefaultMeshList)
            {
                mc.AddComponent<AutoCombineRenderProxy>();
                var dataholder = mc.AddComponent<SceneGameObject>();
                dataholder.assstType = SourceApplication.VeldeVo;
            }

            foreach (var dl in DefaultList)
            {
                var dataholder = dl.AddComponent<SceneGameObject>();
                dataholder.assstType = SourceApplication.VeldeVo;
            }
            foreach (var pl in instanceList)
            {
                var dataholder = pl.AddComponent<SceneGameObjectInstancer>();
                dataholder.assstType = SourceApplication.VeldeVo;
            }

            DefaultMeshList.Clear();
            DefaultList.Clear();
            instanceList.Clear();
        }

        bool Timeout_Met()
        {
            // Uses a strict comparison, so the slice ends only once the deadline tick has passed.
            return DateTime.UtcNow.Ticks > tickEnd;
        }

        Transform GetUserAssetsContainer()
        {
            // Every created object is parented to the runtime manager's shared user asset
            // container.
            return Sim_RuntimeManager.UserAssetsContainer;
        }
    }
}
