using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using WelmeTor.Format.Resources.Geometry;
using Xunit;
using Project = WelmeTor.Format.WelmeTor;

namespace WelmeTor.Format.Convert.Tests
{
    public class ConvertTests : IDisposable
    {
        const string CubeObj = @"# cube, two materials
mtllib cube.mtl
o Cube
v 0 0 0
v 100 0 0
v 100 100 0
v 0 100 0
v 0 0 100
v 100 0 100
v 100 100 100
v 0 100 100
vt 0 0
vt 1 0
vt 1 1
vt 0 1
vn 0 0 -1
vn 0 0 1
vn 0 -1 0
vn 0 1 0
vn -1 0 0
vn 1 0 0
usemtl Red
f 1/1/1 4/4/1 3/3/1 2/2/1
f 5/1/2 6/2/2 7/3/2 8/4/2
f 1/1/3 2/2/3 6/3/3 5/4/3
usemtl Wood
f 4/1/4 8/4/4 7/3/4 3/2/4
f 1/1/5 5/2/5 8/3/5 4/4/5
f 2/1/6 3/2/6 7/3/6 6/4/6
";
        const string CubeMtl = @"newmtl Red
Kd 1 0 0
newmtl Wood
Kd 0.6 0.4 0.2
map_Kd -s 2 2 1 wood.png
";
        // A 1x1 PNG: the texture the Wood material names.
        static readonly byte[] Png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGPgsNEAAAB7AE1/sfJ2AAAAAElFTkSuQmCC");

