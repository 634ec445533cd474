/*
 * Marker component whose parent field AssignColliderParents sets to the owning ScriptableAsset.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary{
    public class ScriptableAssetCollider:MonoBehaviour{
        public ScriptableAsset parent;
    }
}
