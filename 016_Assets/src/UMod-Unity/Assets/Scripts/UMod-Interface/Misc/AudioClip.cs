using System;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Handle to one asset in the mod's bundle; Load overloads return the object itself,
    /// Instantiate overloads return a new copy.
    /// </summary>
    public interface IModAsset : IModAssetInfo
    {
        /// <summary>
        /// The loaded asset object.
        /// </summary>
        UnityEngine.Object AssetObject { get; }

        /// <summary>
        /// Load and cache the referenced asset. How to cache is determined by the host, allowCaching is an additional parameter
        /// to explicitly require non caching. The host does respect explicit caching values.
        /// </summary>
        UnityEngine.Object Load(bool allowCaching = true);

        /// <summary>
        /// Load and cache the referenced asset. How to cache is determined by the host, allowCaching is an additional parameter
        /// to explicitly require non caching. The host does respect explicit caching values.
        /// </summary>
        T Load<T>(bool allowCaching = true) where T : UnityEngine.Object;

        /// <summary>
        /// Load and cache the referenced asset. How to cache is determined by the host, allowCaching is an additional parameter
        /// to explicitly require non caching. The host does respect explicit caching values.
        /// </summary>
        UnityEngine.Object[] LoadWithSubAssets(bool allowCaching = true);

        /// <summary>
        /// Load and cache the referenced asset. How to cache is determined by the host, allowCaching is an additional parameter
        /// to explicitly require non caching. The host does respect explicit caching values.
        /// </summary>
        T[] LoadWithSubAssets<T>(bool allowCaching) where T : UnityEngine.Object;

        /// <summary>
        /// Async counterpart of Load; allowCaching has the same meaning as in the synchronous
        /// overloads.
        /// </summary>
        ModAsyncOperation<UnityEngine.Object> LoadAsync(bool allowCaching = true);

        /// <summary>
        /// The generic form types the operation's result as T.
        /// </summary>
        ModAsyncOperation<T> LoadAsync<T>(bool allowCaching = true) where T : UnityEngine.Object;

        /// <summary>
        /// Async counterpart of LoadWithSubAssets. Unlike the synchronous generic overload, the
        /// async generic one gives allowCaching a default of true.
        /// </summary>
        ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(bool allowCaching = true);

        /// <summary>
        /// Yields every sub asset typed as T.
        /// </summary>
        ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(bool allowCaching = true) where T : UnityEngine.Object;

        /// <summary>
        /// Directly instantiate as we have done since 1.x versions, only as a type of UnityEngine.Object.
        /// </summary>
        UnityEngine.Object Instantiate();

        /// <summary>
        /// Directly instantiate as we have done since 1.x versions. Instantiate a type as T when it's actually not a T type.
        /// </summary>
        T Instantiate<T>() where T : UnityEngine.Object;

        /// <summary>
        /// A shortcut for setting up the desired position and rotation before the object is instantiated.
        /// </summary>
        UnityEngine.Object Instantiate(Vector3 position, Quaternion rotation);

        /// <summary>
        /// A shortcut for instantiating the object as the type T. Brings the convenience of Load with the added setup parameters.
        /// </summary>
        T Instantiate<T>(Vector3 position, Quaternion rotation) where T : UnityEngine.Object;
    }
}
