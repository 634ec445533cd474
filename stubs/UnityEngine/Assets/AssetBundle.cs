// Stand-in for UnityEngine.AssetBundle. The engine's bundle format can't be read here: a bundle is a zip archive whose
// entries are the bundle's assets (paths ending in .unity are its scenes). LoadAsset gives a TextAsset holding the entry's bytes.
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
            if (!m_Entries.TryGetValue(name, out var bytes) || !type.IsAssignableFrom(typeof(TextAsset))) return null;
            return new TextAsset(System.Text.Encoding.UTF8.GetString(bytes)) { name = Path.GetFileNameWithoutExtension(name) };
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_Entries.Clear();
            DestroyImmediate(this);
        }
    }
}
