/*
 * Detects a developer mode from a marker file, and defines an asset holding two flags that
 * suppress mod script linking and game asset linking.
 */
namespace UMod.Shared
{
    using Shared;
    using System.IO;

    internal static class UModDev
    {
        /// <summary>
        /// -1 means not yet checked. After the first read of IsDevMode the value is 1 or 0, and the
        /// file is never checked again.
        /// </summary>
        private static int devLevel = -1;
        public static bool IsDevMode {
            get {
                if (devLevel == -1)
                {
                    try {
                        // The relative file name resolves against the process's current working
                        // directory; any exception counts as not in dev mode.
                        devLevel = File.Exists("umod_2.0-dev-tools") ? 1 : 0;
                    }
                    catch  {
                        devLevel = 0;
                    }
                }
                
                return devLevel == 1;
            }
        }
    }
    internal class UModDevOptions : ModScriptableAsset<UModDevOptions>
    {
        /// <summary>
        /// Suppress mod script linking.
        /// </summary>
        public bool suppressModScriptLinking = false;

        /// <summary>
        /// Suppress game asset linking.
        /// </summary>
        public bool suppressGameAssetLinking = false;
    }
}
