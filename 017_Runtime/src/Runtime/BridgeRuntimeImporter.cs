/*
 * A MonoBehaviour that imports a model into the scene at the lifecycle point chosen by
 * executionType, or whenever Import is called. Import checks the settings, opens a Bridge, loads
 * textures and materials, then builds meshes one group at a time through MeshImporter. Imported
 * objects are parented under userAsset, and progress events report the fraction of mesh groups
 * done. The bridge is disposed once the scene is built.
 */
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.Events;
using WelmeTor.UnityApp.Common;

namespace WelmeTor.UnityApp.Bridge
{
    public class BridgeRuntimeImporter : MonoBehaviour
    {
        /// <summary>
        /// Chooses which of Awake, Start or OnEnable starts the import; the other two hooks do
        /// nothing.
        /// </summary>
        public RuntimeImporterExecutionType executionType;
        public BridgeModelImportSettings modelImportSettings;
        public string projectPath;
        public GameObject userAsset;
        public UnityEvent OnImportBegin;
        public UnityEvent<float> OnImportProgress;
        public UnityEvent OnImportEnd;

        private async void Awake()
        {
            // Runs before any import hook, so imported objects default to being parented under
            // this component's own GameObject.
            if (userAsset == null) userAsset = gameObject;
            if (executionType == RuntimeImporterExecutionType.Awake)
            {
                await Import();
            }
        }

        private async void Start()
        {
            if (executionType == RuntimeImporterExecutionType.Start)
            {
                await Import();
            }
        }

        private async void OnEnable()
        {
            if (executionType == RuntimeImporterExecutionType.Enable)
            {
                await Import();
            }
        }

        /// <summary>
        /// Imports from the projectPath field.
        /// </summary>
        public async UniTask Import() => await Import(projectPath);

        public async UniTask Import(string importPath)
        {
            // Each missing prerequisite logs an error and returns before any native handle is
            // opened.
            if (modelImportSettings == null || modelImportSettings.modelImportSettings == null)
            {
                Debug.LogError("Bridge Model Import Settings cannot be loaded. Please create one.");
                return;
            }

            var modelSettings = modelImportSettings.modelImportSettings;
            if (modelSettings.materialImporter == null)
            {
                Debug.LogError("Material importer is missing. Please create one.");
                return;
            }

            Bridge b = Bridge.Open(importPath, modelSettings);
            if (b == null)
            {
                Debug.LogError("Model cannot be opened.");
                return;
            }
            try
            {
                // Textures and materials are loaded before the scene is built, so mesh import can
                // look up materials already in the bridge cache.
                b.ReadTextures();
                b.ReadMaterials();
                await BuildScene(b);
                b.Dispose();

                // Outside the editor, a successful import ends by sending "Initialize" to the
                // components on this GameObject.
                if (!Application.isEditor)
                {
                    SendMessage("Initialize");
                }
            }
            finally
            {
                b?.Dispose();
            }
        }

        private async UniTask BuildScene(Bridge bridge)
        {
            // Mesh and GameObject creation needs the main thread, so the rest of the build runs
            // there.
            await UniTask.SwitchToMainThread();
            OnImportBegin?.Invoke();
            MeshImporterContext context = new MeshImporterContext()
            {
                bridge = bridge,
                importedGameObject = (GameObject o) =>
                {
                    o.transform.parent = userAsset.transform;
                    if (o.GetComponent<MeshRenderer>() != null)
                    {
                        o.AddComponent<AutoCombineRenderProxy>();
                    }
                },
                rootGameObject = gameObject,
            };
            await UniTask.Yield();
            var yieldTime = DateTime.Now;
            // Read up front to scale progress; a missing geometry file gives -1 here, and
            // ReadGeometry then yields nothing, so the loop below does not run.
            var meshGroupCount = bridge.ReadGeometryCount();
            var meshGroups = bridge.ReadGeometry();
            int idx = 0;
            foreach (var meshGroup in meshGroups)
            {
                context.meshGroup = meshGroup;
                MeshImporter.Import(context);
                idx += 1;
                // Progress is groups done over the total, so 3 of 12 reports 0.25.
                float prog = (float)idx / (float)meshGroupCount;
                OnImportProgress?.Invoke(prog);
                // Yields at most about once per 200 ms of work, so a large model spreads over
                // frames without yielding after every group.
                if (DateTime.Now.Subtract(yieldTime).TotalMilliseconds > 200)
                {
                    yieldTime = DateTime.Now;
                    await UniTask.Yield();
                }
            }

            // The group is cleared so the context no longer refers to the last mesh after the
            // build ends.
            context.meshGroup = null;
            OnImportEnd?.Invoke();
        }

    }
}
