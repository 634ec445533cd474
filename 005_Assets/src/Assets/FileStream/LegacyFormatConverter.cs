// WelmeTor.Utils and WelmeTor.BimDataType are built twice (data layer and hub library): take the data layer's.
extern alias datalayer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using WelmeTor.BIM;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Util;
using WelmeTor.Json;
using WelmeTor.SQLite;
using WelmeTor.FileStream;
using WelmeTor.FileStream.MaterialConverter;
using Parameters = WelmeTor.BIM.Parameters;
using PropertyTable = WelmeTor.Format.Resources.PropertyTable;

namespace WelmeTor.FileStream
{
    using Utils = datalayer::WelmeTor.Utils;
    using BimDataType = datalayer::WelmeTor.BimDataType;

    /// <summary>
    /// Stateless converter: its only entry point is the static TryConvertFormat, and ReadCount is a
    /// private helper for it.
    /// </summary>
    public class LegacyFormatConverter
    {
        /// <summary>
        /// Reads manifest.json, the SQLite database data.vrc and the binary geometry.vrc from
        /// sourceProjFolder, and writes the results to targetResource. Returns 0 on success and -1
        /// when the outer try catches an exception. Each database section after materials has its
        /// own try/catch, so a failing table is reported through statusUpdate and skipped. Rows
        /// added before the exception stay in the output. OnBuildableConverted receives one holder
        /// per material slot of each geometry block that has instances.
        /// </summary>
        public static int TryConvertFormat(string sourceProjFolder, Resources targetResource,
            Action<string> statusUpdate = null,
            Action<BuildableDataHolder> OnBuildableConverted = null)
        {
            // Legacy integer material id to the Guid written out. It is filled from MaterialTable
            // first; geometry ids not found there get a hashed Guid later.
            Dictionary<int, Guid> materialIds = new Dictionary<int, Guid>();
            // Key is (geometry block index, instance position within that block), as written in
            // each layer's MeshInstances. Tuple compares by value, so a freshly created tuple with
            // the same numbers finds the entry.
            Dictionary<Tuple<int, int>, List<Collection>> layerLookUp =
                new Dictionary<Tuple<int, int>, List<Collection>>();
            // Property row Id to the Element built for it. Geometry instances look up their
            // instanceId here, so an instance whose id matches a property row reuses that element
            // instead of creating a bare one.
            Dictionary<int, Element> groupIdToElementMap = new Dictionary<int, Element>();
            WelmeTor.BIM.Project masterProject = new WelmeTor.BIM.Project();
            // Element id listed in a filter to every filter Collection naming it. Elements are
            // attached to these collections only during the geometry pass.
            Dictionary<int, List<Collection>> groupIdToFilterMap = new Dictionary<int, List<Collection>>();
            int unitProjectId = 0;
            // Read before the try block, so a missing or unreadable manifest throws to the caller
            // rather than returning -1.
            Manifest manifest = Manifest.ReadFromFile(
                new FileInfo(Path.Combine(sourceProjFolder, "manifest.json")));
            // Collects the objects built by every section. Collections and elements stay
            // referenced here while the geometry pass still edits their ElementIds and
            // CollectionIds. All of it is persisted in one AddOrUpdate at the end, so those later
            // edits are included.
            List<BimData> bimDatas = new List<BimData>();

            // Never reset, so each status message reports the time elapsed since the start, not
            // the length of that phase.
            Stopwatch stopwatch = new Stopwatch();
            statusUpdate?.Invoke("[Legacy Format Converter] Start converting legacy format...");
            stopwatch.Start();

            try
            {
                // Opened read-only and disposed before the geometry file is opened. Every table
                // read must happen inside this block.
                using (SQLiteConnection conn =
                    new SQLiteConnection(Path.Combine(sourceProjFolder, "data.vrc"), readOnly: true))
                {
                    List<Material> materials = new List<Material>();
                    Dictionary<string, Guid> textureToId = new Dictionary<string, Guid>();

                    // Convert materials first, so that we have the correct GUIDs
                    conn.Table<MaterialTable>().ToList().ForEach((m) =>
                    {
                        // The material pass is outside any inner try, so one bad material row
                        // aborts the whole conversion with -1.
                        Material newMaterial = MaterialConverter.MaterialConverter.GetMaterialFromMaterialJson(
                            JsonConvert.DeserializeObject<JsonObject>(m.Data), m.Id, false);
                        materials.Add(newMaterial);
                        materialIds[m.Id] = newMaterial.Id;
                    });
                    // Materials are stored right away. They stay in targetResource even if a later
                    // step makes the method return -1.
                    targetResource.AddOrUpdate(materials);

                    // Copy assets to resource folder
                    string texturesLegacyFolder = Path.Combine(sourceProjFolder, "assets");
                    // Only files directly inside assets are copied, not subfolders. The copy
                    // overwrites files of the same name in the resources folder next to it.
                    if (Directory.Exists(texturesLegacyFolder))
                    {
                        string[] textures = Directory.GetFiles(texturesLegacyFolder);
                        string targetTexLocation = Path.Combine(sourceProjFolder, "resources");
                        Directory.CreateDirectory(targetTexLocation);
                        foreach (string texture in textures)
                        {
                            // Path.GetFileName keeps only the name, so every texture lands flat in
                            // the target folder.
                            File.Copy(texture, Path.Combine(targetTexLocation, Path.GetFileName(texture)), true);
                        }
                    }

                    // The project, Meta and ManifestTable rows are produced only when the manifest
                    // GUID parses. Otherwise masterProject keeps the Id its constructor gives it,
                    // and later sections still use that value as their project id.
                    if (Guid.TryParse(manifest.GUID, out Guid projectSourceGuid))
                    {
                        unitProjectId += 1;
                        masterProject.ProjectId = projectSourceGuid;
                        masterProject.Id = projectSourceGuid;
                        masterProject.ProjectName = manifest.FileName;
                        masterProject.SourceId = projectSourceGuid.ToString();
                        masterProject.SourceType = manifest.Source.Type.ToString();
                        masterProject.SourceVersion = manifest.Version;
                        bimDatas.Add(masterProject);

                        // Meta
                        try
                        {
                            // Each key/value row becomes a Meta owned by the master project, with
                            // the key passed as both of the first two string arguments.
                            conn.Table<MetaTable>().ToList().ForEach((x) =>
                            {
                                bimDatas.Add(new Meta(masterProject.Id, x.Key, x.Key, x.Value));
                            });
                        }
                        catch (Exception e)
                        {
                            statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error " + e.Message + "\n" +
                                         e.StackTrace);
                        }

                        // Manifest Table
                        try
                        {
                            conn.Table<ManifestTable>().ToList().ForEach((x) =>
                            {
                                // Rows whose GUID does not parse are dropped silently. A GUID that
                                // parses but equals default(Guid) gets an Id hashed from FileName
                                // instead. Every such project points back to the master through
                                // ProjectId.
                                if (Guid.TryParse(x.GUID, out Guid manifestGuid))
                                {
                                    // SourceType is normalised through Source.GetSourceType before
                                    // being stored as a string, while the master project uses the
                                    // manifest's already typed Source.Type.
                                    WelmeTor.BIM.Project manifestToConvert = new WelmeTor.BIM.Project()
                                    {
                                        SourceVersion = x.Version,
                                        ProjectId = masterProject.Id,
                                        SourceType = Source.GetSourceType(x.SourceType).ToString(),
                                        Id = manifestGuid == default ? Utils.GetProjectHashedGuid(x.FileName) :
                                            manifestGuid,
                                        SourceId = x.GUID,
                                        ProjectName = x.FileName
                                    };
                                    bimDatas.Add(manifestToConvert);
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                         e.StackTrace);
                        }
                    }

                    // Level
                    Dictionary<int, Guid> levelDictionary = new Dictionary<int, Guid>();
                    // Must run before the property pass, which resolves LevelId through
                    // levelDictionary.
                    try
                    {
                        conn.Table<LevelTable>().ToList().ForEach((levelT) =>
                        {
                            WelmeTor.BIM.Level level = new WelmeTor.BIM.Level()
                            {
                                Elevation = levelT.Elevation,
                                ProjectElevation = levelT.ProjectElevation,
                                Id = levelT.Guid == default ?
                                    Utils.GetBimDataHashedGuid(BimDataType.Level,
                                        levelT.ProjectId == default ? masterProject.Id : levelT.ProjectId,
                                        levelT.Id.ToString()) :
                                    levelT.Guid,
                                ProjectId = levelT.ProjectId == default ? masterProject.Id : levelT.ProjectId,
                                SourceId = levelT.Id.ToString(),
                                Name = levelT.Name
                            };
                            bimDatas.Add(level);
                            // Keyed by the row's SourceId column, while SourceId on the BIM level
                            // stores the row Id. Property rows are matched to levels through their
                            // LevelId against this key.
                            levelDictionary[levelT.SourceId] = level.Id;
                        });
                    }
                    catch (Exception e)
                    {
                        statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                     e.StackTrace);
                    }


                    // Each property row yields one Element and one Property. The element Id is
                    // hashed from project id and row Id, so repeated runs produce the same Guid. A
                    // row with default ProjectId falls back to the master project in both the hash
                    // and ProjectId.
                    try // Element & Properties
                    {
                        Dictionary<int, Guid> propertyDictionary = new Dictionary<int, Guid>();
                        conn.Table<PropertyTable>().ToList().ForEach((x) =>
                        {
                            // The Property is built from the element's ProjectId and SourceId and
                            // linked to it through AddId. Both are added to bimDatas.
                            WelmeTor.BIM.Element blowToolsElement = new WelmeTor.BIM.Element()
                            {
                                SourceId = x.Id.ToString(),
                                Id = Utils.GetElementHashedGuid(
                                    x.ProjectId == default ? masterProject.Id : x.ProjectId, x.Id.ToString()),
                                ProjectId = x.ProjectId == default ? masterProject.Id : x.ProjectId,
                                Visibility = true
                            };
                            WelmeTor.BIM.Property prop =
                                new WelmeTor.BIM.Property(blowToolsElement.ProjectId, blowToolsElement.SourceId,
                                    new Parameters(x.Parameters))
                                {
                                    Name = x.Name,
                                    Category = x.Category,
                                };
                            blowToolsElement.AddId(BimDataType.Property, prop.Id);
                            // A property whose LevelId matches no level row simply gets no level
                            // link.
                            if (levelDictionary.ContainsKey(x.LevelId))
                            {
                                blowToolsElement.AddId(BimDataType.Level, levelDictionary[x.LevelId]);
                            }
                            // On a repeated row Id only the first element is kept for geometry
                            // matching. Every duplicate is still added to bimDatas.
                            if (!groupIdToElementMap.ContainsKey(x.Id))
                            {
                                groupIdToElementMap[x.Id] = blowToolsElement;
                            }
                            bimDatas.Add(blowToolsElement);
                            bimDatas.Add(prop);
                        });
                    }
                    catch (Exception e)
                    {
                        statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                     e.StackTrace);
                    }

                    // GridLine
                    try
                    {
                        conn.Table<GridLineTable>().ToList().ForEach((glT) =>
                        {
                            WelmeTor.Format.Resources.GridLine gl = glT.ToGridLine();
                            WelmeTor.BIM.GridLine gridLine = new WelmeTor.BIM.GridLine()
                            {
                                PointA = new Vector3(gl.End1.X, gl.End1.Y, gl.End1.Z),
                                PointB = new Vector3(gl.End2.X, gl.End2.Y, gl.End2.Z),
                                ProjectId = gl.ProjectId == default ? masterProject.Id : gl.ProjectId,
                                Id = gl.Guid == default ?
                                    Utils.GetBimDataHashedGuid(BimDataType.GridLine,
                                        gl.ProjectId == default ? masterProject.Id : gl.ProjectId,
                                        gl.Id.ToString()) :
                                    gl.Guid,
                                SourceId = gl.Id.ToString(),
                                Name = gl.Name
                            };
                            bimDatas.Add(gridLine);
                        });
                    }
                    catch (Exception e)
                    {
                        statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                     e.StackTrace);
                    }

                    // Filter
                    try
                    {
                        conn.Table<FilterTable>().ToList().ForEach((fT) =>
                        {
                            // Each filter becomes a Collection with Context "Filter" plus a
                            // GraphicOverride that points to it through BimDataId. Both Ids are
                            // hashed from the master project and the filter Id, with different
                            // BimDataType values. ProjectId is always the master project here.
                            Filter f = Filter.Deserialize(fT.Data);
                            WelmeTor.BIM.Collection filterCollection = new WelmeTor.BIM.Collection()
                            {
                                SourceId = f.Id.ToString(),
                                Visibility = f.AreFilterElementsVisible,
                                Name = f.Name,
                                ProjectId = masterProject.Id,
                                Context = "Filter",
                                Id = Utils.GetBimDataHashedGuid(BimDataType.Collection, masterProject.Id, f.Id.ToString())
                            };
                            // R, G and B are scaled from 0 to 255 down to 0 to 1, so r = 255 gives
                            // 1.0 and r = 51 gives 0.2. Visibility comes from IsFilterVisible,
                            // while the collection's own visibility comes from
                            // AreFilterElementsVisible.
                            WelmeTor.BIM.GraphicOverride graphicOverride = new WelmeTor.BIM.GraphicOverride()
                            {
                                BimDataId = filterCollection.Id,
                                Visibility = f.IsFilterVisible,
                                A = f.ForegroundColor.a,
                                G = f.ForegroundColor.g / 255f,
                                R = f.ForegroundColor.r / 255f,
                                B = f.ForegroundColor.b / 255f,
                                ProjectId = masterProject.Id,
                                Id = Utils.GetBimDataHashedGuid(BimDataType.GraphicOverride, masterProject.Id,
                                    f.Id.ToString()),
                                SourceId = filterCollection.SourceId
                            };
                            // Only the reverse map is filled here. filterCollection.ElementIds
                            // stays unset until instances with these ids are met in the geometry
                            // file.
                            foreach (int id in f.ElementIds)
                            {
                                if (!groupIdToFilterMap.ContainsKey(id))
                                {
                                    groupIdToFilterMap[id] = new List<Collection>();
                                }

                                groupIdToFilterMap[id].Add(filterCollection);
                            }

                            bimDatas.Add(filterCollection);
                            bimDatas.Add(graphicOverride);
                        });
                    }
                    catch (Exception e)
                    {
                        statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                     e.StackTrace);
                    }

