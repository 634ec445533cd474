// Stand-in for the UMod runtime's ModHost: loads one mod from its folder in a ModDirectory (name info, assemblies,
// bundle, settings), makes the mod's host context (the 016 interfaces) and hands it to ModContextProvider and to the
// mod's ModScripts, relinks the mod's linked scripts (the linker of 015), sends OnModLoaded/OnModUpdate/OnModUnload.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UMod.Interface.Runtime;
using UMod.Shared;
using UMod.Shared.AssetSharing;
using UMod.Shared.Linker;
using UMod.Shared.Resources;
using UnityEngine;

namespace UMod
{
    public class ModHost : MonoBehaviour, IModHost
    {
        private static readonly List<ModHost> loadedHosts = new List<ModHost>();

        private readonly List<Assembly> assemblies = new List<Assembly>();
        private readonly List<ModScript> scripts = new List<ModScript>();
        private readonly HashSet<ModScriptBehaviour> loadedBehaviours = new HashSet<ModScriptBehaviour>();
        private ModNameInfo nameInfo;
        private ModBundleResource bundle;
        private string[] referenceNames = new string[0];
        internal HostContext context;

        public bool IsModLoaded { get; private set; }
        public bool HasAssets => Bundle != null && Bundle.GetAllAssetNames().Length > 0;
        /// <summary>The folder the mod was loaded from.</summary>
        public string CurrentModPath { get; private set; }
        public IModInfo CurrentMod { get; private set; }
        public ModIdentity Identity { get; private set; }
        public IModAssets Assets => context.assets;
        public IModScenes Scenes => context.scenes;
        public IModSettings Settings { get; private set; }
        public IModReferences References => new ModReferences(loadedHosts.Where(h => referenceNames.Contains(h.nameInfo.ModName)));
        public IList<Assembly> Assemblies => assemblies.AsReadOnly();

        internal AssetBundle Bundle => bundle?.Bundle;
        internal IModSecurity Security => context.security;

        /// <summary>The assets the game shares with all its mods (GameAssets of each mod's context).</summary>
        public static void RegisterGameAsset(string guid, string path, UnityEngine.Object asset) => GameAssets.Shared.Register(guid, path, asset);

        /// <summary>Loads the named mod of the directory; null (and an error in the log) when the folder holds no such mod.</summary>
        public static ModHost Load(ModDirectory directory, string modName, bool allowAssets = true, bool allowScenes = true)
        {
            if (!directory.HasMod(modName))
            {
                Debug.LogError("No mod '" + modName + "' in " + directory.DirectoryPath);
                return null;
            }
            InitializeRuntime();
            ModHost host = new GameObject("ModHost " + modName).AddComponent<ModHost>();
            host.LoadFrom(directory.GetModPath(modName).LocalPath, allowAssets, allowScenes);
            return host;
        }

        // What UMod sets up once: the linker's handlers and the callbacks through which the shared code reaches the host.
        private static void InitializeRuntime()
        {
            if (ModLinker.HasInitializedHandlers) return;
            ModLinker.InitializeHandlers();
            ModContextProvider.OnRuntimeRequestHostContext = type => loadedHosts.FirstOrDefault(h => h.assemblies.Contains(type.Assembly))?.context;
            TypeReference.onLinkAssembly = type => type.Assembly;
            TypeReference.onLinkRequest = (identity, reference) => loadedHosts.FirstOrDefault(h => h.Identity.Equals(identity))?.CreateLinkInstance(reference);
            GameAssetReference.OnResolveReference = guid => GameAssets.Shared.FindWithGUID(guid)?.GetLoadedAsset();
        }

