using System;
using System.IO;
using System.Linq;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using Xunit;
using Project = WelmeTor.Format.WelmeTor;

namespace WelmeTor.Format.Tests
{
    public class FormatTests
    {
        [Fact]
        public void ProjectReadsBackWhatWasWritten()
        {
            // With offset 5, the instances sit at x = 5 and x = 15.
            var dir = Projects.Make("Tower", offset: 5);
            Assert.True(File.Exists(Path.Combine(dir, "manifest.json")));

            Assert.Null(Project.Open(new DirectoryInfo(dir), out var project));
            Assert.Equal("Tower", project.Manifest.FileName);
            Assert.Equal(Source.Types.Generic, project.Manifest.Source.Type);

            Assert.Null(project.GetGeometry(out var document));
            var mesh = Assert.Single(document.Meshes);
            Assert.Equal("Walls", mesh.Category);
            Assert.Equal(4, mesh.Vertices.Count);
            Assert.Equal(1f, mesh.Vertices[2].Position.Y);
            Assert.Equal(1f, mesh.Vertices[2].UV.X);
            // The second face of material 1 is the triangle (0, 2, 3).
            Assert.Equal(new[] { 0, 2, 3 }, new[] { mesh.FacesByMaterial[1][1].Index0, mesh.FacesByMaterial[1][1].Index1, mesh.FacesByMaterial[1][1].Index2 });
            // Group ids are 1 and 2, one per instance, in the order the instances were added.
            Assert.Equal(new[] { 1, 2 }, mesh.Instances.Select(i => i.GroupId));
            mesh.Instances[1].Transform.ExtractPosition(out var position);
            Assert.Equal(15f, position.X);

            Assert.Null(project.GetMaterials(out var materials));
            var material = Assert.Single(materials);
            Assert.Equal("Tower red", material.Name);
            Assert.Equal(1f, material.Data["clr.diffuse"].AsArray[0].AsFloatValue);

            Assert.Null(project.GetProperties(out var properties));
            Assert.Equal(new[] { "Tower wall 1", "Tower wall 2" }, properties.OrderBy(p => p.Id).Select(p => p.Name));
            Assert.True(properties[1].TryGetParameter("Identity", "Mark", out var mark));
            // The mark equals "W" plus the property's own id, so the check holds whichever order
            // the properties come back in.
            Assert.Equal("W" + properties[1].Id, mark);

            Assert.Null(project.GetLayers(out var layers));
            // Mesh 0 carries instances 0 and 1.
            Assert.Equal(new[] { 0, 1 }, Assert.Single(layers).MeshInstances[0]);

            Assert.Null(project.GetViewports(out var viewports));
            var viewport = Assert.Single(viewports);
            Assert.Equal(3f, viewport.WorldPosition.Z);
            Assert.True(viewport.GetLayerVisibility("Walls"));
            project.Close();
        }

        [Fact]
        public void AVersionedProjectReadsBackTheGeometryItWrote()
        {
            var dir = Projects.Make("Tower");
            // With version.json naming v2 as current, geometry added after opening must read back
            // unchanged.
            Directory.CreateDirectory(Path.Combine(dir, "v2"));
            File.WriteAllText(Path.Combine(dir, "version.json"), "{\"current\":\"v2\"}");
            Assert.Null(Project.Open(new DirectoryInfo(dir), out var project));
            var document = new Document();
            document.Meshes.Add(Projects.Quad(1, "Roof", Transform.Identity));
            Assert.Null(project.AddGeometry(document));
            Assert.Null(project.GetGeometry(out var back));
            Assert.Equal("Roof", Assert.Single(back.Meshes).Category);
            project.Close();
        }

        [Fact]
        public void OpenRefusesAMissingFolderOrManifest()
        {
            var missing = Path.Combine(Projects.TempDir(), "missing");
            // A missing folder and a folder without a manifest must both give FilePathError and
            // leave the project null.
            Assert.IsType<FilePathError>(Project.Open(new DirectoryInfo(missing), out var project));
            Assert.Null(project);

            Assert.IsType<FilePathError>(Project.Open(new DirectoryInfo(Projects.TempDir()), out project));
            Assert.Null(project);
        }

        [Fact]
        public void MaterialStandardDataSurvivesTheBinaryForm()
        {
            var dir = Projects.Make("Tower");
            Assert.Null(Project.Open(new DirectoryInfo(dir), out var project));
            Assert.Null(project.GetMaterial(out var material, 1));
            project.Close();

            // The generic converter turns the exporter's data into the standard material that the pipe and the viewer read.
            var standard = material.GetStandardData(material.Id);
            Assert.Equal(1f, standard.Color.r);
            Assert.Equal(0f, standard.Color.g);
            // Projects.Make stores opacity 0.5, and the expected mode for that material is Fade.
            Assert.Equal(Resources.BlendModePortable.Fade, standard.Mode);

            // The material is round-tripped through the formatter; its standard data must come
            // back with the same values.
            var back = Formatter.Formatter.Deserialize<Material>(Formatter.Formatter.Serialize(material)).StandardData;
            Assert.Equal(standard.Name, back.Name);
            Assert.Equal(standard.Color.r, back.Color.r);
            Assert.Equal(standard.Mode, back.Mode);
            Assert.Equal(0.5f, back.Opacity);
        }
    }
}
