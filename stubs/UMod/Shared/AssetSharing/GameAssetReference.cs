// Stand-in for UMod's runtime library (UMod.Shared.AssetSharing.GameAssetReference): a game asset named by its GUID;
// the mod host resolves it (OnResolveReference) from the game's shared assets.
using System;
using UnityEngine;

namespace UMod.Shared.AssetSharing
{
    [Serializable]
    public sealed class GameAssetReference
    {
        internal static Func<string, UnityEngine.Object> OnResolveReference;

        [SerializeField]
        private string assetGuid;
        private UnityEngine.Object resolved;

        public GameAssetReference(string assetGuid) { this.assetGuid = assetGuid; }

        public string AssetGuid => assetGuid;
        public bool IsReferenceAssigned => !string.IsNullOrEmpty(assetGuid);

        public void ResolveReference(Action<UnityEngine.Object> onResolved)
        {
            if (resolved == null) resolved = ModEvent.Invoke(OnResolveReference, assetGuid);
            onResolved?.Invoke(resolved);
        }

        public void ReleaseReference()
        {
            resolved = null;
        }
    }
}
