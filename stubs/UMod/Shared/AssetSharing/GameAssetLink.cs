// Stand-in for UMod's runtime library (UMod.Shared.AssetSharing.GameAssetLink): a scene's use of a game asset; the
// anchor asks for it on load and gives it to the receiving object (OnRelinked).
using System;
using UnityEngine;

namespace UMod.Shared.AssetSharing
{
    [Serializable]
    public sealed class GameAssetLink
    {
        [SerializeField]
        private GameAssetReference reference;

        public GameAssetLink(GameAssetReference reference) { this.reference = reference; }

        public GameAssetReference Reference => reference;
        public Action<UnityEngine.Object> OnRelinked;

        public void RelinkAssetRequest()
        {
            if (reference != null && reference.IsReferenceAssigned) reference.ResolveReference(OnRelinked);
        }
    }
}
