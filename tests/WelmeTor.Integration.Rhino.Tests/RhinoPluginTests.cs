using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using WelmeTor.Examples;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Tests;
using Xunit;
using Host = WelmeTor.Examples.RhinoHost.Program;

namespace WelmeTor.Integration.Rhino.Tests
{
    public class RhinoPluginTests
    {
        private readonly string home = HostTestSupport.Home;

        [Fact]
        public void ExportCommandWritesAProjectThatStatisticsReadsBack()
        {
            // The command runs on RhinoDoc.ActiveDoc, so the house is made active before the
            // plug-in loads.
            RhinoDoc doc = RhinoDoc.ActiveDoc = Host.OpenHouse(Path.Combine(home, "house"));
            Host.LoadPlugIn();
            string project;
            using (new DialogUser())
                project = HostTestSupport.NewProject(() => Assert.Equal(Result.Success, RhinoApp.RunCommand("WelmeTorExport")));

            // The wall, the window, and the chair block's mesh placed twice.
            string statistics = HostTestSupport.Cli("statistics", project);
            // Any line containing ", " counts as a row, header included. 5 = the header + four
            // mesh rows.
            string[] rows = statistics.Split('\n').Where(l => l.Contains(", ")).Select(l => l.Trim()).ToArray();
            Assert.True(rows.Length == 5, statistics);
            // The last two rows are the same mesh 2, the chair block placed twice. Its GroupID
            // follows its MeshID.
            Assert.Equal(new[] { "0, Uncategorized, 24, 12, 0", "1, Uncategorized, 24, 12, 1", "2, Uncategorized, 24, 12, 2", "2, Uncategorized, 24, 12, 2" }, rows.Skip(1).ToArray());

            Assert.Null(Format.WelmeTor.Open(new DirectoryInfo(project), out Format.WelmeTor welmetor));
            using (welmetor)
            {
                welmetor.GetMaterials(out List<Material> materials);
                // The order matters: index 1 (Brick) is used for the texture lookup below, and
                // index 0 (Default) is what unassigned objects get.
                Assert.Equal(new[] { "Default", "Brick", "Glass", "Oak" }, materials.Select(m => m.Name));
                Assert.Null(welmetor.GetAsset(out byte[] texture, materials[1].Data["Textures"]["Bitmap"]["Filename"].AsStringValue));
                Assert.NotEmpty(texture);
                welmetor.GetLayers(out List<Format.Resources.Layer> layers);
                Assert.Equal(new[] { "Walls", "Furniture" }, layers.Select(l => l.Name));
                // Layer 1 (Furniture) maps mesh 2 to instances 0 and 1, the two chairs.
                Assert.Equal(new[] { 0, 1 }, layers[1].MeshInstances[2]);
                welmetor.GetViewports(out List<Viewport> viewports);
                Viewport front = viewports.Single(v => v.Name == "Front");
                Assert.Equal(new[] { 2.5f, 1.6f, -8f }, new[] { front.WorldPosition.X, front.WorldPosition.Y, front.WorldPosition.Z });
                welmetor.GetProperties(out List<Property> properties);
                Assert.Equal(new[] { "South wall", "Window", "Chair 1", "Chair 2" }, properties.Select(p => p.Name));
                Assert.True(properties[0].TryGetParameter("User Strings", "FireRating", out string rating));
                Assert.Equal("EI60", rating);

                // The wall takes its layer's material (Brick), the window its own (Glass), the chair the default.
                welmetor.GetGeometry(out Format.Resources.Geometry.Document geometry);
                // The keys are indices into the material list above: 1 is Brick, 2 is Glass, 0 is
                // Default.
                Assert.Equal(new[] { 1, 2, 0 }, geometry.Meshes.Select(m => m.FacesByMaterial.Keys.Single()));
            }

            // The model is back in its own units.
            Assert.Equal(UnitSystem.Millimeters, doc.ModelUnitSystem);
            // 5000 is still read in millimetres, so the export left the document's geometry
            // unscaled.
            Assert.Equal(5000f, doc.Objects[0].GetMeshes(MeshType.Any)[0].Vertices.Max(v => v.X));
        }

        [Fact]
        public void TwoLayersWithOneRenderMaterialExport()
        {
            RhinoDoc.ActiveDoc = Host.OpenHouse(Path.Combine(home, "shared"));
            // A second layer points at render material 0 as well. The test passes as long as the
            // export succeeds with two layers sharing it.
            RhinoDoc.ActiveDoc.Layers.Add(new global::Rhino.DocObjects.Layer { Name = "Old walls", RenderMaterialIndex = 0 });
            Host.LoadPlugIn();
            using (new DialogUser())
                HostTestSupport.NewProject(() => Assert.Equal(Result.Success, RhinoApp.RunCommand("WelmeTorExport")));
        }

        [Fact]
        public void AnUnsavedModelIsNamedAfterTheLastFileRead()
        {
            RhinoDoc.ActiveDoc = Host.OpenHouse(Path.Combine(home, "unsaved"));
            // An empty name stands for an unsaved model. The manifest must then take its name from
            // the file read, "House".
            RhinoDoc.ActiveDoc.Name = "";
            Host.LoadPlugIn();
            string project;
            using (new DialogUser())
                project = HostTestSupport.NewProject(() => Assert.Equal(Result.Success, RhinoApp.RunCommand("WelmeTorExport")));

            Assert.Null(Format.WelmeTor.Open(new DirectoryInfo(project), out Format.WelmeTor welmetor));
            using (welmetor)
                Assert.Equal("House", welmetor.Manifest.FileName);
        }
    }
}
