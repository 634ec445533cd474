// Stand-in for Addressables: assets found by address or label in a catalogue that the host fills (Register), loaded
// through handles that complete at once; downloads have nothing to fetch (everything is local).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly List<KeyValuePair<string, Object>> catalogue = new List<KeyValuePair<string, Object>>();

        /// <summary>Puts an asset in the catalogue under an address or a label (as the content build would).</summary>
        public static void Register(string addressOrLabel, Object asset) { catalogue.Add(new KeyValuePair<string, Object>(addressOrLabel, asset)); }

        // A destroyed asset is no longer in the catalogue.
        private static IEnumerable<T> Find<T>(object key) => catalogue.Where(e => e.Key == key as string && e.Value != null).Select(e => e.Value).OfType<T>();

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync() => new AsyncOperationHandle<IResourceLocator>(new ResourceLocationMap(catalogue.Select(e => e.Key)), true);

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            T found = Find<T>(key).FirstOrDefault();
            if (found == null) Debug.LogError("Addressables: no asset '" + key + "' of type " + typeof(T).Name);
            return new AsyncOperationHandle<T>(found, found != null);
        }

        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback)
        {
            IList<T> found = Find<T>(key).ToList();
            foreach (T t in found) callback?.Invoke(t);
            return new AsyncOperationHandle<IList<T>>(found, true);
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => new AsyncOperationHandle<long>(0L, true);

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) => new AsyncOperationHandle(true);

        public static void Release(AsyncOperationHandle handle) { }
    }
}
