// Stand-in for the UMod host (UMod runtime): one asset that the game shares with its mods, named by a GUID.
using UnityEngine;

namespace UMod
{
    internal sealed class GameAsset : ModAssetInfo, IGameAsset
    {
        private readonly UnityEngine.Object asset;

        public GameAsset(int assetID, string guid, string path, UnityEngine.Object asset) : base(assetID, path)
        {
            AssetGUID = guid;
            this.asset = asset;
        }

        public string AssetGUID { get; }
        public override bool IsLoaded => asset != null;
        public override bool IsAlive => asset != null;

        public UnityEngine.Object GetLoadedAsset() => asset;
        public T GetLoadedAsset<T>() where T : UnityEngine.Object => asset as T;
        public UnityEngine.Object Instantiate() => Instantiate(Vector3.zero, Quaternion.identity);
        public T Instantiate<T>() where T : UnityEngine.Object => Instantiate() as T;
        public UnityEngine.Object Instantiate(Vector3 position, Quaternion rotation) => asset == null ? null : UnityEngine.Object.Instantiate(asset, position, rotation);
        public T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object => Instantiate(position, rotation) as T;
    }
}
