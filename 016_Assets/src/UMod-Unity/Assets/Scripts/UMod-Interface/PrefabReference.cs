/*
 * A reference to a mod asset that is kept by name. OnValidate copies the assigned prefab's name
 * into linkName, and Prefab and both Instantiate calls then go through the mod's ModAssets using
 * that name.
 */
using System;
using UnityEngine;

namespace UMod.Interface
{
    enum PrefabReferenceMode
    {
        SceneLink,
        AssetLink
    }

    public sealed class PrefabGoReference : PrefabReference<GameObject>
    {
    }

    public class PrefabReference<T> : ModScript where T : UnityEngine.Object
    {
        #region Editor
        [SerializeField]
        string linkName = "undefined";

        [SerializeField]
        private T prefab = default(T);
        #endregion

        #region API
        /// <summary>
        /// Loads lazily: the first read with no stored prefab fetches it by linkName and keeps it.
        /// </summary>
        public T Prefab { get { return Load(); } }

        /// <summary>
        /// Instantiate the referenced prefab.
        /// </summary>
        public T Instantiate()
        {
            // Looks up by linkName on each call rather than using the stored prefab; with a prefab
            // named "Crate" this asks for "Crate".
            return ModAssets.Instantiate<T>(linkName);
        }

        /// <summary>
        /// Instantiate the referenced prefab at a specific position and rotation.
        /// </summary>
        public T Instantiate(Vector3 position, Quaternion rotation)
        {
            return ModAssets.Instantiate<T>(linkName, position, rotation);
        }
        #endregion

        #region Internals
        private void Awake()
        {
        }
        #endregion

        #region Editor

        void OnValidate()
        {
            if (prefab != null)
            {
                linkName = prefab.name;
            }
        }

        T Load()
        {
            if (prefab == null)
            {
                prefab = ModAssets.Load<T>(linkName);
            }

            return prefab;
        }
        #endregion

    }
}
