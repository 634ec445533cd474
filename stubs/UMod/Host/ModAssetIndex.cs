// Stand-in for the UMod host (UMod runtime): the name, path, folder and extension look-ups shared by a mod's
// assets, its scenes and the game's assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UMod
{
    internal abstract class ModAssetIndex<T> : IModAssetsIndex<T> where T : class, IModAssetInfo
    {
        protected readonly List<T> items = new List<T>();

        private static bool Matches(T item, string nameOrPath)
        {
            string key = nameOrPath.Replace('\\', '/');
            return string.Equals(item.Name, key, StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.RelativeName, key, StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.FullName, key, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.ChangeExtension(item.RelativeName, null), key, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.ChangeExtension(item.FullName, null), key, StringComparison.OrdinalIgnoreCase);
        }

        private static bool InFolder(T item, string path)
        {
            string folder = path.Replace('\\', '/').TrimEnd('/') + "/";
            return item.RelativeName.StartsWith(folder, StringComparison.OrdinalIgnoreCase)
                || item.FullName.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        private static bool HasExtension(T item, string extension) =>
            string.Equals(item.Extension.TrimStart('.'), extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase);

        public int AssetNameToID(string nameOrPath) => Find(nameOrPath)?.AssetID ?? -1;
        public bool Exists(string nameOrPath) => Find(nameOrPath) != null;
        public bool ExistsIndexed(string nameOrPath) => FindIndexed(nameOrPath).Length > 0;
        public bool Exists(int assetID) => Find(assetID) != null;
        public string[] FindAllNames() => items.Select(i => i.Name).ToArray();
        public string[] FindAllRelativeNames() => items.Select(i => i.RelativeName).ToArray();
        public T[] FindAll() => items.ToArray();
        public T[] FindAllWithName(string name) => items.Where(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
        public T[] FindAllWithExtension(string extension) => items.Where(i => HasExtension(i, extension)).ToArray();
        public T[] FindAllInFolder(string path) => items.Where(i => InFolder(i, path)).ToArray();
        public T[] FindAllInFolderWithExtension(string path, string extension) => items.Where(i => InFolder(i, path) && HasExtension(i, extension)).ToArray();
        public T Find(string nameOrPath) => items.FirstOrDefault(i => Matches(i, nameOrPath));
        public T[] FindIndexed(string nameOrPath) => items.Where(i => Matches(i, nameOrPath)).ToArray();
        public T Find(int assetID) => items.FirstOrDefault(i => i.AssetID == assetID);
    }
}