        private void LoadFrom(string path, bool allowAssets, bool allowScenes)
        {
            CurrentModPath = path;
            nameInfo = new ModNameInfo();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(path, ModDirectory.InfoFile))))
                nameInfo.OnModDeserialize(reader);
            CurrentMod = ModInfo.Read(Path.Combine(path, ModDirectory.InfoFile));
            Identity = new ModIdentity(nameInfo.ModName, Guid.NewGuid().ToString());

            string file = Path.Combine(path, ModDirectory.AssembliesFile);
            if (File.Exists(file))
            {
                ModAssemblyInfoResource info = new ModAssemblyInfoResource();
                ReadResource(info, file);
                foreach (ModAssemblyEntry entry in info.Assemblies.Where(e => e.AssemblyImage != null))
                    assemblies.Add(entry.AssemblySymbolsImage != null ? Assembly.Load(entry.AssemblyImage, entry.AssemblySymbolsImage) : Assembly.Load(entry.AssemblyImage));
            }

            file = Path.Combine(path, ModDirectory.BundleFile);
            if (File.Exists(file))
            {
                bundle = new ModBundleResource();
                ReadResource(bundle, file);
                if (bundle.LoadException != null) Debug.LogError("Mod bundle not read: " + bundle.LoadException.Message);
            }

            ModSettings settings = new ModSettings();
            file = Path.Combine(path, ModDirectory.SettingsFile);
            if (File.Exists(file))
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                    ((IModSerialize)settings).OnModDeserialize(reader);
            Settings = new ModSettingsProvider(settings);

            file = Path.Combine(path, ModDirectory.ReferencesFile);
            if (File.Exists(file)) referenceNames = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).Select(l => l.Trim()).ToArray();

            context = new HostContext(this, null, GameAssets.Shared, null, new ModSecurity(allowAssets, allowScenes),
                new ModPersistentData(Path.Combine(Application.persistentDataPath, nameInfo.ModName + ".moddata")), new ModDebug(nameInfo.ModName));
            context.assets = new ModAssets(this);
            context.scenes = new ModScenes(this);
            loadedHosts.Add(this);
            IsModLoaded = true;

            // The mod's ModScripts: made by the host, given the context through their bridge field, then told the mod is loaded.
            FieldInfo bridge = typeof(ModScript).GetField(HostContext.bridgeFieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(ModScript).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                ModScript script = (ModScript)Activator.CreateInstance(type, true);
                bridge.SetValue(script, context);
                scripts.Add(script);
            }
            foreach (ModScript script in scripts) script.OnModLoaded();
        }

        private static void ReadResource(ModArchiveResource resource, string file)
        {
            using (FileStream stream = File.OpenRead(file))
                ModArchiveOperation.RunToEnd(resource.ModReadFromArchive(stream, new ModArchiveOperation(stream.Length, false)));
        }

        /// <summary>Rebuilds the mod scripts that the mod's object holds as links (LinkBehaviours), as UMod does when it spawns it.</summary>
        public void Relink(GameObject modObject, bool isSceneLink = true)
        {
            foreach (Transform t in modObject.GetComponentsInChildren<Transform>(true))
            {
                ModObjectIdentity identity = t.GetComponent<ModObjectIdentity>() ?? t.gameObject.AddComponent<ModObjectIdentity>();
                identity.ModIdentity = Identity;
            }
            ModLinker.PreRelinkModObject(modObject, true);
            ModLinker.RelinkModObject(modObject, isSceneLink, true);
        }

        private object CreateLinkInstance(TypeReference reference)
        {
            Type type = assemblies.Select(a => a.GetType(reference.ScriptName)).FirstOrDefault(t => t != null) ?? reference.ReferenceType;
            if (type == null) return null;
            if (typeof(Component).IsAssignableFrom(type)) return reference.Target == null ? null : reference.Target.AddComponent(type);
            return Activator.CreateInstance(type, true);
        }

        private IEnumerable<ModScriptBehaviour> Behaviours() =>
            FindObjectsOfType<ModScriptBehaviour>(true).Where(b => assemblies.Contains(b.GetType().Assembly));

        private void Update()
        {
            if (!IsModLoaded) return;
            foreach (ModScriptBehaviour behaviour in Behaviours().ToList())
            {
                if (loadedBehaviours.Add(behaviour)) behaviour.OnModLoaded();
                if (behaviour.isActiveAndEnabled) behaviour.OnModUpdate();
            }
            foreach (ModScript script in scripts) script.OnModUpdate();
        }

        public void UnloadMod() => UnloadMod(true);

        /// <summary>Unloads the mod; the objects made from it stay in the scene when destroyModObjects is false.</summary>
        public void UnloadMod(bool destroyModObjects)
        {
            if (!IsModLoaded) return;
            foreach (ModScript script in scripts) script.OnModUnload();
            foreach (ModScriptBehaviour behaviour in Behaviours()) behaviour.OnModUnload();
            if (destroyModObjects) DestroyModObjects();
            bundle?.Dispose();
            loadedHosts.Remove(this);
            IsModLoaded = false;
            Destroy(gameObject);
        }

        public void DestroyModObjects()
        {
            IEnumerable<GameObject> objects = Behaviours().Select(b => b.gameObject)
                .Concat(FindObjectsOfType<ModObjectIdentity>(true).Where(i => Identity.Equals(i.ModIdentity)).Select(i => i.gameObject));
            foreach (GameObject go in objects.Distinct().ToList()) Destroy(go);
        }

        internal ModAsyncOperation<T> RunAsync<T>(Func<T> load)
        {
            ModAsyncOperation<T> operation = ModAsyncOperation.AsyncHandler.Create<T>();
            StartCoroutine(Complete(operation, load));
            return operation;
        }

        private IEnumerator Complete<T>(ModAsyncOperation<T> operation, Func<T> load)
        {
            ModAsyncOperation.AsyncHandler.UpdateProgressStatus(operation, 0f, "Loading");
            yield return null;
            T result = load();
            ModAsyncOperation.AsyncHandler.MarkAsCompleted(operation, result, result != null);
        }

        internal ModAsyncOperation RunAsync(IModAsset asset, Func<IModAsset, UnityEngine.Object> load)
        {
            ModAsyncOperation operation = ModAsyncOperation.AsyncHandler.Create();
            StartCoroutine(Complete(operation, asset, load));
            return operation;
        }

        private IEnumerator Complete(ModAsyncOperation operation, IModAsset asset, Func<IModAsset, UnityEngine.Object> load)
        {
            ModAsyncOperation.AsyncHandler.UpdateProgressStatus(operation, 0f, "Loading " + asset.Name);
            yield return null;
            UnityEngine.Object result = load(asset);
            ModAsyncOperation.AsyncHandler.MarkAsCompleted(operation, result, result != null);
        }

        internal ModAsyncOperation RunAsync(AsyncOperation engineOperation)
        {
            ModAsyncOperation operation = ModAsyncOperation.AsyncHandler.Create();
            StartCoroutine(Track(operation, engineOperation));
            return operation;
        }

        private IEnumerator Track(ModAsyncOperation operation, AsyncOperation engineOperation)
        {
            while (!engineOperation.isDone)
            {
                ModAsyncOperation.AsyncHandler.UpdateProgressStatus(operation, engineOperation.progress);
                yield return null;
            }
            ModAsyncOperation.AsyncHandler.MarkAsCompleted(operation, true);
        }
    
        // For 005's UMod examples: the outcome of a mod's loading, and the load as an operation.
        public LoadResult LoadResult { get; private set; } = new LoadResult(ModLoadError.None, "Loaded");

        /// <summary>The host of a mod that could not be loaded: not loaded, its LoadResult says why (logged as an error).</summary>
        internal static ModHost Failed(string path, ModLoadError error, string message)
        {
            Debug.LogError(message);
            ModHost host = new GameObject("ModHost (not loaded)").AddComponent<ModHost>();
            host.CurrentModPath = path;
            host.LoadResult = new LoadResult(error, message);
            return host;
        }

        internal ModAsyncOperation<ModHost> LoadOperation()
        {
            ModAsyncOperation<ModHost> operation = ModAsyncOperation.AsyncHandler.Create<ModHost>();
            StartCoroutine(CompleteLoad(operation));
            return operation;
        }

        private IEnumerator CompleteLoad(ModAsyncOperation<ModHost> operation)
        {
            ModAsyncOperation.AsyncHandler.UpdateProgressStatus(operation, 0.5f, "Loading " + CurrentModPath);
            yield return null;
            ModAsyncOperation.AsyncHandler.UpdateProgressStatus(operation, 1f, LoadResult.Message);
            ModAsyncOperation.AsyncHandler.MarkAsCompleted(operation, IsModLoaded ? this : null, IsModLoaded);
        }
    }
}
