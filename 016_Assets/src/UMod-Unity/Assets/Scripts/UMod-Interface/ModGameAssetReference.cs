using System;
using UnityEngine;
using UMod.Shared.AssetSharing;

namespace UMod
{
    /// <summary>
    /// A serializable field that references a game asset from a game asset loader, you can view the assets from that loader in the editor.
    /// </summary>
    [Serializable]
    public class ModGameAssetReference
    {
        #region Members
        /// <summary>
        /// Only this reference is serialized and saved with the object.
        /// </summary>
        [SerializeField, HideInInspector]
        private GameAssetReference sharedAssetReference;
        /// <summary>
        /// Unity skips private fields without SerializeField, so the resolved object is never saved
        /// and must be resolved again in each session.
        /// </summary>
        private UnityEngine.Object asset = null;
        #endregion

        #region Public Fields
        /// <summary>
        /// Returns the underline data used to temporarily save the referenced asset.
        /// </summary>
        public GameAssetReference GameAssetReference { get { return sharedAssetReference; } internal set { sharedAssetReference = value; } }

        /// <summary>
        /// Returns true if the contained GUID is a valid asset guid that can be used for looking up the referenced asset.
        /// </summary>
        public bool IsReferenceAssigned { get { return sharedAssetReference != null && sharedAssetReference.IsReferenceAssigned; } }
        #endregion

        #region Public API
        /// <summary>
        /// Retrieve the referenced game asset, if the asset has not been loaded yet, a synchronous load will occur.
        /// </summary>
        /// <returns>The referenced game asset, either loaded or unloaded.</returns>
        public UnityEngine.Object GetLoadedAsset()
        {
            // Returns whatever asset holds once ResolveReference returns; if the callback has not
            // fired by then, this call returns null.
            LoadAssetIfRequired();
            return asset;
        }

        /// <summary>
        /// Retrieve the referenced game asset, if the asset has not been loaded yet, a synchronous load will occur.
        /// </summary>
        /// <returns>The referenced game asset, either loaded or unloaded.</returns>
        public T GetLoadedAsset<T>() where T : UnityEngine.Object
        {
            LoadAssetIfRequired();
            // The as cast yields null when the loaded object is not a T, even though it is loaded.
            return asset as T;
        }
        #endregion

        #region Instantiation

        /// <summary>
        /// Instantiate the referenced prefab at a specific position and rotation.
        /// </summary>
        /// <param name="position">The position to spawn the prefab at.</param>
        /// <param name="rotation">The rotation to spawn the prefab at.</param>
        /// <returns>Return a spawned instance of the left object type.</returns>
        /// <exception cref="System.InvalidOperationException">This exception is thrown when the reference hasn't been assigned a value.</exception>
        /// <exception cref="UnityEngine.MissingReferenceException">This exception is throw when the reference cannot be resolved.</exception>
        public UnityEngine.Object Instantiate(Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
        {
            LoadAssetIfRequired();
            // Unity's null check also treats a destroyed asset as null.
            if (asset == null)
            {
                // The two failures stay distinct. InvalidOperationException means no reference was
                // set. MissingReferenceException means one was set but resolving gave no object.
                if (!IsReferenceAssigned)
                    throw new System.InvalidOperationException("Cannot call 'Instantiate' on a game asset reference that has not been assigned. Assign a game asset in the editor or check the value of 'IsReferenceAssigned' before calling 'Instantiate'");
                else throw new UnityEngine.MissingReferenceException("The referenced game asset could not be resolved");
            }
            return UnityEngine.Object.Instantiate(asset, position, rotation);
        }

        /// <summary>
        /// Instantiate the referenced prefab at a specific position and rotation.
        /// </summary>
        /// <param name="position">The position to spawn the prefab at.</param>
        /// <param name="rotation">The rotation to spawn the prefab at.</param>
        /// <returns>Return a spawned instance of the left object type.</returns>
        /// <exception cref="System.InvalidOperationException">This exception is thrown when the reference hasn't been assigned a value.</exception>
        /// <exception cref="UnityEngine.MissingReferenceException">This exception is throw when the reference cannot be resolved.</exception>
        public T Instantiate<T>(Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion)) where T : UnityEngine.Object
        {
            LoadAssetIfRequired();
            if (asset == null)
            {
                if (!IsReferenceAssigned)
                    throw new System.InvalidOperationException("Cannot call 'Instantiate' on a game asset reference that has not been assigned. Assign a game asset in the editor or check the value of 'IsReferenceAssigned' before calling 'Instantiate'");
                else throw new UnityEngine.MissingReferenceException("The referenced game asset could not be resolved");
            }
            // The clone is cast with as, so a type mismatch returns null instead of throwing.
            return UnityEngine.Object.Instantiate(asset, position, rotation) as T;
        }
        #endregion

        #region Internals
        private void LoadAssetIfRequired()
        {
            // Resolves again whenever asset is null, including after the object was destroyed;
            // once set, later calls skip the lookup.
            if (asset == null)
            {
                // A missing or unassigned reference leaves asset null without error; Instantiate
                // turns that into an exception.
                if (sharedAssetReference != null && sharedAssetReference.IsReferenceAssigned)
                {
                    sharedAssetReference.ResolveReference(OnAssetResolved);
                }
            }
        }

        /// <summary>
        /// Callback target for ResolveReference. The parameter shadows the field, hence this.asset.
        /// </summary>
        private void OnAssetResolved(UnityEngine.Object asset)
        {
            this.asset = asset;
        }
        #endregion
    }
}
