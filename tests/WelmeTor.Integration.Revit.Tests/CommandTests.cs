using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources;
using WelmeTor.Plugin.Revit.Tests;
using Xunit;

namespace WelmeTor.Integration.Revit.Tests
{
    /// <summary>The Integration add-in's jobs, each run from examples/RevitHost as its user runs it.</summary>
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own HostRun and
        /// data home.
        /// </summary>
        private readonly HostRun _host = new HostRun();
        private string Package => Path.Combine(_host.DataHome, "Sample House.welmetor");

        public void Dispose() => _host.Dispose();

        /// <summary>Runs the format's command-line program as the README does.</summary>
        private static string Cli(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelmeTor.Format.Cli.exe");
            // Every argument is wrapped in double quotes, so a path with a space such as "Sample
            // House" reaches the program as one argument. The program runs under mono, so mono
            // must be on the PATH.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                // The whole output is read before WaitForExit. Waiting first could stall if the
                // child fills the redirected pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit fails the test here, so callers only ever get the output of a
                // successful run.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void BridgeWritesAPackageThatTheCliReadsBack()
        {
            var output = _host.Run("--integration", "bridge", "--view", "{3D}", "--save", Package);

            Assert.Contains("[ribbon] WelmeTor / Control / Bridge: WelmeTor.Integration.Revit.Command.Bridge (image 171 bytes", output);
            Assert.Contains("[dialog] chose {3D}", output);
            Assert.Contains("[host] Bridge: Succeeded", output);
            Assert.Contains("[host] " + Package + ": geometry.vrc", output);
            // The temporary folder beside the package must be gone once the package is saved.
            Assert.False(Directory.Exists(Path.Combine(_host.DataHome, "Sample House_temp")));

            var project = Path.Combine(_host.DataHome, "unpacked");
            Cli("convert", Package, "-o", project);
            // MeshID, Category, VertexCount, FaceCount, GroupID: 6 walls, 3 doors on their symbol's one mesh, a light, the linked terrain
            var rows = Cli("statistics", project).Split('\n').Where(l => l.Count(c => c == ',') == 4).Skip(1).Select(l => l.Split(',').Select(c => c.Trim()).ToArray()).ToList();
            // The filter keeps lines with exactly four commas (five columns), and Skip(1) drops
            // the header, which also has five. 11 = 6 walls + 3 doors + 1 light + 1 terrain.
            Assert.Equal(11, rows.Count);
            Assert.Equal(new[] { "Doors", "Floors", "LightingFixtures", "Walls" }, rows.Select(r => r[1]).Distinct().OrderBy(c => c));
            // All three door rows name the same MeshID.
            Assert.Single(rows.Where(r => r[1] == "Doors").Select(r => r[0]).Distinct());

            // Open signals success by returning null.
            Assert.Null(WelmeTor.Format.WelmeTor.Open(new DirectoryInfo(project), out var welmetor));
            using (welmetor)
            {
                welmetor.GetMaterials(out var materials);
                Assert.Equal(new[] { "Brick", "Concrete", "Grass", "Wood" }, materials.Select(m => m.Name).OrderBy(n => n));
                var brick = materials.Single(m => m.Name == "Brick");
                Assert.Null(welmetor.GetAsset(out var texture, brick.StandardData.MainTex.TextureName));
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "brick.png")), texture);

                welmetor.GetLayers(out var layers);
                Assert.Equal(new[] { "Doors", "Floors", "LightingFixtures", "Walls" }, layers.Select(l => l.Name).OrderBy(n => n));
                // The Doors layer maps its one mesh to three instances.
                Assert.Equal(3, layers.Single(l => l.Name == "Doors").MeshInstances.Single().Value.Count);

                // an element's parameters by group; its type's, under the FamilyId
                welmetor.GetProperties(out var properties);
                var northWall = properties.Single(p => p.TryGetParameter("Identity Data", "Comments", out var c) && c == "North");
                Assert.True(northWall.TryGetParameter("Construction", "Structural", out var structural));
                Assert.Equal("True", structural);
                var door = properties.Single(p => p.TryGetParameter("Identity Data", "Mark", out var mark) && mark == "D2");
                Assert.Equal("Single Door 36\" x 84\"", properties.Single(p => p.Id == door.FamilyId).Name);

                welmetor.GetViewports(out var viewports);
                // Ordinal order puts "Level 2 only" before "{3D}" because '{' sorts after letters.
                Assert.Equal(new[] { "Level 2 only", "{3D}" }, viewports.Select(v => v.Name).OrderBy(n => n, StringComparer.Ordinal));
                // Six planes, one for each face of the box that bounds the view.
                Assert.Equal(6, viewports.Single(v => v.Name == "Level 2 only").ClippingPlanes.Count);

                // the view filter: rule (Comments = North) and category (walls) together pick the north wall alone
                welmetor.GetFilters(out var filters);
                var filter = filters.Single();
                Assert.Equal("North wall", filter.Name);
                // Element ids in the filter data are stored as strings.
                Assert.Equal(new[] { northWall.Id.ToString() }, filter.Data["ElementIds"].AsArray.Select(n => n.AsStringValue));
                // Colour channels run from 0 to 255 as floats, not from 0 to 1.
                Assert.Equal(new[] { 255f, 0f, 0f }, filter.Data["ForegroundColor"].AsArray.Select(n => n.AsFloatValue));

                welmetor.GetLevels(out var levels);
                Assert.Equal(new[] { "Level 1", "Level 2" }, levels.OrderBy(l => l.Elevation).Select(l => l.Name));
            }
        }

        [Fact]
        public void BridgeWithoutAViewWritesNothing()
        {
            // No view by this name can be chosen, so the command cancels before any Save As dialog
            // and writes no package.
            var output = _host.Run("--integration", "bridge", "--view", "No such view", "--save", Package);

            Assert.Contains("[host] Bridge: Cancelled", output);
            Assert.DoesNotContain("[dialog] Save As", output);
            Assert.False(File.Exists(Package));
        }

        [Fact]
        public void AboutFeedbackAndHelp()
        {
            Assert.Contains("[dialog] WelmeTor - About: WelmeTor for Revit Version", _host.Run("--integration", "about", "--close"));
            Assert.Contains("please open https://www.vendor.example/contact-us/", _host.Run("--integration", "feedback"));
            Assert.Contains("please open https://www.vendor.example/help/revit/", _host.Run("--integration", "help"));
        }
    }
}