                    // Layer
                    try
                    {
                        conn.Table<LayerTable>().ToList().ForEach((l) =>
                        {
                            // When the layer has no Id of its own, the Id is hashed from the
                            // project and the layer Name.
                            Layer layer = l.Parse();
                            // ElementIds starts empty and is filled during the geometry pass
                            // through layerLookUp, since this very object is both stored there and
                            // added to bimDatas.
                            WelmeTor.BIM.Collection layerCollection = new WelmeTor.BIM.Collection()
                            {
                                Context = "Layer",
                                Id = layer.Id == default ?
                                    Utils.GetBimDataHashedGuid(BimDataType.Collection,
                                        layer.ProjectId == default ? masterProject.Id : layer.ProjectId, layer.Name) :
                                    layer.Id,
                                ProjectId = layer.ProjectId == default ? masterProject.Id : layer.ProjectId,
                                ElementIds = new List<Guid>(),
                                Name = layer.Name,
                                Visibility = layer.Visibility
                            };

                            // MeshInstances maps a block index to the instance positions inside
                            // that block. For example {3: [0, 2]} registers this layer under (3,
                            // 0) and (3, 2). An instance can collect several layers.
                            foreach (KeyValuePair<int, List<int>> item in layer.MeshInstances)
                            {
                                foreach (int meshInstanceId in item.Value)
                                {
                                    // Tuple.Create is used because the key needs value equality,
                                    // which a plain array would not have.
                                    Tuple<int, int> instanceId = Tuple.Create(item.Key, meshInstanceId);
                                    if (!layerLookUp.ContainsKey(instanceId))
                                    {
                                        layerLookUp.Add(instanceId, new List<Collection>());
                                    }

                                    layerLookUp[instanceId].Add(layerCollection);
                                }
                            }

                            bimDatas.Add(layerCollection);
                        });
                    }
                    catch (Exception e)
                    {
                        statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                     e.StackTrace);
                    }

