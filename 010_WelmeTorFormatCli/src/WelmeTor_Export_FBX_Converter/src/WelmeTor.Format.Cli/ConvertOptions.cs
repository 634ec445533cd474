/*
 * Handles the "convert" command-line verb: the parser fills the option properties, then Consume
 * resolves paths, works out the format and calls one handler, whose result becomes the process
 * exit code (0 for success, non-zero for failure). Handlers for obj, fbx, ifc and skp pass
 * InputFile and OutputDir to integration converters with a per-format default scale. A welmetor
 * file is a zip archive: it is either fully extracted, with an optional GUID rewrite in
 * manifest.json, or only its JSON entries are extracted. With --export set, the input is instead
 * an unpacked project directory that is written out as a single FBX file.
 */
using System;
using System.IO;
using CommandLine;
using Ionic.Zip;
using WelmeTor.Integration.SketchUp;
using WelmeTor.Integration.FBX;
using WelmeTor.Integration.IFC;
using WelmeTor.Format.Util;

namespace WelmeTor.Format.Cli
{
    [Verb("convert", HelpText = "Convert 3D formats into WelmeTor project.")]
    class ConvertOptions : IVerbOptions
    {
        /// <summary>
        /// Positional argument at index 0; when exporting it names a project directory, not a file.
        /// </summary>
        [Value(0, Required = true, HelpText = "Input 3D file.")]
        public string InputFile { get; set; }

        [Option('f', "format", HelpText = "3D format.")]
        public string Format { get; set; }

        [Option('o', "output", HelpText= "Output directory.")]
        public string OutputDir { get; set; }

        [Option('m', "manifest", HelpText="Extract only the manifest (welmetor file only).")]
        public bool Manifest { get; set; }

        [Option("newguid", HelpText="Provide a new GUID after extraction (welmetor file only).")]
        public bool NewGuid { get; set; }

        /// <summary>
        /// Not a command-line option; Consume sets it from the output path only when ExportTo is
        /// given, and ExportAsFBX reads it.
        /// </summary>
        public string OutputFile { get; set; }

        [Option("swap", HelpText ="Swap the Y and Z axis if input")]
        public bool FlipYZ { get; set; }

        [Option('s', "scale", HelpText = "Scaling the model")]
        public string Scale { get; set; }

        [Option('e', "export", HelpText = "Exporting the model")]
        public string ExportTo { get; set; }

