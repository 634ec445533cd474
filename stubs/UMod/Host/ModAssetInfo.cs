// Stand-in for the UMod host (UMod runtime): the names of one asset of a mod's bundle (or of the game).
using System.IO;

namespace UMod
{
    internal abstract class ModAssetInfo : IModAssetInfo
    {
        protected ModAssetInfo(int assetID, string fullName)
        {
            AssetID = assetID;
            FullName = fullName.Replace('\\', '/');
        }

        public int AssetID { get; }
        public int AssetIndexValue => AssetID;
        public string FullName { get; }

        /// <summary>The path below the bundle's "assets/" folder.</summary>
        public string RelativeName => FullName.StartsWith("assets/", System.StringComparison.OrdinalIgnoreCase) ? FullName.Substring(7) : FullName;
        public string Name => Path.GetFileNameWithoutExtension(FullName);
        public string Extension => Path.GetExtension(FullName);
        public abstract bool IsLoaded { get; }
        public abstract bool IsAlive { get; }
    }
}
