using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Information about a mod asset.
    /// </summary>
    public interface IModAssetInfo
    {
        /// <summary>
        /// Returns the asset index.
        /// </summary>
        int AssetID { get; }

        /// <summary>
        /// Same as AssetID.
        /// </summary>
        int AssetIndexValue { get; }

        /// <summary>
        /// The full name and path of the asset.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// The relative path and name of the asset.
        /// </summary>
        string RelativeName { get; }

        /// <summary>
        /// The simple asset name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The asset extension.
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Is this asset resource currently cached by the system.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Is the asset resource still alive.
        /// </summary>
        bool IsAlive { get; }
    }
}