        /// <summary>
        /// Validates and normalises the options in order, then dispatches on Format; returns 1 on
        /// any validation failure.
        /// </summary>
        public int Consume()
        {
            if (string.IsNullOrEmpty(InputFile))
            {
                Console.Error.WriteLine("Input file does not exist.");
                return 1;
            }

            // The path is made absolute here so that the handlers and extraction no longer depend
            // on the current working directory.
            InputFile = Path.GetFullPath(InputFile);

            // The existence check is skipped when exporting, because the input is then a
            // directory, which File.Exists does not report.
            if (!File.Exists(InputFile) && string.IsNullOrEmpty(ExportTo))
            {
                Console.Error.WriteLine("Input file does not exist.");
                return 1;
            }

            if (string.IsNullOrEmpty(OutputDir))
            {
                OutputDir = ".";
            }

            OutputDir = Path.GetFullPath(OutputDir);

            // When exporting, -o names the output file, so the value is moved to OutputFile and
            // OutputDir becomes its parent; for example "out/model.fbx" gives OutputDir
            // "<cwd>/out".
            if (!string.IsNullOrEmpty(ExportTo))
            {
                OutputFile = OutputDir;
                OutputDir = new FileInfo(OutputFile).Directory.FullName;
            }

            // Runs after the export adjustment so that the parent folder of an export target is
            // also created.
            if (!Directory.Exists(OutputDir))
            {
                Directory.CreateDirectory(OutputDir);
            }

            if (Format == null)
            {
                // first try to check format from the file extension
                var ext = Path.GetExtension(InputFile);
                // ".OBJ" becomes "obj"; a path with no extension, such as a project directory,
                // leaves Format null and falls through to the default case.
                Format = ext.Length > 1 ? ext.Substring(1).ToLower() : null;
            }

            Console.WriteLine("Format = " + Format);

            var scale = 1f;
            switch (Format)
            {
                case "obj":
                    // TryParse fails on a missing or unparsable -s, which selects the per-format
                    // default: 0.01 for obj and fbx, 1 for ifc; "-s 2" gives scale 2.
                    if (!float.TryParse(Scale, out scale)) scale = 0.01f;
                    return ConvertObj( FlipYZ, scale);

                case "skp":
                    // The SketchUp converter takes no scale, so -s is ignored for skp input.
                    return ConvertSKP();

                case "ifc":
                    if (!float.TryParse(Scale, out scale)) scale = 1f;
                    return ConvertIFC(scale);

                case "fbx":
                    if (!float.TryParse(Scale, out scale)) scale = 0.01f;
                    return ConvertFBX(scale);

                case "welmetor":
                    // -m switches to extracting only the JSON entries, and --newguid then has no
                    // effect.
                    if (Manifest)
                    {
                        return ExtractManifest();
                    }
                    else
                    {
                        return ConvertWelmeTor();
                    }
                default:
                    // Export is only reached when the format matches none of the cases above, so
                    // an input with a known extension is converted even if -e fbx is set.
                    if (!string.IsNullOrEmpty(ExportTo) && ExportTo.Trim().ToLower() == "fbx")
                    {
                        return ExportAsFBX();
                    }
                    else
                    {
                        Console.Error.WriteLine($"3D file format [{Format}] is not supported yet.");
                        return 1;
                    }
            }
        }

        /// <summary>
        /// Maps the converter's boolean result to 0 or 1; any exception is logged through
        /// Exceptions.Write and becomes 1.
        /// </summary>
        public int ConvertObj(bool flipYZ = true, float scale = 0.01f)
        {
            try
            {
                var conv = new ObjConverter(flipYZ, scale);
                return conv.Convert(InputFile, OutputDir) ? 0 : 1;
            }
            catch (Exception e)
            {
                Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertObj", e.Message, e.StackTrace, 500);
                return 1;
            }
        }

        public int ConvertIFC(float scale)
        {
            try
            {
                // The integer code from the IFC converter is returned unchanged as the exit code,
                // so callers may see codes other than 0 and 1.
                var returnCode = new global::WelmeTor.Integration.IFC.Converter().Convert(InputFile, OutputDir, scale);
                if (returnCode != 0)
                {
                    Console.WriteLine(string.Format("[ConvertIFC] Error code: {0}", returnCode));
                    Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertIFC", string.Format("Convert ifc has failed. Error code: {0}", returnCode), "", 400);
                }
                return returnCode;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception e: " + e?.ToString());
                Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertIFC", e.Message, e.StackTrace, 500);
                return 1;
            }
        }

        public int ConvertSKP()
        {
            try
            {
                // As with IFC, a non-zero SketchUp code is logged and then passed through
                // unchanged.
                var returnCode = new global::WelmeTor.Integration.SketchUp.Converter().Convert(InputFile, OutputDir);
                if (returnCode != 0)
                {
                    Console.WriteLine(string.Format("[ConvertSKP] Error code: {0}", returnCode));
                    Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertSKP", string.Format("Convert skp has failed. Error code: {0}", returnCode), "", 400);
                }
                return returnCode;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception e: " + e?.ToString());
                Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertSKP", e.Message, e.StackTrace, 500);
                return 1;
            }
        }


        public int ConvertFBX(float scale = 1f)
        {
            try
            {
                var conv = new global::WelmeTor.Integration.FBX.Converter(scale);
                return conv.Convert(InputFile, OutputDir) ? 0 : 1;
            }
            catch (Exception e)
            {
                Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertFBX", e.Message, e.StackTrace, 500);
                return 1;
            }
        }

