using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Provide access to the Mod Host features through the mod.
    /// </summary>
    public interface IModContext
    {
        /// <summary>
        /// Access to mod host features.
        /// </summary>
        IModHost ModHost { get; }

        /// <summary>
        /// Access to mod asset features
        /// </summary>
        IModAssets ModAssets { get; }

        /// <summary>
        /// Access to game asset features
        /// </summary>
        IGameAssets GameAssets { get; }

        /// <summary>
        /// Access to mod scene features.
        /// </summary>
        IModScenes ModScenes { get; }

        /// <summary>
        /// Access to mod host security features.
        /// </summary>
        IModSecurity ModSecurity { get; }

        /// <summary>
        /// Access to mod host persistent data features.
        /// </summary>
        IModPersistentData ModPersistentData { get; }

        /// <summary>
        /// Access to mod host debugging features.
        /// </summary>
        IModDebug ModDebug { get; }
    }
}
