using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using WelmeTor.Common.Hub.BIM360;
using WelmeTor.Common.Hub.WelmeTor;
using WelmeTor.Common.IMF;
using Xunit;

namespace WelmeTor.Common.Tests
{
    [Collection("server")]
    public class ModelTests
    {
        readonly ServerFixture _server;

        public ModelTests(ServerFixture server) { _server = server; }

        async Task<BIM360HubClient> SignedIn()
        {
            var client = new BIM360HubClient(_server.BaseURL, _server.NewFolder("bim360"));
            await client.Login(ServerFixture.User, ServerFixture.Password);
            return client;
        }

        [Fact]
        public async Task Bim360DerivativeApi()
        {
            var client = await SignedIn();
            var manifest = await client.GetManifest(SvfMaker.Urn);
            // The manifest lists one SVF node and the property database.
            Assert.Equal(SvfMaker.SvfUrn, (await client.GetSvfNodes(SvfMaker.Urn)).Single().Urn);
            Assert.Equal(SvfMaker.DatabaseUrn, manifest.Results.FindPropertyDatabase().Urn);

            var hierarchy = await client.GetMetadata(SvfMaker.Urn, SvfMaker.ViewGuid);
            Assert.Equal("Model", (string)hierarchy.Results["data"]["objects"][0]["name"]);
            // Object 2 is the box, the same database id the fragment carries below.
            var properties = await client.GetProperties(SvfMaker.Urn, SvfMaker.ViewGuid, 2);
            Assert.Equal("ext-box", (string)properties.Results["data"]["collection"].Single()["externalId"]);

            var whole = await client.GetDerivative(SvfMaker.Urn, SvfMaker.SvfUrn);
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.DataPath, SvfMaker.Urn, "output", "0", "0.svf")), whole);
            // Too large to be sent whole: the client fetches it by ranges
            _server.Server.DerivativeLimit = 10;
            // The limit goes back to 26214400 bytes (25 × 1024 × 1024) in finally, so the shared
            // server sends whole responses to other tests.
            try
            {
                // Under the 10-byte limit the ranged fetch must give the same bytes as the whole
                // one.
                Assert.Equal(whole, await client.GetDerivative(SvfMaker.Urn, SvfMaker.SvfUrn));
                Assert.Equal("Model", (string)(await client.GetMetadata(SvfMaker.Urn, SvfMaker.ViewGuid)).Results["data"]["objects"][0]["name"]);
            }
            finally { _server.Server.DerivativeLimit = 26214400; }

            // A derivative that does not exist gives null rather than throwing.
            Assert.Null(await client.GetDerivative(SvfMaker.Urn, SvfMaker.SvfUrn.Replace("0.svf", "missing.svf")));
        }

        [Fact]
        public void Bim360FolderFromTheHubsExtension()
        {
            // A folder with items and no subfolders, as the hub sends it, kept and read back
            var json = "{\"Backend\":\"bim360\",\"CurrentFolderData\":{\"ID\":\"f1\",\"Type\":\"folders\"},\"Items\":[{\"ID\":\"i1\",\"Type\":\"items\"}]}";
            // Deserialized, serialized and deserialized again, so the fields must survive a round
            // trip.
            var extension = JsonConvert.DeserializeObject<Extension>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Extension>(json)));
            Assert.Equal(Hub.Backend.BIM360, extension.BackendType);
            Assert.Equal("i1", new Folder(extension).Items.Single().ID);
        }

        [Fact]
        public void AnUnturnedFragmentKeepsItsScale()
        {
            // Identity has scale 1; an unrotated fragment must not lose it.
            Assert.Equal(1f, new Transform(Matrix4.Identity).Scale.X);
        }

        [Fact]
        public async Task SvfToLegacyFormatAndBack()
        {
            var client = await SignedIn();
            var scene = await client.GetSvfScene(SvfMaker.Urn, SvfMaker.SvfUrn, null, SvfMaker.ViewGuid, "Box");
            Assert.Equal(1, scene.GetFragmentCount());
            var fragment = scene.GetFragment(0);
            Assert.Equal(2, fragment.DatabaseId);
            // The geometry is found through its metadata, by the fragment's geometry id.
            var mesh = (MeshGeometry)await scene.GetGeometry(scene.GetGeometryMetadata(fragment.GeometryId));
            Assert.Equal(3, mesh.Vertices.Count);
            Assert.Equal(new[] { 0, 1, 2 }, mesh.Indices.ToArray());
            var material = await scene.GetMaterial(0);
            Assert.Equal(BlendModePortable.Opaque, material.Mode);
            Assert.Equal("Walls", (await scene.GetProperties(2)).Category);

            var legacy = _server.NewFolder("legacy");
            await scene.SaveAsLegacyFormat(legacy, "1.0");
            var read = await new ModelReader(legacy).Read();
            AssertBox(read);
            // The material's colours go through the material JSON and come back whole
            Assert.Equal(JsonConvert.SerializeObject(material.Color), JsonConvert.SerializeObject(read.Materials.Values.Single().Color));
            // R and G differ, so a swapped channel would fail the equality above.
            Assert.NotEqual(material.Color.R, material.Color.G);

            // The same model as a .welmetor that the hub serves
            var models = Path.Combine(_server.DataPath, "models");
            Directory.CreateDirectory(models);
            // Zips the legacy folder recursively, with no file filter, as the file the hub lists.
            new FastZip().CreateZip(Path.Combine(models, "box.welmetor"), legacy, true, null);
            var hub = new WelmeTorHubClient(_server.BaseURL, _server.NewFolder("hub"));
            await hub.Login(ServerFixture.User, ServerFixture.Password);
            var file = await hub.GetFile("acme", "tower", "box.welmetor");
            AssertBox(await hub.GetModelScene(file.Results.URL));
        }

        static void AssertBox(ModelScene scene)
        {
            Assert.Equal("Box", scene.Manifest.FileName);
            Assert.Single(scene.Fragments);
            var mesh = (MeshGeometry)scene.Geometries.Single();
            Assert.Equal(3, mesh.Vertices.Count);
            Assert.Single(scene.Materials);
            Assert.Contains(scene.Properties.Values, p => p.Category == "Walls");
        }

        [Fact]
        public async Task DownloadProgramWritesTheLegacyFolder()
        {
            // HOME points here so the program's registry, config and log all land in this folder.
            var home = _server.NewFolder("home");
            // The launcher's tokens, in the registry where Mono keeps it
            var hub = new WelmeTorHubClient(_server.BaseURL, _server.NewFolder("launcher"));
            await hub.Login(ServerFixture.User, ServerFixture.Password);
            var key = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "welmetor");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                $"<values><value name=\"_Launcher.Token\" type=\"string\">{hub.Token}</value><value name=\"_Launcher.RefreshToken\" type=\"string\">{hub.RefreshToken}</value></values>");

            var output = Path.Combine(home, "out");
            // The program comes from its own build output, reached from this test assembly's
            // folder.
            var exe = Path.Combine(Path.GetDirectoryName(typeof(ModelTests).Assembly.Location), "..", "..", "..", "..", "..",
                "build", "WelmeTor.Bim360Download", "bin", "Debug", "net48", "WelmeTor.Bim360Download.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" download bim360 -u \"{SvfMaker.SvfUrn}\" -d {SvfMaker.Urn} -o \"{output}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["WELMETOR_SERVER_URL"] = _server.BaseURL;
            using (var process = Process.Start(start))
            {
                // Stdout is read while waiting so a full pipe cannot hold up the child.
                var log = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), "the download program did not finish");
                // On failure the message carries both stdout and stderr.
                Assert.True(File.Exists(Path.Combine(output, "manifest.json")), await log + process.StandardError.ReadToEnd());
                // This run ends with exit code 1 although the output was written; the failing run
                // below ends with 255.
                Assert.Equal(1, process.ExitCode);
            }
            Assert.True(File.Exists(Path.Combine(home, "LocalLow", "WelmeTor", "bim360_download_log.txt")));
            var scene = await new ModelReader(output).Read();
            Assert.Single(scene.Fragments);

            // A derivative the hub does not have: the program says it failed
            start.Arguments = $"\"{exe}\" download bim360 -u \"{SvfMaker.SvfUrn}\" -d missing -o \"{output}2\"";
            using (var process = Process.Start(start))
            {
                // Stdout is still drained so the child is not held up writing.
                process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000));
                Assert.Equal(255, process.ExitCode);
            }
        }
    }
}
