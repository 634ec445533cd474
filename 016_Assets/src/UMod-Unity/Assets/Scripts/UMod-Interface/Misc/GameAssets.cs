using System;
using UnityEngine;
using UMod.Shared.AssetSharing;

namespace UMod
{
    /// <summary>
    /// A reference to an asset from the game.
    /// </summary>
    public interface IGameAsset : IModAssetInfo
    {
        /// <summary>
        /// The asset GUID that is assigned to the asset.
        /// 
        /// Additional note: The Asset GUID won't be assigned until the host system has been invoked.
        /// </summary>
        string AssetGUID { get; }

        /// <summary>
        /// Load and cache the referenced asset.
        /// </summary>
        UnityEngine.Object GetLoadedAsset();

        /// <summary>
        /// Load and cache the referenced asset from the game.
        /// </summary>
        T GetLoadedAsset<T>() where T : UnityEngine.Object;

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

    /// <summary>
    /// Reference game resources from the mod's host
    /// </summary>
    public interface IGameAssets : IModAssetsIndex<IGameAsset>
    {
        /// <summary>
        /// The total number of referenced assets in the game.
        /// </summary>
        int AssetCount { get; }

        /// <summary>
        /// Load and cache the game asset given by name or path.
        /// </summary>
        UnityEngine.Object GetLoadedAsset(string nameOrPath);

        /// <summary>
        /// Load and cache the game asset given by asset ID.
        /// </summary>
        UnityEngine.Object GetLoadedAsset(int assetID);

        /// <summary>
        /// Load and cache the game asset given by name or path.
        /// </summary>
        T GetLoadedAsset<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// Load and cache the game asset given by asset ID.
        /// </summary>
        T GetLoadedAsset<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// Find the game asset that was created with the given game asset references. Returns null if not found.
        /// </summary>
        /// <param name="reference">A game asset reference instance.</param>
        /// <returns>A game asset or null.</returns>
        IGameAsset FindWithReference(GameAssetReference reference);

        /// <summary>
        /// Find the game asset with the given GUID.
        /// </summary>
        /// <returns>A game asset or null.</returns>
        IGameAsset FindWithGUID(string guid);

        /// <summary>
        /// Instantiate the game asset given by name or path.
        /// </summary>
        UnityEngine.Object Instantiate(string nameOrPath);

        /// <summary>
        /// Instantiate the game asset given by name or path at the desired position and rotation.
        /// </summary>
        UnityEngine.Object Instantiate(string nameOrPath, Vector3 position, Quaternion rotation);

        /// <summary>
        /// Instantiate the game asset given by asset ID.
        /// </summary>
        UnityEngine.Object Instantiate(int assetID);

        /// <summary>
        /// Instantiate the game asset given by asset ID at the desired position and rotation.
        /// </summary>
        UnityEngine.Object Instantiate(int assetID, Vector3 position, Quaternion rotation);

        /// <summary>
        /// Instantiate the game asset given by name or path as the type T.
        /// </summary>
        T Instantiate<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// Instantiate the game asset given by name or path as the type T at the desired position and rotation.
        /// </summary>
        T Instantiate<T>(string nameOrPath, Vector3 position, Quaternion rotation) where T : UnityEngine.Object;

        /// <summary>
        /// Instantiate the game asset given by asset ID as the type T.
        /// </summary>
        T Instantiate<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// Instantiate the game asset given by asset ID as the type T at the desired position and rotation.
        /// </summary>
        T Instantiate<T>(int assetID, Vector3 position, Quaternion rotation) where T : UnityEngine.Object;
    }
}
