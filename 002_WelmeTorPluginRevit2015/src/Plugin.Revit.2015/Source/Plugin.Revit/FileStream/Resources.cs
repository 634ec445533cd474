/*
 * Stores a model in one directory: triangle mesh bytes appended to a binary archive, SQLite rows
 * for mesh entries, mesh instances, materials and BIM data, and asset files in a subfolder.
 * Reading a mesh takes its TriangleMeshEntry row first, which gives the offset and length of its
 * bytes in the archive. BIM data is kept as BimDataTable rows tagged with a type name and turned
 * back into the matching subclass on read. Each database write runs in its own transaction, rolled
 * back and rethrown on error. ImportWelmeTorFile decodes a separate geometry file and saves the
 * result through those same writes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.BIM;
using WelmeTor.SQLite;

namespace WelmeTor.FileStream
{
  public class Resources : IDisposable
  {
    public static readonly string DB_FILE_NAME = "resources.db";
    public static readonly string GEOMETRY_FILE_NAME = "resources.data";
    public static readonly string ASSETS_FOLDER_NAME = "resources";
    public readonly string DirectoryPath;
    readonly BinaryArchive _binaryArchive;
    readonly FileAssets _fileAssets;
    readonly SQLiteConnection _resources;

    /// <summary>
    /// The directory is created if needed before the archive, asset folder and database are opened
    /// inside it, and all four tables are created here so that every later query finds them.
    /// </summary>
    public Resources(string directoryPath)
    {
      DirectoryPath = Path.GetFullPath(directoryPath);
      if (!Directory.Exists(DirectoryPath))
      {
        Directory.CreateDirectory(DirectoryPath);
      }
      _binaryArchive = new BinaryArchive(Path.Combine(DirectoryPath, GEOMETRY_FILE_NAME));
      _fileAssets = new FileAssets(Path.Combine(DirectoryPath, ASSETS_FOLDER_NAME));
      _resources = new SQLiteConnection(Path.Combine(DirectoryPath, DB_FILE_NAME), true);

      _resources.CreateTable<TriangleMeshEntry>();
      _resources.CreateTable<TriangleMeshInstance>();
      _resources.CreateTable<Material>();
      _resources.CreateTable<BimDataTable>();
    }

    public int TriangleMeshesCount => _resources.Table<TriangleMeshEntry>().Count();
    public int TriangleMeshInstancesCount => _resources.Table<TriangleMeshInstance>().Count();

    /// <summary>
    /// The three non-generic overloads differ only in the out type; the count is taken by
    /// enumerating the query result.
    /// </summary>
    public int TryGetAll(out IEnumerable<TriangleMeshEntry> meshEntries)
    {
      meshEntries = _resources.Query<TriangleMeshEntry>("select * from TriangleMeshEntry");
      return meshEntries.Count();
    }

    public int TryGetAll(out IEnumerable<TriangleMeshInstance> meshInstances)
    {
      meshInstances = _resources.Query<TriangleMeshInstance>("select * from TriangleMeshInstance");
      return meshInstances.Count();
    }

    public int TryGetAll(out IEnumerable<Material> materials)
    {
      materials = _resources.Query<Material>("select * from Material");
      return materials.Count();
    }

    /// <summary>
    /// Rows are filtered by their type column against the class name, so TryGetAll&lt;Project&gt;
    /// matches rows typed "Project". The Select is lazy: Count() already runs AsChild on every row,
    /// and each later enumeration runs it again.
    /// </summary>
    public int TryGetAll<T>(out IEnumerable<T> bimDataChildren) where T : BimData
    {
      var queriedBimDataTables = _resources.Query<BimDataTable>("select * from BimDataTable where type = ?", typeof(T).Name);
      bimDataChildren = queriedBimDataTables.Select(b => b.AsChild<T>());
      return bimDataChildren.Count();
    }
    /// <summary>
    /// Rows whose conversion fails are left out, so the returned count can be lower than the number
    /// of rows.
    /// </summary>
    public int TryGetAllBimData(out List<BimData> bimDatas)
    {
      bimDatas = new List<BimData>();
      var queriedBimDataTables = _resources.Query<BimDataTable>("select * from BimDataTable");
      foreach (var table in queriedBimDataTables)
      {
        if (TryConvertToBimData(table, out var bimData))
        {
          bimDatas.Add(bimData);
        }
      }
      return bimDatas.Count;
    }
    public bool TryGet(Guid id, out TriangleMeshEntry entry)
    {
      entry = _resources.Query<TriangleMeshEntry>("select * from TriangleMeshEntry where id = ?", id.ToString()).FirstOrDefault();
      return (entry != null);
    }

    /// <summary>
    /// Reads exactly DataLength bytes starting at DataPos, the values AddOrUpdate stored when it
    /// appended the mesh; it returns true whenever no exception is thrown.
    /// </summary>
    public bool TryGet(TriangleMeshEntry entry, out TriangleMesh mesh)
    {
      byte[] bytes = new byte[entry.DataLength];
      _binaryArchive.SeekAndRead(bytes, entry.DataPos);
      mesh = new TriangleMesh(bytes, 0);
      return true;
    }

    /// <summary>
    /// Two steps: the index row, then the archive bytes; a missing row gives null and false.
    /// </summary>
    public bool TryGet(Guid id, out TriangleMesh mesh)
    {
      if (TryGet(id, out TriangleMeshEntry entry))
      {
        return TryGet(entry, out mesh);
      }
      mesh = null;
      return false;
    }

    public bool TryGet(Guid id, out TriangleMeshInstance meshInstance)
    {
      meshInstance = _resources.Query<TriangleMeshInstance>("select * from TriangleMeshInstance where id = ?", id.ToString()).FirstOrDefault();
      return (meshInstance != null);
    }

    public bool TryGet(Guid id, out Material material)
    {
      material = _resources.Query<Material>("select * from Material where id = ?", id.ToString()).FirstOrDefault();
      return (material != null);
    }

    public bool TryGet(string fileName, out Asset asset)
    {
      asset = null;
      if (!_fileAssets.Exist(fileName))
      {
        return false;
      }
      asset = _fileAssets.ReadAllBytes(fileName);
      return true;
    }

    /// <summary>
    /// Utils.GetBimDataType maps the stored type text to a BimDataType, and each listed case builds
    /// that subclass; any other value gives a plain BimData. Any exception during the mapping or
    /// conversion yields false with bimData left null.
    /// </summary>
    internal bool TryConvertToBimData(BimDataTable bimDataTable, out BimData bimData)
    {
      bimData = null;
      if (bimDataTable == null)
      {
        return false;
      }
      try
      {
        var t = Utils.GetBimDataType(bimDataTable.Type);
        switch (t)
        {
          case BimDataType.Collection:
            bimData = bimDataTable.AsChild<Collection>();
            break;
          case BimDataType.Element:
            bimData = bimDataTable.AsChild<Element>();
            break;
          case BimDataType.Family:
            bimData = bimDataTable.AsChild<Family>();
            break;
          case BimDataType.GraphicOverride:
            bimData = bimDataTable.AsChild<GraphicOverride>();
            break;
          case BimDataType.GridLine:
            bimData = bimDataTable.AsChild<GridLine>();
            break;
          case BimDataType.Level:
            bimData = bimDataTable.AsChild<Level>();
            break;
          case BimDataType.Meta:
            bimData = bimDataTable.AsChild<Meta>();
            break;
          case BimDataType.Project:
            bimData = bimDataTable.AsChild<Project>();
            break;
          case BimDataType.Property:
            bimData = bimDataTable.AsChild<Property>();
            break;
          case BimDataType.Viewport:
            bimData = bimDataTable.AsChild<Viewport>();
            break;
          default:
            bimData = bimDataTable.AsBimData();
            break;
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Same mapping as TryConvertToBimData, but a missing row or a thrown exception both end as
    /// null and false.
    /// </summary>
    public bool TryGet(Guid id, out BimData bimData)
    {
      bimData = null;
      var queriedBimDataTables = _resources.Query<BimDataTable>("select * from BimDataTable where id = ?", id.ToString()).FirstOrDefault();
      if (queriedBimDataTables != null)
      {
        try
        {
          var t = Utils.GetBimDataType(queriedBimDataTables.Type);
          switch (t)
          {
            case BimDataType.Collection:
              bimData = queriedBimDataTables.AsChild<Collection>();
              break;
            case BimDataType.Element:
              bimData = queriedBimDataTables.AsChild<Element>();
              break;
            case BimDataType.Family:
              bimData = queriedBimDataTables.AsChild<Family>();
              break;
            case BimDataType.GraphicOverride:
              bimData = queriedBimDataTables.AsChild<GraphicOverride>();
              break;
            case BimDataType.GridLine:
              bimData = queriedBimDataTables.AsChild<GridLine>();
              break;
            case BimDataType.Level:
              bimData = queriedBimDataTables.AsChild<Level>();
              break;
            case BimDataType.Meta:
              bimData = queriedBimDataTables.AsChild<Meta>();
              break;
            case BimDataType.Project:
              bimData = queriedBimDataTables.AsChild<Project>();
              break;
            case BimDataType.Property:
              bimData = queriedBimDataTables.AsChild<Property>();
              break;
            case BimDataType.Viewport:
              bimData = queriedBimDataTables.AsChild<Viewport>();
              break;
            default:
              bimData = queriedBimDataTables.AsBimData();
              break;
          }
        }
        catch (Exception)
        {
        }
      }
      return bimData != null;
    }

    /// <summary>
    /// Converts straight to T without checking the stored type, so the result depends on what
    /// AsChild&lt;T&gt; does with a row of another type; exceptions give null and false.
    /// </summary>
    public bool TryGet<T>(Guid id, out T bimDataChild) where T : BimData
    {
      bimDataChild = null;
      var queriedBimDataTables = _resources.Query<BimDataTable>("select * from BimDataTable where id = ?", id.ToString()).FirstOrDefault();
      if (queriedBimDataTables != null)
      {
        try
        {
          bimDataChild = queriedBimDataTables.AsChild<T>();
        }
        catch (Exception)
        {
        }
      }
      return bimDataChild != null;
    }

    /// <summary>
    /// The ids are projected lazily, so the query runs again each time the out sequence is
    /// enumerated.
    /// </summary>
    public int TryGet(Guid elementId, out IEnumerable<Guid> meshInstanceIds)
    {
      meshInstanceIds =
        _resources.Query<TriangleMeshInstance>("select * from TriangleMeshInstance where elementid = ?",
          elementId.ToString()).Select(mi => mi.Id);
      return meshInstanceIds.Count();
    }

    /// <summary>
    /// A null or empty list gives 0 and a null out value, not an empty sequence.
    /// </summary>
    public int TryGet(IEnumerable<Guid> elementIds, out IEnumerable<Element> elements)
    {
      if (elementIds == null || elementIds.Count() == 0)
      {
        elements = null;
        return 0;
      }
      // Builds an SQL IN list by text: for ids a and b the loop gives "('a', 'b', ", and the
      // Substring drops the final comma and space before ")" closes it.
      string elementIdParams = "(";
      foreach (var eId in elementIds)
      {
        elementIdParams += string.Format("'{0}', ", eId);
      }
      elementIdParams = elementIdParams.Substring(0, elementIdParams.Length - 2) + ")";
      var queriedBimDataTables = _resources.Query<BimDataTable>("select * from BimDataTable where id in " + elementIdParams);
      elements = queriedBimDataTables.Select(b => b.AsElement());
      return elements.Count();
    }

    /// <summary>
    /// Groups instance ids by their ElementId; requested elements with no instances get no key. The
    /// return value counts instances, not keys, so two elements with three instances each return 6.
    /// </summary>
    public int TryGet(IEnumerable<Guid> elementIds, out Dictionary<Guid, List<Guid>> elementIdToMeshInstanceIds)
    {
      if (elementIds == null || elementIds.Count() == 0)
      {
        elementIdToMeshInstanceIds = null;
        return 0;
      }
      string elementIdParams = "(";
      foreach (var eId in elementIds)
      {
        elementIdParams += string.Format("'{0}', ", eId);
      }
      elementIdParams = elementIdParams.Substring(0, elementIdParams.Length - 2) + ")";
      var triangleMeshInstances = _resources.Query<TriangleMeshInstance>("select * from TriangleMeshInstance where elementid in " + elementIdParams);
      elementIdToMeshInstanceIds = new Dictionary<Guid, List<Guid>>();
      foreach (TriangleMeshInstance meshInstance in triangleMeshInstances)
      {
        if (!elementIdToMeshInstanceIds.ContainsKey(meshInstance.ElementId))
          elementIdToMeshInstanceIds[meshInstance.ElementId] = new List<Guid>();
        elementIdToMeshInstanceIds[meshInstance.ElementId].Add(meshInstance.Id);
      }

      return triangleMeshInstances.Count();
    }


    /// <summary>
    /// Same grouping as the overload above, but it keeps whole TriangleMeshInstance objects instead
    /// of their ids.
    /// </summary>
    public int TryGet(IEnumerable<Guid> elementIds, out Dictionary<Guid, List<TriangleMeshInstance>> elementIdToMeshInstances)
    {
      if (elementIds == null || elementIds.Count() == 0)
      {
        elementIdToMeshInstances = null;
        return 0;
      }
      string elementIdParams = "(";
      foreach (var eId in elementIds)
      {
        elementIdParams += string.Format("'{0}', ", eId);
      }
      elementIdParams = elementIdParams.Substring(0, elementIdParams.Length - 2) + ")";
      var triangleMeshInstances = _resources.Query<TriangleMeshInstance>("select * from TriangleMeshInstance where elementid in " + elementIdParams);
      elementIdToMeshInstances = new Dictionary<Guid, List<TriangleMeshInstance>>();
      foreach (TriangleMeshInstance meshInstance in triangleMeshInstances)
      {
        if (!elementIdToMeshInstances.ContainsKey(meshInstance.ElementId))
          elementIdToMeshInstances[meshInstance.ElementId] = new List<TriangleMeshInstance>();
        elementIdToMeshInstances[meshInstance.ElementId].Add(meshInstance);
      }

      return triangleMeshInstances.Count();

    }

    /// <summary>
    /// Every mesh is appended to the end of the archive, and its row records that position and the
    /// byte length, so replacing a mesh adds new bytes and points the row at them. The archive is
    /// flushed before Commit so the bytes are written before the rows that refer to them. Rollback
    /// only affects the database rows; bytes already appended remain in the archive.
    /// </summary>
    public void AddOrUpdate(IEnumerable<TriangleMesh> meshes)
    {
      if (_resources == null)
      {
        return;
      }
      try
      {
        _resources.BeginTransaction();
        foreach (var mesh in meshes)
        {
          var bytes = mesh.ToByteArray();
          var dataPos = _binaryArchive.AppendToEnd(bytes);
          _resources.InsertOrReplace(new TriangleMeshEntry()
          {
            Id = mesh.Id,
            NVertices = mesh.NVertices,
            NIndices = mesh.NIndices,
            DataLength = mesh.GetBinarySize(),
            DataPos = dataPos,
          });
        }
        _binaryArchive.Flush();
        _resources.Commit();
      }
      catch (Exception)
      {
        _resources.Rollback();
        throw;
      }
    }

    /// <summary>
    /// InsertOrReplace makes a repeated Id overwrite the stored row instead of adding a second one;
    /// the same holds for the material and BIM data overloads below.
    /// </summary>
    public void AddOrUpdate(IEnumerable<TriangleMeshInstance> meshInstances)
    {
      if (_resources == null)
      {
        return;
      }
      try
      {
        _resources.BeginTransaction();
        foreach (var meshInstance in meshInstances)
        {
          _resources.InsertOrReplace(meshInstance);
        }
        _resources.Commit();
      }
      catch (Exception)
      {
        _resources.Rollback();
        throw;
      }
    }

    public void AddOrUpdate(IEnumerable<Material> materials)
    {
      if (_resources == null)
      {
        return;
      }
      try
      {
        _resources.BeginTransaction();
        foreach (var material in materials)
        {
          _resources.InsertOrReplace(material);
        }
        _resources.Commit();
      }
      catch (Exception)
      {
        _resources.Rollback();
        throw;
      }
    }

    /// <summary>
    /// Each BimData is stored through its ToTable form, the same row shape the read methods turn
    /// back into subclasses.
    /// </summary>
    public void AddOrUpdate(IEnumerable<BimData> bimDatas)
    {
      if (_resources == null)
      {
        return;
      }
      try
      {
        _resources.BeginTransaction();
        foreach (var bimData in bimDatas)
        {
          _resources.InsertOrReplace(bimData.ToTable());
        }
        _resources.Commit();
      }
      catch (Exception)
      {
        _resources.Rollback();
        throw;
      }
    }

    /// <summary>
    /// Assets go to the file folder one by one with no transaction, so a failure leaves the earlier
    /// files written.
    /// </summary>
    public void AddOrUpdate(IEnumerable<Asset> assets)
    {
      foreach (var asset in assets)
      {
        _fileAssets.WriteAllBytes(asset);
      }
    }

    /// <summary>
    /// Rows are deleted by primary key, so only the Id of each passed object matters.
    /// </summary>
    public void Delete(IEnumerable<TriangleMeshInstance> meshInstances)
    {
      try
      {
        _resources.BeginTransaction();
        foreach (var meshInstance in meshInstances)
        {
          _resources.Delete<TriangleMeshInstance>(meshInstance.Id);
        }
        _resources.Commit();
      }
      catch (Exception)
      {
        _resources.Rollback();
        throw;
      }
    }
    /// <summary>
    /// Removes BimDataTable rows by Id in one transaction; the subclass of each passed object plays
    /// no part.
    /// </summary>
    public void Delete(IEnumerable<BimData> bimDatas)
    {
      try
      {
        _resources.BeginTransaction();
        foreach (var bimData in bimDatas)
        {
          _resources.Delete<BimDataTable>(bimData.Id);
        }
        _resources.Commit();
      }
      catch (Exception)
      {
        _resources.Rollback();
        throw;
      }
    }

    /// <summary>
    /// The master project is the first Project whose Id equals its own ProjectId; if there is none,
    /// pId is Guid.Empty and the result is false.
    /// </summary>
    public bool TryGetMasterProjectId(out Guid pId)
    {
      if (TryGetAll(out IEnumerable<Project> projects) > 0)
      {
        foreach (Project project in projects)
        {
          if (project.Id == project.ProjectId)
          {
            pId = project.Id;
            return true;
          }
        }
      }
      pId = Guid.Empty;
      return false;
    }

    /// <summary>
    /// Without a master project the method returns false with an empty container. Otherwise it
    /// loads every instance, BIM data row, material and mesh, and lists every file in the assets
    /// folder as a texture path.
    /// </summary>
    public bool TryGetResourceContainer(out ResourceContainer container)
    {
      container = new ResourceContainer();
      if (!TryGetMasterProjectId(out Guid mPId))
        return false;

      TryGetAll(out IEnumerable<TriangleMeshInstance> meshInstances);
      container.MeshInstances = meshInstances.ToList();
      TryGetAllBimData(out List<BimData> bimDatas);
      container.BimDatas = bimDatas;
      TryGetAll(out IEnumerable<Material> materials);
      container.Materials = materials.ToList();

      // First() expects the master project to be among the converted BIM data; if its row failed
      // conversion this throws.
      var mProject = container.BimDatas.Where(a => a.Id == mPId).First();
      container.MasterProject = mProject;
      TryGetAll(out IEnumerable<TriangleMeshEntry> triangleMeshEntries);
      foreach (TriangleMeshEntry tme in triangleMeshEntries)
      {
        if (TryGet(tme, out TriangleMesh mesh))
        {
          container.Meshes.Add(mesh);
        }
      }
      string textureDirPath = Path.Combine(DirectoryPath, ASSETS_FOLDER_NAME);
      if (Directory.Exists(textureDirPath))
      {
        var files = Directory.GetFiles(textureDirPath);
        container.TexturePaths.AddRange(files);
      }
      return true;
    }

    /// <summary>
    /// Reads "geometry.vrc" from the given directory, splits each element's shared vertex pool into
    /// one mesh per mesh descriptor, and creates one instance per mesh for each transform listed
    /// under that element. Mesh ids are new random Guids on every call, while instance ids are
    /// hashed from their element, transform and mesh positions, so a repeated import replaces the
    /// instances but adds new meshes.
    /// </summary>
    public IEnumerable<TriangleMeshInstance> ImportWelmeTorFile(string directoryPath)
    {
      var meshes = new List<TriangleMesh>();
      var meshInstances = new List<TriangleMeshInstance>();

      using (var fs = File.OpenRead(Path.Combine(directoryPath, "geometry.vrc")))
      using (var br = new BinaryReader(fs))
      {
        int nelements = ReadCount(br, 16);
        for (int i = 0; i < nelements; ++i)
        {
          // A length-prefixed byte string that is read only to move past it.
          var stringLength = ReadCount(br, 1);
          var unknown = br.ReadBytes(stringLength);

          var nmeshDescs = ReadCount(br, 8);
          var meshDescIds = new Guid[nmeshDescs];
          var meshDescIndices = new List<int[]>();
          for (int j = 0; j < nmeshDescs; ++j)
          {
            // The descriptor's int32 is hashed into a stable Guid, so the same number always
            // yields the same id. The triangle count that follows is multiplied by 3 to size the
            // index array.
            meshDescIds[j] = Utils.HashSha1Guid($"Mesh.{br.ReadInt32()}");
            meshDescIndices.Add(new int[ReadCount(br, 12) * 3]);
            for (int k = 0; k < meshDescIndices[j].Length; ++k)
            {
              meshDescIndices[j][k] = br.ReadInt32();
            }
          }

          // Each vertex takes eight floats, which is where the 32-byte minimum comes from: a
          // position, three floats that are read and discarded, and two texture coordinates.
          var nvertices = ReadCount(br, 32);
          var vertices = new Vector3[nvertices];
          var texcoords = new Vector2[nvertices];
          for (int k = 0; k < nvertices; ++k)
          {
            vertices[k] = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
            br.ReadSingle(); br.ReadSingle(); br.ReadSingle();
            texcoords[k] = new Vector2(br.ReadSingle(), br.ReadSingle());
          }

          var currentMeshes = new List<TriangleMesh>();
          var currentMeshDescIds = new List<Guid>();
          for (int j = 0; j < nmeshDescs; ++j)
          {
            // Compacts indices into the shared pool: descriptor indices [5, 7, 5] map 5 to 0 and 7
            // to 1, giving vertices [v5, v7] and indices [0, 1, 0]. An index outside the pool
            // throws before it can be used.
            var indexMapping = new Dictionary<int, int>();
            var currentVertices = new List<Vector3>();
            var currentTexcoords = new List<Vector2>();
            var currentIndices = new List<int>();
            for (int k = 0; k < meshDescIndices[j].Length; ++k)
            {
              var index = meshDescIndices[j][k];
              if (index < 0 || index >= nvertices)
              {
                throw new InvalidDataException("Vertex index out of range in geometry file.");
              }
              if (!indexMapping.TryGetValue(index, out int mappedIndex))
              {
                indexMapping[index] = currentVertices.Count;
                mappedIndex = currentVertices.Count;
                currentVertices.Add(vertices[index]);
                currentTexcoords.Add(texcoords[index]);
              }
              currentIndices.Add(mappedIndex);
            }
            // A descriptor with no triangles produces no mesh, and its id is not kept, so
            // currentMeshes and currentMeshDescIds stay aligned index by index.
            if (currentVertices.Count == 0)
              continue;

            var mesh = new TriangleMesh(System.Guid.NewGuid());
            for (int k = 0; k < currentVertices.Count; ++k)
            {
              mesh.Vertices.Add(currentVertices[k]);
              // Normals are filled with zero vectors, one per vertex.
              mesh.Normals.Add(Vector3.zero);
              mesh.UV.Add(currentTexcoords[k]);
            }
            for (int k = 0; k < currentIndices.Count; ++k)
            {
              mesh.Indices.Add(currentIndices[k]);
            }
            meshes.Add(mesh);
            currentMeshes.Add(mesh);
            currentMeshDescIds.Add(meshDescIds[j]);
          }

          // Each instance record is 68 bytes as read below: one int32 and sixteen floats of a 4x4
          // matrix.
          var nmeshInstances = ReadCount(br, 68);
          for (int j = 0; j < nmeshInstances; ++j)
          {
            var something = br.ReadInt32();
            var transform = new float[4, 4];
            for (int k = 0; k < 4; ++k)
            {
              for (int l = 0; l < 4; ++l)
              {
                transform[k, l] = br.ReadSingle();
              }
            }

            // The same transform is copied into a separate instance for every mesh of this
            // element.
            for (int k = 0; k < currentMeshes.Count; ++k)
            {
              var meshId = currentMeshes[k].Id;
              var meshInstance = new TriangleMeshInstance(Utils.HashSha1Guid($"MeshInstance.{i}.{j}.{k}"), meshId, currentMeshDescIds[k]);
              for (int l = 0; l < 4; ++l)
              {
                for (int m = 0; m < 4; ++m)
                {
                  meshInstance.Transform[l, m] = transform[l, m];
                }
              }
              meshInstances.Add(meshInstance);
            }
          }
        }
      }

      // Meshes are stored before the instances that reference them.
      AddOrUpdate(meshes);
      AddOrUpdate(meshInstances);
      return meshInstances;
    }

    /// <summary>
    /// Rejects a negative count or one whose items could not fit in the bytes still left in the
    /// stream. For example, 10 triangles at 12 bytes each need at least 120 bytes remaining.
    /// Because minBytesPerItem is a long, the product is computed as a long.
    /// </summary>
    private static int ReadCount(BinaryReader br, long minBytesPerItem)
    {
      int count = br.ReadInt32();
      long remaining = br.BaseStream.Length - br.BaseStream.Position;
      if (count < 0 || count * minBytesPerItem > remaining)
      {
        throw new InvalidDataException("Invalid item count in geometry file.");
      }
      return count;
    }

    /// <summary>
    /// Releases the archive and the database connection.
    /// </summary>
    public void Dispose()
    {
      _binaryArchive?.Dispose();
      _resources?.Dispose();
    }

    /// <summary>
    /// OptIn means only the fields marked JsonProperty are written to or read from the manifest
    /// JSON.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class Manifest
    {
      public static readonly string FILE_NAME = "resources.json";
      [JsonProperty]
      public string FileName;
      [JsonProperty]
      public string Version;
      [JsonProperty]
      public DateTime CreationTime;
      [JsonProperty]
      public SourceType SourceType;
      [JsonProperty]
      public string SourceVersion;
      [JsonProperty]
      public Guid Guid;

      /// <summary>
      /// A missing file or text that fails to deserialize both give null instead of an exception.
      /// </summary>
      public static Manifest ReadFromFile(string filePath)
      {
        if (!File.Exists(filePath)) { return null; }
        try
        {
          return JsonConvert.DeserializeObject<Manifest>(File.ReadAllText(filePath));
        }
        catch (Exception)
        {
          return null;
        }
      }

      public string GetRawJsonString()
      {
        return JsonConvert.SerializeObject(this);
      }

      /// <summary>
      /// An existing manifest file in the directory is never overwritten; the call simply returns.
      /// </summary>
      public void WriteIntoFile(string DirectoryPath)
      {
        string filePath = Path.Combine(DirectoryPath, FILE_NAME);
        if (File.Exists(filePath)) { return; }
        File.WriteAllText(filePath, GetRawJsonString());
      }
    }
  }
}
