/*
 * Manages one project folder on disk: a SQLite database named data.vrc, a binary geometry.vrc, an
 * assets folder and a screenshots folder. The database holds tables for layers, viewports,
 * materials, lights, properties, metadata, grid lines, levels, manifests, backend rows and
 * filters. Instances come only from the static NewProject family or from Open, and both run the
 * private constructor, which picks the version subfolder and creates the tables. Most Add and Get
 * methods share one connection and report failure as an Error instead of throwing, with null
 * meaning success. Static properties build the standard per-user folder and settings-file
 * locations. Close writes manifest.json back, and Open later requires that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

using Newtonsoft.Json;

using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using SQLite;

namespace WelmeTor.Format {
    public class WelmeTor : IDisposable {
        /// <summary>
        /// Assembly version string of this library, used as the source version by NewObj, NewIFC
        /// and NewGeneric.
        /// </summary>
        private static readonly string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// In-memory guard against adding the same manifest GUID twice. It starts empty on each
        /// instance and only AddManifest fills it, so rows already stored in data.vrc by earlier
        /// sessions are not in it.
        /// </summary>
        public readonly Dictionary<string, Manifest> _ManifestGuidToProjectDateMap = new Dictionary<string, Manifest>();
        /// <summary>
        /// Same kind of in-memory duplicate guard as the manifest map, filled only by
        /// AddBackendTable on this instance.
        /// </summary>
        public readonly Dictionary<string, BackendTable> _ProjectGuidToBackendTable = new Dictionary<string, BackendTable>();
        /// <summary>
        /// Single connection to data.vrc, opened in the constructor and shared by every table
        /// method. Close, Close(bool), Dispose and Destroy close it.
        /// </summary>
        private readonly SQLiteConnection _sqliteConnection;
        

        public Manifest Manifest { get; }
        public DirectoryInfo ContainingDirectory { get; }
        /// <summary>
        /// Folder that holds data.vrc and geometry.vrc. It equals ContainingDirectory unless
        /// version.json names a subfolder that exists.
        /// </summary>
        public DirectoryInfo VersionSubDirectory { get; }

        private WelmeTor(Manifest manifest, DirectoryInfo containingDirectory) {
            Console.WriteLine("Initializing WelmeTor");
            Manifest = manifest;
            ContainingDirectory = containingDirectory;

            // version.json is used only when it parses and has a current key; otherwise
            // GetVersionJson returns null and the files live directly in the containing directory.
            var versionJson = GetVersionJson(containingDirectory);
            if (versionJson == null)
                VersionSubDirectory = containingDirectory;
            else {
                try {
                    // For example, current set to v2 gives the folder v2 under the containing
                    // directory. Any exception from reading the value or building the path is
                    // swallowed, and the fallback below then applies.
                    VersionSubDirectory = new DirectoryInfo(Path.Combine(containingDirectory.FullName, versionJson["current"].AsStringValue));
                }
                catch {
                    // ignored
                }

                // Falls back when the named subfolder does not exist; the subfolder is never
                // created here.
                if (VersionSubDirectory == null || !VersionSubDirectory.Exists)
                    VersionSubDirectory = containingDirectory;
            }

            // The database file is opened inside the version subfolder, so every table read and
            // write below goes to that copy.
            _sqliteConnection = new SQLiteConnection(Path.Combine(VersionSubDirectory.FullName, "data.vrc"));
            Console.WriteLine("\tCreating LayerTable");
            // CreateTable runs for every table type on each open. sqlite-net creates a missing
            // table and leaves an existing one with its rows, so reopening a project keeps its
            // data.
            _sqliteConnection.CreateTable<LayerTable>();
            Console.WriteLine("\tCreating ViewportTable");
            _sqliteConnection.CreateTable<ViewportTable>();
            Console.WriteLine("\tCreating MaterialTable");
            _sqliteConnection.CreateTable<MaterialTable>();
            Console.WriteLine("\tCreating PropertyTable");
            _sqliteConnection.CreateTable<PropertyTable>();
            Console.WriteLine("\tCreating MetaTable");
            _sqliteConnection.CreateTable<MetaTable>();
            Console.WriteLine("\tCreating GridLineTable");
            _sqliteConnection.CreateTable<GridLineTable>();
            Console.WriteLine("\tCreating LevelTable");
            _sqliteConnection.CreateTable<LevelTable>();
            Console.WriteLine("\tCreating ManifestTable");
            _sqliteConnection.CreateTable<ManifestTable>();
            Console.WriteLine("\tCreating BackendTable");
            _sqliteConnection.CreateTable<BackendTable>();
            Console.WriteLine("\tCreating FilterTable");
            _sqliteConnection.CreateTable<FilterTable>();
            Console.WriteLine("\tCreating LightTable");
            _sqliteConnection.CreateTable<LightTable>();
            Console.WriteLine("Done creating tables");
        }

        /// <summary>
        /// Default library folder under the local application data folder. Like the other path
        /// properties, it builds a new object on each access and creates nothing on disk.
        /// </summary>
        public static DirectoryInfo LibraryDirectoryInfo => new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.welmetor.library"));

        /// <summary>
        /// Uses the parent of the system temp path, so the welmetor folder sits beside the temp
        /// folder rather than inside it. If the temp path has no parent, Parent is null and this
        /// getter throws.
        /// </summary>
        public static DirectoryInfo TempFolderDirectoryInfo => new DirectoryInfo(Path.Combine(new DirectoryInfo(Path.GetTempPath()).Parent.FullName, "welmetor"));

        /// <summary>
        /// Steps up from the local application data folder to its parent, then into
        /// LocalLow/WelmeTor.
        /// </summary>
        public static DirectoryInfo LocalLowDirectoryInfo => new DirectoryInfo(Path.Combine(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).FullName, "LocalLow", "WelmeTor"));

        public static DirectoryInfo DocumentDirectoryInfo => new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WelmeTor"));

        /// <summary>
        /// Settings paths nest under the Documents folder: WelmeTor/settings, then customization
        /// and general below it, with the .dat files inside general.
        /// </summary>
        public static DirectoryInfo SettingsDirectoryInfo => new DirectoryInfo(Path.Combine(DocumentDirectoryInfo.FullName, "settings"));

        public static DirectoryInfo CustomizationDirectoryInfo => new DirectoryInfo(Path.Combine(SettingsDirectoryInfo.FullName, "customization"));

        public static DirectoryInfo GeneralSettingsDirectoryInfo => new DirectoryInfo(Path.Combine(SettingsDirectoryInfo.FullName, "general"));

        public static FileInfo LauncherConfigFileInfo => new FileInfo(Path.Combine(GeneralSettingsDirectoryInfo.FullName, "config.dat"));

        public static FileInfo AccountFileInfo => new FileInfo(Path.Combine(GeneralSettingsDirectoryInfo.FullName, "account.dat"));

        public static FileInfo CaveConfigInfo => new FileInfo(Path.Combine(GeneralSettingsDirectoryInfo.FullName, "cave.dat"));

        /// <summary>
        /// The list always starts with the default library. It then adds each folder from the
        /// LibraryPaths array in the launcher config, in file order, when that folder exists.
        /// </summary>
        public static List<DirectoryInfo> AlternateLibraryDirectoryInfos {
            get {
                var list = new List<DirectoryInfo>();
                list.Add(LibraryDirectoryInfo);
                if (!LauncherConfigFileInfo.Exists)
                    return list;

                // This read and parse sit outside any try, so an unreadable or malformed config
                // throws out of the getter. Only the individual entries are guarded below.
                var json = JsonConvert.DeserializeObject<Json.JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
                if (!json.ContainsKey("LibraryPaths"))
                    return list;
                foreach (var node in json["LibraryPaths"].AsArray)
                    try {
                        // An entry that throws while being read or turned into a path, or that
                        // does not exist, is skipped without affecting the rest.
                        var dir = new DirectoryInfo(node.AsStringValue);
                        if (dir.Exists)
                            list.Add(dir);
                    }
                    catch {
                        // ignored
                    }

                return list;
            }
        }

        /// <summary>
        /// Returns the DefaultImportLibrary folder from the launcher config and creates it if
        /// needed. It falls back to LibraryDirectoryInfo when the config or key is missing, when
        /// the folder cannot be created, or when anything throws.
        /// </summary>
        public static DirectoryInfo ImportLibraryDirectoryInfo {
            get {
                var defaultReturn = LibraryDirectoryInfo;
                try {
                    if (!LauncherConfigFileInfo.Exists)
                        return defaultReturn;

                    var json = JsonConvert.DeserializeObject<Json.JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
                    if (!json.ContainsKey("DefaultImportLibrary"))
                        return defaultReturn;

                    var libraryDi = new DirectoryInfo(json["DefaultImportLibrary"].AsStringValue);

                    // A failed Create is swallowed; the Exists check that follows decides whether
                    // the configured folder is used.
                    if (!libraryDi.Exists)
                        // ReSharper disable once EmptyGeneralCatchClause
                        try {
                            libraryDi.Create();
                        }
                        catch {
                        }

                    if (libraryDi.Exists)
                        defaultReturn = libraryDi;
                }
                catch {
                    // ignored
                }

                return defaultReturn;
            }
        }

        /// <summary>
        /// Only checks that FileInfo accepts the string as a path; it does not check that the file
        /// or its folder exists. A null, empty or malformed path makes the constructor throw and
        /// gives false.
        /// </summary>
        private static bool IsValidPath(string filePath) {
            try {
                var fileInfo = new FileInfo(filePath);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Joins the chunks, then puts containingDirectory in front. Path.Combine keeps a later
        /// rooted argument, so an absolute chunk replaces that prefix: chunks C:\p and
        /// manifest.json under D:\x give C:\p\manifest.json. Returns null for a valid result and
        /// FilePathError otherwise.
        /// </summary>
        private Error PathChunksCombine(out string result, string containingDirectory, params string[] pathChunks) {
            result = Path.Combine(pathChunks);
            result = Path.Combine(containingDirectory, result);
            return IsValidPath(result) ? null : new FilePathError(result);
        }

        /// <summary>
        /// Resolves the chunks against ContainingDirectory first. Only when that path is rejected
        /// and a separate version subfolder exists does it try VersionSubDirectory. On success it
        /// creates the parent folder so the following write can work, for example the assets folder
        /// for an asset named a.png.
        /// </summary>
        private Error ResolveAndEnsurePath(out string filePath, params string[] pathChunks) {
            var error = PathChunksCombine(out filePath, ContainingDirectory.FullName, pathChunks);
            // With no separate subfolder there is nothing else to try.
            if (error != null && ContainingDirectory.FullName == VersionSubDirectory.FullName)
                return error;

            if (error != null && ContainingDirectory.FullName != VersionSubDirectory.FullName) {
                error = PathChunksCombine(out filePath, VersionSubDirectory.FullName, pathChunks);
                if (error != null)
                    return error;
            }

            if (!IsValidPath(filePath))
                return new FilePathError(filePath);

            // Directory is null only for a root path, which has no parent folder to create.
            var directoryInfo = new FileInfo(filePath).Directory;
            if (directoryInfo == null)
                return new FilePathError(filePath);

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(directoryInfo.FullName);
            return null;
        }

        /// <summary>
        /// Writes content to the path found by ResolveAndEnsurePath and reports any exception as
        /// SystemExceptionError. The resolver's Error is not examined, so only exceptions from the
        /// file calls decide the result.
        /// </summary>
        private Error WriteAllBytes(byte[] content, params string[] pathChunks) {
            try {
                _ = ResolveAndEnsurePath(out var filePath, pathChunks);

                // Above 100 MB (104,857,600 bytes) the bytes go through an explicit FileStream;
                // smaller arrays use File.WriteAllBytes. Both create or overwrite the file.
                if (content.Length > 1024 * 1024 * 100)
                    using (var fs = File.Create(filePath)) {
                        fs.Write(content, 0, content.Length);
                    }
                else
                    File.WriteAllBytes(filePath, content);

                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Uses the same path resolution as ResolveAndEnsurePath but creates no folders. A missing
        /// file surfaces as a SystemExceptionError from File.ReadAllBytes, with content left null.
        /// </summary>
        private Error ReadAllBytes(out byte[] content, params string[] pathChunks) {
            content = null;
            try {
                var error = PathChunksCombine(out var filePath, ContainingDirectory.FullName, pathChunks);
                if (error != null && ContainingDirectory.FullName == VersionSubDirectory.FullName)
                    return error;

                if (error != null && ContainingDirectory.FullName != VersionSubDirectory.FullName) {
                    error = PathChunksCombine(out filePath, VersionSubDirectory.FullName, pathChunks);
                    if (error != null)
                        return error;
                }

                content = File.ReadAllBytes(filePath);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Reads a file given directly, without resolving it against the project folders. AddAsset
        /// uses it to load a source file from any location.
        /// </summary>
        private Error ReadAllBytes(out byte[] content, FileInfo fileInfo) {
            content = null;
            try {
                var path = fileInfo.FullName;
                if (!IsValidPath(path))
                    return new FilePathError(path);

                content = File.ReadAllBytes(path);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Serializes the whole geometry document to geometry.vrc in the version subfolder.
        /// FileMode.Create truncates, so any existing file is replaced. Exceptions from opening the
        /// file or from WriteData are not caught and reach the caller.
        /// </summary>
        public Error AddGeometry(Format.Resources.Geometry.Document document) {
            var error = PathChunksCombine(out var filePath, VersionSubDirectory.FullName, "geometry.vrc");
            if (error != null)
                return error;

            using (var fileStream = new System.IO.FileStream(filePath, FileMode.Create)) using (BinaryWriter binaryWriter = new BinaryWriter(fileStream)) document.WriteData(binaryWriter, false);

            return null;
        }

        public Error GetGeometry(out Format.Resources.Geometry.Document document) {
            // The document is created without running a constructor and then filled by GetData
            // from the stream. If the path is rejected, the caller receives this empty shell
            // together with the Error.
            document = (Format.Resources.Geometry.Document) FormatterServices.GetUninitializedObject(typeof(Format.Resources.Geometry.Document));
            var error = PathChunksCombine(out var filePath, VersionSubDirectory.FullName, "geometry.vrc");
            if (error != null)
                return error;

            // FileMode.Open throws when geometry.vrc is absent, and that exception is not caught
            // here.
            using (var fileStream = new System.IO.FileStream(filePath, FileMode.Open)) using (BinaryReader binaryReader = new BinaryReader(fileStream)) document.GetData(binaryReader, false);

            return null;
        }

        /// <summary>
        /// Each item becomes a frame: a 4-byte length in the machine's byte order, then a payload
        /// that starts with the int value of type and continues with the item's WriteData output.
        /// Every item is serialized into one reused buffer first, so each payload must fit in
        /// bufferSizeInMB megabytes. Returns the elapsed milliseconds, or -1 if setup fails.
        /// </summary>
        public long SendDataToStream<T>(Stream stream, List<T> list, StreamType type, int bufferSizeInMB = 2000) {
            try {
                // The default of 2000 allocates 2,097,152,000 bytes, just below int.MaxValue. A
                // value of 2048 or more wraps the int product to a negative size, which throws and
                // returns -1.
                var buffer = new byte[1024 * 1024 * bufferSizeInMB];
                // A MemoryStream over a fixed array cannot grow, so an item larger than the buffer
                // throws inside the loop and is only logged.
                var memoryStream = new MemoryStream(buffer);
                using (var write = new BinaryWriter(memoryStream)) {
                    var stopWatch = Stopwatch.StartNew();
                    foreach (var item in list) {
                        try {
                            // Rewinding for each item makes Position equal to the length of the
                            // current item's payload once it is serialized.
                            memoryStream.Position = 0;
                            write.Write((int) type);
                            switch (type) {
                                // If item is not of the type named by type, the as cast gives null
                                // and the call throws; the per-item catch logs this and moves on.
                                case StreamType.Mesh:
                                    (item as Mesh).WriteData(write, true);
                                    break;

                                case StreamType.MeshInstance:
                                    (item as MeshInstance).WriteData(write, true);
                                    break;

                                case StreamType.Material:
                                    (item as Material).WriteData(write, true);
                                    break;

                                default:
                                    // Unknown types, including None, skip the item after type has
                                    // already gone into the buffer. Nothing reaches stream,
                                    // because the next item rewinds first.
                                    continue;
                            }

                            // For example, a 500-byte payload writes the four bytes of 500 and
                            // then the first 500 bytes of the buffer.
                            stream.Write(BitConverter.GetBytes((int) memoryStream.Position), 0, 4);
                            stream.Write(buffer, 0, (int) memoryStream.Position);
                            memoryStream.Position = 0;
                        }
                        catch (Exception e) {
                            // Failures are logged and skipped item by item, so the returned time
                            // covers only the items that were sent.
                            Console.WriteLine("ERROR with sending to stream. {0}", e);
                        }
                    }

                    stopWatch.Stop();
                    return stopWatch.ElapsedMilliseconds;
                }
            }
            catch (Exception e) {
                Console.WriteLine("ERROR: {0}", e);
                return -1;
            }
        }

        /// <summary>
        /// Inserts one converted row. On failure the exception is written to standard error as well
        /// as returned.
        /// </summary>
        public Error AddLayer(Layer layer) {
            try {
                _ = _sqliteConnection.Insert(layer.ToLayerTable());
                return null;
            }
            catch (Exception error) {
                Console.Error.WriteLine(error.ToString());
                return new SystemExceptionError(error);
            }
        }

        public Error GetLayers(out List<Layer> layers) {
            layers = null;
            try {
                // ToList runs the query first; Parse is then applied to each row in memory, the
                // same pattern the other list getters follow.
                layers = _sqliteConnection.Table<LayerTable>().ToList().Select(layerTable => { return layerTable.Parse(); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddViewport(Viewport viewport) {
            try {
                _ = _sqliteConnection.Insert(viewport.ToViewportTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetViewports(out List<Viewport> viewports) {
            viewports = null;
            try {
                viewports = _sqliteConnection.Table<ViewportTable>().ToList().Select(v => { return v.Parse(); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Reads user content from session/ugc.vrc under ContainingDirectory, not the version
        /// subfolder. It uses its own connection, closed on both the success and the failure path.
        /// When the file is absent, ugcs stays an empty list and a FilePathError is returned.
        /// </summary>
        public Error GetUGC(out List<UGC> ugcs) {
            var ugcPath = Path.Combine(ContainingDirectory.FullName, "session");
            ugcPath = Path.Combine(ugcPath, "ugc.vrc");
            ugcs = new List<UGC>();
            if (!File.Exists(ugcPath))
                return new FilePathError(ugcPath);

            var sqLiteConnection = new SQLiteConnection(ugcPath);
            try {
                ugcs = sqLiteConnection.Query<UGCRow>("select * from ugc").ToList().Select(v => { return v.Parse(); }).ToList();
                sqLiteConnection.Close();
                return null;
            }
            catch (Exception ex) {
                sqLiteConnection.Close();
                return new SystemExceptionError(ex);
            }
        }

        public Error AddLevel(Level level) {
            try {
                _ = _sqliteConnection.Insert(level.ToLevelTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetLevels(out List<Level> levels) {
            levels = null;
            try {
                levels = _sqliteConnection.Table<LevelTable>().ToList().Select(p => { return p.ToLevel(); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddGridLine(GridLine line) {
            try {
                _ = _sqliteConnection.Insert(line.ToGridLineTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetGridLines(out List<GridLine> gridLines) {
            gridLines = null;
            try {
                gridLines = _sqliteConnection.Table<GridLineTable>().ToList().Select(p => { return p.ToGridLine(); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// sqlite-net's InsertAll runs in its own transaction by default, so a failing row rolls
        /// back the whole batch.
        /// </summary>
        public Error AddMaterials(Material[] materials) {
            try {
                _ = _sqliteConnection.InsertAll(materials.Select(a => a.ToMaterialTable()));
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddMaterials(List<Material> materials) {
            try {
                _ = _sqliteConnection.InsertAll(materials.Select(a => a.ToMaterialTable()));
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddMaterial(Material material) {
            try {
                _ = _sqliteConnection.Insert(material.ToMaterialTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Looks up a row by primary key and rebuilds the Material from the row's Data. The null
        /// check covers a lookup that finds no row without throwing.
        /// </summary>
        public Error GetMaterial(out Material material, int materialId) {
            material = null;
            try {
                var materialTable = _sqliteConnection.Get<MaterialTable>(materialId);
                if (materialTable == null)
                    return new NullReferenceError("material " + materialId);

                material = Material.Deserialize(materialTable.Data);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetMaterials(out List<Material> materials) {
            materials = null;
            try {
                materials = _sqliteConnection.Table<MaterialTable>().ToList().Select(m => { return Material.Deserialize(m.Data); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Lights reuse the Material type, but ToLightTable stores them in LightTable, apart from
        /// materials.
        /// </summary>
        public Error AddLights(Material[] lights) {
            try {
                _ = _sqliteConnection.InsertAll(lights.Select(a => a.ToLightTable()));
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddLights(List<Material> lights) {
            try {
                _ = _sqliteConnection.InsertAll(lights.Select(a => a.ToLightTable()));
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddLights(Material light) {
            try {
                _ = _sqliteConnection.Insert(light.ToLightTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Despite its name, this overload reads: it fetches one LightTable row by id and
        /// deserializes it into a Material.
        /// </summary>
        public Error AddLights(out Material material, int materialId) {
            material = null;
            try {
                var materialTable = _sqliteConnection.Get<LightTable>(materialId);
                if (materialTable == null)
                    return new NullReferenceError("material " + materialId);

                material = Material.Deserialize(materialTable.Data);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Also a read: it returns every LightTable row deserialized as a Material.
        /// </summary>
        public Error AddLights(out List<Material> materials) {
            materials = null;
            try {
                materials = _sqliteConnection.Table<LightTable>().ToList().Select(m => { return Material.Deserialize(m.Data); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddFilter(Filter filter) {
            try {
                _ = _sqliteConnection.Insert(filter.ToFilterTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetFilter(out Filter filter, int filterId) {
            filter = null;
            try {
                var filterTable = _sqliteConnection.Get<FilterTable>(filterId);
                if (filterTable == null)
                    return new NullReferenceError("filter " + filterId);

                // Filters are stored as a serialized Data blob and rebuilt by Filter.Deserialize,
                // like materials.
                filter = Filter.Deserialize(filterTable.Data);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetFilters(out List<Filter> filters) {
            filters = null;
            try {
                filters = _sqliteConnection.Table<FilterTable>().ToList().Select(f => { return Filter.Deserialize(f.Data); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddProperties(Property[] properties) {
            try {
                _ = _sqliteConnection.InsertAll(properties.Select(x => x.ToPropertyTable()));
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddProperties(List<Property> properties) {
            try {
                _ = _sqliteConnection.InsertAll(properties.Select(x => x.ToPropertyTable()));
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddProperty(Property property) {
            try {
                _ = _sqliteConnection.Insert(property.ToPropertyTable());
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetProperty(out Property property, int propertyId) {
            property = null;
            try {
                var propertyTable = _sqliteConnection.Get<PropertyTable>(propertyId);
                if (propertyTable == null)
                    return new NullReferenceError("property " + propertyId);

                // ToProperty converts the row directly, rather than deserializing a Data blob as
                // materials and filters do.
                property = propertyTable.ToProperty();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetProperties(out List<Property> properties) {
            properties = null;
            try {
                properties = _sqliteConnection.Table<PropertyTable>().ToList().Select(p => { return p.ToProperty(); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Copies an external file into the project's assets folder under assetName, reading the
        /// whole file into memory first.
        /// </summary>
        public Error AddAsset(string assetName, string filePath) {
            if (!IsValidPath(filePath))
                return new FilePathError(filePath);

            var error = ReadAllBytes(out var content, new FileInfo(filePath));
            if (error != null)
                return error;

            return AddAsset(assetName, content);
        }

        /// <summary>
        /// Stored at assets/assetName, normally below ContainingDirectory; an existing asset with
        /// that name is overwritten.
        /// </summary>
        public Error AddAsset(string assetName, byte[] content) {
            return WriteAllBytes(content, "assets", assetName);
        }

        public Error GetAsset(out byte[] asset, string assetName) {
            return ReadAllBytes(out asset, "assets", assetName);
        }

        /// <summary>
        /// Splits revitAssetValue on separator, with null falling back to |, and reads each name as
        /// an asset. errors and assets stay aligned by index: a|b gives two entries in each,
        /// holding either a null Error and the bytes, or an Error and null. Empty segments from
        /// doubled separators are kept and read too.
        /// </summary>
        public List<Error> GetAssets(out List<byte[]> assets, string revitAssetValue, string separator = "|") {
            var errors = new List<Error>();
            assets = new List<byte[]>();
            foreach (var assetName in revitAssetValue.Split(new[] { separator ?? "|" }, StringSplitOptions.None)) {
                errors.Add(GetAsset(out var asset, assetName));
                assets.Add(asset);
            }

            return errors;
        }

        public Error AddPicture(string fileName, byte[] content) {
            return WriteAllBytes(content, "screenshots", fileName);
        }

        public Error GetPicture(out byte[] content, string fileName) {
            return ReadAllBytes(out content, "screenshots", fileName);
        }

        /// <summary>
        /// Lists top-level file names in the screenshots folder. A missing folder gives an empty
        /// list and a FilePathError.
        /// </summary>
        public Error GetPictureNames(out List<string> names) {
            names = new List<string>();
            var directoryInfo = new DirectoryInfo(Path.Combine(ContainingDirectory.FullName, "screenshots"));
            if (!directoryInfo.Exists)
                return new FilePathError(directoryInfo.FullName);

            names = directoryInfo.GetFiles().ToList().Select(f => f.Name).ToList();

            return null;
        }

        /// <summary>
        /// InsertOrReplace replaces any row with the same primary key, so writing an existing key
        /// overwrites its value. These overloads have no try, so a database failure throws instead
        /// of returning an Error.
        /// </summary>
        public Error AddMeta(string key, string value) {
            _ = _sqliteConnection.InsertOrReplace(new MetaTable {
                Key = key,
                Value = value
            });

            return null;
        }

        /// <summary>
        /// The double is stored through ToString in the current culture, and GetMeta's double.Parse
        /// reads it back under the culture in effect at that time.
        /// </summary>
        public Error AddMeta(string key, double value) {
            _ = _sqliteConnection.InsertOrReplace(new MetaTable {
                Key = key,
                Value = value.ToString()
            });

            return null;
        }

        public Error AddMeta(string key, int value) {
            _ = _sqliteConnection.InsertOrReplace(new MetaTable {
                Key = key,
                Value = value.ToString()
            });

            return null;
        }

        /// <summary>
        /// Builds a map from key to value over every meta row; meta stays null on failure.
        /// </summary>
        public Error GetMetas(out Dictionary<string, string> meta) {
            meta = null;
            try {
                var holder = new Dictionary<string, string>();
                _sqliteConnection.Table<MetaTable>().ToList().ForEach(m => holder[m.Key] = m.Value);
                meta = holder;
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Any failure during the lookup leaves value null and returns SystemExceptionError.
        /// </summary>
        public Error GetMeta(string key, out string value) {
            value = null;
            try {
                value = _sqliteConnection.Get<MetaTable>(key).Value;
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Lookup and parse failures both return SystemExceptionError with value 0, so a 0 on its
        /// own does not show the key was stored as 0.
        /// </summary>
        public Error GetMeta(string key, out double value) {
            value = 0;
            try {
                value = double.Parse(_sqliteConnection.Get<MetaTable>(key).Value);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetMeta(string key, out int value) {
            value = 0;
            try {
                value = int.Parse(_sqliteConnection.Get<MetaTable>(key).Value);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// The duplicate check knows only GUIDs added through this instance. The map entry is added
        /// only after the insert succeeds, so a failed insert can be retried.
        /// </summary>
        public Error AddManifest(Manifest manifest) {
            if (_ManifestGuidToProjectDateMap.ContainsKey(manifest.GUID))
                return new Error("Duplicate found");

            try {
                _ = _sqliteConnection.Insert(manifest.ToManifestTable());
                _ManifestGuidToProjectDateMap.Add(manifest.GUID, manifest);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetManifests(out List<Manifest> manifests) {
            manifests = null;
            try {
                manifests = _sqliteConnection.Table<ManifestTable>().ToList().Select(p => { return p.ToManifest(); }).ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error AddBackendTable(BackendTable backendTable) {
            // As with manifests, only GUIDs added through this instance count as duplicates.
            if (_ProjectGuidToBackendTable.ContainsKey(backendTable.GUID))
                return new Error("Duplicate found");

            try {
                _ = _sqliteConnection.Insert(backendTable);
                _ProjectGuidToBackendTable.Add(backendTable.GUID, backendTable);
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        public Error GetBackendTables(out List<BackendTable> backends) {
            backends = null;
            try {
                // Rows are returned as stored, with no conversion step, unlike the other getters.
                backends = _sqliteConnection.Table<BackendTable>().ToList();
                return null;
            }
            catch (Exception ex) {
                return new SystemExceptionError(ex);
            }
        }

        /// <summary>
        /// Creates the folder if needed and builds a manifest in memory. manifest.json is not
        /// written until Close, so Open cannot load the project before then. Any exception,
        /// including one from the constructor, returns SystemExceptionError and leaves welmetor
        /// null.
        /// </summary>
        public static Error NewProject(Source.Types type, string version, string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            welmetor = null;
            try {
                Directory.CreateDirectory(containingDirectory.FullName);
                var manifest = new Manifest(projectName) {
                    Source = {
                        Type = type,
                        Version = version
                    }
                };

                welmetor = new WelmeTor(manifest, containingDirectory);
                return null;
            }
            catch (Exception error) {
                return new SystemExceptionError(error);
            }
        }

        public static Error NewRevit(string version, string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.Revit, version, projectName, containingDirectory, out welmetor);
        }

        public static Error NewNaviswork(string version, string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.Navisworks, version, projectName, containingDirectory, out welmetor);
        }

        public static Error NewFBX(string version, string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.FBX, version, projectName, containingDirectory, out welmetor);
        }

        public static Error NewSketchUp(string version, string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.SketchUp, version, projectName, containingDirectory, out welmetor);
        }

        public static Error NewRhino(string version, string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.Rhino, version, projectName, containingDirectory, out welmetor);
        }

        /// <summary>
        /// Obj, IFC and Generic projects record this library's assembly version instead of a
        /// version supplied by the caller.
        /// </summary>
        public static Error NewObj(string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.Obj, Version, projectName, containingDirectory, out welmetor);
        }

        public static Error NewIFC(string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.IFC, Version, projectName, containingDirectory, out welmetor);
        }

        public static Error NewGeneric(string projectName, DirectoryInfo containingDirectory, out WelmeTor welmetor) {
            return NewProject(Source.Types.Generic, Version, projectName, containingDirectory, out welmetor);
        }

        /// <summary>
        /// Returns the parsed version.json only when it exists, parses and contains current; every
        /// other case, including a parse error, returns null.
        /// </summary>
        public static Json.JsonObject GetVersionJson(DirectoryInfo directoryInfo) {
            var jsonFile = Path.Combine(directoryInfo.FullName, "version.json");
            if (!File.Exists(jsonFile))
                return null;

            try {
                var json = JsonConvert.DeserializeObject<Json.JsonObject>(File.ReadAllText(jsonFile));
                if (!json.ContainsKey("current"))
                    return null;

                return json;
            }
            catch {
                // ignore
            }

            return null;
        }

        /// <summary>
        /// Requires an existing folder with a manifest.json that ReadFromFile can load. Each
        /// missing piece, and a null manifest, returns a FilePathError for that path and leaves
        /// welmetor null.
        /// </summary>
        public static Error Open(DirectoryInfo directoryInfo, out WelmeTor welmetor) {
            welmetor = null;
            if (!directoryInfo.Exists)
                return new FilePathError(directoryInfo.FullName);

            var manifestJsonPath = Path.Combine(directoryInfo.FullName, "manifest.json");
            if (!File.Exists(manifestJsonPath))
                return new FilePathError(manifestJsonPath);

            var manifest = Manifest.ReadFromFile(new FileInfo(manifestJsonPath));
            if (manifest == null)
                return new FilePathError(manifestJsonPath);

            welmetor = new WelmeTor(manifest, directoryInfo);
            return null;
        }

        /// <summary>
        /// Passes straight to the shared connection, so Add calls made between BeginTransaction and
        /// Commit run in one transaction.
        /// </summary>
        public void BeginTransaction() {
            _sqliteConnection.BeginTransaction();
        }

        public void Commit() {
            _sqliteConnection.Commit();
        }

        /// <summary>
        /// Closes the database, then writes the manifest as UTF-8 JSON. The absolute
        /// ContainingDirectory chunk overrides the prefix during path resolution, so the file lands
        /// at ContainingDirectory/manifest.json, where Open looks. The write's Error is discarded.
        /// </summary>
        public void Close() {
            _sqliteConnection.Close();
            _ = WriteAllBytes(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Manifest)), ContainingDirectory.FullName, "manifest.json");
        }

        /// <summary>
        /// Acts like Close when save is true; false only closes the database.
        /// </summary>
        public void Close(bool save) {
            _sqliteConnection.Close();
            if (save)
                _ = WriteAllBytes(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Manifest)), ContainingDirectory.FullName, "manifest.json");
        }

        /// <summary>
        /// Only closes the connection and does not write the manifest, so a using block on its own
        /// does not save manifest changes.
        /// </summary>
        public void Dispose() {
            _sqliteConnection.Close();
        }

        /// <summary>
        /// Adds up geometry.vrc and data.vrc in the version subfolder, skipping files that are
        /// missing. With onlyCache set, it returns the size of UnityOptimizer.vrc.cache in the
        /// containing folder when that file exists, and the sum otherwise. For example, 3,145,728
        /// bytes gives 3.0.
        /// </summary>
        public float SizeOnDiskMB(bool onlyCache = false) {
            long bytes = 0;
            var paths = Path.Combine(VersionSubDirectory.FullName, "geometry.vrc");
            if (File.Exists(paths))
                bytes += new FileInfo(paths).Length;

            paths = Path.Combine(VersionSubDirectory.FullName, "data.vrc");
            if (File.Exists(paths))
                bytes += new FileInfo(paths).Length;

            if (onlyCache) {
                paths = Path.Combine(ContainingDirectory.FullName, "UnityOptimizer.vrc.cache");
                if (File.Exists(paths))
                    return new FileInfo(paths).Length / 1024f / 1024f;
            }

            return bytes / 1024f / 1024f;
        }

        /// <summary>
        /// Saves the manifest through Close, then recursively deletes the whole containing folder,
        /// including that manifest and any version subfolders.
        /// </summary>
        public void Destroy() {
            Close();
            if (Directory.Exists(ContainingDirectory.FullName))
                Directory.Delete(ContainingDirectory.FullName, true);
        }

        /// <summary>
        /// The int value is the first field of each frame payload written by SendDataToStream,
        /// where None and any value without a case are skipped.
        /// </summary>
        public enum StreamType {
            None = -1,
            Mesh = 0,
            MeshInstance = 1,
            Material = 2
        }
    }
}
