/*
 * Implements the "optimize" and "package" verbs, which both take a project directory that must
 * exist and can be opened. Optimize opens the project, runs the Unity optimizer on it and closes
 * it. Package resolves the input path and the output path, then takes one of two routes. One
 * writes a flat zip archive of the project files. The other builds a self-extracting executable:
 * the bytes of ZipExtractor.exe, then a length-prefixed header holding the project and company
 * names, then a zip of the viewer folder plus the project. Both routes first try to resize
 * textures and map the 0–3 level option onto the same DotNetZip compression levels.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using CommandLine;
using Ionic.Zip;
using Ionic.Zlib;

using WelmeTor.Format.Formatter;

namespace WelmeTor.Format.Cli
{
    [Verb("optimize", HelpText = "Optimize WelmeTor project.")]
    class OptimizeOptions : IVerbOptions
    {
        [Value(0, Required = true, HelpText = "Input WelmeTor Project.")]
        public string InputProject { get; set; }

        /// <summary>
        /// Returns 1 when the path is empty, is not an existing directory after being made
        /// absolute, or cannot be opened; otherwise it returns whatever Optimize returns.
        /// </summary>
        public int Consume()
        {
            if (string.IsNullOrEmpty(this.InputProject))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }

            InputProject = Path.GetFullPath(InputProject);

            if (!Directory.Exists(InputProject))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }

            // Open reports failure by returning a non-null Error; the out value is used only when
            // the result is null.
            Error result = WelmeTor.Open(new DirectoryInfo(this.InputProject), out WelmeTor welmetor);
            if (result != null)
            {
                Console.Error.WriteLine(result.ToString());
                return 1;
            }

            int ret = Optimize(welmetor);

            welmetor.Close();

            return ret;
        }

        public int Optimize(WelmeTor welmetor)
        {
            // The global:: prefix makes WelmeTor resolve to the root namespace rather than to the
            // WelmeTor type used elsewhere in this file. The optimizer has no result to check, so
            // this method always reports success.
            new global::WelmeTor.Format.Optimizer.UnityOptimizer(welmetor).Optimise();

            return 0;
        }
    }

    [Verb("package", HelpText = "Package WelmeTor project.")]
    class PackageOptions : IVerbOptions
    {
        readonly public string Version = $"v{Assembly.GetEntryAssembly().GetName().Version.Major}.{Assembly.GetEntryAssembly().GetName().Version.Minor}.{Assembly.GetEntryAssembly().GetName().Version.Build}";
        /// <summary>
        /// BaseDirectory normally ends with a separator, so GetDirectoryName yields the tool's own
        /// folder. ZipExtractor.exe is read from this folder, and the viewer from a "viewer" folder
        /// beside it.
        /// </summary>
        readonly public DirectoryInfo PipelineDirectory = new DirectoryInfo(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory));

        /// <summary>
        /// Written into the self-extractor header after the project name; it is empty when the
        /// option is not given.
        /// </summary>
        [Option('c', "company", HelpText = "Company name.")]
        public string CompanyName { get; set; } = "";
        [Value(0, Required = true, HelpText = "Input WelmeTor Project.")]
        public string InputProject { get; set; }

        /// <summary>
        /// Any int is accepted. Values below 1 map to Level1, 1 maps to Level3, 2 maps to Level6,
        /// and values above 2 map to Level9.
        /// </summary>
        [Option('l', "level", HelpText = "Compression Level (0 - 3).")]
        public int CompressionLevel { get; set; }
        [Option('e', "exe", HelpText = "Create self extractor.")]
        public bool UseSelfExtractor { get; set; }
        [Option('d', "docs", HelpText = "Include docs.")]
        public bool AddDocs { get; set; }
        [Option('x', "customization", HelpText = "Include customizations.")]
        public bool AddCustom { get; set; }
        [Option('u', "unity", HelpText = "Include optimized unity cache (default true for package as exe).")]
        public bool AddUnityCache { get; set; }
        /// <summary>
        /// Names a subfolder of the project. geometry.vrc, data.vrc, sequence.csv and backend.dat
        /// are read from it, while manifest.json, assets, session and the caches stay at the
        /// project root.
        /// </summary>
        [Option('v', "version", HelpText = "Version sub path (if versioning is used).")]
        public string VersionSelected { get; set; }
        [Option('o', "output", HelpText = "Output file path.")]
        public string OutputPath { get; set; }

        /// <summary>
        /// Validates the input the same way as the optimize verb, fills in a default output path
        /// and then chooses between the plain archive and the self-extractor.
        /// </summary>
        public int Consume()
        {
            if (string.IsNullOrEmpty(this.InputProject))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }

            InputProject = Path.GetFullPath(InputProject);

            if (!Directory.Exists(InputProject))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }

            if (string.IsNullOrEmpty(this.OutputPath))
            {
                // The default name comes from the project folder name and lands in the current
                // directory; for example, input C:\work\Demo gives Demo.welmetor, or Demo.exe with
                // -e.
                OutputPath = Path.GetFileNameWithoutExtension(InputProject) + (UseSelfExtractor ? ".exe" : ".welmetor");
            }

            OutputPath = Path.GetFullPath(OutputPath);

            return (!UseSelfExtractor) ? PackageToZip() : StandalonePackageWrapper();
        }

        /// <summary>
        /// Customizations stored inside the project take priority over the shared customization
        /// folder. It returns null when neither folder exists, so callers must check before listing
        /// files.
        /// </summary>
        private static DirectoryInfo GetCustomizationDirectory(string projectPath)
        {
            var localCustomizationDirectory = new DirectoryInfo(Path.Combine(projectPath, "settings", "customization"));
            if(localCustomizationDirectory.Exists)
            {
                return localCustomizationDirectory;
            }

            var globalCustomizationDirectory = WelmeTor.CustomizationDirectoryInfo;
            if(globalCustomizationDirectory.Exists)
            {
                return globalCustomizationDirectory;
            }

            return null;
        }

        /// <summary>
        /// Everything goes into the archive root except assets, session and settings/customization.
        /// It returns 1 if building or saving the zip throws, and 0 otherwise.
        /// </summary>
        public int PackageToZip()
        {
            Console.WriteLine("Resizing images if neceesary");
            // A failed resize is ignored and packaging continues with the images as they are.
            try
            {
                TextureResizer.TryToResizeTextureIfNecessary(InputProject);
            }
            catch { }

            try
            {
                string vrcPath = string.IsNullOrEmpty(VersionSelected) ? InputProject : Path.Combine(InputProject, VersionSelected);
                using (ZipFile z = new ZipFile())
                {
                    z.UseZip64WhenSaving = Zip64Option.AsNecessary;

                    // The four tests do not overlap, so exactly one level is set for any input
                    // value.
                    if (CompressionLevel < 1)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level1;
                    }
                    if (CompressionLevel == 1)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;
                    }
                    if (CompressionLevel == 2)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level6;
                    }
                    if (CompressionLevel > 2)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                    }

                    // These three files are always added to the archive root, and an empty folder
                    // name keeps them out of any subfolder.
                    z.AddFiles(
                        new string[] {
                            Path.Combine(vrcPath, "geometry.vrc"),
                            Path.Combine(vrcPath, "data.vrc"),
                            Path.Combine(InputProject, "manifest.json")
                        },
                        ""
                    );

                    if (Directory.Exists(Path.Combine(InputProject, "assets")))
                    {
                        z.AddDirectory(Path.Combine(InputProject, "assets"), $"assets");
                    }

                    if(File.Exists(Path.Combine(vrcPath, "sequence.csv")))
                    {
                        z.AddFiles(new string[] { Path.Combine(vrcPath, "sequence.csv") }, "");
                    }

                    if (File.Exists(Path.Combine(vrcPath, "backend.dat")))
                    {
                        z.AddFiles(new string[] { Path.Combine(vrcPath, "backend.dat") }, "");
                    }

                    var session = "session";
                    var sessionDi = new DirectoryInfo(Path.Combine(InputProject, session));
                    // The session folder entry is created even when no documents are added, so the
                    // archive always contains it.
                    z.AddDirectoryByName(session);

                    if (AddDocs && sessionDi.Exists)
                    {
                        foreach (FileInfo fi in sessionDi.GetFiles())
                        {
                            // project.welmetor is left out even when docs are included.
                            if (fi.Name != "project.welmetor")
                            {
                                z.AddFile(fi.FullName, session);
                            }
                        }
                    }

                    if (AddCustom)
                    {
                        var customizationPath = Path.Combine("settings", "customization");
                        z.AddDirectoryByName(customizationPath);

                        // The settings/customization entry exists whenever -x is given, even if no
                        // customization folder is found and it stays empty.
                        var customizationDirectory = GetCustomizationDirectory(InputProject);
                        if (customizationDirectory != null && customizationDirectory.Exists)
                        {
                            foreach (FileInfo fi in customizationDirectory.GetFiles())
                            {
                                z.AddFile(fi.FullName, customizationPath);
                            }
                        }
                    }

                    if (AddUnityCache)
                    {
                        // Any exception while adding the cache files is swallowed. The remaining
                        // cache entries are then skipped, but the archive is still saved.
                        try
                        {
                            z.AddFiles(
                                new string[] {
                                    Path.Combine(InputProject, "UnityOptimizer.vrc.cache"),
                                    Path.Combine(InputProject, "VertexLookUp.vrc.cache")
                                },
                                ""
                            );

                            // LayerLookUp.vrc.cache is optional and is added only if present.
                            var layerLookup = new FileInfo(Path.Combine(InputProject, "LayerLookUp.vrc.cache"));

                            if (layerLookup.Exists)
                            {
                                z.AddFile(layerLookup.FullName, "");
                            }
                        }
                        catch { }
                    }

                    // Compression happens here, so file read and write errors usually surface at
                    // this point and are reported by the catch below.
                    z.Save(OutputPath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.ToString());
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// The output file is ZipExtractor.exe's bytes, then the name header, then the zip of the
        /// viewer plus the "project" folder. It returns 1 if the zip or the final file cannot be
        /// written.
        /// </summary>
        public int StandalonePackageWrapper()
        {

            Console.WriteLine("Creating Standalone");

            // The viewer folder must sit next to the tool's folder; its contents go to the zip
            // root.
            DirectoryInfo viewer_dir = new DirectoryInfo(Path.Combine(new DirectoryInfo(PipelineDirectory.Parent.FullName).FullName, "viewer"));
            DirectoryInfo project_dir = new DirectoryInfo(this.InputProject);
            var projectFolderName = "project";

            Console.WriteLine("Resizing images if neceesary");
            try
            {
                TextureResizer.TryToResizeTextureIfNecessary(InputProject);
            }
            catch { }

            // Holds the executable and the header in memory until the zip has been built on disk,
            // so the output file is written in one pass.
            MemoryStream stream = new MemoryStream();

            var exeBytes = File.ReadAllBytes(Path.Combine(this.PipelineDirectory.FullName, "ZipExtractor.exe"));
            Console.WriteLine("\tLength of exe: " + exeBytes.Length);

            // write exe data
            stream.Write(exeBytes, 0, exeBytes.Length);

            // Custom data at end of exe
            string sUserName = "Default Project";
            // The manifest's FileName becomes the project name in the header. If the project
            // cannot be opened, "Default Project" is used.
            if (WelmeTor.Open(project_dir, out WelmeTor ret) == null)
            {
                sUserName = ret.Manifest.FileName;
                ret.Close();
            }

            BinaryWriter writer = new BinaryWriter(stream);

            // Header layout: an int giving the header's total length, then the project name, then
            // the company name.
            var dataStartPosition = stream.Position;
            writer.Write(123);

            writer.WriteUTF8String(sUserName);
            writer.WriteUTF8String(this.CompanyName);
            var dataEndPosition = stream.Position;
            // Go back and overwrite the leading int with the header's byte count, which includes
            // those four bytes. Then return to the end so that later writes follow the header.
            stream.Seek(dataStartPosition, SeekOrigin.Begin);
            writer.Write((int)(dataEndPosition - dataStartPosition));
            stream.Seek(dataEndPosition, SeekOrigin.Begin);

            // write zip data

            var pathTempHolder = Path.Combine(Path.GetTempPath(), "welmetor");

            if (!Directory.Exists(pathTempHolder))
            {
                Directory.CreateDirectory(pathTempHolder);
            }

            var pathTempZip = Path.Combine(pathTempHolder, "temp.zip");

            try
            {
                Console.WriteLine("\tAdding files from project");
                using (ZipFile z = new ZipFile())
                {
                    z.UseZip64WhenSaving = Zip64Option.AsNecessary;

                    if (CompressionLevel < 1)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level1;
                    }
                    if (CompressionLevel == 1)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;
                    }
                    if (CompressionLevel == 2)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level6;
                    }
                    if (CompressionLevel > 2)
                    {
                        z.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                    }

                    // With no target folder given, the viewer's contents are placed at the zip
                    // root beside the "project" folder.
                    z.AddDirectory(viewer_dir.FullName);

                    z.AddDirectoryByName(projectFolderName);

                    string vrcPath = string.IsNullOrEmpty(VersionSelected) ? InputProject : Path.Combine(InputProject, VersionSelected);
                    z.AddFiles(
                        new string[] {
                            Path.Combine(vrcPath, "geometry.vrc"),
                            Path.Combine(vrcPath, "data.vrc"),
                            Path.Combine(InputProject, "manifest.json")
                        },
                        projectFolderName
                    );
                    // Unlike the plain archive, the layer lookup cache is added whenever it
                    // exists, regardless of the -u option.
                    var layerLookup = new FileInfo(Path.Combine(InputProject, "LayerLookUp.vrc.cache"));
                    if (layerLookup.Exists)
                    {
                        z.AddFile(layerLookup.FullName, projectFolderName);
                    }

                    var pathAssets = Path.Combine(InputProject, "assets");
                    if (Directory.Exists(pathAssets))
                    {
                        z.AddDirectory(pathAssets, Path.Combine(projectFolderName, "assets"));
                    }

                    var sessionDi = new DirectoryInfo(Path.Combine(InputProject, "session"));
                    // With docs, every session file except project.welmetor is copied. Without
                    // docs, only ugc.vrc is copied, along with a "no_docs" marker file, and the
                    // marker is added only when ugc.vrc is present.
                    if (sessionDi.Exists)
                    {
                        var sessionName = Path.Combine(projectFolderName, "session");
                        z.AddDirectoryByName(sessionName);

                        foreach (FileInfo fi in sessionDi.GetFiles())
                        {
                            if (fi.Name != "project.welmetor")
                            {
                                if (AddDocs)
                                {
                                    z.AddFile(fi.FullName, sessionName);
                                }
                                else if (fi.Name == "ugc.vrc")
                                {
                                    z.AddFile(fi.FullName, sessionName);

                                    // The marker is written to the temp root, and its entry keeps
                                    // the file name "no_docs" inside the session folder.
                                    var tempFile = Path.Combine(Path.GetTempPath(), "no_docs");

                                    File.WriteAllText(tempFile, "no docs");

                                    z.AddFile(tempFile, sessionName);
                                }
                            }
                        }
                    }

                    // In the self-extractor, customizations are always included, whatever the -x
                    // option says.
                    var customizationPath = Path.Combine(projectFolderName, "settings", "customization");
                    z.AddDirectoryByName(customizationPath);
                    var customizationDirectory = GetCustomizationDirectory(InputProject);
                    if (customizationDirectory != null && customizationDirectory.Exists)
                    {
                        foreach (FileInfo fi in customizationDirectory.GetFiles())
                        {
                            z.AddFile(fi.FullName, customizationPath);
                        }
                    }

                    Console.WriteLine("\tZipping files");
                    z.Save(pathTempZip);
                    Console.WriteLine("\tZipping complete");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("DotNetZip Error: " + e.ToString());
                return 1;
            }
            // Merge files
            try
            {
                Console.WriteLine("\tCreate start of file at: " + OutputPath);
                // FileMode.Create replaces any existing output. The buffer is rewound because it
                // was left positioned at its end.
                using (Stream streamDst = File.Open(OutputPath, FileMode.Create))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(streamDst);

                    Console.WriteLine("\tBegin writing zip file");
                    using (Stream streamSrc = File.OpenRead(pathTempZip))
                    {
                        Console.WriteLine("\tPopulating rest of file");
                        // The zip bytes are appended right after the header, so the extractor
                        // finds them at the offset just past its own image and the header.
                        streamSrc.CopyTo(streamDst);
                        Console.WriteLine("\tFile complete");
                    }
                }

                Console.WriteLine("\tCleaning up...");
                stream.Close();
                // The temp zip is deleted only after the merge succeeds.
                File.Delete(pathTempZip);
                Console.WriteLine("\tClean up complete");
            }
            catch (Exception e)
            {
                Console.WriteLine("WriteFile Error: " + e.ToString());
                return 1;
            }

            return 0;
        }
    }
}
