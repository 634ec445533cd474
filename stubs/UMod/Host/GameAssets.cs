// Stand-in for the UMod host (UMod runtime): IGameAssets, the assets the game shares with its mods. The game
// registers them (Register); GameAssetReferences resolve through them by GUID.
using System.Linq;
using UMod.Shared.AssetSharing;
using UnityEngine;

namespace UMod
{
    internal sealed class GameAssets : ModAssetIndex<IGameAsset>, IGameAssets
    {
        public static readonly GameAssets Shared = new GameAssets();

        public void Register(string guid, string path, UnityEngine.Object asset) => items.Add(new GameAsset(items.Count, guid, path, asset));

        public int AssetCount => items.Count;

        public UnityEngine.Object GetLoadedAsset(string nameOrPath) => Find(nameOrPath)?.GetLoadedAsset();
        public UnityEngine.Object GetLoadedAsset(int assetID) => Find(assetID)?.GetLoadedAsset();
        public T GetLoadedAsset<T>(string nameOrPath) where T : UnityEngine.Object => GetLoadedAsset(nameOrPath) as T;
        public T GetLoadedAsset<T>(int assetID) where T : UnityEngine.Object => GetLoadedAsset(assetID) as T;
        public IGameAsset FindWithReference(GameAssetReference reference) => reference == null ? null : FindWithGUID(reference.AssetGuid);
        public IGameAsset FindWithGUID(string guid) => items.FirstOrDefault(i => i.AssetGUID == guid);

        public UnityEngine.Object Instantiate(string nameOrPath) => Find(nameOrPath)?.Instantiate();
        public UnityEngine.Object Instantiate(string nameOrPath, Vector3 position, Quaternion rotation) => Find(nameOrPath)?.Instantiate(position, rotation);
        public UnityEngine.Object Instantiate(int assetID) => Find(assetID)?.Instantiate();
        public UnityEngine.Object Instantiate(int assetID, Vector3 position, Quaternion rotation) => Find(assetID)?.Instantiate(position, rotation);
        public T Instantiate<T>(string nameOrPath) where T : UnityEngine.Object => Instantiate(nameOrPath) as T;
        public T Instantiate<T>(string nameOrPath, Vector3 position, Quaternion rotation) where T : UnityEngine.Object => Instantiate(nameOrPath, position, rotation) as T;
        public T Instantiate<T>(int assetID) where T : UnityEngine.Object => Instantiate(assetID) as T;
        public T Instantiate<T>(int assetID, Vector3 position, Quaternion rotation) where T : UnityEngine.Object => Instantiate(assetID, position, rotation) as T;
    }
}
