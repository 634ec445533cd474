/*
 * Holds a whole model in memory and serves it through the Scene API. Fragments, geometry metadata,
 * geometries, properties, materials, textures, BIM data and backend data all come from the public
 * collections here, which other code fills. Every getter answers at once, wrapping results in
 * completed UniTasks where the API is asynchronous. Keyed lookups return null or default when
 * absent, while list lookups index directly.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.WelmeTor {
  public class ModelScene : Scene {
    public ModelManifest Manifest;

    public readonly List<Fragment> Fragments = new();
    public readonly List<Geometry> Geometries = new();
    public readonly List<GeometryMetadata> GeometryMetadata = new();
    public readonly Dictionary<int, Properties> Properties = new();
    public readonly Dictionary<System.Guid, View> Views = new();
    public readonly Dictionary<int, Material> Materials = new();
    public readonly Dictionary<BimDataType, Dictionary<int, BIMData>> BIMDataDictionary = new();
    public readonly Dictionary<string, byte[]> TextureBytes = new();
    public readonly Dictionary<string, BackendData> BackendDB = new();

    public ModelScene() : base("Sample Project") { }
    public ModelScene(string sceneName) : base(sceneName) { }
    
    public override int GetFragmentCount() {
      return Fragments.Count;
    }

    public override Fragment GetFragment(int fragmentId) {
      // Fragment ids are list positions, so an id outside the list throws
      // ArgumentOutOfRangeException.
      return Fragments[fragmentId];
    }
    
    public override int GetGeometryMetaCount() {
      return GeometryMetadata.Count;
    }
    
    public override GeometryMetadata GetGeometryMetadata(int geometryId) {
      return GeometryMetadata[geometryId];
    }
    
    public override UniTask<Properties> GetProperties(int databaseId) {
      return UniTask.FromResult(Properties.TryGetValue(databaseId, out var props) ? props : null);
    }

    public override UniTask<Geometry> GetGeometry(GeometryMetadata geometryMetadata) {
      // The metadata's PackId is used as an index into Geometries, so pack ids must match list
      // order.
      return UniTask.FromResult(Geometries[geometryMetadata.PackId]);
    }

    public override int GetMaterialCount() {
      return Materials.Count;
    }

    public override UniTask<Material> GetMaterial(int materialId) {
      if (!Materials.ContainsKey(materialId)) return UniTask.FromResult<Material>(null);
      return UniTask.FromResult(Materials[materialId]);
    }

    public UniTask<BackendData> GetBackendData(string projectId) {
      // Unknown project ids give null.
      if (!BackendDB.ContainsKey(projectId)) return UniTask.FromResult<BackendData>(null);
      return UniTask.FromResult(BackendDB[projectId]);
    }

    public override byte[] GetTexture(string name) {
      return TextureBytes.TryGetValue(name, out var tex) ? tex : null;
    }
    
    public override UniTask<T> GetBIMData<T>(int databaseId) {
      var dataType = BIMData.TryGetType(typeof(T));
      // Returns default(T) when the type has no table, the id is missing, or the stored entry is
      // not a T.
      return UniTask.FromResult(BIMDataDictionary.TryGetValue(dataType, out var data) && data.TryGetValue(databaseId, out var dbData) && dbData is T realData ? realData : default(T));
    }

    public override Matrix4 GetRootMatrix() {
      // No root transform is supplied; callers get null, not an identity matrix.
      return null;
    }
    
    public override UniTask<Dictionary<int, T>> GetAllBIMData<T>() {
      var results = new Dictionary<int, T>();
      var dataType = BIMData.TryGetType(typeof(T));
      // Returns an empty dictionary when no data of this type was added.
      if (BIMDataDictionary.TryGetValue(dataType, out var data)) foreach (var result in data) results[result.Key] = (T) result.Value;
      return UniTask.FromResult(results);
    }

    public void AddOrUpdateBIMData(BIMData data) {
      if (!BIMDataDictionary.ContainsKey(data.Type)) BIMDataDictionary[data.Type] = new Dictionary<int, BIMData>();
      // Data is keyed by type and then database id, so adding data with the same pair replaces the
      // earlier entry.
      BIMDataDictionary[data.Type][data.DatabaseId] = data;
    }
  }
}