                    // Viewport
                    try
                    {
                        // When a viewport has no Id, the Id is hashed from the project and the
                        // viewport Name.
                        conn.Table<ViewportTable>().ToList().ForEach((x) =>
                        {
                            Format.Resources.Viewport viewports = x.Parse();
                            WelmeTor.BIM.Viewport newVieport = new WelmeTor.BIM.Viewport()
                            {
                                Forward = new Vector3(viewports.ForwardDirection.X, viewports.ForwardDirection.Y,
                                        viewports.ForwardDirection.Z),
                                Up = new Vector3(viewports.UpDirection.X, viewports.UpDirection.Y,
                                        viewports.UpDirection.Z),
                                Position = new Vector3(viewports.WorldPosition.X, viewports.WorldPosition.Y,
                                    viewports.WorldPosition.Z),
                                Name = viewports.Name,
                                ProjectId = viewports.ProjectId == default ? masterProject.Id : viewports.ProjectId,
                                Id = viewports.Id == default ?
                                    Utils.GetBimDataHashedGuid(BimDataType.Viewport,
                                        viewports.ProjectId == default ? masterProject.Id : viewports.ProjectId,
                                        viewports.Name) :
                                    viewports.Id
                            };
                            bimDatas.Add(newVieport);
                        });
                    }
                    catch (Exception e)
                    {
                        statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" +
                                     e.StackTrace);
                    }
                }

                // Printed after the connection is closed, even if some inner sections failed and
                // were skipped.
                statusUpdate?.Invoke(
                    $"[Legacy Format Converter] Database converted in {stopwatch.Elapsed.TotalSeconds}s");

                List<TriangleMesh> triangleMeshes = new List<TriangleMesh>();
                List<TriangleMeshInstance> triangleMeshInstances = new List<TriangleMeshInstance>();
                // Created lazily by the first instance with no layer entry, then shared by all
                // later unassigned instances so that only one default layer exists.
                Collection sharedDefaultLayer = null;

                using (System.IO.FileStream fs = File.OpenRead(Path.Combine(sourceProjFolder, "geometry.vrc")))
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // geometry.vrc holds a block count, the blocks, then an RPC count and RPC
                    // records. The block index i is the first half of the layerLookUp key and part
                    // of the mesh hash.
                    int nMeta = reader.ReadInt32();
                    int groupArrayIndex = 0;
                    for (int i = 0; i < nMeta; i++)
                    {
                        // The leading byte run of each block is consumed so that the reader
                        // reaches the material table. Its length is checked against the bytes left
                        // in the stream.
                        byte[] meta = reader.ReadBytes(ReadCount(reader, 1));

                        // Material instancing association with Trimesh
                        int nMaterials = ReadCount(reader, 8);
                        // nMaterials is checked with an element size of 8 because each slot needs
                        // at least a 4-byte material id and a 4-byte triangle count. The three
                        // arrays are indexed by slot number.
                        Guid[] actualNames = new Guid[nMaterials];
                        Guid[] meshNames = new Guid[nMaterials];
                        List<List<int>> iVertices = new List<List<int>>();
                        BuildableDataHolder[] generatedBuildableDataHolders = new BuildableDataHolder[nMaterials];
                        for (int j = 0; j < nMaterials; j++)
                        {
                            // The material id is read before the triangle count, in this order.
                            int materialId = reader.ReadInt32();
                            if (!materialIds.ContainsKey(materialId))
                            {
                                // A geometry material with no MaterialTable row still gets a
                                // stable Guid, hashed from its number with an empty second
                                // argument. Later slots with the same id reuse that entry.
                                materialIds[materialId] = Utils.GetMaterialHashedGuid(materialId.ToString(), "");
                            }

                            actualNames[j] = materialIds[materialId];

                            List<int> triangles = new List<int>();
                            // Each triangle is three Int32 indices, 12 bytes, into the block's
                            // shared vertex list read below.
                            int nTriangles = ReadCount(reader, 12);
                            for (int k = 0; k < nTriangles; k++)
                            {
                                triangles.Add(reader.ReadInt32());
                                triangles.Add(reader.ReadInt32());
                                triangles.Add(reader.ReadInt32());
                            }

                            iVertices.Add(triangles);
                        }

                        // Each vertex is 8 floats, 32 bytes: position xyz, normal xyz, then uv.
                        int nVertices = ReadCount(reader, 8 * 4);

                        List<Vector3> vertices = new List<Vector3>();
                        List<Vector3> normals = new List<Vector3>();
                        List<Vector2> uv = new List<Vector2>();

                        // The three lists stay parallel, so vertices[n], normals[n] and uv[n] all
                        // describe vertex n.
                        FastArraySerializer.AsFloatArray(reader.ReadBytes(nVertices * 8 * 4), (farray) =>
                        {
                            for (int j = 0; j < nVertices; j++)
                            {
                                vertices.Add(new Vector3(farray[j * 8], farray[j * 8 + 1], farray[j * 8 + 2]));
                                normals.Add(new Vector3(farray[j * 8 + 3], farray[j * 8 + 4], farray[j * 8 + 5]));
                                uv.Add(new Vector2(farray[j * 8 + 6], farray[j * 8 + 7]));
                            }
                        });

                        // Splits the block's shared vertex buffer into one compact mesh per
                        // material slot, keeping only the vertices that slot's triangles use.
                        for (int j = 0; j < nMaterials; j++)
                        {
                            Dictionary<int, int> remapVertices = new Dictionary<int, int>();
                            List<Vector3> addVec3 = new List<Vector3>();
                            List<Vector3> addNorm3 = new List<Vector3>();
                            List<Vector2> addUV2 = new List<Vector2>();
                            List<int> addIndices = new List<int>();
                            foreach (int iVertex in iVertices[j])
                            {
                                // An index outside the block's vertex list throws
                                // InvalidDataException. The outer catch turns it into -1 and
                                // aborts the whole conversion.
                                if (iVertex < 0 || iVertex >= vertices.Count)
                                {
                                    throw new InvalidDataException("Vertex index out of range in geometry file");
                                }

                                // Renumbers vertices in order of first use. Indices [5, 7, 5, 9]
                                // become vertices [v5, v7, v9] and indices [0, 1, 0, 2], so shared
                                // corners are stored once.
                                if (!remapVertices.TryGetValue(iVertex, out int newIVertex))
                                {
                                    remapVertices[iVertex] = addVec3.Count;
                                    newIVertex = addVec3.Count;
                                    addVec3.Add(vertices[iVertex]);
                                    addNorm3.Add(normals[iVertex]);
                                    addUV2.Add(uv[iVertex]);
                                }

                                addIndices.Add(newIVertex);
                            }

                            // A slot with no triangles gets no mesh. meshNames[j] stays default
                            // and the holder stays null, and the instance loop uses that default
                            // to skip the slot.
                            if (addVec3.Count == 0)
                                continue;

                            // Hashed from block index and slot index, so the same file gives the
                            // same mesh Guids on every run.
                            meshNames[j] = Utils.GetMeshHashedGuid(i.ToString(), j.ToString());
                            generatedBuildableDataHolders[j] = new BuildableDataHolder();

                            TriangleMesh triangleMesh = new TriangleMesh(meshNames[j]);
                            triangleMesh.Vertices.AddRange(addVec3);
                            triangleMesh.UV.AddRange(addUV2);
                            triangleMesh.Indices.AddRange(addIndices);
                            triangleMesh.Normals.AddRange(addNorm3);
                            triangleMeshes.Add(triangleMesh);

                            generatedBuildableDataHolders[j].Mesh = triangleMesh;
                        }

                        // Instances association with Trimesh
                        int nInstances = reader.ReadInt32();
                        // nInstances is read without ReadCount, so a negative value behaves like
                        // zero. A block with no instances never reaches OnBuildableConverted, even
                        // when it produced meshes.
                        if (nInstances != 0)
                        {
                            for (int j = 0; j < nInstances; j++)
                            {
                                int instanceId = reader.ReadInt32();
                                // An id of 0 is replaced by groupArrayIndex. That counter runs
                                // across all blocks and advances for every instance, including
                                // ones with their own id. Blocks holding ids [0, 12] and then [0]
                                // resolve to 0, 12 and 2.
                                if (instanceId == 0)
                                {
                                    instanceId = groupArrayIndex;
                                }

                                groupArrayIndex++;

                                // Create the elements
                                if (!groupIdToElementMap.TryGetValue(instanceId, out Element blowToolsElement))
                                {
                                    // An instance with no matching property row gets a new element
                                    // with the same hashed Id scheme as the property pass. Its
                                    // Property has empty Parameters and is named after the element
                                    // Id. It is stored in the map, so later instances with this id
                                    // share the element.
                                    blowToolsElement = new WelmeTor.BIM.Element()
                                    {
                                        Id = Utils.GetElementHashedGuid(masterProject.Id, instanceId.ToString()),
                                        ProjectId = masterProject.Id,
                                        SourceId = instanceId.ToString(),
                                        Visibility = true
                                    };

                                    WelmeTor.BIM.Property prop = new WelmeTor.BIM.Property(masterProject.Id,
                                        instanceId.ToString(), new Parameters())
                                    {
                                        Name = blowToolsElement.Id.ToString(),
                                        SourceId = instanceId.ToString(),
                                        ProjectId = masterProject.Id
                                    };

                                    blowToolsElement.Visibility = true;
                                    blowToolsElement.AddId(BimDataType.Property, prop.Id);
                                    bimDatas.Add(prop);
                                    groupIdToElementMap.Add(instanceId, blowToolsElement);
                                    bimDatas.Add(blowToolsElement);
                                }

                                // Sixteen floats fill the transform with l as the first index and
                                // c as the second. This one object is shared by every mesh
                                // instance created for this instance below.
                                Transform transform = new Transform();
                                for (int l = 0; l < 4; l++)
                                {
                                    for (int c = 0; c < 4; c++)
                                    {
                                        transform[l, c] = reader.ReadSingle();
                                    }
                                }

                                // The lookup uses the instance's position j within the block, not
                                // instanceId, matching how MeshInstances was indexed.
                                Tuple<int, int> entry = Tuple.Create(i, j);
                                if (!layerLookUp.TryGetValue(entry, out List<Collection> elementsLayers))
                                {
                                    // Create a default Layer
                                    if (sharedDefaultLayer == null)
                                    {
                                        // This shared default layer is added to bimDatas once,
                                        // when it is created. Every later unassigned instance
                                        // reuses the same object.
                                        sharedDefaultLayer = new Collection()
                                        {
                                            Context = "Layer",
                                            ElementIds = new List<Guid>(),
                                            Visibility = true,
                                            Name = "Default Layer",
                                            Id = Utils.GetBimDataHashedGuid(BimDataType.Collection, masterProject.Id,
                                                "Default Layer"),
                                            ProjectId = masterProject.Id
                                        };


                                        bimDatas.Add(sharedDefaultLayer);
                                    }
                                    // A one-item list is used so that assigned and unassigned
                                    // instances both go through the loop below.
                                    elementsLayers = new List<Collection> { sharedDefaultLayer };
                                }

                                foreach (Collection layer in elementsLayers)
                                {
                                    // Both Contains checks keep the two-way link unique when
                                    // several instances belong to the same element or layer.
                                    if (!layer.ElementIds.Contains(blowToolsElement.Id))
                                    {
                                        layer.ElementIds.Add(blowToolsElement.Id);
                                    }

                                    if (!blowToolsElement.CollectionIds.Contains(layer.Id))
                                    {
                                        blowToolsElement.AddId(BimDataType.Collection, layer.Id);
                                    }
                                }

                                // Filters are matched by instanceId, the resolved element id, not
                                // by block position.
                                if (groupIdToFilterMap.TryGetValue(instanceId, out List<Collection> filterCollections))
                                {
                                    foreach (Collection filter in filterCollections)
                                    {
                                        // The filter pass never sets ElementIds, so the list is
                                        // created here on the first instance that joins this
                                        // filter.
                                        if (filter.ElementIds == null)
                                        {
                                            filter.ElementIds = new List<Guid>();
                                        }

                                        filter.ElementIds.Add(blowToolsElement.Id);
                                        blowToolsElement.AddId(BimDataType.Collection, filter.Id);
                                    }
                                }

                                // One mesh instance per non-empty material slot. Its Id is hashed
                                // from instanceId and slot index, and it points to the slot's
                                // mesh, the slot's material Guid and the owning element.
                                for (int k = 0; k < nMaterials; k++)
                                {
                                    if (meshNames[k] == default)
                                        continue;
                                    TriangleMeshInstance triangleMeshInstance =
                                        new TriangleMeshInstance(
                                            Utils.GetMeshInstanceHashedGuid(instanceId.ToString(), k.ToString()),
                                            meshNames[k], actualNames[k])
                                        {
                                            ElementId = blowToolsElement.Id,
                                            Transform = transform
                                        };
                                    triangleMeshInstances.Add(triangleMeshInstance);
                                    // InstanceMap is created lazily. The holder exists because
                                    // meshNames[k] is non-default.
                                    if (generatedBuildableDataHolders[k].InstanceMap == null)
                                        generatedBuildableDataHolders[k].InstanceMap =
                                            new Dictionary<TriangleMeshInstance, Element>();

                                    generatedBuildableDataHolders[k].InstanceMap[triangleMeshInstance] =
                                        blowToolsElement;
                                }
                            }

                            // Iterates every slot, so the callback also receives null for slots
                            // skipped as empty.
                            foreach (BuildableDataHolder buildableDataHolder in generatedBuildableDataHolders)
                            {
                                OnBuildableConverted?.Invoke(buildableDataHolder);
                            }
                        }
                    }


                    // RPC records follow the last block: a type byte and then five floats each.
                    int rpcInstances = reader.ReadInt32();
                    for (int i = 0; i < rpcInstances; i++)
                    {
                        // Enum.ToObject accepts any byte, including one that matches no named
                        // RPCTypes value.
                        RPC.RPCTypes rpcType = (RPC.RPCTypes)Enum.ToObject(typeof(RPC.RPCTypes), reader.ReadByte());
                        float[] rpcInfo = new float[8];
                        // Only five of the eight slots are filled: position xyz, rotation, scale.
                        for (int j = 0; j < 5; j++)
                        {
                            rpcInfo[j] = reader.ReadSingle();
                        }

                        // RPC Ids are hashed from the master project and the record's position in
                        // the file, since the record carries no id of its own.
                        bimDatas.Add(new RPC()
                        {
                            RPCType = rpcType,
                            Position = new Vector3(rpcInfo[0], rpcInfo[1], rpcInfo[2]),
                            Rotation = rpcInfo[3],
                            Scale = rpcInfo[4],
                            ProjectId = masterProject.Id,
                            Id = Utils.GetBimDataHashedGuid(BimDataType.RPC,
                                masterProject.Id, i.ToString())
                        });
                    }
                }

                statusUpdate?.Invoke(
                    $"[Legacy Format Converter] Geometry converted in {stopwatch.Elapsed.TotalSeconds}s");
                // Meshes go in before the instances that refer to them, and bimDatas goes last.
                targetResource.AddOrUpdate(triangleMeshes);
                targetResource.AddOrUpdate(triangleMeshInstances);
                targetResource.AddOrUpdate(bimDatas);
                statusUpdate?.Invoke(
                    $"[Legacy Format Converter] Conversion completed in {stopwatch.Elapsed.TotalSeconds}s");
                stopwatch.Stop();
                // Success is returned even when some database sections were skipped after logging
                // an error.
                return 0;
            }
            catch (Exception e)
            {
                // Anything thrown outside the inner catches ends up here: a material row, the file
                // reads, a range check or AddOrUpdate. Whatever was stored before, such as
                // materials or copied textures, stays in place.
                statusUpdate?.Invoke("[Legacy Format Converter] Conversion Error" + e.Message + "\n" + e.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Reads an Int32 count and rejects it if negative or if count elements of elementSize
        /// bytes could not fit in the rest of the stream. A bad count throws InvalidDataException
        /// instead of causing a huge allocation or a short read.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int elementSize)
        {
            int count = reader.ReadInt32();
            // Needs a seekable stream, since it uses the stream's Length and Position.
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // Integer division keeps this free of overflow. With 100 bytes left and elementSize
            // 12, the largest accepted count is 8, and 9 is rejected.
            if (count < 0 || count > remaining / elementSize)
            {
                throw new InvalidDataException("Invalid element count in geometry file");
            }

            return count;
        }
    }
}
