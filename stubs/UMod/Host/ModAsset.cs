// Stand-in for the UMod host (UMod runtime): one asset of a mod's bundle, loaded from the bundle on request and cached.
using System;
using System.Linq;
using UnityEngine;

namespace UMod
{
    internal sealed class ModAsset : ModAssetInfo, IModAsset
    {
        private readonly ModHost host;
        private UnityEngine.Object cached;

        public ModAsset(ModHost host, int assetID, string fullName) : base(assetID, fullName) { this.host = host; }

        public UnityEngine.Object AssetObject => cached;
        public override bool IsLoaded => cached != null;
        public override bool IsAlive => host.IsModLoaded && host.Bundle != null;

        public UnityEngine.Object Load(bool allowCaching = true)
        {
            if (!host.Security.CanLoadAssets || !IsAlive) return null;
            if (cached != null) return cached;
            UnityEngine.Object asset = host.Bundle.LoadAsset(FullName);
            // A prefab belongs to its mod, and so do its copies: unloading the mod destroys them.
            if (asset is GameObject prefab) prefab.AddComponent<UMod.Shared.ModObjectIdentity>().ModIdentity = host.Identity;
            if (allowCaching) cached = asset;
            return asset;
        }

        public T Load<T>(bool allowCaching = true) where T : UnityEngine.Object => Load(allowCaching) as T;
        public UnityEngine.Object[] LoadWithSubAssets(bool allowCaching = true) => Load(allowCaching) is UnityEngine.Object o ? new[] { o } : new UnityEngine.Object[0];
        public T[] LoadWithSubAssets<T>(bool allowCaching) where T : UnityEngine.Object => LoadWithSubAssets(allowCaching).OfType<T>().ToArray();

        public ModAsyncOperation<UnityEngine.Object> LoadAsync(bool allowCaching = true) => host.RunAsync(() => Load(allowCaching));
        public ModAsyncOperation<T> LoadAsync<T>(bool allowCaching = true) where T : UnityEngine.Object => host.RunAsync(() => Load<T>(allowCaching));
        public ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(bool allowCaching = true) => host.RunAsync(() => LoadWithSubAssets(allowCaching));
        public ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(bool allowCaching = true) where T : UnityEngine.Object => host.RunAsync(() => LoadWithSubAssets<T>(allowCaching));

        public UnityEngine.Object Instantiate() => Instantiate(Vector3.zero, Quaternion.identity);
        public T Instantiate<T>() where T : UnityEngine.Object => Instantiate() as T;
        public T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object => Instantiate(position, rotation) as T;

        public UnityEngine.Object Instantiate(Vector3 position, Quaternion rotation)
        {
            UnityEngine.Object asset = Load();
            return asset == null ? null : UnityEngine.Object.Instantiate(asset, position, rotation);
        }
    }
}
