/*
 * Builds a list of folders where texture files may live, resolves texture references to full file
 * paths, and sends the found files' bytes on for export. The constructor fills TextureLocations
 * from Revit.ini first and the registry texture libraries second, and that order is the search
 * order. AddAssets records each resolved file in _textureNames under its encoded name. CopyAssets
 * later reads those files and hands them to ExportDataHolder.Pipe. Clear empties the recorded
 * names but keeps the folders.
 */
namespace WelmeTor.Plugin.Revit.Exporter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using FileStream;
    using Microsoft.Win32;

    internal class AssetFinder
    {
        private const string RevitRegistry = @"SOFTWARE\Autodesk\Revit\{0}";
        private const string RegistryKeyX86 = @"SOFTWARE\Autodesk\ADSKTextureLibrary";
        private const string RegistryKeyX64 = @"SOFTWARE\Wow6432Node\Autodesk\ADSKTextureLibrary";
        private const string MaterialsFolder = "Mats";
        private const string LibraryPathKey = "LibraryPaths";

        private readonly Dictionary<string, string> _textureNames;
        /// <summary>
        /// Search folders in priority order; FindAssetInFolders returns the first hit, so this
        /// order decides which of two same-named files wins.
        /// </summary>
        public readonly List<string> TextureLocations;

        public AssetFinder()
        {
            _textureNames = new Dictionary<string, string>();
            TextureLocations = new List<string>();

            // Runs before the registry scan so Revit.ini folders are searched first; the loop
            // below also skips registry folders already added here.
            AddTextureLibrariesFromRevitIni();

            var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The subkey path is chosen by whether the OS is 64-bit; a missing key leaves only the
            // Revit.ini folders.
            var key = localMachine.OpenSubKey(Environment.Is64BitOperatingSystem ? RegistryKeyX64 : RegistryKeyX86);

            if (key == null)
            {
                return;
            }

            using (key)
            {
                foreach (var subkeyName in key.GetSubKeyNames())
                {
                    var subKey = key.OpenSubKey(subkeyName);
                    using (subKey)
                    {
                        // Only the directory part of LibraryPaths is used, so C:\Lib\ gives
                        // C:\Lib, and subkey 1 then yields C:\Lib\1\Mats. A missing subkey or
                        // value becomes null through ?. and GetDirectoryName, and the entry is
                        // skipped.
                        var libPath = Path.GetDirectoryName((string) subKey?.GetValue(LibraryPathKey));
                        if (libPath == null)
                        {
                            continue;
                        }

                        var texLoc = Path.Combine(libPath, subkeyName, MaterialsFolder);
                        if (TextureLocations.Contains(texLoc))
                        {
                            continue;
                        }

                        TextureLocations.Add(texLoc);
                    }
                }
            }
        }

        /// <summary>
        /// TextureLocations is kept, so the folder search need not be rebuilt for another export.
        /// </summary>
        public void Clear()
        {
            _textureNames.Clear();
        }

        public void CopyAssets()
        {
            // Select is deferred, so each file is read when the sequence is enumerated, not here.
            var assets = _textureNames.Select(textureName =>
                new Asset(textureName.Key, File.ReadAllBytes(textureName.Value)));

            ExportDataHolder.Pipe.AddOrUpdate(assets);
        }

        /// <summary>
        /// Splits on '|' and returns the encoded names in input order; for "a.png|gone.png" only
        /// one name comes back if gone.png is found nowhere. A repeated texture appears twice in
        /// the result but once in _textureNames.
        /// </summary>
        public List<string> AddAssets(string textureValue)
        {
            var values = textureValue.Split('|');
            var appearanceAssets = new List<string>();

            foreach (var value in values)
            {
                var textureName = FindAssetFullPath(value);
                if (string.IsNullOrEmpty(textureName))
                {
                    continue;
                }

                var encodedName = Utils.EncodePath(textureName);
                _textureNames[encodedName] = textureName;
                appearanceAssets.Add(encodedName);
            }

            return appearanceAssets;
        }

        /// <summary>
        /// A path that exists as given wins; otherwise only its file name is searched in
        /// TextureLocations. Any exception becomes the empty string, which AddAssets treats as not
        /// found.
        /// </summary>
        private string FindAssetFullPath(string fileName)
        {
            try
            {
                return File.Exists(fileName)
                    ? Path.GetFullPath(fileName)
                    : FindAssetInFolders(Path.GetFileName(fileName));
            }
            catch
            {
                return string.Empty;
            }
        }

        private string FindAssetInFolders(string fileName)
        {
            foreach (var textureLocation in TextureLocations)
            {
                var textureFullPath = Path.Combine(textureLocation, fileName);

                if (File.Exists(textureFullPath))
                {
                    return Path.GetFullPath(textureFullPath);
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Appends the folders from the first AdditionalRenderAppearancePaths= line of the user's
        /// Revit 2015 Revit.ini, each resolved against the install directory; an absolute entry
        /// stays unchanged through Path.Combine. Entries are appended without a duplicate check.
        /// </summary>
        public void AddTextureLibrariesFromRevitIni()
        {
            // Check for Revit.ini
            var revitIni = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Autodesk", "Revit", "Autodesk Revit 2015", "Revit.ini"));

            //	Get Revit Installation Directory
            DirectoryInfo revitInstallDir;
            try
            {
                var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                    Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                var revitKey = string.Format(RevitRegistry, "2015");
                var key = localMachine.OpenSubKey(revitKey);
                string installPath = null;
                // The first subkey containing REVIT- is used; a missing key throws here and the
                // catch gives up quietly.
                foreach (var subkeyName in key.GetSubKeyNames())
                {
                    if (subkeyName.Contains("REVIT-") == false)
                    {
                        continue;
                    }

                    // Find Registry Memebr 'InstallationLocation'
                    installPath = key.OpenSubKey(subkeyName).GetValue("InstallationLocation") as string;
                    break;
                }

                if (string.IsNullOrEmpty(installPath))
                {
                    return;
                }

                revitInstallDir = new DirectoryInfo(installPath);
            }
            catch (Exception)
            {
                return;
            }


            if (!revitIni.Exists || !revitInstallDir.Exists)
            {
                return;
            }

            var matDirInfos = new List<string>();
            var sr = new StreamReader(revitIni.FullName);
            while (!sr.EndOfStream)
            {
                var line = sr.ReadLine();
                if (line.StartsWith("AdditionalRenderAppearancePaths="))
                {
                    var matlibs =
                        line.Replace("AdditionalRenderAppearancePaths=", "").Split(new[] {'|'});
                    foreach (var matlib in matlibs)
                    {
                        var path = Path.GetFullPath(Path.Combine(revitInstallDir.FullName, matlib));
                        matDirInfos.Add(path);
                    }

                    break;
                }
            }

            sr.Close();

            TextureLocations.AddRange(matDirInfos);
        }
    }
}
