// Stand-in for UnityEngine.AssetBundle. The engine's bundle format can't be read here: a bundle is a zip archive whose
// entries are the bundle's assets (paths ending in .unity are its scenes). LoadAsset gives a TextAsset holding the entry's bytes,
// or for a .prefab entry a placeholder GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
                    {
                        using (var data = new MemoryStream())
                        {
                            using (var s = entry.Open()) s.CopyTo(data);
                            bundle.m_Entries[entry.FullName] = data.ToArray();
                        }
                    }
                }
                return bundle;
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to read data for the AssetBundle.");
                return null;
            }
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));

        public string[] GetAllAssetNames() => m_Entries.Keys.Where(k => !k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray();
        public string[] GetAllScenePaths() => m_Entries.Keys.Where(k => k.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type)
        {
            if (!m_Entries.TryGetValue(name, out var bytes)) return null;
            if (name.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) return type.IsAssignableFrom(typeof(GameObject)) ? LoadPrefab(name, bytes) : null;
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            return new TextAsset(System.Text.Encoding.UTF8.GetString(bytes)) { name = Path.GetFileNameWithoutExtension(name) };
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        // A prefab here is a placeholder (the engine's prefab format can't be read): a GameObject named after the entry,
        // with the components that the entry's text names, one type name a line.
        private static GameObject LoadPrefab(string name, byte[] bytes)
        {
            var prefab = new GameObject(Path.GetFileNameWithoutExtension(name));
            foreach (var typeName in System.Text.Encoding.UTF8.GetString(bytes).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                if (type == null) Debug.LogError("Prefab " + name + ": no component type " + typeName);
                else if (prefab.GetComponent(type) == null) prefab.AddComponent(type);
            }
            return prefab;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Entries.Clear();
            DestroyImmediate(this);
        }
    }
}