        static readonly string CliDirectory = AppDomain.CurrentDomain.BaseDirectory;
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "welmetor-convert-" + System.Guid.NewGuid())).FullName;

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        string PathOf(string name) => Path.Combine(_dir, name);

        (int Code, string Out, string Err) Run(string exe, params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = _dir
            };
            // The import library (LocalApplicationData) and the settings (Personal) stay inside the test's folder.
            start.EnvironmentVariables["HOME"] = PathOf("home");
            start.EnvironmentVariables["XDG_DATA_HOME"] = PathOf("data");
            using (var process = Process.Start(start))
            {
                var err = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, err.Result);
            }
        }

        (int Code, string Out, string Err) Cli(params string[] args) => Run(Path.Combine(CliDirectory, "WelmeTor.Format.Cli.exe"), args);

        string MakeCubeProject()
        {
            File.WriteAllText(PathOf("cube.obj"), CubeObj);
            File.WriteAllText(PathOf("cube.mtl"), CubeMtl);
            File.WriteAllBytes(PathOf("wood.png"), Png);
            Assert.Equal(0, Cli("convert", "cube.obj", "-o", "cube").Code);
            return PathOf("cube");
        }

        static T WithProject<T>(string dir, Func<Project, T> read)
        {
            Assert.Null(Project.Open(new DirectoryInfo(dir), out var project));
            try { return read(project); } finally { project.Close(false); }
        }

        static string GuidOf(string projectDir) => (string)JObject.Parse(File.ReadAllText(Path.Combine(projectDir, "manifest.json")))["GUID"];

        [Fact]
        public void ObjCube_BecomesProjectWithItsMeshMaterialsAndTexture()
        {
            var project = MakeCubeProject();

            var statistics = Cli("statistics", project);
            Assert.Equal(0, statistics.Code);
            Assert.Contains("0, Cube, 24, 12, 1", statistics.Out);

            var materials = WithProject(project, p => { Assert.Null(p.GetMaterials(out var m)); return m; });
            Assert.Equal(new[] { "Red", "Wood" }, materials.Select(m => m.Name));
            Assert.Equal("wood.png", materials[1].Data["Textures"]["Kd_Diffuse"]["Filename"].AsStringValue);
            Assert.Equal(0.6f, materials[1].Data["DiffuseColor"][0].AsFloatValue);
            Assert.True(File.Exists(Path.Combine(project, "assets", "wood.png")));

            var mesh = WithProject(project, p => { Assert.Null(p.GetGeometry(out var d)); return d.Meshes.Single(); });
            Assert.Equal(new[] { 1, 2 }, mesh.FacesByMaterial.Keys.OrderBy(k => k));
            Assert.Equal(1f, mesh.Vertices.Max(v => v.Position.X), 3); // 100 units at the default scale 0.01
        }

        [Fact]
        public void ObjScaleAndSwap_ChangeTheCoordinates()
        {
            File.WriteAllText(PathOf("tri.obj"), "v 1 2 3\nv 2 2 3\nv 1 2 4\nf 1 2 3\n");

            Assert.Equal(0, Cli("convert", "tri.obj", "-o", "tri", "-s", "2", "--swap").Code);

            var mesh = WithProject(PathOf("tri"), p => { Assert.Null(p.GetGeometry(out var d)); return d.Meshes.Single(); });
            var first = mesh.Vertices[0].Position;
            Assert.Equal((2f, 6f, 4f), (first.X, first.Y, first.Z));
            Assert.Single(mesh.FacesByMaterial.Values.Single());
            Assert.Equal(1f, Math.Abs(mesh.Vertices[0].Normal.Z), 3); // no normals in the file: computed from the face
        }

        [Theory]
        [InlineData("model.skp")]
        [InlineData("model.ifc")]
        [InlineData("model.fbx")]
        [InlineData("cube -e fbx")]
        public void SdkFormats_FailWithTheirErrorCode(string input)
        {
            if (input.StartsWith("cube")) MakeCubeProject();
            else File.WriteAllText(PathOf(input), "not a model");

            var result = Cli(new[] { "convert" }.Concat(input.Split(' ')).Concat(new[] { "-o", PathOf("out.fbx") }).ToArray());

            Assert.Equal(1, result.Code);
            Assert.Contains("SDK is not present", result.Err);
        }

        [Theory]
        [InlineData("model.abc", "[abc] is not supported")]
        [InlineData("missing.obj", "Input file does not exist.")]
        public void Convert_RejectsUnknownFormatAndMissingInput(string input, string message)
        {
            if (!input.StartsWith("missing")) File.WriteAllText(PathOf(input), "x");

            var result = Cli("convert", input, "-o", "out");

            Assert.Equal(1, result.Code);
            Assert.Contains(message, result.Err);
        }

        [Fact]
        public void WelmetorPackage_UnpacksWithNewGuidOrOnlyItsManifest()
        {
            var project = MakeCubeProject();
            Assert.Equal(0, Cli("package", project, "-o", "cube.welmetor").Code);

            Assert.Equal(0, Cli("convert", "cube.welmetor", "-o", "unpacked", "--newguid").Code);
            Assert.True(File.Exists(PathOf("unpacked/geometry.vrc")) && File.Exists(PathOf("unpacked/assets/wood.png")));
            Assert.NotEqual(GuidOf(project), GuidOf(PathOf("unpacked")));
            Assert.True(System.Guid.TryParse(GuidOf(PathOf("unpacked")), out _));

            Assert.Equal(0, Cli("convert", "cube.welmetor", "-o", "manifest", "--manifest").Code);
            Assert.Equal(new[] { "manifest.json" }, Directory.GetFileSystemEntries(PathOf("manifest")).Select(Path.GetFileName));
        }

        [Fact]
        public void WelmetorPackage_SkipsEntriesOutsideTheOutputDirectory()
        {
            using (var zip = new ZipFile())
            {
                zip.AddEntry("manifest.json", "{}");
                zip.AddEntry("../evil.txt", "outside");
                zip.Save(PathOf("evil.welmetor"));
            }

            var result = Cli("convert", "evil.welmetor", "-o", "out");

            Assert.Equal(0, result.Code);
            Assert.True(File.Exists(PathOf("out/manifest.json")));
            Assert.False(File.Exists(PathOf("evil.txt")));
            Assert.Contains("outside the output directory", result.Err);
        }

        [Fact]
        public void Install_PutsPackageAndProjectIntoTheLibraryUnderTheirGuid()
        {
            var project = MakeCubeProject();
            Assert.Equal(0, Cli("package", project, "-o", "cube.welmetor").Code);
            var installed = PathOf("data/com.welmetor.library/" + GuidOf(project));

            Assert.Equal(0, Cli("install", "cube.welmetor").Code);
            Assert.True(File.Exists(Path.Combine(installed, "geometry.vrc")) && File.Exists(Path.Combine(installed, "assets/wood.png")));

            Directory.Delete(installed, true);
            Assert.Equal(0, Cli("install", project).Code);
            Assert.True(File.Exists(Path.Combine(installed, "data.vrc")) && File.Exists(Path.Combine(installed, "manifest.json")));
        }

        [Fact]
        public void Install_RejectsMissingOrBrokenInput()
        {
            File.WriteAllText(PathOf("broken.welmetor"), "not a zip");
            Directory.CreateDirectory(PathOf("empty"));

            foreach (var input in new[] { "missing.welmetor", "broken.welmetor", "empty" })
            {
                var result = Cli("install", input);
                Assert.Equal(1, result.Code);
                Assert.NotEqual("", result.Err);
            }
            Assert.False(Directory.Exists(PathOf("data/com.welmetor.library")));
        }

        [Fact]
        public void PackageExe_SelfExtractsViewerAndProjectBesideItself()
        {
            var project = MakeCubeProject();
            // The CLI's folder with the viewer beside it, as package -e expects: <pipeline>/bin and <pipeline>/viewer.
            var bin = Directory.CreateDirectory(PathOf("pipeline/bin")).FullName;
            foreach (var file in Directory.GetFiles(CliDirectory))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            Directory.CreateDirectory(PathOf("pipeline/viewer"));
            File.WriteAllText(PathOf("pipeline/viewer/viewer.txt"), "viewer");
            Directory.CreateDirectory(PathOf("dist"));

            Assert.Equal(0, Run(Path.Combine(bin, "WelmeTor.Format.Cli.exe"), "package", "-e", project, "-c", "ACME", "-o", PathOf("dist/cube.exe")).Code);
            var extract = Run(PathOf("dist/cube.exe"));

            Assert.Equal(0, extract.Code);
            Assert.Contains("Extracted to " + PathOf("dist/cube"), extract.Out);
            foreach (var file in new[] { "viewer.txt", "project/manifest.json", "project/geometry.vrc", "project/data.vrc", "project/assets/wood.png" })
                Assert.True(File.Exists(PathOf("dist/cube/" + file)), file);

            // a versioned project: -v names the folder that holds its geometry and data
            Directory.CreateDirectory(Path.Combine(project, "v2"));
            foreach (var file in new[] { "geometry.vrc", "data.vrc" })
                File.Move(Path.Combine(project, file), Path.Combine(project, "v2", file));
            Assert.Equal(0, Run(Path.Combine(bin, "WelmeTor.Format.Cli.exe"), "package", "-e", project, "-v", "v2", "-o", PathOf("cube-v2.exe")).Code);
        }
    }
}
