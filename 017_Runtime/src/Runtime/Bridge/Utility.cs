/*
 * Holds small lookup helpers that load the import settings asset and the horizontal logo texture
 * from Resources by fixed names.
 */
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge
{
    public static class Utility
    {
        public static string GetBridgeModelImportSettingsResourceName()
        {
            return "Bridge Model Import Settings";
        }

        public static BridgeModelImportSettings GetBridgeModelImportSettings()
        {
            // Resources.Load returns null when no asset with that name and type exists in a
            // Resources folder.
            return Resources.Load<BridgeModelImportSettings>(
                GetBridgeModelImportSettingsResourceName());
        }

        public static Texture2D GetWelmeTorLogoHorizontal()
        {
            return Resources.Load<Texture2D>("Textures/WelmeTorLogoHorizontal");
        }
    }
}
