using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Lifecycle contract the host drives: OnModLoaded once after registration, OnModUpdate each
    /// frame while active, OnModUnload before shutdown. ModScript and ModScriptBehaviour implement
    /// it with empty virtual bodies.
    /// </summary>
    public interface IMod
    {
        /// <summary>
        /// Invoked when the loaded mod is active and ready for normal operation. The host system always guarentees that a loaded mod's init
        /// method is invoked only once during the loading period and after all mod code is fully registered.
        /// </summary>
        void OnModLoaded();

        /// <summary>
        /// If the mod is active, the host system will update the loaded mod every update frame. This uses the same update frame as Unity monobehaviors to avoid
        /// need for an additional update frame when working with the mod API. You should condition that the mod has loaded before using this function, as all
        /// scripts will not receive updates until the mod host has finalized the mod load. 
        /// </summary>
        void OnModUpdate();

        /// <summary>
        /// Invoked when the host system is ready to shutdown the running mod. In this state, the mod should release all resources it holds.
        /// </summary>
        void OnModUnload();
    }

}
