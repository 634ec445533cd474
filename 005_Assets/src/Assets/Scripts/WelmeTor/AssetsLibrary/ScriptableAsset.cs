/*
 * Base asset component that links each ScriptableAssetCollider in its hierarchy back to itself.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary{
	public abstract class ScriptableAsset:MonoBehaviour
		{
				protected void AssignColliderParents(){
						// Passing true includes inactive children, and the asset's own transform
						// is searched too.
						foreach(var childTransform in GetComponentsInChildren<Transform>(true))
								if(childTransform.TryGetComponent(out ScriptableAssetCollider scriptableAssetCollider))
										scriptableAssetCollider.parent=this;
				}
		}
}
