using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Allows mod assemblies to be run on the host.
    /// </summary>
    public interface IModHost
    {
        /// <summary>
        /// Unload the mod from the mod host safely.
        /// </summary>
        void UnloadMod();

        /// <summary>
        /// Destroy all mod game objects.
        /// </summary>
        void DestroyModObjects();
    }
}
