using UnityEngine;
using UMod.Interface.Runtime;

namespace UMod
{
    /// <summary>
    /// A scriptable entity that has information available about the mod called the mod's context.
    /// </summary>
    public abstract class ModScript : IMod, IModContext
    {
        /// <summary>
        /// Named to match HostContext.bridgeFieldName. It starts as an empty HostContext with every
        /// member null. Context only asks the provider while this field is null, so until the field
        /// is replaced the properties return null.
        /// </summary>
        internal HostContext context = new HostContext();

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

        /// <summary>
        /// Empty by default, so overrides need not call base. The same holds for OnModUpdate and
        /// OnModUnload.
        /// </summary>
        public virtual void OnModLoaded()
        {
            // This script is now loaded into the mod host and its context is now available.
        }

        /// <summary>
        /// Runs only while the mod is active, per the IMod contract.
        /// </summary>
        public virtual void OnModUpdate()
        {
            // This script has received its update message from the host.
        }

        /// <summary>
        /// Last point at which this script should release what it holds.
        /// </summary>
        public virtual void OnModUnload()
        {
            // This script is ready to be unloaded from the host and is no longer available.
        }
        #endregion

        #region Internal
        /// <summary>
        /// Retrieve the current mod's context.
        /// 
        /// Note: This will retrieve the mod context that the script type inherits from.
        /// </summary>
        private HostContext Context { get { if (context == null) context = ModContextProvider.GetHostContext(this.GetType()); return context; } }
        #endregion

    }
}
