using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Check the current paramenters that are used by the host to load this mod.
    /// </summary>
    public interface IModSecurity
    {
        /// <summary>
        /// True if the host system is allowing assets to loaded.
        /// </summary>
        bool CanLoadAssets { get; }

        /// <summary>
        /// True if the host system is allowing scenes to loaded.
        /// </summary>
        bool CanLoadScenes { get; }
    }
}
