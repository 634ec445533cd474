// Stand-in for UMod's runtime library (UMod.Shared.ModScriptableAsset<T>): a settings asset loaded from the game's
// resources under its [ModScriptableAssetName] (or class) name; a fresh default asset when the game holds none.
using UnityEngine;

namespace UMod.Shared
{
    public abstract class ModScriptableAsset<T> : ScriptableObject where T : ModScriptableAsset<T>
    {
        private static T active;

        public static string AssetName
        {
            get
            {
                var attribute = (ModScriptableAssetNameAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(ModScriptableAssetNameAttribute));
                return attribute != null ? attribute.Name : typeof(T).Name;
            }
        }

        public static T Active
        {
            get
            {
                if (active == null) active = UnityEngine.Resources.Load<T>(AssetName) ?? CreateInstance<T>();
                return active;
            }
        }
    }
}