        /// <summary>
        /// Extracts every archive entry into OutputDir, overwriting existing files, then resizes
        /// textures across the whole output folder.
        /// </summary>
        public int ConvertWelmeTor()
        {
            try
            {
                using (var zip = ZipFile.Read(InputFile))
                {
                    foreach (var entry in zip)
                    {
                        // Entries whose resolved path falls outside OutputDir are skipped rather
                        // than extracted.
                        if (!IsInsideOutputDir(entry.FileName))
                        {
                            Console.Error.WriteLine($"Skipping entry [{entry.FileName}] outside the output directory.");
                            continue;
                        }

                        entry.Extract(OutputDir, ExtractExistingFileAction.OverwriteSilently);

                        // Generate new GUID if requested
                        if (entry.FileName == "manifest.json" && NewGuid)
                        {
                            var manifestPath = Path.Combine(OutputDir, "manifest.json");

                            var manifest = File.ReadAllText(manifestPath);

                            // Cutting the manifest off at the last GUID entry
                            var idx = manifest.LastIndexOf("\"GUID\"");
                            var header = manifest.Substring(0, idx);
                            var footer = @"""GUID"":""" + Guid.NewGuid().ToString() + @"""}";

                            // Building up a new manifest
                            var newManifest = header + footer;

                            File.WriteAllText(manifestPath, newManifest);
                        }
                    }
                }

                // Runs only after the zip is disposed and all entries have been extracted.
                TextureResizer.TryToResizeTextureIfNecessary(OutputDir);
            }
            catch (Exception e)
            {
                Exceptions.Write(Exceptions.SourceType.Integration, "Format/ConvertWelmeTor", e.Message, e.StackTrace, 500);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Extracts only entries matching *.json; exceptions are printed, not logged, and the
        /// method returns 0 even when extraction fails part-way.
        /// </summary>
        public int ExtractManifest()
        {
            using (ZipFile zip = ZipFile.Read(InputFile))
            {
                try
                {
                    foreach (var entry in zip.SelectEntries("*.json"))
                    {
                        if (!IsInsideOutputDir(entry.FileName))
                        {
                            Console.Error.WriteLine($"Skipping entry [{entry.FileName}] outside the output directory.");
                            continue;
                        }

                        entry.Extract(OutputDir, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                catch (Exception e) {
                    Console.WriteLine("Error: " + e.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Resolves the entry against OutputDir and checks the prefix; "../x" under "/out" resolves
        /// to "/x" and is rejected.
        /// </summary>
        private bool IsInsideOutputDir(string entryName)
        {
            // The trailing separator keeps a sibling such as "/out2" from matching the base
            // "/out".
            var baseDir = Path.GetFullPath(OutputDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(Path.Combine(OutputDir, entryName));
            // The comparison ignores case, so paths that differ only in letter case are treated as
            // inside.
            return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the project directory given as InputFile and writes it to OutputFile in FBX form;
        /// returns 1 if the directory is missing, opening fails or the conversion reports false.
        /// </summary>
        public int ExportAsFBX()
        {
            var toFBX = new global::WelmeTor.Integration.ExportFBX.Converter();
            if (!Directory.Exists(Path.GetFullPath(InputFile)))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }
            //check if output file contain extension
            var fileExt = new FileInfo(OutputFile);
            // Any other extension gets ".fbx" appended: "scene" becomes "scene.fbx" and
            // "scene.obj" becomes "scene.obj.fbx", while "scene.FBX" is kept.
            if (fileExt.Extension.ToLower() != ".fbx")
            {
                OutputFile += ".fbx";
            }
            // A null Error means the project opened; otherwise its text is printed and the export
            // stops before any output is written.
            Error err = WelmeTor.Open(new DirectoryInfo(InputFile), out WelmeTor project);
            if (err != null)
            {
                Console.Error.WriteLine(err.ToString());
                return 1;
            }
            if (!toFBX.Convert(project, OutputFile))
            {
                return 1;
            }
            return 0;
        }
    }
}
