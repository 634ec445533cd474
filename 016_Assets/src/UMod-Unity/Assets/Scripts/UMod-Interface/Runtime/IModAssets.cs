using System;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Reference game resources from the mod's host
    /// </summary>
    public interface IModAssetsIndex<T> where T : IModAssetInfo
    {
        /// <summary>
        /// Retrieve the asset ID by it's name and path.
        /// </summary>
        int AssetNameToID(string nameOrPath);

        /// <summary>
        /// Check if the asset is available.
        /// </summary>
        bool Exists(string nameOrPath);

        /// <summary>
        /// Check if an asset with the same name and/or path exists. This is useful if there are multiple assets using the same path or name combination.
        /// 
        /// Note: The names or paths are relative to their mod. Expect this function to take some time.
        /// </summary>
        bool ExistsIndexed(string nameOrPath);

        /// <summary>
        /// Check if the asset is available by its ID.
        /// </summary>
        bool Exists(int AssetID);

        /// <summary>
        /// Retrieve the names of all assets available to the mod.
        /// </summary>
        string[] FindAllNames();

        /// <summary>
        /// Retrieve the relative name of all assets available to the mod.
        /// </summary>
        string[] FindAllRelativeNames();

        /// <summary>
        /// Retrieve all assets available.
        /// </summary>
        T[] FindAll();

        /// <summary>
        /// Retrieve all assets with a given name.
        /// </summary>
        T[] FindAllWithName(string name);

        /// <summary>
        /// Retrieve all assets with a given extension.
        /// </summary>
        T[] FindAllWithExtension(string extension);

        /// <summary>
        /// Return an array containing all assets from a certain folder, works with both internal path and virtual paths.
        /// </summary>
        T[] FindAllInFolder(string path);

        /// <summary>
        /// Return an array containing all assets from a certain folder and with a certain extension. Works with internal & virtual paths.
        /// </summary>
        T[] FindAllInFolderWithExtension(string path, string extension);

        /// <summary>
        /// Retrieve an asset by name or path. If the name or name/path has multiple references you will receive the first asset.
        /// </summary>
        T Find(string nameOrPath);

        /// <summary>
        /// Find multiple assets with the given name or paths.
        /// </summary>
        T[] FindIndexed(string nameOrPath);

        /// <summary>
        /// Retrieve a specific asset by its ID.
        /// </summary>
        T Find(int assetID);
    }

    /// <summary>
    /// Reference assets bundled by the mod.
    /// </summary>
    public interface IModAssets : IModAssetsIndex<IModAsset>
    {
        /// <summary>
        /// True if the host system is allowing assets to loaded.
        /// </summary>
        bool CanLoadAssets { get; }

        /// <summary>
        /// The total number of assets available from the mod's bundle.
        /// </summary>
        int AssetCount { get; }

        /// <summary>
        /// Inital load into the cache. Prefer using LoadAsync to load the asset another way.
        /// </summary>
        UnityEngine.Object Load(string nameOrPath);

        /// <summary>
        /// Inital load into the cache. Prefer using LoadAsync to load the asset another way.
        /// </summary>
        UnityEngine.Object Load(int assetID);

        /// <summary>
        /// Inital load into the cache. Prefer using LoadAsync to load the asset another way.
        /// </summary>
        T Load<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// Inital load into the cache. Prefer using LoadAsync to load the asset another way.
        /// </summary>
        T Load<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// Inital load of the referenced asset, including sub asset data.
        /// </summary>
        UnityEngine.Object[] LoadWithSubAssets(string nameOrPath);

        /// <summary>
        /// Inital load of the referenced asset, including sub asset data.
        /// </summary>
        UnityEngine.Object[] LoadWithSubAssets(int assetID);

        /// <summary>
        /// Inital load of the referenced asset, including sub asset data. Where all sub assets are of the type T.
        /// </summary>
        T[] LoadWithSubAssets<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// Inital load of the referenced asset, including sub asset data. Where all sub assets are of the type T.
        /// </summary>
        T[] LoadWithSubAssets<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// Load the referenced asset as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'Load' if you using this, as 'Load' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation LoadAsync(string nameOrPath);

        /// <summary>
        /// Load the referenced asset as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'Load' if you using this, as 'Load' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation LoadAsync(int assetID);

        /// <summary>
        /// Load the referenced asset as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'Load' if you using this, as 'Load' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation<T> LoadAsync<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// Load the referenced asset as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'Load' if you using this, as 'Load' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation<T> LoadAsync<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// Load the referenced asset and all contained sub assets as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'LoadWithSubAssets' if you using this, as 'LoadWithSubAssets' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(string nameOrPath);

        /// <summary>
        /// Load the referenced asset and all contained sub assets as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'LoadWithSubAssets' if you using this, as 'LoadWithSubAssets' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation<UnityEngine.Object[]> LoadWithSubAssetsAsync(int assetID);

        /// <summary>
        /// Load the referenced asset and all contained sub assets with the type T as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'LoadWithSubAssets' if you using this, as 'LoadWithSubAssets' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// Load the referenced asset and all contained sub assets with the type T as an async operation. Any call to LoadAsync, will always return a new non-cached operation.
        /// Do not call 'LoadWithSubAssets' if you using this, as 'LoadWithSubAssets' can result in the asset being cached - which will result in the asset being resident in memory.
        /// </summary>
        ModAsyncOperation<T[]> LoadWithSubAssetsAsync<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// A shortcut for instantiating the object as the type UnityEngine.Object. Whether the asset is cached or not is relative to the game host, by default all assets are cached.
        /// </summary>
        UnityEngine.Object Instantiate(string nameOrPath);

        /// <summary>
        /// A shortcut for setting up the desired position and rotation before the object is instantiated.
        /// </summary>
        UnityEngine.Object Instantiate(string nameOrPath, Vector3 position, Quaternion rotation);

        /// <summary>
        /// A shortcut for instantiating the object as the type UnityEngine.Object. Whether the asset is cached or not is relative to the game host, by default all assets are cached.
        /// </summary>
        UnityEngine.Object Instantiate(int assetID);

        /// <summary>
        /// A shortcut for setting up the desired position and rotation before the object is instantiated.
        /// </summary>
        UnityEngine.Object Instantiate(int assetID, Vector3 position, Quaternion rotation);

        /// <summary>
        /// A shortcut for instantiating the object as the type T.
        /// </summary>
        T Instantiate<T>(string nameOrPath) where T : UnityEngine.Object;

        /// <summary>
        /// A shortcut for setting up the desired position and rotation before the object is instantiated as the type T.
        /// </summary>
        T Instantiate<T>(string nameOrPath, Vector3 position, Quaternion rotation) where T : UnityEngine.Object;

        /// <summary>
        /// A shortcut for instantiating the object as the type T. Whether the asset is cached or not is relative to the game host, by default all assets are cached.
        /// </summary>
        T Instantiate<T>(int assetID) where T : UnityEngine.Object;

        /// <summary>
        /// A shortcut for setting up the desired position and rotation before the object is instantiated as the type T.
        /// </summary>
        T Instantiate<T>(int assetID, Vector3 position, Quaternion rotation) where T : UnityEngine.Object;
    }
}
