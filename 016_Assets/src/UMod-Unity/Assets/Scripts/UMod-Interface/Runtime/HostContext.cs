using UnityEngine;

namespace UMod.Interface.Runtime
{
    /// <summary>
    /// Provide access to the Mod Host features through the mod.
    /// </summary>
    sealed internal class HostContext : IModContext
    {
        /// <summary>
        /// Holds the name of the context field declared by ModScript and ModScriptBehaviour;
        /// renaming either side breaks the match.
        /// </summary>
        public static readonly string bridgeFieldName = "context";

        public IModHost host = null;
        public IModAssets assets = null;
        public IGameAssets gameAssets = null;
        public IModScenes scenes = null;
        public IModSecurity security = null;
        public IModPersistentData persistentData = null;
        public IModDebug debug = null;


        /// <summary>
        /// Leaves every member null, so each property returns null until the fields are set.
        /// </summary>
        public HostContext()
        {
        }

        /// <summary>
        /// The members are public fields, so they can also be set one by one after construction.
        /// </summary>
        public HostContext(IModHost host, IModAssets assets, IGameAssets gameAssets, IModScenes scenes, IModSecurity security, IModPersistentData persistentData, IModDebug debug)
        {
            this.host = host;
            this.assets = assets;
            this.gameAssets = gameAssets;
            this.scenes = scenes;
            this.security = security;
            this.persistentData = persistentData;
            this.debug = debug;
        }

        #region IModContext
        /// <summary>
        /// Access to mod host features.
        /// </summary>
        public IModHost ModHost { get { return host; } }

        /// <summary>
        /// Access to mod asset features
        /// </summary>
        public IModAssets ModAssets { get { return assets; } }

        /// <summary>
        /// Access to game asset features
        /// </summary>
        public IGameAssets GameAssets { get { return gameAssets; } }

        /// <summary>
        /// Access to mod scene features.
        /// </summary>
        public IModScenes ModScenes { get { return scenes; } }

        /// <summary>
        /// Access to mod host security features.
        /// </summary>
        public IModSecurity ModSecurity { get { return security; } }

        /// <summary>
        /// Access to mod host persistent data features.
        /// </summary>
        public IModPersistentData ModPersistentData { get { return persistentData; } }

        /// <summary>
        /// Access to mod host debugging features.
        /// </summary>
        public IModDebug ModDebug { get { return debug; } }
        #endregion
    }
}
