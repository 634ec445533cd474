// Stand-in for the UMod host (UMod runtime): IModAssets over the assets of a mod's bundle.
using System;
using UnityEngine;

namespace UMod
{
    internal sealed class ModAssets : ModAssetIndex<IModAsset>, IModAssets
    {
        private readonly ModHost host;

        public ModAssets(ModHost host)
        {
            this.host = host;
            if (host.Bundle == null) return;
            foreach (string name in host.Bundle.GetAllAssetNames()) items.Add(new ModAsset(host, items.Count, name));
        }

        public bool CanLoadAssets => host.Security.CanLoadAssets;
        public int AssetCount => items.Count;

        public UnityEngine.Object Load(string nameOrPath) => Find(nameOrPath)?.Load();
        public UnityEngine.Object Load(int assetID) => Find(assetID)?.Load();
        public T Load<T>(string nameOrPath) where T : UnityEngine.Object => Load(nameOrPath) as T;
        public T Load<T>(int assetID) where T : UnityEngine.Object => Load(assetID) as T;
        public UnityEngine.Object[] LoadWithSubAssets(string nameOrPath) => Find(nameOrPath)?.LoadWithSubAssets();
        public UnityEngine.Object[] LoadWithSubAssets(int assetID) => Find(assetID)?.LoadWithSubAssets();
        public T[] LoadWithSubAssets<T>(string nameOrPath) where T : UnityEngine.Object => Find(nameOrPath)?.LoadWithSubAssets<T>(true);
        public T[] LoadWithSubAssets<T>(int assetID) where T : UnityEngine.Object => Find(assetID)?.LoadWithSubAssets<T>(true);

        public ModAsyncOperation LoadAsync(string nameOrPath) => LoadAsync(Find(nameOrPath), nameOrPath);
        public ModAsyncOperation LoadAsync(int assetID) => LoadAsync(Find(assetID), assetID);
        public ModAsyncOperation<T> LoadAsync<T>(string nameOrPath) where T : UnityEngine.Object => host.RunAsync(() => Load<T>(nameOrPath));
        public ModAsyncOperation<T> LoadAsync<T>(int assetID) where T : UnityEngine.Object => host.RunAsync(() => Load<T>(assetID));
        public ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(string nameOrPath) => host.RunAsync(() => LoadWithSubAssets(nameOrPath));
        public ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(int assetID) => host.RunAsync(() => LoadWithSubAssets(assetID));
        public ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(string nameOrPath) where T : UnityEngine.Object => host.RunAsync(() => LoadWithSubAssets<T>(nameOrPath));
        public ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(int assetID) where T : UnityEngine.Object => host.RunAsync(() => LoadWithSubAssets<T>(assetID));

        public UnityEngine.Object Instantiate(string nameOrPath) => Find(nameOrPath)?.Instantiate();
        public UnityEngine.Object Instantiate(string nameOrPath, Vector3 position, Quaternion rotation) => Find(nameOrPath)?.Instantiate(position, rotation);
        public UnityEngine.Object Instantiate(int assetID) => Find(assetID)?.Instantiate();
        public UnityEngine.Object Instantiate(int assetID, Vector3 position, Quaternion rotation) => Find(assetID)?.Instantiate(position, rotation);
        public T Instantiate<T>(string nameOrPath) where T : UnityEngine.Object => Instantiate(nameOrPath) as T;
        public T Instantiate<T>(string nameOrPath, Vector3 position, Quaternion rotation) where T : UnityEngine.Object => Instantiate(nameOrPath, position, rotation) as T;
        public T Instantiate<T>(int assetID) where T : UnityEngine.Object => Instantiate(assetID) as T;
        public T Instantiate<T>(int assetID, Vector3 position, Quaternion rotation) where T : UnityEngine.Object => Instantiate(assetID, position, rotation) as T;

        private ModAsyncOperation LoadAsync(IModAsset asset, object key)
        {
            if (asset == null) return ModAsyncOperation.Error("No asset '" + key + "' in the mod");
            return host.RunAsync(asset, a => a.Load());
        }
    }
}
