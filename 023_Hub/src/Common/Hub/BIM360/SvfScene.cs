/*
 * Wraps the fragments, geometry metadata and materials produced by an SvfReader, along with an
 * optional properties.dat SQLite database in the reader's scene directory, as a Scene, and exports
 * that scene to a legacy on-disk layout. The read accessors index the arrays passed to the
 * constructor and return null for out-of-range ids. GetGeometry instead loads a whole geometry
 * pack from the reader on first use and caches it. SaveAsLegacyFormat runs the export: it gathers
 * properties, groups fragments by geometry and material into a binary geometry.vrc, fills the
 * layer, viewport, material, property and metadata tables of data.vrc, copies textures into assets
 * and finally writes manifest.json.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelmeTor.Common.IMF;

namespace WelmeTor.Common.Hub.BIM360
{
    /// <summary>
    /// Scene whose data lives in memory, except properties, which are queried on demand, and
    /// geometry, which is parsed lazily per pack.
    /// </summary>
    public class SvfScene : Scene
    {
        private readonly Fragment[] _fragments;
        /// <summary>
        /// Cache keyed by pack id, then by entity index within that pack; a pack is filled only
        /// when GetGeometry first asks for it.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, Geometry>> _geometries;
        private readonly GeometryMetadata[] _geometryMetadata;
        private readonly Material[] _materials;
        /// <summary>
        /// Stays null when properties.dat is absent; every property lookup and the export treat
        /// null as "no properties".
        /// </summary>
        private readonly SQLiteConnection _properties;
        private readonly Transform _rootTransform;
        private readonly SvfReader _svfReader;
        /// <summary>
        /// Either the view passed to the constructor or the base class default, fixed at
        /// construction.
        /// </summary>
        private readonly (Vec3 Position, Vec3 Target, Vec3 Up) _defaultView;
        /// <summary>
        /// May be null; the export then writes no viewport rows.
        /// </summary>
        private readonly List<(string Name, Vec3 Position, Vec3 Target, Vec3 Up)> _viewports;
        /// <summary>
        /// Computed once from _rootTransform so GetRootMatrix and the export share the same matrix.
        /// </summary>
        private readonly Matrix4 _rootMat;

        /// <summary>
        /// A null or empty fileName falls back to "Downloaded Project" as the scene name, and a
        /// null rootTransform to the identity.
        /// </summary>
        public SvfScene(SvfReader reader, Fragment[] fragments, GeometryMetadata[] geometryMetadata,
            Material[] materials, Transform rootTransform = null,
            (Vec3 Position, Vec3 Target, Vec3 Up)? defaultView = null,
            List<(string Name, Vec3 Position, Vec3 Target, Vec3 Up)> viewports = null, string fileName = null,
            SceneTree sceneTree = null)
            : base(string.IsNullOrEmpty(fileName) ? "Downloaded Project" : fileName)
        {
            _svfReader = reader;
            _fragments = fragments;
            _geometryMetadata = geometryMetadata;
            _materials = materials;
            _geometries = new();
            _rootTransform = rootTransform ?? Transform.Identity;
            _rootMat = _rootTransform.GetMatrix();
            _defaultView = defaultView ?? base.GetDefaultView();
            _viewports = viewports;
            Tree = sceneTree;
            // The properties database is optional, so a missing file simply leaves _properties
            // null instead of failing construction.
            var propFilePath = Path.Combine(_svfReader.SceneDirPath, "properties.dat");
            if (!File.Exists(propFilePath))
                return;
            _properties = new SQLiteConnection(propFilePath, true);
        }

        public override Transform GetRootTransform()
        {
            return _rootTransform;
        }

        public override Matrix4 GetRootMatrix()
        {
            return _rootMat;
        }

        public override int GetFragmentCount()
        {
            return _fragments.Length;
        }

        public override (Vec3 eye, Vec3 forward, Vec3 up) GetDefaultView()
        {
            return _defaultView;
        }

        /// <summary>
        /// Returns null rather than throwing for ids outside 0..Length-1, so callers must check the
        /// result.
        /// </summary>
        public override Fragment GetFragment(int fragmentId)
        {
            if (fragmentId < 0 || fragmentId >= _fragments.Length)
                return null;
            return _fragments[fragmentId];
        }

        public override int GetGeometryMetaCount()
        {
            return _geometryMetadata.Length;
        }

        public override GeometryMetadata GetGeometryMetadata(int geometryMetadataId)
        {
            if (geometryMetadataId < 0 || geometryMetadataId >= _geometryMetadata.Length)
                return null;
            return _geometryMetadata[geometryMetadataId];
        }
        
        /// <summary>
        /// The result is computed synchronously and wrapped in a completed UniTask; null means
        /// either no database or no rows for this id.
        /// </summary>
        public override UniTask<Properties> GetProperties(int databaseId)
        {
            if (_properties == null)
                return UniTask.FromResult<Properties>(null);
            // Joins the entity-attribute-value tables so that each row is one attribute of one
            // object, with its category, internal name, display name and value.
            var svfProperties = _properties.Query<SvfProperties>(
                @"SELECT _objects_id.id AS DatabaseId, _objects_id.external_id AS ExternalId,
                  _objects_attr.category As Category, _objects_attr.name AS PropName, _objects_attr.display_name AS DisplayName, _objects_val.value AS PropValue
                  FROM _objects_eav INNER JOIN _objects_id ON _objects_eav.entity_id = _objects_id.id
                  INNER JOIN _objects_attr ON _objects_eav.attribute_id = _objects_attr.id
                  INNER JOIN _objects_val ON _objects_eav.value_id = _objects_val.id WHERE DatabaseId = ?", databaseId);
            if (svfProperties == null || svfProperties.Count == 0)
                return UniTask.FromResult<Properties>(null);
            // ExternalId comes from the first row, since all rows share the object; Name and
            // Category come from the rows whose category is the reserved "__name__" or
            // "__category__" marker, and stay null if no such row exists.
            var properties = new Properties
            {
                DatabaseId = databaseId,
                ExternalId = svfProperties.FirstOrDefault()?.ExternalId,
                Name = svfProperties.FirstOrDefault(v => v.Category == "__name__")?.PropValue,
                Category = svfProperties.FirstOrDefault(v => v.Category == "__category__")?.PropValue
            };

            // Reserved categories wrapped in double underscores carry identity data rather than
            // displayable properties, so they are left out of PropValues.
            foreach (var svfProp in svfProperties.Where(v => v.Category != null && !v.Category.StartsWith("__") && !v.Category.EndsWith("__")))
            {
                // Empty categories get through the Where clause (they are not null), so they are
                // dropped here.
                if (string.IsNullOrEmpty(svfProp.Category))
                    continue;
                // An object whose category is "Default" takes its category from the value of its
                // "Layer" attribute, e.g. Category "Default" plus Layer "Walls" gives Category
                // "Walls".
                if (properties.Category == "Default" && svfProp.DisplayName == "Layer")
                    properties.Category = svfProp.PropValue;
                if (!properties.PropValues.ContainsKey(svfProp.Category))
                    properties.PropValues[svfProp.Category] = new Dictionary<string, string>();
                // Keys prefer the display name and fall back to the internal name; a repeated key
                // within one category keeps the last row's value.
                properties.PropValues[svfProp.Category][!string.IsNullOrEmpty(svfProp.DisplayName) ? svfProp.DisplayName : svfProp.PropName] = svfProp.PropValue;
            }

            return UniTask.FromResult<Properties>(properties);
        }

        /// <summary>
        /// Returns null for a pack id outside the reader's pack range, or for an entity index
        /// beyond the parsed pack.
        /// </summary>
        public override async UniTask<Geometry> GetGeometry(GeometryMetadata geometryMetadata)
        {
            var packId = geometryMetadata.PackId;
            var entityId = geometryMetadata.EntityId;
            if (packId < 0 || packId >= _svfReader.GeometryPackCount)
                return null;
            // The first request for a pack parses all of its geometries and stores them by
            // position, so later entities of the same pack are served from _geometries without
            // parsing again.
            if (!_geometries.ContainsKey(packId))
            {
                var geoms = (await _svfReader.ParseGeometries(packId)).ToArray();
                _geometries[packId] = new Dictionary<int, Geometry>();
                for (var id = 0; id < geoms.Length; id++)
                    _geometries[packId][id] = geoms[id];
            }

            // The entity id is treated as a zero-based position in the parsed pack, so the bounds
            // check uses the dictionary count.
            if (entityId < 0 || entityId >= _geometries[packId].Count)
                return null;
            return _geometries[packId][entityId];
        }

        public override int GetMaterialCount()
        {
            return _materials.Length;
        }

        public override UniTask<Material> GetMaterial(int materialId)
        {
            if (materialId < 0 || materialId >= _materials.Length)
                return UniTask.FromResult<Material>(null);
            return UniTask.FromResult(_materials[materialId]);
        }

        /// <summary>
        /// Reads a texture from the scene directory; names that resolve outside it, and files that
        /// do not exist, are logged and yield null.
        /// </summary>
        public override byte[] GetTexture(string name)
        {
            var texturePath = GetPathInside(_svfReader.SceneDirPath, name);
            if (texturePath == null)
            {
                Logger.LogWarning($"Invalid texture path: {name}");
                return null;
            }

            var fileInfo = new FileInfo(texturePath);
            if (!fileInfo.Exists)
            {
                Logger.LogWarning($"Missing texture: {fileInfo.FullName}");
                return null;
            }

            return File.ReadAllBytes(fileInfo.FullName);
        }

        /// <summary>
        /// Uses the same path check as GetTexture; FileInfo.CopyTo without overwrite throws an
        /// IOException if destinationFilePath already exists.
        /// </summary>
        public bool CopyTexture(string name, string destinationFilePath)
        {
            var texturePath = GetPathInside(_svfReader.SceneDirPath, name);
            if (texturePath == null)
            {
                Logger.LogWarning($"Invalid texture path: {name}");
                return false;
            }

            var fileInfo = new FileInfo(texturePath);
            if (!fileInfo.Exists)
            {
                Logger.LogWarning($"Missing texture: {fileInfo.FullName}");
                return false;
            }

            return fileInfo.CopyTo(destinationFilePath).Exists;
        }


        /// <summary>
        /// Row type for the property query; sqlite-net maps each column alias in the SELECT onto
        /// the property with the same name.
        /// </summary>
        public class SvfProperties
        {
            public int DatabaseId { get; set; }
            public string ExternalId { get; set; }
            public string Category { get; set; }
            public string DisplayName { get; set; }
            public string PropName { get; set; }
            public string PropValue { get; set; }
        }

        /// <summary>
        /// No BIM data is available for this scene type, so every id yields default(T).
        /// </summary>
        public override UniTask<T> GetBIMData<T>(int databaseId)
        {
            return new UniTask<T>(default(T));
        }

        /// <summary>
        /// Always an empty dictionary, matching GetBIMData.
        /// </summary>
        public override UniTask<Dictionary<int, T>> GetAllBIMData<T>()
        {
            return UniTask.FromResult(new Dictionary<int, T>());
        }


        /// <summary>
        /// The steps below are ordered on purpose: properties must be cached before the fragment
        /// pass, which needs each fragment's category to build layers; layers must exist before
        /// viewports and property rows, which refer to them; and only materials used by written
        /// meshes reach materialCache.
        /// </summary>
        public async Task SaveAsLegacyFormat(string directoryPath, string vrcVersion, string svfVersion = null)
        {
            // Forces invariant culture on the current thread so numbers formatted during the
            // export, such as ModelUnit, use a '.' decimal separator whatever the machine's
            // locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
            // One new GUID per export identifies the project in LayerTable, PropertyTable and the
            // manifest.
            var projectId = Guid.NewGuid();
            var sqlDbFilePath = Path.Combine(directoryPath, "data.vrc");
            var geomFile = Path.Combine(directoryPath, "geometry.vrc");
            var assetsDir = Path.Combine(directoryPath, "assets");
            if (!Directory.Exists(assetsDir))
                Directory.CreateDirectory(assetsDir);

            using (var dbConn = new SQLiteConnection(sqlDbFilePath, true))
            using (var fs = File.Open(geomFile, FileMode.OpenOrCreate))
            using (var writer = new BinaryWriter(fs))
            {
                var rootTransform = GetRootTransform();
                var rootMatrix = GetRootMatrix();
                // Maps category name to a dictionary keyed by mesh record index as a string, whose
                // lists hold fragment positions within that record.
                var layers =
                    new Dictionary<string, Dictionary<string, List<int>>>(); //(meshGeometryId, List<fragmentId>)
                // The tables are created only if missing, so exporting into a directory that
                // already holds data.vrc writes into the existing tables.
                dbConn.Execute(
                    @"CREATE TABLE IF NOT EXISTS LayerTable (Id varchar(36),
                    Name varchar, Visibility integer, ProjectId varchar(36), Data varchar);");

                dbConn.Execute(
                    @"CREATE TABLE IF NOT EXISTS MaterialTable (Id integer NOT NULL,
                    Name varchar, StandardData varchar, Data varchar, PRIMARY KEY('Id'));");

                dbConn.Execute(
                    @"CREATE TABLE IF NOT EXISTS PropertyTable (Id integer NOT NULL,
                    Guid varchar(36), FamilyId integer, Name varchar, SourceType varchar, ResourceId varchar,
                    Category varchar, LevelId integer, ProjectId varchar(36), Parameters varchar, PRIMARY KEY('Id'));");

                dbConn.Execute(
                    @"CREATE TABLE IF NOT EXISTS ViewportTable (Id varchar(36),
                    Name varchar, Data varchar);");
                dbConn.Execute(
                    @"CREATE TABLE IF NOT EXISTS MetaTable (Key varchar NOT NULL,
                    Value varchar, PRIMARY KEY('Key'));");
                
                // Starts as an empty list so a failed or skipped query still leaves a list to
                // count and loop over.
                var allSvfProperties = new List<SvfProperties>();
                try
                {
                    // The same join as GetProperties but without the id filter, loading every
                    // attribute of every object in one query.
                    if (_properties != null)
                        allSvfProperties = _properties.Query<SvfProperties>(
                            @"SELECT _objects_id.id AS DatabaseId, _objects_id.external_id AS ExternalId,
                  _objects_attr.category As Category,  _objects_attr.name AS PropName, _objects_attr.display_name AS DisplayName, _objects_val.value AS PropValue
                  FROM _objects_eav INNER JOIN _objects_id ON _objects_eav.entity_id = _objects_id.id
                  INNER JOIN _objects_attr ON _objects_eav.attribute_id = _objects_attr.id
                  INNER JOIN _objects_val ON _objects_eav.value_id = _objects_val.id");
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Unable to get svfProperties from database. {e}");
                }

                Logger.Log($"    Processing SvfProperties. (Count:{allSvfProperties.Count})");
                var propertiesCache = new Dictionary<int, Properties>();
                // Folds the flat rows into one Properties per database id; a row that throws is
                // logged and skipped, and the remaining rows are still processed.
                foreach (var prop in allSvfProperties)
                {
                    try
                    {
                        if (prop == null)
                            continue;
                        if (!propertiesCache.ContainsKey(prop.DatabaseId))
                            propertiesCache[prop.DatabaseId] = new Properties();
                        var properties = propertiesCache[prop.DatabaseId];
                        properties.DatabaseId = prop.DatabaseId;
                        properties.ExternalId = prop.ExternalId;
                        // Rows with an empty category still register the object and its ExternalId
                        // before being skipped.
                        if (string.IsNullOrEmpty(prop.Category))
                            continue;
                        if (prop.Category == "__category__")
                            properties.Category = prop.PropValue;
                        if (prop.Category == "__name__")
                            properties.Name = prop.PropValue;
                        // Unlike GetProperties, the category is built row by row here, so the
                        // "Default" to Layer substitution only applies if the "__category__" row
                        // comes before the "Layer" row in the query's result order.
                        if (properties.Category == "Default" && prop.DisplayName == "Layer")
                            properties.Category = prop.PropValue;
                        if (!prop.Category.StartsWith("__") && !prop.Category.EndsWith("__"))
                        {
                            if (!properties.PropValues.ContainsKey(prop.Category))
                                properties.PropValues[prop.Category] = new Dictionary<string, string>();
                            properties.PropValues[prop.Category][!string.IsNullOrEmpty(prop.DisplayName) ? prop.DisplayName : prop.PropName] = prop.PropValue;
                        }

                    
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"Unable to get svfProperty. {e}");
                    }
                    
                }
                
                var materialCache = new Dictionary<int, Material>();
                // Holds only properties of objects that own at least one written fragment, and
                // these are what reach PropertyTable.
                var propertiesFragmentsCache = new Dictionary<int, Properties>();
                // The record count isn't known until all groups have been processed, so its
                // position is remembered and a four-byte zero placeholder is written first.
                var geomFileCountPosStart = writer.BaseStream.Position;
                writer.Write(0); //temp
                // Zero-based index of the next mesh record written to geometry.vrc; it also serves
                // as the mesh key in the layer data.
                var count = 0; //geometryMetadataId
                Logger.Log($"    Processing Meshes (Fragment count:{GetFragmentCount()})");
                var meshInstances =
                    new Dictionary<(int, int),
                        List<int>>(); //(MeshGeometryId, MaterialId), (List<FragmentId>) same geometry can have 2 materials so we gotta double-check
                // Groups fragment indices by (geometry id, material id), e.g. fragments 0 and 5
                // both using geometry 7 with material 2 end up in one list [0, 5] under key (7,
                // 2).
                for (var i = 0; i < GetFragmentCount(); i++)
                {
                    var fragment = GetFragment(i);
                    var meshGeometryId = fragment.GeometryId;
                    var materialId = fragment.MaterialId;
                    if (!meshInstances.ContainsKey((meshGeometryId, materialId)))
                        meshInstances[(meshGeometryId, materialId)] = new List<int>();
                    meshInstances[(meshGeometryId, materialId)].Add(i);
                }

                Logger.Log($"    Processing MeshInstance (Count:{meshInstances.Count})");
                foreach (var meshKvp in meshInstances)
                {
                    // A group whose geometry is not a mesh is logged and skipped without writing
                    // anything or advancing count, so record indices stay contiguous.
                    var geometry = await GetGeometry(meshKvp.Key.Item1);
                    var mesh = geometry.AsMeshGeometry();
                    if (mesh == null)
                    {
                        Logger.Log(
                            $"        Skipping [MeshGeometryId:{meshKvp.Key.Item1}, MaterialId: {meshKvp.Key.Item2}, Count: {meshKvp.Value.Count}, Geometry is null?: {geometry == null}, meshGeometry is null?: {(mesh == null)}]");
                        if (geometry != null)
                        {
                            Logger.Log($"            GeometryKind:{geometry.Kind}");
                        }

                        continue;
                    }

                    Logger.Log(
                        $"        Processing [MeshGeometryId:{meshKvp.Key.Item1}, MaterialId: {meshKvp.Key.Item2}, Count: {meshKvp.Value.Count}, Geometry kind: {geometry.Kind}]");
                    // Record layout: an empty type string, the constant 1, the material id, the
                    // triangle count (index count / 3), then every index in order.
                    writer.WriteUTF8String(""); //type: empty
                    writer.Write(1); //Fragments
                    writer.Write(meshKvp.Key
                        .Item2); //MaterialId
                    writer.Write(mesh.Indices.Count / 3); //Triangle count
                    foreach (var indice in mesh.Indices)
                        writer.Write(indice);
                    // Each vertex is written as position, normal and UV; a missing or short normal
                    // or UV list writes zeros for that vertex, so every vertex has the same size.
                    writer.Write(mesh.Vertices.Count); //Vertex Count
                    for (var i = 0; i < mesh.Vertices.Count; i++)
                    {
                        var vertice = mesh.Vertices[i];
                        writer.Write(vertice.X);
                        writer.Write(vertice.Y);
                        writer.Write(vertice.Z);

                        var normal = Vec3.Zero;
                        if (mesh.Normals != null && i < mesh.Normals.Count)
                            normal = new Vec3(mesh.Normals?[i].X ?? 0, mesh.Normals?[i].Y ?? 0, mesh.Normals?[i].Z ?? 0);
                        writer.Write(normal.X);
                        writer.Write(normal.Y);
                        writer.Write(normal.Z);
                        var uv = new Vec2();
                        if (mesh.UVs != null && i < mesh.UVs.Count)
                            uv = new Vec2(mesh.UVs?[i].X ?? 0, mesh.UVs?[i].Y ?? 0);
                        writer.Write(uv.X);
                        writer.Write(uv.Y);
                    }

                    // Each fragment of the group follows: its database id and the 16 entries of
                    // its final matrix, written row by row.
                    writer.Write(meshKvp.Value.Count); //FragmentIdCount
                    for (var fragmentIndex = 0; fragmentIndex < meshKvp.Value.Count; fragmentIndex++)
                    {
                        var fragment = GetFragment(meshKvp.Value[fragmentIndex]);
                        var material = await GetMaterial(fragment.MaterialId);
                        // Collects the materials actually referenced by written meshes, keyed by
                        // material id, for the material table further down.
                        materialCache[fragment.MaterialId] = material;
                        writer.Write(fragment.DatabaseId); //FragmentId
                        var transformMatrix = fragment.Transform.GetMatrix();
                        // The fragment's own matrix is combined with the root matrix, so the
                        // stored matrices already include the scene's root transform.
                        var finalMatrix = RecomposeTransform(rootMatrix, transformMatrix);
                        for (var i = 0; i < 4; ++i)
                        for (var j = 0; j < 4; ++j)
                            writer.Write(finalMatrix[i, j]);
                        // A fragment without a property entry gets a stub carrying its database id
                        // and ExternalId "None", so it still gets a layer and a PropertyTable row.
                        if (!propertiesCache.ContainsKey(fragment.DatabaseId))
                            propertiesCache[fragment.DatabaseId] =
                                new Properties {DatabaseId = fragment.DatabaseId, ExternalId = "None"};
                        var category = propertiesCache[fragment.DatabaseId].Category;

                        // Fragments with no category are grouped under "Default".
                        if (string.IsNullOrEmpty(category))
                            category = "Default";
                        if (!layers.ContainsKey(category))
                            layers[category] = new Dictionary<string, List<int>>();
                        if (!layers[category].ContainsKey(count.ToString()))
                            layers[category][count.ToString()] = new List<int>();
                        // Stores the fragment's position within this group's list, not its
                        // fragment index, under the current record index.
                        layers[category][count.ToString()]
                            .Add(fragmentIndex); //(GeometryId, List<FragmentId>)
                        // Copies every fragment's properties, stubs included, into the set that
                        // PropertyTable will receive.
                        if (propertiesCache.ContainsKey(fragment.DatabaseId))
                            propertiesFragmentsCache[fragment.DatabaseId] = propertiesCache[fragment.DatabaseId];
                        fragment = null;
                    }

                    count++;
                }

                // Goes back to overwrite the placeholder with the final record count, then returns
                // to the end to write a trailing zero int.
                var currentPos = writer.BaseStream.Position;
                writer.BaseStream.Position = geomFileCountPosStart;
                writer.Write(count);
                writer.BaseStream.Position = currentPos;
                writer.Write(0); //end signal

                Logger.Log($"    Processing Layers (Count:{layers.Count})");
                // Inserting layers in one transaction avoids committing each INSERT separately.
                dbConn.BeginTransaction();
                var layerMapping = new Dictionary<string, Guid>();
                var layerVisibility = new Dictionary<string, bool>();
                // Each category gets a new GUID and starts visible; layerMapping later supplies
                // the layer id for property rows, and layerVisibility is embedded in every
                // viewport.
                foreach (var pair in layers)
                {
                    var layerId = Guid.NewGuid();
                    layerMapping[pair.Key] = layerId;
                    layerVisibility[pair.Key] = true;
                    var layer = new Dictionary<string, object>
                    {
                        ["Id"] = layerId,
                        ["Name"] = pair.Key,
                        ["Visibility"] = true,
                        ["ProjectId"] = projectId,
                        ["MeshInstances"] = pair.Value
                    };
                    // Id, Name, Visibility and ProjectId get their own columns, and the whole
                    // dictionary, including MeshInstances, is also stored as JSON in Data.
                    dbConn.Execute(@"INSERT INTO LayerTable(Id, Name, Visibility, ProjectId, Data) VALUES (?, ?, ?, ?, ?)",
                        layer["Id"], layer["Name"], layer["Visibility"], layer["ProjectId"],
                        JsonConvert.SerializeObject(layer));
                }

                dbConn.Commit();

                var viewportCount = _viewports?.Count ?? 0;
                Logger.Log($"    Processing Viewports [Count:{viewportCount}]");
                if (_viewports != null && _viewports.Count > 0)
                    foreach (var viewport in _viewports)
                    {
                        var id = Guid.NewGuid();
                        var viewportData = new Dictionary<string, object>
                        {
                            ["Id"] = id,
                            ["Name"] = viewport.Name,
                            ["ForwardDirection"] = viewport.Target - viewport.Position,
                            ["UpDirection"] = viewport.Up,
                            ["WorldPosition"] = viewport.Position,
                            ["LayerVisibility"] = layerVisibility
                        };
                        dbConn.Execute(@"INSERT INTO ViewportTable(Id, Name, Data) VALUES (?, ?, ?)",
                            viewportData["Id"], viewportData["Name"], JsonConvert.SerializeObject(viewportData));
                    }

                Logger.Log($"    Processing Materials [Count:{materialCache.Count}]");
                var allTextures = new List<string>();
                dbConn.BeginTransaction();
                foreach (var pair in materialCache)
                {
                    var material = pair.Value;
                    var materialId = pair.Key;
                    // A null entry in the material array has nothing to serialise and is skipped.
                    if (material == null)
                        continue;
                    var standardData = new Dictionary<string, object>();
                    // Texture file names are collected from the diffuse and bump maps so the
                    // texture pass can copy them; a name used by several materials is copied once.
                    if (material.MainTex != null && !string.IsNullOrEmpty(material.MainTex.TextureFileName))
                    {
                        var fileName = material.MainTex.TextureFileName;
                        allTextures.Add(fileName);
                        standardData["Kd_Diffuse"] = new Dictionary<string, object> {["Filename"] = fileName};
                    }

                    if (material.BumpMap != null && !string.IsNullOrEmpty(material.BumpMap.TextureFileName))
                    {
                        var fileName = material.BumpMap.TextureFileName;
                        allTextures.Add(fileName);
                        standardData["bump_Bump"] = new Dictionary<string, object> {["Filename"] = fileName};
                    }

                    // Set before serialisation so the stored JSON of the material reports a
                    // Standard source.
                    material.MaterialSource = SourceType.Standard;
                    var data = new Dictionary<string, object>
                    {
                        ["Id"] = materialId,
                        ["Name"] = material.Name,
                        ["Version"] = vrcVersion,
                        ["Source"] = new Dictionary<string, string> { ["Type"] = "Standard" },
                        ["StandardData"] = material,
                        ["Data"] = material
                    };
                    // StandardData holds the serialised material alone, while Data holds the
                    // wrapper dictionary with id, name, version and source.
                    dbConn.Execute(@"INSERT INTO MaterialTable(Id, Name, StandardData, Data) VALUES (?, ?, ?, ?)",
                        data["Id"], data["Name"], JsonConvert.SerializeObject(data["StandardData"]),
                        JsonConvert.SerializeObject(data));
                }

                dbConn.Commit();

                var distinctTextures = allTextures.Distinct().ToList();
                Logger.Log($"    Processing Textures (Count:{distinctTextures.Count})");
                foreach (var name in distinctTextures)
                {
                    // Destination names that would resolve outside the assets directory are logged
                    // and skipped; CopyTexture's result is not checked, so a missing source only
                    // produces its own warning.
                    var destinationPath = GetPathInside(assetsDir, name);
                    if (destinationPath == null)
                    {
                        Logger.LogWarning($"Invalid texture path: {name}");
                        continue;
                    }

                    CopyTexture(name, destinationPath);
                }

                Logger.Log($"    Processing Properties (Count:{propertiesFragmentsCache.Count})");
                // Each property row is inserted independently; an exception is logged with the
                // object's identifiers, and the loop continues inside the same transaction.
                dbConn.BeginTransaction();
                foreach (var pair in propertiesFragmentsCache)
                {
                    var properties = pair.Value;
                    try
                    {
                        if (string.IsNullOrEmpty(properties.Category))
                            properties.Category = "Default";
                        // The layer id is stored in the LevelId column; a category with no layer
                        // gets Guid.Empty.
                        var layerId = layerMapping.ContainsKey(properties.Category) ? layerMapping[properties.Category] : Guid.Empty;
                        var externalId = properties.ExternalId;
                        // When the name ends in a bracketed number, that number becomes
                        // ResourceId, and the original ExternalId is kept in PropValues under
                        // "ExternalId" / "Value".
                        var internalId = GetElementIdFromName(properties.Name);
                        if (!string.IsNullOrEmpty(internalId))
                        {
                            properties.PropValues["ExternalId"] =
                                new Dictionary<string, string> {["Value"] = properties.ExternalId};
                            externalId = internalId;
                        }
                        dbConn.Execute(
                            @"INSERT INTO PropertyTable(Id, Guid, Name, SourceType, ResourceId, Category, LevelId,
                                        ProjectId, Parameters) VALUES (?, ?, ?, 'Generic', ?, ?, ?, ?, ?)",
                            properties.DatabaseId, Guid.Empty, properties.Name, externalId, properties.Category, layerId,
                            projectId,
                            JsonConvert.SerializeObject(properties.PropValues));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning(
                            $"Properties: ({properties.DatabaseId}, {properties.Name}, {properties.ExternalId}, {properties.Category}, {projectId}) {e} ");
                    }
                }

                dbConn.Commit();


                // One transaction covers the metadata and the transform rows, committed together
                // further down.
                dbConn.BeginTransaction();
                try
                {
                    Logger.Log("    Processing Metadata");
                    var svfMetadata = _svfReader.GetMetadata();
                    if (svfMetadata != null)
                    {
                        try
                        {
                            // If "custom values" is absent or not a JSON object, json is null and
                            // the foreach throws; the catch below logs this and the export
                            // continues.
                            var json = svfMetadata?["custom values"] as JObject;
                            foreach (var kvp in json)
                            {
                                var key = Convert.ToString(kvp.Key);
                                var value = Convert.ToString(kvp.Value);
                                dbConn.Execute(@"INSERT INTO MetaTable(Key, Value) VALUES (?, ?)", key, value);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning($"Unable to get custom values. {e}");
                        }

                        try
                        {
                            var json = svfMetadata?["world bounding box"] as JObject;
                            foreach (var kvp in json)
                            {
                                var key = Convert.ToString(kvp.Key);
                                var value = Convert.ToString(kvp.Value);
                                // Bounding box entries are stored with a "WorldBoundingBox_"
                                // prefix, so they can't collide with custom-value keys.
                                dbConn.Execute(@"INSERT INTO MetaTable(Key, Value) VALUES (?, ?)", $"WorldBoundingBox_{key}", value);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogWarning($"Unable to get world bounding box. {e}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning($"Unable to get metadata. {e}");
                }

                try
                {
                    // The absolute X scale is treated as the model unit; the saved matrix divides
                    // the position by it and keeps only the sign of each scale axis, e.g. scale
                    // (-2,2,2) and position (4,0,0) give unit 2, position (2,0,0) and scale
                    // (-1,1,1).
                    var unit = Math.Abs(rootTransform.Scale.X);
                    var transformMatrix = new Matrix4().Compose(rootTransform.Position * (1 / unit),
                        rootTransform.Rotation, new Vec3(
                            Math.Sign(rootTransform.Scale.X),
                            Math.Sign(rootTransform.Scale.Y),
                            Math.Sign(rootTransform.Scale.Z)));
                    dbConn.Execute(@"INSERT INTO MetaTable(Key, Value) VALUES ('TransformMatrix', ?)",
                        transformMatrix.Serialize());
                    dbConn.Execute(@"INSERT INTO MetaTable(Key, Value) VALUES ('InverseMatrix', ?)",
                        transformMatrix.Inverse().Serialize());
                    dbConn.Execute(@"INSERT INTO MetaTable(Key, Value) VALUES ('ModelUnit', ?)",
                        unit.ToString());
                }
                catch (Exception e)
                {
                    Logger.LogError($"Unable to save transforms. {e}");
                    // On failure the method returns without committing the metadata transaction
                    // and without writing manifest.json.
                    return;
                }

                dbConn.Commit();

                rootTransform = null;
                rootMatrix = null;
                layers = null;
                allSvfProperties = null;
                materialCache = null;
                propertiesFragmentsCache = null;
            }

            // The manifest is written after the using block has closed both the database and the
            // geometry stream.
            var manifestFilePath = Path.Combine(directoryPath, "manifest.json");
            var manifestContent = new Dictionary<string, object>
            {
                ["FileName"] = Name,
                ["Version"] = vrcVersion,
                ["CreatedTime"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                ["Source"] = new Dictionary<string, string>()
                {
                    { "Type", "BIM360" },
                    { "Version", string.IsNullOrEmpty(svfVersion) ? vrcVersion : svfVersion }
                },
                ["GUID"] = projectId
            };
            File.WriteAllText(manifestFilePath, JsonConvert.SerializeObject(manifestContent));
        }

        /// <summary>
        /// Each output component is row i of the matrix applied to the position, plus column 3 when
        /// applyOffset is set, then multiplied by scale. For example, the identity matrix with
        /// translation (1,2,3) in column 3, scale 2 and position (1,1,1) gives (4,6,8).
        /// </summary>
        public Vec3 GetTransformedPosition(Matrix4 transformMatrix, float scale, Vec3 position, bool applyScale = true,
            bool applyOffset = true)
        {
            // The sum is taken in double and each component is cast to float only at the end.
            var pos = new[] {position.X, position.Y, position.Z};
            var newPos = new double[3];
            for (var i = 0; i < 3; ++i)
            {
                newPos[i] = applyOffset ? transformMatrix[i, 3] : 0;
                for (var j = 0; j < 3; ++j)
                    newPos[i] += pos[j] * transformMatrix[i, j];
                if (applyScale)
                    newPos[i] *= scale;
            }

            return new Vec3((float) newPos[0], (float) newPos[1], (float) newPos[2]);
        }

        /// <summary>
        /// A direction uses the 3x3 part only: neither translation nor scale is applied.
        /// </summary>
        public Vec3 GetRotatedDirection(Matrix4 transformMatrix, float scale, Vec3 direction)
        {
            return GetTransformedPosition(transformMatrix, scale, direction, false, false);
        }

        /// <summary>
        /// Multiplies with the root matrix on the left of the fragment matrix.
        /// </summary>
        private Matrix4 RecomposeTransform(Matrix4 rootMatrix, Matrix4 fragTransform)
        {
            return rootMatrix * fragTransform;
        }

        /// <summary>
        /// Resolves name against baseDir and returns the full path only if it stays inside that
        /// directory; for example, baseDir "/scene" with name "../x.png" resolves to "/x.png",
        /// which lacks the "/scene/" prefix, so the result is null.
        /// </summary>
        private static string GetPathInside(string baseDir, string name)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            // Adds a trailing separator before the prefix test so that a sibling such as
            // "/scene2/a.png" doesn't match "/scene".
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            // The prefix comparison ignores case.
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }


        /// <summary>
        /// Extracts the digits between the last '[' and the following ']' of a name, e.g. "Wall
        /// [12345]" yields "12345". A name without '[' or with non-numeric bracket text yields
        /// null.
        /// </summary>
        private string GetElementIdFromName(string name)
        {
            string elementId = null;
            var names = name.Split('[');
            if (names.Length == 1)
                return elementId;
            if (int.TryParse(names[names.Length - 1].Split(']')[0], out var internalId))
                elementId = internalId.ToString();
            return elementId;
        }
    }
}
