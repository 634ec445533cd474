/*
 * Finds texture files named by material assets and collects them for the package. The constructor
 * reads texture library roots from "2020" subkeys in the registry, and
 * AddTextureLibrariesFromRevitIni appends paths listed in Revit.ini. AddAssets resolves each
 * pipe-separated name to a full path and stores it under the Sha1Short hash of that path.
 * CopyAssets later reads each stored file into the package under its hash. The locations must be
 * filled before AddAssets can resolve bare file names. Clear drops the collected textures between
 * exports but keeps the locations.
 */
using Microsoft.Win32;
using WelmeTor.Format;
using WelmeTor.Format.Util;
using WelmeTor.Integration.Revit.Exporter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelmeTor.Integration.Revit.Exporter
{
    class AssetFinder
    {
        /// <summary>
        /// The placeholder is filled with "2020" in AddTextureLibrariesFromRevitIni.
        /// </summary>
        private const string RevitRegistry = @"SOFTWARE\Autodesk\Revit\{0}";

        // ReSharper disable InconsistentNaming
        private const string RegistryKeyX86 = @"SOFTWARE\Autodesk\ADSKTextureLibraryNew";
        private const string RegistryKeyX64 = @"SOFTWARE\Wow6432Node\Autodesk\ADSKTextureLibraryNew";
        // ReSharper restore InconsistentNaming

        private const string MaterialsFolder = "Mats";
        /// <summary>
        /// Value name whose directory part gives the library root.
        /// </summary>
        private const string LibraryPathKey = "LibraryPaths";

        /// <summary>
        /// Contains textures names and its hash storaged in this dictionary to avoid duplicates and double hashing for the same texture
        /// </summary>
        private readonly Dictionary<string, string> _textureNames;
        
        /// <summary>
        /// Location where we storage **all** available textures
        /// </summary>
        public readonly List<string> TextureLocations;

        /// <summary>
        /// Initializes a new instance of <see cref="AssetFinder"/>
        /// </summary>
        public AssetFinder()
        {
            _textureNames = new Dictionary<string, string>();
            TextureLocations = new List<string>();

			var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

			localKey = localKey.OpenSubKey(Environment.Is64BitOperatingSystem ? RegistryKeyX64 : RegistryKeyX86);

            // With no library key, TextureLocations stays empty but the instance is still usable;
            // Revit.ini paths can still be added.
            if (localKey == null) return;

            using (localKey)
            {
                foreach (var subKeyName in localKey.GetSubKeyNames())
                {
                    var subKey = localKey.OpenSubKey(subKeyName);
                    RegistryKey versionKey = null;

                    // Only a subkey named exactly "2020" is used; a library without one is
                    // skipped.
                    for (var i = 0; i < subKey.GetSubKeyNames().Length; i++)
                    {
                        var key = subKey.GetSubKeyNames()[i];

                        if (key == "2020")
                        {
                            versionKey = subKey.OpenSubKey(key);
                            break;
                        }
                    }

                    if (versionKey is null)
                        continue;

                    using (versionKey)
                    {
                        // GetDirectoryName drops the last path segment, and the library's subkey
                        // name and "Mats" are then appended. For example, the value "Lib\Textures"
                        // under subkey "A" gives "Lib\A\Mats". A missing value gives null and is
                        // skipped.
                        var rootDirectory = Path.GetDirectoryName((string)versionKey?.GetValue(LibraryPathKey));

                        if (rootDirectory == null) continue;

                        var materialsPath = Path.Combine(rootDirectory, subKeyName, MaterialsFolder);

                        // The same folder can come from several libraries; it is listed once.
                        if (TextureLocations.Contains(materialsPath))
                            continue;

                        TextureLocations.Add(materialsPath);
                    }
                }
            }
        }


        /// <summary>
        /// Clears storaged textures and textureValues, but keeps textures locations
        /// </summary>
        public void Clear()
        {
            _textureNames.Clear();
        }

        /// <summary>
        /// Copy all used assets into the package under their hashed names
        /// </summary>
        /// <param name="welmetor">The <see cref="WelmeTor.Format.WelmeTor"/> where assets should be stored.</param>
        public void CopyAssets(WelmeTor.Format.WelmeTor welmetor)
        {
            ExportContext.LogWriter(0, "Exporting textures");
            foreach (var texture in _textureNames)
            {
                ExportContext.LogWriter(1, "Texture [", texture.Key, "] at location [", texture.Value, "]");

                // Each file is read in full at copy time. A file removed since AddAssets makes
                // ReadAllBytes throw here.
                welmetor.AddAsset(texture.Key, File.ReadAllBytes(texture.Value));
            }
        }

        /// <summary>
        /// Finds given asset and attach to internal collection.
        /// </summary>
        /// <param name="textureValue">Texture value. It representes single or multiple file names divieded by pipe(|).</param>
        /// <returns>List of hashed file names</returns>
        public List<string> AddAssets(string textureValue)
        {
            // "a.png|b.png" yields two names. Names that cannot be resolved are dropped, so the
            // result can be shorter than the input. The same path always gives the same hash.
            var fileNames = textureValue.Split(new[] { "|" }, StringSplitOptions.None);
            var result = new List<string>();

            foreach (var fileName in fileNames)
            {
                var safeFullPath = FindAssetFullPath(fileName);

                if (string.IsNullOrEmpty(safeFullPath)) continue;

                var hash = Sha1Short.EncodePath(safeFullPath);
                // The indexer overwrites instead of throwing, so a texture used by several
                // materials is stored once.
                _textureNames[hash] = safeFullPath;

                result.Add(hash);
            }

            return result;
        }

        public void AddTextureLibrariesFromRevitIni()
        {
            // Revit.ini is read from the per-user roaming application data folder.
            var revitIni = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"Autodesk","Revit","Autodesk Revit 2020", "Revit.ini"));
            DirectoryInfo applicationDirectory = null;

            try
            {
                // This lookup uses the registry view that matches the OS bitness, while the
                // constructor always uses the 32-bit view.
                var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                var revitRegistry = string.Format(RevitRegistry, "2020");
                var key = localKey.OpenSubKey(revitRegistry);

                string installationLocation = null;

                foreach (var subkey in key.GetSubKeyNames())
                {

                    // The first subkey whose name contains "REVIT-" supplies InstallationLocation;
                    // the other subkeys are only logged.
                    if (subkey.Contains("REVIT-"))
                    {
                        installationLocation = key.OpenSubKey(subkey).GetValue("InstallationLocation") as string;
                        break;
                    }
                    else
                        ExportContext.LogWriter(ExportContext.currentIndentation+1, "Subkey: "+subkey);
                }
                if (string.IsNullOrEmpty(installationLocation))
                {
                    return;
                }

                ExportContext.LogWriter(ExportContext.currentIndentation, "InstallationLocation: " + installationLocation);

                applicationDirectory = new DirectoryInfo(installationLocation);
            }
            catch (Exception e)
            {
                // Any failure, including a missing Revit key, is logged and adds no paths.
                ExportContext.LogWriter(ExportContext.currentIndentation, $"Unable to get AdditionalLibraries. {e}");
                return;
            }

            ExportContext.LogWriter(ExportContext.currentIndentation, "Revit Ini path: " + revitIni.FullName);
            ExportContext.LogWriter(ExportContext.currentIndentation, "Application path: " + applicationDirectory.FullName);

            // Both the ini file and the installation folder must exist before any path is added.
            if (!revitIni.Exists || !applicationDirectory.Exists)
                return;

            var renderLibraries = new List<string>();

            {
                var reader = new StreamReader(revitIni.FullName);

                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    // Only the first AdditionalRenderAppearancePaths line is used. Its
                    // '|'-separated entries are resolved against the installation folder;
                    // Path.Combine keeps rooted entries unchanged, and GetFullPath collapses "..".
                    if (line.StartsWith("AdditionalRenderAppearancePaths="))
                    {
                        foreach (var library in line.Replace("AdditionalRenderAppearancePaths=", "").Split('|'))
                        {
                            var fullPath = Path.GetFullPath(Path.Combine(applicationDirectory.FullName, library));
                            ExportContext.LogWriter(ExportContext.currentIndentation+1, "RendererPath: " + fullPath);
                            renderLibraries.Add(fullPath);
                        }
                        break;
                    }
                }

                reader.Close();
            }

            // These paths come after the registry locations, so FindAssetInFolders checks the
            // registry folders first. They are not de-duplicated.
            TextureLocations.AddRange(renderLibraries);
        }

        private string FindAssetFullPath(string fileName)
        {
            try
            {
                // A path that exists is used as given. Otherwise only its file-name part is
                // searched for in the known folders. An invalid path makes a call throw; the catch
                // returns an empty string, and AddAssets then skips that name.
                return File.Exists(fileName) ? Path.GetFullPath(fileName) : FindAssetInFolders(Path.GetFileName(fileName));
            }
            catch // in rare cases it could be an exception.  
            {
                return string.Empty;
            }
        }

        private string FindAssetInFolders(string fileName)
        {
            // Folders are tried in list order, and the first folder holding the file wins.
            foreach (var location in TextureLocations)
            {
                var fullPath = Path.Combine(location, fileName);

                if (File.Exists(fullPath))
                {
                    return Path.GetFullPath(fullPath);
                }
            }

            return string.Empty;
        }
    }
}
