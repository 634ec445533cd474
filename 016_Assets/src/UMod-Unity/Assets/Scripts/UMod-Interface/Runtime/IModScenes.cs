using UnityEngine;

namespace UMod
{
    /// <summary>
    /// A serialized scene for the mod.
    /// </summary>
    public interface IModScene : IModAssetInfo
    {
        /// <summary>
        /// Load the asset into the runtime context.
        /// </summary>
        /// <param name="aditive">True if the asset can be loaded with other assets, not replacing them.</param>
        void Load(bool aditive = false);

        /// <summary>
        /// Load the asset into the runtime context as an async operation.
        /// </summary>
        ModAsyncOperation LoadAsync(bool additive = false);
    }

    /// <summary>
    /// Reference game scenes from the mod's host
    /// </summary>
    public interface IModScenes : IModAssetsIndex<IModScene>
    {
        /// <summary>
        /// True if the host system is allowing scenes to loaded.
        /// </summary>
        bool CanLoadScenes { get; }

        /// <summary>
        /// The total number of scenes available from the mod's bundle.
        /// </summary>
        int SceneCount { get; }

        /// <summary>
        /// Retrieve the default scene, which is the first scene that was embedded to the mod's bundle.
        /// </summary>
        IModScene DefaultScene { get; }

        /// <summary>
        /// With additive false the loaded scenes are replaced; with true the scene loads alongside
        /// them, as in IModScene.Load.
        /// </summary>
        void Load(string nameOrPath, bool additive = false);

        /// <summary>
        /// Same as above, by scene ID from the index.
        /// </summary>
        void Load(int sceneID, bool additive = false);

        /// <summary>
        /// Returns an operation to track instead of blocking until the scene is in.
        /// </summary>
        ModAsyncOperation LoadAsync(string nameOrPath, bool additive = false);

        ModAsyncOperation LoadAsync(int sceneID, bool additive = false);
    }
}
