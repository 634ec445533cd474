/*
 * Collects static helpers used across the codebase. Stable Guids are derived by hashing prefixed
 * keys with SHA-1, so the same source, mesh, material or BIM resource maps to the same Guid on
 * every run. Fixed strings are mapped onto the RPC, source and BIM enums, falling back to a
 * default member. The nested DefaultData class builds standard folder and file locations on each
 * access, and reads the launcher config, the account file and the registry for library paths, user
 * name, beta flag and executable paths. GetDirectorySize sums file sizes recursively and reports
 * problems through the exception telemetry writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Win32;
using Newtonsoft.Json;
using WelmeTor.BIM.RPC;
using WelmeTor.Json;
using WelmeTor.WebEvents;

namespace WelmeTor
{
    public static class Utils
    {
        /// <summary>
        /// Hashes the string and keeps the first 16 of SHA-1's 20 digest bytes as the Guid. Each
        /// char is cast straight to a byte, so only its low eight bits count, and non-ASCII text
        /// hashes differently than its UTF-8 form would. The Guid constructor reads its first three
        /// groups little-endian, so the Guid's text does not follow the hex digest's byte order.
        /// Null input throws.
        /// </summary>
        public static Guid HashSha1Guid(string str)
        {
                using (var sha1 = SHA1.Create())
                {
                    return new Guid(sha1.ComputeHash(str.Select(c => (byte) c).ToArray()).Take(16).ToArray());
                }
        }
        
        /// <summary>
        /// A null or empty resource id returns Guid.Empty without hashing. Otherwise the key joins
        /// the enum name, the project Guid and the id, so the same id under two projects or two
        /// data types yields two different Guids.
        /// </summary>
        public static Guid GetBimDataHashedGuid(BimDataType type, Guid projectId, string resourceId)
        {
            if (string.IsNullOrEmpty(resourceId))
            {
                return Guid.Empty;
            }
            
            return HashSha1Guid($"BimData.{type}.{projectId}.{resourceId}");
        }
        
        /// <summary>
        /// Projects are keyed with Guid.Empty as their project part, so the file name alone decides
        /// the result.
        /// </summary>
        public static Guid GetProjectHashedGuid(string projectFileName)
        {
            return GetBimDataHashedGuid(BimDataType.Project, Guid.Empty, projectFileName);
        }

        public static Guid GetElementHashedGuid(Guid projectId, string elementId)
        {
            return GetBimDataHashedGuid(BimDataType.Element, projectId, elementId);
        }
        
        /// <summary>
        /// The Mesh, MeshInstance and Material prefixes keep the three helpers apart. For example,
        /// source id abc with modifier 2 hashes Mesh.abc.2 here but Material.abc.2 in
        /// GetMaterialHashedGuid, giving distinct Guids.
        /// </summary>
        public static Guid GetMeshHashedGuid(string sourceId, string subMeshModifier = "")
        {
            return HashSha1Guid($"Mesh.{sourceId}.{subMeshModifier}");
        }

        public static Guid GetMeshInstanceHashedGuid(string sourceId, string subMeshModifier = "")
        {
            return HashSha1Guid($"MeshInstance.{sourceId}.{subMeshModifier}");
        }

        public static Guid GetMaterialHashedGuid(string sourceId, string modifier = "")
        {
            return HashSha1Guid($"Material.{sourceId}.{modifier}");
        }
        
        /// <summary>
        /// Replaces a path with a hash-based file name that keeps the extension: a path ending in
        /// .fbx becomes the Guid's hyphenated text followed by .fbx. The whole path string is
        /// hashed, so the same file reached through differently written paths gets different names.
        /// </summary>
        public static string EncodePath(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            var guid = HashSha1Guid(filePath);
            return $"{guid}{extension}";
        }
        
        public static RPCTypes GetRPCType(string str)
        {
            // Matching is exact and case-sensitive, so null or any other string, such as tree,
            // yields RPCTypes.None.
            switch (str)
            {
                case "Tree" : return RPCTypes.Tree;
                case "Shrub" : return RPCTypes.Shrub;
                case "Vehicle" : return RPCTypes.Vehicle;
                case "People" : return RPCTypes.People;
            }

            return RPCTypes.None;
        }

        public static SourceType GetSourceType(string str)
        {
            // Unmatched text, including names with different casing, falls to SourceType.Generic.
            switch (str)
            {
                case "Revit": return SourceType.Revit;
                case "SketchUp": return SourceType.SketchUp;
                case "ArchiCAD": return SourceType.ArchiCAD;
                case "Navisworks": return SourceType.Navisworks;
                case "Rhino": return SourceType.Rhino;
                case "Obj": return SourceType.Obj;
                case "FBX": return SourceType.FBX;
                default: return SourceType.Generic;
            }
        }

        public static BimDataType GetBimDataType(string str)
        {
            // Unknown or null input maps to BimDataType.None.
            switch (str)
            {
                case "Collection": return BimDataType.Collection;
                case "Element": return BimDataType.Element;
                case "Family": return BimDataType.Family;
                case "GraphicOverride": return BimDataType.GraphicOverride;
                case "GridLine": return BimDataType.GridLine;
                case "Level": return BimDataType.Level;
                case "Meta": return BimDataType.Meta;
                case "Project": return BimDataType.Project;
                case "Property": return BimDataType.Property;
                case "Viewport": return BimDataType.Viewport;
                default: return BimDataType.None;
            }
        }
        
        /// <summary>
        /// Every property here builds new FileInfo or DirectoryInfo objects and rereads files or
        /// the registry on each access. Nothing is cached, and only ImportLibraryDirectoryInfo
        /// creates anything on disk.
        /// </summary>
        public static class DefaultData
        {
            /// <summary>
            /// Returns the local library directory. (C:\ProgramData\com.welmetor.library)
            /// </summary>
            public static DirectoryInfo LibraryDirectoryInfo
            {
                get { return new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "com.welmetor.library")); }
            }

            public static DirectoryInfo TempFolderDirectoryInfo
            {
                get { return new DirectoryInfo(Path.Combine(Directory.GetParent(Path.GetTempPath()).FullName, "welmetor")); }
            }
            
            public static DirectoryInfo LocalLowDirectoryInfo
            {
                // Goes up one level from the local application data folder and then into its
                // LocalLow sibling.
                get { return new DirectoryInfo(Path.Combine(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).FullName, "LocalLow", "WelmeTor")); }
            }

            public static DirectoryInfo DocumentDirectoryInfo
            {
                get { return new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WelmeTor")); }
            }

            public static DirectoryInfo SettingsDirectoryInfo
            {
                // The settings folder sits under the documents folder, and the general subfolder
                // beneath it holds both config.dat and account.dat.
                get { return new DirectoryInfo(Path.Combine(DocumentDirectoryInfo.FullName, "settings")); }
            }

            public static DirectoryInfo GeneralSettingsDirectoryInfo
            {
                get { return new DirectoryInfo(Path.Combine(SettingsDirectoryInfo.FullName, "general")); }
            }

            public static FileInfo LauncherConfigFileInfo
            {
                get { return new FileInfo(Path.Combine(GeneralSettingsDirectoryInfo.FullName, "config.dat")); }
            }

            public static FileInfo AccountFileInfo
            {
                get { return new FileInfo(Path.Combine(GeneralSettingsDirectoryInfo.FullName, "account.dat")); }
            }
            
            /// <summary>
            /// Returns the default library directory followed by all existing alternative library directories
            /// specified in the launcher configuration file.
            /// </summary>
            public static System.Collections.Generic.List<DirectoryInfo> AlternateLibraryDirectoryInfos
            {
                get
                {
                    // The default library is added first and unconditionally, even if it does not
                    // exist, while configured paths are added only when they exist.
                    var result = new System.Collections.Generic.List<DirectoryInfo>()
                    {
                        LibraryDirectoryInfo
                    };
                    
                    if (!LauncherConfigFileInfo.Exists)
                    {
                        return result;
                    }
                    
                    // The config is read and parsed outside any try, so a failed read or invalid
                    // JSON throws out of the getter.
                    var configJson = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
                    if (!configJson.ContainsKey("LibraryPaths"))
                    {
                        return result;
                    }

                    // Entries are not deduplicated, so a configured path equal to the default
                    // library appears twice. Entries that fail to convert to a string or to form a
                    // DirectoryInfo are skipped.
                    foreach (var libraryPathNode in configJson["LibraryPaths"].AsArray)
                    {
                        try
                        {
                            var libraryPathInfo = new DirectoryInfo(libraryPathNode.AsStringValue);
                            if (libraryPathInfo.Exists)
                            {
                                result.Add(libraryPathInfo);
                            }
                        }
                        catch
                        {
                            
                        }
                    }

                    return result;
                }
            }
            
            /// <summary>
            /// Returns the import library directory from the launcher configuration file, creating it if it doesn't exist,
            /// or the local library directory if none is usable.
            /// </summary>
            public static DirectoryInfo ImportLibraryDirectoryInfo
            {
                get
                {
                    // The local library is the fallback whenever the config file, the key or a
                    // usable directory is missing.
                    var returnDirectory = LibraryDirectoryInfo;
                    
                    if (!LauncherConfigFileInfo.Exists)
                    {
                        return returnDirectory;
                    }
                    
                    // As in AlternateLibraryDirectoryInfos, reading and parsing the config is
                    // unguarded and can throw to the caller.
                    var configJson = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
                    if (!configJson.ContainsKey("DefaultImportLibrary"))
                    {
                        return returnDirectory;
                    }

                    try
                    {
                        DirectoryInfo newLibraryDirectory = new DirectoryInfo(configJson["DefaultImportLibrary"].AsStringValue);

                        // A missing configured folder is created on the spot. A failed create is
                        // swallowed, and the Exists check below then keeps the default.
                        if (!newLibraryDirectory.Exists)
                        {
                            try
                            {
                                newLibraryDirectory.Create();
                            }
                            catch
                            {
                            }
                        }

                        if (newLibraryDirectory.Exists)
                        {
                            returnDirectory = newLibraryDirectory;
                        }
                    }
                    catch
                    {
                    }
                    
                    return returnDirectory;
                }
            }
            
            /// <summary>
            /// Returns username, or WelmeTor if not set.
            /// </summary>
            public static string Username
            {
                get
                {
                    // Fallback name used when the account file or its user name key is missing.
                    string username = "WelmeTor";
                    if (!AccountFileInfo.Exists)
                    {
                        return username;
                    }
                    
                    // The account file is parsed outside the try, so unreadable or invalid content
                    // throws to the caller.
                    var accountJson = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(AccountFileInfo.FullName));
                    if (!accountJson.ContainsKey("UserName"))
                    {
                        return username;
                    }

                    try
                    {
                        // UserName is taken first and is then replaced by the nested account's
                        // Name when that Name is non-empty. If a later step throws, the value
                        // already assigned stays. For example, a UserName of u1 with an account
                        // Name of Sam yields Sam, and with an empty Name yields u1.
                        username = accountJson["UserName"].AsStringValue;
                        JsonObject account = accountJson["UserAccount"].AsObject;
                        if (account != null)
                        {
                             string name = account["Name"].AsStringValue;
                             if (!String.IsNullOrEmpty(name)) {
                                username = name;
                             }
                        }
                    }
                    catch
                    {
                    }
                    
                    return username;
                }
            }
            
            /// <summary>
            /// Get the beta mode setting from config dat file.
            /// </summary>
            public static bool BetaMode
            {
                get
                {
                    bool msg = false;
                    // Everything, including the file parse, is inside the try, so any failure or a
                    // missing Beta key reads as false.
                    try {
                        if (!LauncherConfigFileInfo.Exists)
                        {
                            return msg;
                        }
                        
                        var configJson = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
                        if (!configJson.ContainsKey("Beta"))
                        {
                            return msg;
                        }

                        msg = configJson["Beta"].AsBoolValue;
                    }
                    catch {
                    }

                    return msg;
                }
            }
            
            public static FileInfo LauncherFileInfo
            {
                get
                {
                    FileInfo launcherFileInfo = null;
                    try
                    {
                        // The machine-wide registry value is tried first, and the current-user one
                        // is tried only when the first is null, empty or not a string.
                        string launcherExePath = Registry.GetValue(
                            @"HKEY_LOCAL_MACHINE\SOFTWARE\WelmeTor", "LauncherPath", null) as string;
                        if (string.IsNullOrEmpty(launcherExePath))
                        {
                            launcherExePath = Registry.GetValue(
                                @"HKEY_CURRENT_USER\SOFTWARE\WelmeTor", "LauncherPath", null) as string;
                        }

                        // The returned FileInfo is not checked for existence. Null means neither
                        // hive had a path or the lookup threw.
                        if (!string.IsNullOrEmpty(launcherExePath))
                        {
                            launcherFileInfo = new FileInfo(launcherExePath);
                        }
                    }

                    catch (Exception e)
                    {
                    }

                    return launcherFileInfo;
                }
            }
            
            public static FileInfo ViewerFileInfo
            {
                get
                {
                    FileInfo viewerFileInfo = null;
                    try
                    {
                        // Uses the same hive order as LauncherFileInfo, reading the ViewerPath
                        // value.
                        string viewerExePath = Registry.GetValue(
                            @"HKEY_LOCAL_MACHINE\SOFTWARE\WelmeTor", "ViewerPath", null) as string;
                        if (string.IsNullOrEmpty(viewerExePath))
                        {
                            viewerExePath = Registry.GetValue(
                                @"HKEY_CURRENT_USER\SOFTWARE\WelmeTor", "ViewerPath", null) as string;
                        }

                        if (!string.IsNullOrEmpty(viewerExePath))
                        {
                            viewerFileInfo = new FileInfo(viewerExePath);
                        }
                    }

                    catch (Exception e)
                    {
                    }

                    return viewerFileInfo;
                }
            }
        
            public static FileInfo LiveLinkViewerFileInfo
            {
                get
                {
                    FileInfo viewerFileInfo = null;
                    try
                    {
                        // Repeats the same lookup for the LiveLinkPath value.
                        string viewerExePath = Registry.GetValue(
                            @"HKEY_LOCAL_MACHINE\SOFTWARE\WelmeTor", "LiveLinkPath", null) as string;
                        if (string.IsNullOrEmpty(viewerExePath))
                        {
                            viewerExePath = Registry.GetValue(
                                @"HKEY_CURRENT_USER\SOFTWARE\WelmeTor", "LiveLinkPath", null) as string;
                        }

                        if (!string.IsNullOrEmpty(viewerExePath))
                        {
                            viewerFileInfo = new FileInfo(viewerExePath);
                        }
                    }

                    catch (Exception e)
                    {
                    }

                    return viewerFileInfo;
                }
            }
        }
        
        /// <summary>
        /// Recursively adds up the lengths of all files under dir, measuring each subfolder by
        /// calling this method again on it.
        /// </summary>
        public static long GetDirectorySize(DirectoryInfo dir)
        {
            long size = 0;

            try
            {
                // A null or missing directory is reported with status 400 and counts as size 0
                // instead of throwing.
                if (dir == null || !dir.Exists)
                {
                    var e = new Exception($"Directory is null or does not exist. [IsNull:{dir == null}]");
                    // Frame 0 of a new stack trace is the current method, so the reported name is
                    // this method's signature.
                    var sf = new StackTrace().GetFrame(0).GetMethod();
                    WelmeTor.WebEvents.Exceptions.Write(WelmeTor.WebEvents.Exceptions.SourceType.plugin, $"FileStream [Utils/{sf}]", e.Message, e.StackTrace, 400);
                    return 0;
                }
            
                // File
                foreach (FileInfo fi in dir.GetFiles())
                {
                    size += fi.Length;
                }

                // Directory
                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    // Null or no-longer-existing entries are skipped without a report.
                    if (di == null || !di.Exists)
                    {
                        continue;
                    }
                    try
                    {
                        // Each recursive call handles its own errors and returns what it could
                        // count, so one unreadable subfolder does not stop its siblings from being
                        // measured.
                        size += GetDirectorySize(di);
                    }
                    catch (Exception e)
                    {
                        var sf = new StackTrace().GetFrame(0).GetMethod();
                        WelmeTor.WebEvents.Exceptions.Write(WelmeTor.WebEvents.Exceptions.SourceType.plugin, $"FileStream [Utils/{sf}]", e.Message + $" [ParentDirectory:{dir.FullName}]", e.StackTrace, 500); /* Internal Server Error */
                    }
                }
            }
            
            catch (Exception e)
            {
                // A failure while listing is reported with status 500, and the method still
                // returns the partial size gathered before it.
                var sf = new StackTrace().GetFrame(0).GetMethod();
                WelmeTor.WebEvents.Exceptions.Write(WelmeTor.WebEvents.Exceptions.SourceType.plugin, $"FileStream [Utils/{sf}]", e.Message, e.StackTrace, 500); /* Internal Server Error */
            }

            return size;
        }
        
        public static System.Type GetTypeFromString(string typeStr)
        {
            // Looks up a type by name inside the FileStream namespace, so Foo resolves to
            // WelmeTor.FileStream.Foo. Without an assembly name, Type.GetType searches only the
            // calling assembly and the core library, and returns null when nothing matches.
            return System.Type.GetType("WelmeTor.FileStream." + typeStr);
        }
    }
}
