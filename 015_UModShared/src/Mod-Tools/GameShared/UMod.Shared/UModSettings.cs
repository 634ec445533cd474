using System;
using UMod.Shared;

namespace UMod.Shared
{
    [Serializable]
    public sealed class UModSharedSettings : ModScriptableAsset<UModSharedSettings>
    {
        /// <summary>
        /// The extension includes the leading dot. It is serialized with the asset, so a stored
        /// value overrides this default.
        /// </summary>
        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private string modFileExtension = ".umod";

        /// <summary>
        /// The shared mod file extension. Do not change this value.
        /// </summary>
        public string ModFileExtension { get { return modFileExtension; } set { modFileExtension = value; } }
    }
}
