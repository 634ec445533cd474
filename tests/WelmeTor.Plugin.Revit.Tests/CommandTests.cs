using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using Xunit;

namespace WelmeTor.Plugin.Revit.Tests
{
    public class CommandTests : IDisposable
    {
        private readonly HostRun _host = new HostRun();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Only the translation column of the transform is applied, so rotation and scale are not
        /// taken into account.
        /// </summary>
        private static List<Vector3> InstanceVertices(Resources resources, TriangleMeshInstance instance)
        {
            resources.TryGet(instance.MeshId, out TriangleMesh mesh);
            return mesh.Vertices.Select(v => new Vector3(v.x + instance.Transform[0, 3], v.y + instance.Transform[1, 3], v.z + instance.Transform[2, 3])).ToList();
        }

        [Fact]
        public void ExportWritesTheViewIntoTheLibrary()
        {
            var output = _host.Run("export", "--view", "{3D}");

            Assert.Contains("[dialog] chose {3D}", output);
            // No viewer is running. The error is reported, yet the export still succeeds.
            Assert.Contains("[TaskDialog] Error: WelmeTor is not found, please start WelmeTor manually", output);
            Assert.Contains("[host] Export: Succeeded", output);
            // Single() requires the export to have made exactly one directory in the library.
            var directory = Directory.GetDirectories(_host.Library).Single();
            Assert.True(File.Exists(Path.Combine(directory, Resources.DB_FILE_NAME)));
            Assert.True(File.Exists(Path.Combine(directory, Resources.GEOMETRY_FILE_NAME)));
            using (var resources = new Resources(directory))
            {
                resources.TryGetAll(out IEnumerable<TriangleMeshInstance> instances);
                resources.TryGetAll(out IEnumerable<Material> materials);
                resources.TryGetAllBimData(out List<BimData> bimData);
                // 6 walls, 3 doors, a light, the linked terrain; the doors share their symbol's mesh
                Assert.Equal(11, instances.Count());
                // 9 meshes for 11 instances, because the three doors share one mesh.
                Assert.Equal(9, resources.TriangleMeshesCount);
                var doors = instances.GroupBy(i => i.MeshId).Single(g => g.Count() == 3).ToList();
                // One door sits at x = 8 ft and z = 0.25 ft, converted to metres: 8 × 0.3048 =
                // 2.4384 and 0.25 × 0.3048 = 0.0762.
                Assert.Contains(doors, d => Math.Abs(d.Transform[0, 3] - 8 * 0.3048f) < 1e-4 && Math.Abs(d.Transform[2, 3] - 0.25f * 0.3048f) < 1e-4);

                // Revit's feet and Z-up become metres and Y-up: the level 1 north wall spans 30 ft along x and 10 ft up
                var northWall = instances.Select(i => InstanceVertices(resources, i)).Single(v => v.Max(p => p.x) > 9.14f && v.Max(p => p.z) < 0.16f && v.Min(p => p.y) < 0.01f);
                Assert.Equal(3.048f, northWall.Max(p => p.y), 3);

                var brick = materials.Single(m => m.Name.Contains("Brick"));
                Assert.True(resources.TryGet(brick.MainTex.TextureName, out Asset texture));
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "brick.png")), texture.Data);
                // The second word of each material name is compared, so prefixes and suffixes
                // around it do not matter.
                Assert.Equal(new[] { "Brick", "Concrete", "Grass", "Wood" }, materials.Select(m => m.Name.Split(' ')[1]).OrderBy(n => n));
                Assert.All(instances, i => Assert.Contains(materials, m => m.Id == i.MaterialId));

                var levels = bimData.OfType<Level>().OrderBy(l => l.Elevation).ToList();
                Assert.Equal(new[] { "Level 1", "Level 2" }, levels.Select(l => l.Name));
                Assert.Equal(3.048f, levels[1].Elevation, 3);
                var comments = bimData.OfType<Property>().Select(p => p.TryGetParameter("Identity Data", "Comments", out var c) ? c : null).Where(c => c != null);
                Assert.Contains("North", comments);
                Assert.Equal(2, bimData.OfType<Project>().Count());
                Assert.All(instances, i => Assert.Contains(bimData.OfType<Element>(), e => e.Id == i.ElementId));
                Assert.Contains(bimData.OfType<Viewport>(), v => v.Name == "Level 2 only");
                // The site's latitude and the project's north angle are angles: kept as Revit gives them
                var metas = bimData.OfType<Meta>().ToList();
                // The values are compared with double.ToString(), so they follow the current
                // culture's decimal separator. As angles, they are not scaled like lengths.
                Assert.Contains(metas, m => m.Key == "Latitude" && m.Value == 0.8267.ToString());
                Assert.Contains(metas, m => m.Key == "ProjectNorth" && m.Value == 0.1.ToString());
            }
        }

        [Fact]
        public void ExportOfASectionedViewKeepsWhatTheBoxShows()
        {
            _host.Run("export", "--view", "Level 2 only");

            using (var resources = new Resources(Directory.GetDirectories(_host.Library).Single()))
            {
                resources.TryGetAll(out IEnumerable<TriangleMeshInstance> instances);
                // the upper walls and door cross the box's floor: they are kept, baked without instancing
                Assert.Equal(3, instances.Count());
                // Three distinct meshes for three instances: the clipped elements are baked rather
                // than shared.
                Assert.Equal(3, instances.Select(i => i.MeshId).Distinct().Count());
                // Every vertex lies at or above level 2 (3.048 m), allowing a small tolerance.
                Assert.All(instances.SelectMany(i => InstanceVertices(resources, i)), p => Assert.True(p.y >= 3.04f));
            }
        }

        [Fact]
        public void LiveLinkSendsTheUpdatersChangesToThePipeClient()
        {
            var output = _host.Run("link", "--view", "{3D}");

            // Four instances and four BIM entries are updated, and all of them exist in the
            // resources.
            Assert.Contains("[viewer] batch UpdateTriangleMeshInstance: 4 ids, 4 found in the resources", output);
            Assert.Contains("[viewer] batch UpdateBimData: 4 ids, 4 found in the resources", output);
            Assert.DoesNotContain("DeleteTriangleMeshInstance", output);
            using (var resources = new Resources(Path.Combine(_host.Library, "live_link")))
            {
                resources.TryGetAll(out IEnumerable<TriangleMeshInstance> instances);
                Assert.Equal(11, instances.Count());
                // the north wall moved 2 ft south: Revit's -y is the viewer's -z
                Assert.Contains(instances, i => Math.Abs(InstanceVertices(resources, i).Min(p => p.z) + 2 * 0.3048f) < 1e-4);
                resources.TryGetAll(out IEnumerable<Property> properties);
                // The door mark is edited to D1a during the link.
                Assert.Contains(properties, p => p.TryGetParameter("Identity Data", "Mark", out var mark) && mark == "D1a");
            }
        }

        [Fact]
        public void AboutFeedbackAndHelp()
        {
            Assert.Contains("[dialog] WelmeTor - About: WelmeTor for Revit Version", _host.Run("about", "--close"));
            Assert.Contains("please open https://www.vendor.example/contact-us/", _host.Run("feedback"));
            Assert.Contains("please open https://www.vendor.example/help/revit/", _host.Run("help"));
        }
    }
}
