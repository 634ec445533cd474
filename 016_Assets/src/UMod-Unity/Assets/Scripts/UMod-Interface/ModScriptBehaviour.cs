using UnityEngine;
using UMod.Interface.Runtime;

namespace UMod
{
    /// <summary>
    /// A scriptable behaviour entity that has information available about the mod called the mod's context.<br />
    /// All mods that wish to access mod host methods must inherit from this class - instead of <see cref="MonoBehaviour"/>.
    /// </summary>
    public abstract class ModScriptBehaviour : MonoBehaviour, IMod, IModContext
    {
        #region Messages
        /// <summary>
        /// Invoked when the mod had been successfully loaded. This message is similar to Unity's Start event, however this event is
        /// only called after the mod has finished setting up its own initialization routines in the Awake method.
        /// </summary>
        public virtual void OnModLoaded()
        {
            // This script is now loaded into the mod host and its context is now available.
        }

        /// <summary>
        /// Invoked when the mod is about to unload. This is the last opportunity for the mod to safely release resources
        /// before it is destroyed and forcefully released by the host.
        /// </summary>
        public virtual void OnModUnload()
        {
            // This script is ready to be unloaded from the host and is no longer available.
        }

        /// <summary>
        /// Invoked every frame as long as the mod is active. This is identical to Unity's Update message.
        /// 
        /// Note: The mod must have an active state for this frame to work. So if the script that inherits from ModScriptBehaviour is not being used yet and is not active, this method will not be called.
        /// </summary>
        public virtual void OnModUpdate()
        {
            // This script has received its update message from the host. This method is identical to Unity's Update message.
            // Note: The mod must have an active state for this frame to work. So if the script that inherits from ModScriptBehaviour is not being used yet and is not active, this method will not be called.
        }
        #endregion

        #region Public
        /// <summary>
        /// Retrieve the current mod's ModHost interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IModHost ModHost { get { return Context.host; } }

        /// <summary>
        /// Retrieve the current mod's ModAssets interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IModAssets ModAssets { get { return Context.assets; } }

        /// <summary>
        /// Retrieve the current mod's GameAssets interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IGameAssets GameAssets { get { return Context.gameAssets; } }
        /// <summary>
        /// Retrieve the current mod's ModScenes interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IModScenes ModScenes { get { return Context.scenes; } }

        /// <summary>
        /// Retrieve the current mod's ModSecurity interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IModSecurity ModSecurity { get { return Context.security; } }

        /// <summary>
        /// Retrieve the current mod's ModPersistentData interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IModPersistentData ModPersistentData { get { return Context.persistentData; } }

        /// <summary>
        /// Retrieve the current mod's ModDebug interface.
        /// </summary>
        /// <exception cref="ModContextUnavailableException">Thrown when either the Mod's context cannot be retrieved or the context's provider is unavailable.</exception>
        public IModDebug ModDebug { get { return Context.debug; } }
        #endregion

        #region Internal
        /// <summary>
        /// Filled lazily by Context from ModContextProvider using the runtime type, so a subclass
        /// resolves the context of its own mod. A non-null result is kept for the object's life. A
        /// null result is not kept, so the next property read asks the provider again. Unlike
        /// ModScript, this starts null, so the first read always goes to the provider. The field
        /// name matches HostContext.bridgeFieldName; keep the two in step.
        /// </summary>
        private HostContext context = null;

        /// <summary>
        /// Retrieve the current mod's context.
        /// </summary>
        private HostContext Context { get { if (context == null) context = ModContextProvider.GetHostContext(this.GetType()); return context; } }
        #endregion

    }
}
