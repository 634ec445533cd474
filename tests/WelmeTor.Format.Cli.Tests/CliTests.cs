using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json;
using WelmeTor.Format.Tests;
using WelmeTor.Json;
using Xunit;
using Project = WelmeTor.Format.WelmeTor;

namespace WelmeTor.Format.Cli.Tests
{
    public class CliTests
    {
        private class Result
        {
            public int Code;
            public string Out;
            public string Err;
        }

        // Runs the command line program the way the README does: mono WelmeTor.Format.Cli.exe <verb> ...
        private static Result Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelmeTor.Format.Cli.exe");
            // Each argument is quoted, with inner quotes backslash-escaped, so paths containing
            // spaces reach the program as one argument.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                // stderr is read asynchronously while stdout is read to the end. Reading both
                // synchronously can deadlock once the child fills the other pipe.
                var err = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // Waiting after both reads have finished makes ExitCode available.
                process.WaitForExit();
                return new Result { Code = process.ExitCode, Out = output, Err = err.Result };
            }
        }

        private static Project Open(string dir)
        {
            Projects.Assert(Project.Open(new DirectoryInfo(dir), out var project));
            return project;
        }

        [Fact]
        public void StatisticsPrintsOneCsvLinePerInstance()
        {
            var result = Run("statistics", Projects.Make("Site"));
            Assert.Equal(0, result.Code);
            // Trim drops the '\r' of CRLF line ends.
            var lines = result.Out.Split('\n').Select(l => l.Trim()).ToList();
            Assert.Contains("MeshID, Category, VertexCount, FaceCount, GroupID", lines);
            // The same mesh 0 appears on two lines that differ only in GroupID, one line per
            // instance.
            Assert.Contains("0, Walls, 4, 2, 1", lines);
            Assert.Contains("0, Walls, 4, 2, 2", lines);
        }

        [Fact]
        public void OptimizeWritesTheCachesOfAMergedProject()
        {
            var merged = Projects.TempDir();
            Assert.Equal(0, Run("merge", Projects.Make("A"), Projects.Make("B"), "-o", merged).Code);

            Assert.Equal(0, Run("optimize", merged).Code);
            // The cache name is the assertion message, so a failure names the missing file.
            foreach (var cache in new[] { "UnityOptimizer.vrc.cache", "VertexLookUp.vrc.cache", "LayerLookUp.vrc.cache" })
                Assert.True(new FileInfo(Path.Combine(merged, cache)).Length > 0, cache);
        }

        [Fact]
        public void PackageHoldsWhatEachOptionNames()
        {
            var dir = Projects.Make("Site");
            Directory.CreateDirectory(Path.Combine(dir, "session"));
            File.WriteAllText(Path.Combine(dir, "session", "notes.txt"), "doc");
            Directory.CreateDirectory(Path.Combine(dir, "settings", "customization"));
            File.WriteAllText(Path.Combine(dir, "settings", "customization", "logo.txt"), "logo");
            // Optimize runs first so the cache files exist for the full package to include.
            Assert.Equal(0, Run("optimize", dir).Code);
            var texture = Path.Combine(dir, "assets", "wide.png");
            Directory.CreateDirectory(Path.GetDirectoryName(texture));
            // 5000 pixels wide, past the 4096 limit.
            using (var image = new Bitmap(5000, 2))
                image.Save(texture, ImageFormat.Png);

            var plain = Path.Combine(Projects.TempDir(), "plain.welmetor");
            Assert.Equal(0, Run("package", dir, "-o", plain).Code);
            var full = Path.Combine(Projects.TempDir(), "full.welmetor");
            Assert.Equal(0, Run("package", dir, "-d", "-x", "-u", "-l", "3", "-o", full).Code);

            string[] Entries(string zip)
            {
                using (var z = ZipFile.Read(zip))
                    return z.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).ToArray();
            }

            // The plain package holds no session, settings or cache files.
            Assert.Equal(new[] { "assets/wide.png", "data.vrc", "geometry.vrc", "manifest.json" }, Entries(plain).OrderBy(n => n));
            // textures past 4096 pixels are scaled down before they are packed
            using (var image = Image.FromFile(texture))
                Assert.Equal(4096, image.Width);
            var entries = Entries(full);
            Assert.Contains("session/notes.txt", entries);
            Assert.Contains("settings/customization/logo.txt", entries);
            Assert.Contains("UnityOptimizer.vrc.cache", entries);
            Assert.Contains("VertexLookUp.vrc.cache", entries);
        }

        [Fact]
        public void PackageOfAVersionTakesItsDataAndTheRootsAssets()
        {
            var dir = Projects.Make("Site");
            // Moving both files into v2 leaves the root with no geometry, which the last assertion
            // relies on.
            Directory.CreateDirectory(Path.Combine(dir, "v2"));
            foreach (var file in new[] { "geometry.vrc", "data.vrc" })
                File.Move(Path.Combine(dir, file), Path.Combine(dir, "v2", file));
            Directory.CreateDirectory(Path.Combine(dir, "assets"));
            File.WriteAllText(Path.Combine(dir, "assets", "notes.txt"), "a");

            var zip = Path.Combine(Projects.TempDir(), "v2.welmetor");
            Assert.Equal(0, Run("package", dir, "-v", "v2", "-o", zip).Code);
            // The version's package still includes the assets folder from the project root.
            using (var z = ZipFile.Read(zip))
                Assert.Contains("assets/notes.txt", z.EntryFileNames);
            // without the version the root holds no geometry: no package, and the exit code says so
            Assert.Equal(1, Run("package", dir, "-o", Path.Combine(Projects.TempDir(), "root.welmetor")).Code);
        }

        [Fact]
        public void MergeRenumbersAndRebasesBothModels()
        {
            var a = Projects.Make("A");
            var b = Projects.Make("B", offset: 100);
            // The guid is read before merging so that B's properties and layer can be matched to
            // it afterwards.
            var guidB = Open(b).Manifest.GUID;
            var merged = Projects.TempDir();
            Assert.Equal(0, Run("merge", a, b, "-o", merged).Code);

            var project = Open(merged);
            Projects.Assert(project.GetManifests(out var manifests));
            Assert.Equal(new[] { "A", "B" }, manifests.Select(m => m.FileName).OrderBy(n => n));
            Projects.Assert(project.GetMaterials(out var materials));
            // One material per input, renumbered 1 and 2 so B's material does not collide with
            // A's.
            Assert.Equal(new[] { 1, 2 }, materials.Select(m => m.Id).OrderBy(i => i));
            Projects.Assert(project.GetProperties(out var properties));
            Assert.Equal(new[] { "A wall 1", "A wall 2", "B wall 1", "B wall 2" }, properties.OrderBy(p => p.Id).Select(p => p.Name));
            // Ordered by Id, A's properties come first, so B's first wall has Id 3.
            Assert.Equal(guidB, properties.Single(p => p.Id == 3).ProjectId.ToString());

            Projects.Assert(project.GetGeometry(out var document));
            Assert.Equal(2, document.Meshes.Count);
            var meshB = document.Meshes[1];
            Assert.Equal(new[] { 2 }, meshB.FacesByMaterial.Keys);
            // B's faces use the renumbered material 2, and its group ids continue after A's 1 and
            // 2.
            Assert.Equal(new[] { 3, 4 }, meshB.Instances.Select(i => i.GroupId));

            Projects.Assert(project.GetLayers(out var layers));
            var layerB = layers.Single(l => l.ProjectId.ToString() == guidB);
            // B's layer refers to mesh index 1, the second mesh in the merged document.
            Assert.Equal(new[] { 1 }, layerB.MeshInstances.Keys);
            Projects.Assert(project.GetViewports(out var viewports));
            Assert.Equal(2, viewports.Count);
            // Viewport visibility keys carry the layer id as a prefix, so B's view refers to B's
            // renamed layer.
            Assert.Contains(layerB.Id + " Walls", viewports.Single(v => v.Name == "B view").LayerVisibility.Keys);
            project.Close();
        }

        [Fact]
        public void SectionKeepsTheInstancesThePlanesDoNotCutAway()
        {
            var dir = Projects.Make("Site");
            var guid = Open(dir).Manifest.GUID;
            var output = Projects.TempDir();
            // an instance goes when one plane has it wholly on the side its Direction points to: the second (x 10..11) goes,
            // the first (x 0..1), which the first plane crosses and the second plane leaves behind it, stays
            var planes = "[{\"Location\":[0.5,0,0],\"Direction\":[1,0,0]},{\"Location\":[-5,0,0],\"Direction\":[-1,0,0]}]";
            Assert.Equal(0, Run("section", dir, planes, "-o", output).Code);

            var project = Open(output);
            Assert.Equal("Site Sectioned", project.Manifest.FileName);
            Assert.NotEqual(guid, project.Manifest.GUID);
            // The section gets a fresh GUID, and the source's GUID is kept as OriginalGUID in
            // manifest.json.
            Assert.Equal(guid, JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(Path.Combine(output, "manifest.json")))["OriginalGUID"].AsStringValue);
            Projects.Assert(project.GetGeometry(out var document));
            Assert.Equal(new[] { 1 }, Assert.Single(document.Meshes).Instances.Select(i => i.GroupId));
            Projects.Assert(project.GetLayers(out var layers));
            // The kept instance is index 0 of mesh 0.
            Assert.Equal(new[] { 0 }, Assert.Single(layers).MeshInstances[0]);
            project.Close();
        }

        /// <summary>
        /// The placeholders are replaced at run time; "{missing}" is a path that is never created.
        /// Merge with a single project and an unknown verb must fail too.
        /// </summary>
        [Theory]
        [InlineData("statistics", "{missing}")]
        [InlineData("optimize", "{missing}")]
        [InlineData("package", "{missing}")]
        [InlineData("merge", "{project}", "{missing}")]
        [InlineData("section", "{missing}", "[]")]
        [InlineData("merge", "{project}")]
        [InlineData("frobnicate")]
        public void BadInputExitsWithOne(params string[] args)
        {
            var missing = Path.Combine(Projects.TempDir(), "missing");
            var project = Projects.Make("Site");
            var result = Run(args.Select(a => a.Replace("{missing}", missing).Replace("{project}", project)).ToArray());
            Assert.Equal(1, result.Code);
            // Every failure must also print a message to stderr.
            Assert.NotEqual("", result.Err.Trim());
        }
    }
}
