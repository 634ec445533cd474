/*
 * Implements the "section" verb, which opens a source project, keeps only the mesh instances that
 * lie inside a set of clipping planes, and writes the surviving geometry and layers into a copy of
 * the project. Consume validates the arguments, parses the planes from the JSON text and prepares
 * the output folder, then hands off to CreateNewProjectFromSection. That method relies on
 * OutputDir already being set by Consume. It calls GetMeshInstancesInBound for each mesh, which
 * calls AllPointsOutOfAnyPlane for each instance, then compacts meshes and instance indices and
 * remaps layer references through the resulting index maps. Finally it copies the project folder
 * and rewrites its geometry, layers and manifest, returning 1 on every failure path and 0 on
 * success.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelmeTor.Format;
using WelmeTor.Json;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using SQLite;
using WelmeTor.Format.Util;
using CommandLine;

namespace WelmeTor.Format.Cli
{
    /// <summary>
    /// Invoked as section &lt;project&gt; &lt;planes-json&gt; [-o dir].
    /// </summary>
    [Verb("section", HelpText = "Create new WelmeTor project from secitoning")]
    class SectionOptions : IVerbOptions
    {
        [Value(0, Required = true, HelpText = "Input WelmeTor Projects.")]
        public string InputProject { get; set; }

        /// <summary>
        /// Parsed directly as a JSON array of Plane objects, each with Normal and PointOnPlane; the
        /// string is the JSON itself, not a file path.
        /// </summary>
        [Value(1, Required = true, HelpText = "Clipping planes json")]
        public string ClippingPlanesJson { get; set; }

        /// <summary>
        /// Defaults to the current directory when omitted; Consume makes it absolute and creates
        /// it, and CreateNewProjectFromSection copies the project into it.
        /// </summary>
        [Option('o', "output", HelpText = "Output directory.")]
        public string OutputDir { get; set; }

        #region IVerbOptions Implementation

        /// <summary>
        /// Returns 0 on success and 1 on any validation failure or exception; the source project is
        /// opened before the planes are parsed.
        /// </summary>
        public int Consume()
        {
            try
            {
                if (string.IsNullOrEmpty(this.InputProject))
                {
                    Console.Error.WriteLine("Input project " + InputProject + " does not exist.");
                    return 1;
                }
                string fullInputPath = Path.GetFullPath(this.InputProject);

                if (!Directory.Exists(fullInputPath))
                {
                    Console.Error.WriteLine("Input project " + InputProject + " does not exist.");
                    return 1;
                }

                // A non-null Error means the open failed and source is not used.
                Error error = WelmeTor.Open(new DirectoryInfo(fullInputPath), out WelmeTor source);
                if (error != null)
                {
                    Console.Error.WriteLine("Unable to open WelmeTor object for '" + fullInputPath + "'. " + error.ToString());
                    return 1;
                }

                if(string.IsNullOrEmpty(this.ClippingPlanesJson))
                {
                    Console.Error.WriteLine("Clipping planes json is empty");
                    return 1;
                }

                Console.WriteLine(ClippingPlanesJson);
                // Deserialized straight from the argument text; a malformed string throws and is
                // caught below, which leads to a return of 1.
                var clippingPlanes = JsonConvert.DeserializeObject<List<global::WelmeTor.Format.Resources.Geometry.Plane>>(this.ClippingPlanesJson);

                if (string.IsNullOrEmpty(this.OutputDir))
                {
                    this.OutputDir = ".";
                }

                // An absolute path is needed because CopyFilesRecursively substitutes the source
                // prefix in each path with this string.
                this.OutputDir = Path.GetFullPath(this.OutputDir);

                if (!Directory.Exists(this.OutputDir))
                {
                    Directory.CreateDirectory(this.OutputDir);
                }

                return this.CreateNewProjectFromSection(source, clippingPlanes);
            }
            catch (Exception e)
            {
                // The exception is printed and also recorded through Exceptions.Write before
                // falling through to return 1.
                Console.Error.WriteLine($"Error occurred: {e}");
                Exceptions.Write(Exceptions.SourceType.SQLite, "Format [Merge]", e.Message, e.StackTrace);
            }

            return 1;
        }

        /// <summary>
        /// Mutates the source document's meshes and layers in memory, then builds the output
        /// project from them.
        /// </summary>
        public int CreateNewProjectFromSection(WelmeTor source, List<Plane> clippingPlanes)
        {
            Error error = source.GetGeometry(out Document sourceDocs);
            if (error != null)
            {
                Console.Error.WriteLine("Unable to get source welmetor`s geometry data " + error.ToString());
                return 1;
            }

            // Item1 is the normal and Item2 the point on the plane; AllPointsOutOfAnyPlane depends
            // on this order.
            var planes = clippingPlanes.Select(
                x=> Tuple.Create(x.Normal, x.PointOnPlane)
                ).ToList();

            // print
            Console.WriteLine(JsonConvert.SerializeObject(planes));

            // database to remember layer index, index to index
            var layerMap = new ConcurrentDictionary<Tuple<int, int>, int>();

            // calculate all meshes that need to be in the new project and filter instances in each mesh
            var meshes = new ConcurrentBag<int>();
            // Meshes are filtered in parallel, with each iteration writing only its own mesh and
            // layerMap keys (i, j) that are unique to mesh i.
            Parallel.For(0, sourceDocs.Meshes.Count, i =>
            {
                var mesh = sourceDocs.Meshes[i];
                HashSet<int> instances = GetMeshInstancesInBound(mesh, planes);

                // A mesh with no surviving instances, including one without vertices, is left out
                // of the new project entirely.
                if (instances.Count == 0)
                {
                    return;
                }

                var newInstances = new List<MeshInstance>();
                for (int j = 0; j < mesh.Instances.Count; ++j)
                {
                    if (instances.Contains(j))
                    {
                        // Maps the old (mesh, instance) pair to the instance's position in the
                        // filtered list, e.g. keeping instances 0 and 3 of mesh 5 maps (5,0)->0
                        // and (5,3)->1.
                        Tuple<int, int> key = Tuple.Create(i, j);
                        layerMap[key] = newInstances.Count;
                        newInstances.Add(mesh.Instances[j]);
                    }
                }

                // Replaces the instance list on the source mesh object itself, and that same
                // object is later placed in newMeshes.
                mesh.Instances = newInstances;

                meshes.Add(i);
            });

            // ConcurrentBag enumeration order is not guaranteed, so new mesh positions may not
            // follow source order; indexToIndex records old index to new position and is the
            // mapping the layers use.
            Dictionary<int, int> indexToIndex = new Dictionary<int, int>();
            List<Mesh> newMeshes = new List<Mesh>();
            foreach (var i in meshes)
            {
                indexToIndex[i] = newMeshes.Count;
                newMeshes.Add(sourceDocs.Meshes[i]);
            }

            // get layers source project
            error = source.GetLayers(out List<Layer> layers);
            if (error != null)
            {
                Console.Error.WriteLine("Unable to get source welmetor`s layer data " + error.ToString());
                return 1;
            }

            // update mesh instance in each layer
            foreach (var layer in layers)
            {
                // Rebuilt per layer: references to dropped meshes are skipped and surviving
                // instance indices are renumbered through layerMap.
                var newMeshInstances = new Dictionary<int, List<int>>();
                foreach (var meshInstance in layer.MeshInstances)
                {
                    if (!indexToIndex.TryGetValue(meshInstance.Key, out int newIndex))
                    {
                        continue;
                    }

                    // A kept mesh gets an entry even if none of its layer instances survive,
                    // leaving an empty list.
                    newMeshInstances[newIndex] = new List<int>();
                    foreach (var layerInstanceIndex in meshInstance.Value)
                    {
                        Tuple<int, int> key = Tuple.Create(meshInstance.Key, layerInstanceIndex);
                        // Instance indices absent from layerMap were clipped away and are dropped.
                        if (layerMap.TryGetValue(key, out int instIndex) && instIndex != -1)
                        {
                            newMeshInstances[newIndex].Add(instIndex);
                        }
                    }

                }
                layer.MeshInstances = newMeshInstances;
            }

            // The source is closed before its directory is copied and the remapped data is written
            // to the copy.
            source.Close(false);

            // create new welmetor
            try
            {
                // copy files
                CopyFilesRecursively(source.ContainingDirectory.FullName, this.OutputDir);

                // remove geometry.vrc
                File.Delete(Path.Combine(OutputDir, "geometry.vrc"));

                // remove project thumbnail
                string thumbnailFile = Path.Combine(OutputDir, "session", "ProjectThumbnail.jpg");
                if (File.Exists(thumbnailFile))
                {
                    File.Delete(thumbnailFile);
                }

                // remove layers in data.vrc
                var sqliteConn = new SQLiteConnection(Path.Combine(OutputDir, "data.vrc"), false);
                // Clearing LayerTable in the copied data.vrc means the only layers in the new
                // project are the remapped ones added below.
                sqliteConn.DeleteAll<LayerTable>();
                sqliteConn.Close();

                // replace manifest.json file
                string manifestPath = Path.Combine(this.OutputDir, "manifest.json");
                // The manifest is read twice: once as a typed Manifest to edit, and once as a raw
                // JsonObject to read the OriginalGUID field.
                Manifest manifest = JsonConvert.DeserializeObject<Manifest>(File.ReadAllText(manifestPath));
                var extraJson = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(manifestPath));

                // Keeps the first ancestor's GUID across repeated sectioning: an existing
                // OriginalGUID wins, otherwise the source project's GUID becomes it.
                string originalGuid = extraJson.TryGet("OriginalGUID", out JsonNode val)
                    ? val.AsStringValue
                    : manifest.GUID.ToString();
                
                manifest.GUID = Guid.NewGuid().ToString();
                // For example "Site" becomes "Site Sectioned", and sectioning that result again
                // gives "Site Sectioned Sectioned".
                manifest.FileName += " Sectioned";
                manifest.CreatedTime = DateTime.UtcNow.ToString();

                // The written JSON is rebuilt from the typed manifest, so OriginalGUID is the only
                // field added back beyond Manifest's own properties.
                extraJson = JsonConvert.DeserializeObject<JsonObject>(JsonConvert.SerializeObject(manifest));
                extraJson["OriginalGUID"] = new JsonValue(originalGuid);

                Console.WriteLine(JsonConvert.SerializeObject(extraJson));
                File.WriteAllText(manifestPath, JsonConvert.SerializeObject(extraJson));

                // update geometry
                WelmeTor.Open(new DirectoryInfo(this.OutputDir), out WelmeTor dest);
                // The copied geometry.vrc was deleted above, so AddGeometry writes only the
                // filtered meshes, with prefabs carried over unchanged.
                Document newDocs = new Document();
                newDocs.Meshes = newMeshes;
                newDocs.Prefabs = sourceDocs.Prefabs;

                dest.AddGeometry(newDocs);

                foreach (var layer in layers)
                {
                    dest.AddLayer(layer);
                }

                dest.Close(false);
            }
            catch (Exception e)
            {
                // Any failure while building the copy returns 1, and files already written to the
                // output directory are left in place.
                Console.Error.WriteLine("Unable to create new WelmeTor " + e.Message.ToString());
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Mirrors the directory tree first so every destination folder exists, then copies all
        /// files and overwrites any with the same name. Each target path is formed by replacing the
        /// sourcePath text in the source path with targetPath.
        /// </summary>
        private static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }

        /// <summary>
        /// Returns the indices of instances whose transformed bounding box is not wholly on the
        /// positive side of any plane. The box is computed once in mesh-local space and reused for
        /// every instance.
        /// </summary>
        public HashSet<int> GetMeshInstancesInBound(Mesh m, List<Tuple<Vector3, Vector3>> planes)
        {
            HashSet<int> result = new HashSet<int>();

            // old project does not have vertices
            if (m == null || m.Vertices == null || m.Vertices.Count == 0)
            {
                // A null mesh or one with no vertices yields an empty set, so that mesh is
                // dropped.
                return result;
            }

            {
                // about p
                // reference:
                // plane Point-normal form
                // https://en.wikipedia.org/wiki/Plane_(geometry)
                // (p–p0) ⋅ n = 0
                // Assume p: (X, Y, Z), p0: (local point on plane)
                // normal: (0, -1, 0)
                // -Y - p0_Y * (-1) = 0
                // (p–p0) ⋅ n > 0 && (p–p0) ⋅ n > 0 => point is in the halfspace of plane  
            }

            // find the box bound
            var bound = new Bounding
            {
                MinX = m.Vertices.Min((Vertex v) => v.Position.X),
                MinY = m.Vertices.Min((Vertex v) => v.Position.Y),
                MinZ = m.Vertices.Min((Vertex v) => v.Position.Z),
                MaxX = m.Vertices.Max((Vertex v) => v.Position.X),
                MaxY = m.Vertices.Max((Vertex v) => v.Position.Y),
                MaxZ = m.Vertices.Max((Vertex v) => v.Position.Z)
            };

            // These are the eight corners of the local axis-aligned box, which keeps the
            // per-instance test to eight points per plane regardless of vertex count.
            List<Vector3> points = new List<Vector3>
            {
                new Vector3(bound.MaxX, bound.MaxY, bound.MaxZ),
                new Vector3(bound.MinX, bound.MaxY, bound.MaxZ),
                new Vector3(bound.MinX, bound.MaxY, bound.MinZ),
                new Vector3(bound.MaxX, bound.MaxY, bound.MinZ),
                new Vector3(bound.MaxX, bound.MinY, bound.MaxZ),
                new Vector3(bound.MinX, bound.MinY, bound.MaxZ),
                new Vector3(bound.MaxX, bound.MinY, bound.MinZ),
                new Vector3(bound.MinX, bound.MinY, bound.MinZ)
            };

            for (int i = 0; i < m.Instances.Count; ++i)
            {
                // An instance is kept unless some single plane has all eight of its corners
                // strictly on the plane's positive side.
                if (!AllPointsOutOfAnyPlane(points, planes, m.Instances[i].Transform)) // the box intersect any of the plane
                {
                    result.Add(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true if, for some plane, every transformed corner p satisfies (p - p0) · n &gt;
        /// 0. Example: n = (0,-1,0) and p0 = (0,5,0) give -(Y - 5) &gt; 0, i.e. Y &lt; 5. A box
        /// lying entirely below Y = 5 therefore makes this true and excludes the instance, while
        /// any corner with Y &gt;= 5 makes that plane fail the test.
        /// </summary>
        private bool AllPointsOutOfAnyPlane(List<Vector3> points, List<Tuple<Vector3, Vector3>> planes, Transform t)
        {
            // Reassigns the parameter to a transformed copy, so the caller's corner list stays
            // unchanged for the next instance.
            points = points.Select(x => t * x).ToList();
            foreach (var plane in planes)
            {
                bool result = true;

                // all points in the half space of the plane
                foreach (Vector3 point in points)
                {
                    // Dot(p0 - p, n) < 0 is the same as (p - p0) · n > 0; a point exactly on the
                    // plane does not count as outside.
                    result &= Vector3.Dot(plane.Item2 - point, plane.Item1) < 0;
                }

                // Returns on the first plane that excludes the box, and returns false only if no
                // plane does, including when planes is empty.
                if (result)
                {
                    return result;
                }
            }

            return false;
        }

        #endregion IVerbOptions Implementation
    }
}
