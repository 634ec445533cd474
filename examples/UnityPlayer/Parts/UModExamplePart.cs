using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UMod;
using UMod.Example;
using UMod.Shared;
using UMod.Shared.Resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005's UMod examples, UMod's start: the part makes a mod folder as UMod's exporter leaves it ("ExampleMod": its
    /// name info, the assembly that holds its script GrowingScaleMod, a bundle with the prefabs "Test Prefab" and
    /// "Sphere", placeholders made of a MeshFilter and a MeshRenderer), in Application.dataPath/Mods (for AutoModLoaded
    /// its UMod/Examples/ExampleMods). The scene then holds the example's component (--example=Ex01 ... Ex08, Ex11 ... Ex16,
    /// UIModLoad, UIModBrowse, AutoModLoaded) pointed at that folder, or at --mod=NAME there (a missing one gives the
    /// example's error). The UI examples get their buttons, fields and list; the part clicks them as the user would.
    /// It prints the loaded mods and, after the frames, the scene with the mod's objects (GrowingScaleMod's sphere grows).
    /// </summary>
    public class UModExamplePart : IPart
    {
        public const string ModName = "ExampleMod";
        private const int Frames = 20;

        private string _example;
        private Component _component;
        private UIModLoad _uiLoad;

        public string Name => "UModExample";

        public void Start(string[] args)
        {
            _example = Program.Arg(args, "--example") ?? "Ex01";
            var modName = Program.Arg(args, "--mod") ?? ModName;
            var directory = _example.Equals("AutoModLoaded", StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(Application.dataPath, "UMod", "Examples", "ExampleMods")
                : Path.Combine(Application.dataPath, "Mods");
            var type = ExampleType(_example) ?? throw new ArgumentException("No UMod example " + _example + "; examples: " +
                string.Join(", ", typeof(UIModLoad).Assembly.GetTypes().Where(IsExample).Select(t => t.Name.Split('_')[0]).OrderBy(n => n)));
            WriteMod(directory, ModName);
            Console.WriteLine("Mod folder: {0}", Path.Combine(directory, ModName));
            _component = CreateExample(type, directory, modName);
        }

        public bool Update(int frame)
        {
            if (frame == 2 && _uiLoad != null)
            {
                Click(_uiLoad.load);
                Console.WriteLine("UIModLoad: load clicked; load {0}, unload {1}", _uiLoad.load.interactable, _uiLoad.unload.interactable);
            }
            if (frame == 2 && _component is UIModBrowse browse)
            {
                var element = browse.list.GetComponentsInChildren<UIModElement>(true).FirstOrDefault();
                Console.WriteLine("UIModBrowse lists: {0}", string.Join(", ", browse.list.GetComponentsInChildren<UIModElement>(true)
                    .Select(e => e.ModName + " " + e.versionText.text + " (" + e.pathText.text + ")")));
                element?.OnElementClicked();
                Click(browse.loadButton);
            }
            if (frame == Frames - 1 && _uiLoad != null && _uiLoad.unload.interactable)
            {
                Click(_uiLoad.unload);
                Console.WriteLine("UIModLoad: unload clicked; load {0}, unload {1}", _uiLoad.load.interactable, _uiLoad.unload.interactable);
            }
            if (frame < Frames) return false;
            foreach (var host in Object.FindObjectsOfType<ModHost>())
                Console.WriteLine("Mod host: {0} loaded {1} ({2}), assets {3}", host.CurrentMod?.NameInfo.ModName ?? host.CurrentModPath, host.IsModLoaded,
                    host.LoadResult.Message, host.IsModLoaded ? host.Assets.AssetCount : 0);
            Console.WriteLine("Mod objects: {0}", string.Join(", ", Object.FindObjectsOfType<Transform>().Select(t => t.name).Where(n => n.EndsWith("(Clone)")).OrderBy(n => n)));
            var sphere = GameObject.Find("Sphere(Clone)");
            if (sphere != null) Console.WriteLine("GrowingScaleMod's sphere scale: {0:F2}", sphere.transform.localScale.x);
            return true;
        }

        private static bool IsExample(Type t) => typeof(MonoBehaviour).IsAssignableFrom(t) && t.Namespace == "UMod.Example" && t.Name.StartsWith("Ex");

        private static Type ExampleType(string name) => typeof(UIModLoad).Assembly.GetTypes().FirstOrDefault(t =>
            (IsExample(t) && t.Name.StartsWith(name + "_", StringComparison.OrdinalIgnoreCase)) ||
            (t.Namespace == "UMod.Example" && t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));

        /// <summary>Writes the mod's folder as UMod's exporter leaves it: mod.info, mod.assemblies, mod.bundle.</summary>
        public static string WriteMod(string directory, string modName)
        {
            var path = Directory.CreateDirectory(Path.Combine(directory, modName)).FullName;
            using (var writer = new BinaryWriter(File.Create(Path.Combine(path, ModDirectory.InfoFile))))
            {
                new ModNameInfo { ModName = modName, ModVersion = "1.0.0" }.OnModSerialize(writer);
                writer.Write("WelmeTor");
                writer.Write("A sphere that grows (GrowingScaleMod) and a test prefab");
                writer.Write(typeof(ModHost).Assembly.GetName().Version.ToString());
            }
            var script = typeof(GrowingScaleMod).Assembly;
            var info = new ModAssemblyInfoResource();
            info.AddRequirement(new ModAssemblyEntry(script, script.GetName().Name + ".dll", File.ReadAllBytes(script.Location)));
            using (var stream = File.Create(Path.Combine(path, ModDirectory.AssembliesFile)))
                ModArchiveOperation.RunToEnd(info.ModWriteToArchive(stream, new ModArchiveOperation(0, false)));
            using (var zip = new ZipArchive(File.Create(Path.Combine(path, ModDirectory.BundleFile)), ZipArchiveMode.Create))
            {
                foreach (var prefab in new[] { "Test Prefab", "Sphere" })
                    using (var writer = new StreamWriter(zip.CreateEntry("assets/prefabs/" + prefab + ".prefab").Open()))
                        writer.Write("UnityEngine.MeshFilter\nUnityEngine.MeshRenderer\n");
            }
            return path;
        }

        private Component CreateExample(Type type, string directory, string modName)
        {
            var modPath = Path.Combine(directory, modName);
            if (type == typeof(UIModLoad)) return _uiLoad = CreateUIModLoad(directory, modName);
            if (type == typeof(UIModBrowse)) return CreateUIModBrowse();
            if (typeof(ModScriptBehaviour).IsAssignableFrom(type))
            {
                // A mod's own script: the game loads the mod, the mod's object holds the script of the mod's assembly.
                var host = Mod.Load(new Uri(modPath), true);
                if (!host.IsModLoaded) return null;
                type = host.Assemblies.Select(a => a.GetType(type.FullName)).First(t => t != null);
            }
            var go = new GameObject(type.Name);
            go.SetActive(false);
            var component = go.AddComponent(type);
            Set(component, "modPath", modPath);
            Set(component, "modPaths", new[] { modPath });
            Set(component, "modDirectoryPath", directory);
            Set(component, "modName", modName);
            Set(component, "loadModNames", new[] { modName });
            if (type == typeof(Ex03_UnloadMod)) Set(component, "loadedHost", Mod.Load(new Uri(modPath), true));
            go.SetActive(true);
            return component;
        }

        private static void Set(Component component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public)?.SetValue(component, value);

        private static UIModLoad CreateUIModLoad(string directory, string modName)
        {
            var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            var canvas = new GameObject("Canvas", typeof(Canvas));
            var go = new GameObject("UIModLoad");
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);
            var ui = go.AddComponent<UIModLoad>();
            ui.eventSystem = eventSystem.GetComponent<EventSystem>();
            ui.directoryInput = Control<InputField>(go, "Directory");
            ui.nameInput = Control<InputField>(go, "Name");
            ui.load = Control<Button>(go, "Load");
            ui.unload = Control<Button>(go, "Unload");
            ui.load.onClick.AddListener(ui.OnLoadClicked);
            ui.unload.onClick.AddListener(ui.OnUnloadClicked);
            ui.unload.interactable = false;
            ui.directoryInput.text = directory;
            ui.nameInput.text = modName;
            go.SetActive(true);
            return ui;
        }

        private static UIModBrowse CreateUIModBrowse()
        {
            var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            var canvas = new GameObject("Canvas", typeof(Canvas));
            // The list element's prefab: a placeholder with its three texts.
            var element = new GameObject("UIModElement (prefab)");
            element.SetActive(false);
            var elementScript = element.AddComponent<UIModElement>();
            elementScript.nameText = Control<Text>(element, "Name");
            elementScript.versionText = Control<Text>(element, "Version");
            elementScript.pathText = Control<Text>(element, "Path");
            var go = new GameObject("UIModBrowse");
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);
            var ui = go.AddComponent<UIModBrowse>();
            ui.eventSystem = eventSystem.GetComponent<EventSystem>();
            ui.list = new GameObject("List");
            ui.list.transform.SetParent(go.transform, false);
            ui.uiPrefab = element;
            ui.loadButton = Control<Button>(go, "Load");
            ui.loadButton.onClick.AddListener(ui.OnLoadClicked);
            go.SetActive(true);
            return ui;
        }

        private static T Control<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static void Click(Button button) => button.OnPointerClick(new PointerEventData(EventSystem.current));
    }
}
