using System;
using System.IO;
using CommandLine;
using Ionic.Zip;
using Newtonsoft.Json;

namespace WelmeTor.Format.Cli
{
    /// <summary>
    /// Installs either a project folder or a packed package into a folder named after its manifest
    /// GUID inside the import library. Returns 0 on success and 1 on any failure, after writing the
    /// reason to standard error.
    /// </summary>
    [Verb("install", HelpText = "Install a WelmeTor package or project into the import library.")]
    class InstallOptions : IVerbOptions
    {
        [Value(0, Required = true, HelpText = "Input .welmetor package or WelmeTor project.")]
        public string Input { get; set; }

        public int Consume()
        {
            if (string.IsNullOrEmpty(Input) || !(File.Exists(Input) || Directory.Exists(Input)))
            {
                Console.Error.WriteLine("Input package or project does not exist.");
                return 1;
            }

            // Trailing separators are trimmed so the later Substring(Input.Length + 1) drops
            // exactly the root and one separator. For example, root C:\p and file C:\p\a\b.txt
            // give a\b.txt.
            Input = Path.GetFullPath(Input).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var isProject = Directory.Exists(Input);

            Manifest manifest;
            // Any failure here is reported as an unreadable manifest, such as a missing
            // manifest.json entry or bad JSON.
            try
            {
                if (isProject)
                {
                    manifest = Manifest.ReadFromFile(new FileInfo(Path.Combine(Input, "manifest.json")));
                }
                else
                {
                    using (var zip = ZipFile.Read(Input))
                    using (var reader = new StreamReader(zip["manifest.json"].OpenReader()))
                    {
                        manifest = JsonConvert.DeserializeObject<Manifest>(reader.ReadToEnd());
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Cannot read the manifest of [{Input}]: {e.Message}");
                return 1;
            }

            if (manifest == null || string.IsNullOrEmpty(manifest.GUID))
            {
                Console.Error.WriteLine($"The manifest of [{Input}] holds no GUID.");
                return 1;
            }

            // The GUID becomes a folder name, so separators and other invalid file name characters
            // are rejected. A GUID made only of dots, such as "..", is rejected too, so it always
            // names one folder directly under the import library.
            if (manifest.GUID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || manifest.GUID.Trim('.').Length == 0)
            {
                Console.Error.WriteLine($"The manifest of [{Input}] holds an invalid GUID.");
                return 1;
            }

            var target = Path.Combine(WelmeTor.ImportLibraryDirectoryInfo.FullName, manifest.GUID);
            if (isProject)
            {
                // Existing files are overwritten, and files already in the target that the project
                // lacks are left in place.
                foreach (var file in Directory.GetFiles(Input, "*", SearchOption.AllDirectories))
                {
                    var destination = Path.Combine(target, file.Substring(Input.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    File.Copy(file, destination, true);
                }
            }
            else if (new ConvertOptions { InputFile = Input, Format = "welmetor", OutputDir = target }.Consume() != 0)
            {
                Console.Error.WriteLine($"Cannot extract [{Input}].");
                return 1;
            }

            Console.WriteLine($"Installed {manifest.FileName} into {target}");
            return 0;
        }
    }
}
