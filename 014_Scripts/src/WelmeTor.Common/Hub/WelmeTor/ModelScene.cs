/*
 * An in-memory Scene that answers lookups from plain lists and dictionaries filled by ModelReader
 * and by AddOrUpdateBIMData. Every async getter returns a UniTask that is already complete.
 * Getters that take an index use it directly on the list, while getters that take a key return
 * null when the key is unknown.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.WelmeTor
{
    public class ModelScene : Scene
    {
        public readonly List<Fragment> Fragments = new();
        public readonly List<Geometry> Geometries = new();
        public readonly List<GeometryMetadata> GeometryMetadata = new();
        public readonly Dictionary<int, Properties> Properties = new();
        public readonly Dictionary<Guid, View> Views = new();
        public readonly Dictionary<int, Material> Materials = new();
        public readonly Dictionary<BimDataType, Dictionary<int, BIMData>> BIMDataDictionary = new();
        public readonly Dictionary<string, byte[]> TextureBytes = new();

        public ModelScene() : base("Sample Project") { }

        public ModelScene(string sceneName) : base(sceneName) { }

        public override int GetFragmentCount()
        {
            return Fragments.Count;
        }

        /// <summary>
        /// fragmentId is a list index, so a value out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public override Fragment GetFragment(int fragmentId)
        {
            return Fragments[fragmentId];
        }

        public override int GetGeometryMetaCount()
        {
            return GeometryMetadata.Count;
        }

        public override GeometryMetadata GetGeometryMetadata(int geometryId)
        {
            return GeometryMetadata[geometryId];
        }

        /// <summary>
        /// An unknown databaseId gives null, the default value that TryGetValue leaves.
        /// </summary>
        public override UniTask<Properties> GetProperties(int databaseId)
        {
            Properties.TryGetValue(databaseId, out var properties);
            return UniTask.FromResult(properties);
        }

        /// <summary>
        /// PackId is used as an index into Geometries, so it must match the order in which
        /// geometries were appended.
        /// </summary>
        public override UniTask<Geometry> GetGeometry(GeometryMetadata geometryMetadata)
        {
            return UniTask.FromResult(Geometries[geometryMetadata.PackId]);
        }

        public override int GetMaterialCount()
        {
            return Materials.Count;
        }

        public override UniTask<Material> GetMaterial(int materialId)
        {
            if (!Materials.ContainsKey(materialId))
            {
                return UniTask.FromResult<Material>(null);
            }

            return UniTask.FromResult(Materials[materialId]);
        }

        public override byte[] GetTexture(string name)
        {
            if (!TextureBytes.TryGetValue(name, out byte[] bytes))
            {
                return null;
            }

            return bytes;
        }

        /// <summary>
        /// The outer key comes from BIMData.TryGetType for T. The result is null if that type has
        /// no entries, if the ID is missing, or if the stored object is not a T.
        /// </summary>
        public override UniTask<T> GetBIMData<T>(int databaseId)
        {
            var type = BIMData.TryGetType(typeof(T));

            if (BIMDataDictionary.TryGetValue(type, out var keyValuePairs) &&
                keyValuePairs.TryGetValue(databaseId, out var data)
                && data is T t)
            {
                return UniTask.FromResult(t);
            }

            return UniTask.FromResult<T>(null);
        }

        /// <summary>
        /// Always returns null, so callers get no root transform from this scene.
        /// </summary>
        public override Matrix4 GetRootMatrix()
        {
            return null;
        }

        /// <summary>
        /// Unlike GetBIMData, the cast throws InvalidCastException when a stored entry is not a T;
        /// a type with no entries gives an empty dictionary.
        /// </summary>
        public override UniTask<Dictionary<int, T>> GetAllBIMData<T>()
        {
            var result = new Dictionary<int, T>();
            var type = BIMData.TryGetType(typeof(T));
            if (BIMDataDictionary.TryGetValue(type, out var keyValuePairs))
            {
                foreach (var kv in keyValuePairs)
                {
                    result[kv.Key] = (T)kv.Value;
                }
            }

            return UniTask.FromResult(result);
        }

        /// <summary>
        /// Creates the inner dictionary the first time a type is seen. A later entry with the same
        /// Type and DatabaseId replaces the earlier one.
        /// </summary>
        public void AddOrUpdateBIMData(BIMData data)
        {
            if (!BIMDataDictionary.ContainsKey(data.Type))
            {
                BIMDataDictionary[data.Type] = new Dictionary<int, BIMData>();
            }

            BIMDataDictionary[data.Type][data.DatabaseId] = data;
        }
    }
}
