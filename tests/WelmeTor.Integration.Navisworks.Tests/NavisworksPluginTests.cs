using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeTor.Examples;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Tests;
using Xunit;
using Host = WelmeTor.Examples.NavisworksHost.Program;
using NavisApplication = Autodesk.Navisworks.Api.Application;
using WelmeTorPlugin = WelmeTor.Integration.Navisworks.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelmeTor.Integration.Navisworks.Tests
{
    /// <summary>
    /// Tests here set the static ActiveDocument, so parallel runs are turned off. Each test reopens
    /// the office model, so edits made by one test do not carry into the next.
    /// </summary>
    public class NavisworksPluginTests
    {
        private readonly WelmeTorPlugin plugin = new WelmeTorPlugin();

        public NavisworksPluginTests()
        {
            NavisApplication.ActiveDocument = Host.OpenOffice();
        }

        [Fact]
        public void ExportWritesAProjectThatStatisticsReadsBack()
        {
            string project;
            using (var user = new DialogUser())
            {
                project = HostTestSupport.NewProject(() => Assert.Equal(0, Host.RunCommand(plugin, "Export")));
                Assert.Contains(user.Seen, s => s.StartsWith("ViewPicker:"));
            }

            // The wall and the column (two instances); the hidden item, the room and the roof beyond the section plane are left out.
            string statistics = HostTestSupport.Cli("statistics", project);
            string[] rows = statistics.Split('\n').Where(l => l.Contains(", ")).ToArray();
            // Four rows are expected: the header and three instances. The message carries the
            // output so a failure can be read.
            Assert.True(rows.Length == 4, project + ": " + statistics);
            Assert.Equal("MeshID, Category, VertexCount, FaceCount, GroupID", rows[0].Trim());
            // The column mesh has two instances, in groups 2 and 3.
            Assert.Equal(new[] { "0, Basic Wall, 24, 12, 1", "1, Column, 24, 12, 2", "1, Column, 24, 12, 3" }, rows.Skip(1).Select(r => r.Trim()));

            Assert.Null(Format.WelmeTor.Open(new DirectoryInfo(project), out Format.WelmeTor welmetor));
            using (welmetor)
            {
                Assert.Equal("Office [Entrance]", welmetor.Manifest.FileName);
                welmetor.GetViewports(out List<Viewport> viewports);
                Assert.Equal(new[] { "Entrance", "Top", "Overview" }, viewports.Select(v => v.Name));
                welmetor.GetMaterials(out List<Material> materials);
                Assert.Equal(3, materials.Count);
                welmetor.GetProperties(out List<Property> properties);
                Assert.Equal(3, properties.Count);
                Assert.Equal("1001", properties.Single(p => p.Category == "Basic Wall").ResourceId);
                welmetor.GetLayers(out List<Layer> layers);
                // The layers must hold the same three instances that statistics lists.
                Assert.Equal(3, layers.Sum(l => l.MeshInstances.Values.Sum(i => i.Count)));
                welmetor.GetMetas(out Dictionary<string, string> metas);
                // Metas are stored as text, so the unit is parsed with the invariant culture and
                // compared to 6 digits.
                Assert.Equal(0.001, double.Parse(metas["ModelUnit"], System.Globalization.CultureInfo.InvariantCulture), 6);
                Assert.Contains("\"Location\"", metas["Default Section"]);
                Assert.Contains("TransformMatrix", metas.Keys);
            }
        }

        [Fact]
        public void ASectionBoxKeepsOnlyWhatItEncloses()
        {
            // No plane is enabled: the oriented box's six planes cut; the box holds the wall only.
            NavisApplication.ActiveDocument.ActiveView.ClippingPlanes = "{\"Type\":\"ClipPlaneSet\",\"Version\":1,\"Planes\":[{\"Normal\":[0,0,1],\"Distance\":0,\"Enabled\":false}],"
                + "\"OrientedBox\":{\"Type\":\"OrientedBox3D\",\"Version\":1,\"Box\":[[-100,-100,-100],[4100,300,3100]],\"Rotation\":[0,0,0]},\"Enabled\":true}";
            string project;
            using (new DialogUser())
                project = HostTestSupport.NewProject(() => Assert.Equal(0, Host.RunCommand(plugin, "Export")));

            string statistics = HostTestSupport.Cli("statistics", project);
            Assert.Equal(new[] { "0, Basic Wall, 24, 12, 1" }, statistics.Split('\n').Where(l => l.Contains(", ")).Skip(1).Select(l => l.Trim()));
        }

        [Fact]
        public void DateAndTwoDPointPropertiesKeepTheirValues()
        {
            var when = new DateTime(2020, 5, 17, 14, 30, 0);
            var wall = NavisApplication.ActiveDocument.Models[0].RootItem.DescendantsAndSelf.First(i => i.DisplayName == "Basic Wall");
            var survey = new Autodesk.Navisworks.Api.PropertyCategory("Survey");
            survey.Properties.Add(new Autodesk.Navisworks.Api.DataProperty("Checked", Autodesk.Navisworks.Api.VariantData.FromDateTime(when)));
            survey.Properties.Add(new Autodesk.Navisworks.Api.DataProperty("Mark", Autodesk.Navisworks.Api.VariantData.FromPoint2D(new Autodesk.Navisworks.Api.Point2D(1.5, 2.5))));
            wall.PropertyCategories.Add(survey);
            string project;
            using (new DialogUser())
                project = HostTestSupport.NewProject(() => Assert.Equal(0, Host.RunCommand(plugin, "Export")));

            Assert.Null(Format.WelmeTor.Open(new DirectoryInfo(project), out Format.WelmeTor welmetor));
            using (welmetor)
            {
                welmetor.GetProperties(out List<Property> properties);
                var parameters = properties.Single(p => p.Category == "Basic Wall").Parameters;
                Assert.True(parameters.TryGetParameter("Survey", "Checked", out string checkedOn));
                // Both values are compared with the current culture's string forms, so the test
                // holds under any culture.
                Assert.Equal(when.ToString(), checkedOn);
                Assert.True(parameters.TryGetParameter("Survey", "Mark", out string mark));
                Assert.Equal(new Format.Resources.Geometry.Vector2(1.5f, 2.5f).ToString(), mark);
            }
        }

        [Fact]
        public void FeedbackAsksTheSystemToOpenTheContactPage()
        {
            // No program here opens web pages: the system says so.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => plugin.ExecuteCommand("Feedback"));
        }

        [Fact]
        public void AboutShowsTheAboutDialog()
        {
            using (var user = new DialogUser())
            {
                Assert.Equal(0, plugin.ExecuteCommand("About"));
                // The dialog text must contain "Version".
                Assert.Contains(user.Seen, s => s.StartsWith("About:") && s.Contains("Version"));
            }
        }
    }
}
