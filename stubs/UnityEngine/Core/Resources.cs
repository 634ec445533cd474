// Stand-in for UnityEngine.Resources: the player here is built without a Resources folder (no assets); a part
// registers a blank placeholder for a missing resource that its scripts load (Register), else Load finds nothing and
// returns null, as the engine does for a missing asset (LoadAll: those registered under the folder).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();

        public static void Register(string path, Object placeholder) => s_Placeholders[path] = placeholder;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        /// <summary>The engine's built-in assets are registered placeholders here too (Register).</summary>
        public static Object GetBuiltinResource(Type type, string path) => Load(path, type);

        public static Object Load(string path, Type systemTypeInstance) =>
            s_Placeholders.TryGetValue(path, out var placeholder) && systemTypeInstance.IsInstanceOfType(placeholder) ? placeholder : null;
        /// <summary>The registered placeholders of type T in the folder path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object =>
            s_Placeholders.Where(p => p.Key.StartsWith(path + "/")).Select(p => p.Value).OfType<T>().ToArray();
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest { asset = Load(path) };
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
