using System;
using System.Collections.Generic;
using System.IO;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Json;
using Project = WelmeTor.Format.WelmeTor;

namespace WelmeTor.Format.Tests
{
    // Makes small projects through the library's own API, as an exporter does.
    public static class Projects
    {
        /// <summary>
        /// Each call makes a fresh folder under a shared welmetor-tests folder. Nothing here
        /// deletes it.
        /// </summary>
        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "welmetor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Transform Translation(float x, float y, float z)
        {
            var t = Transform.Identity;
            // The translation goes in the last column, indexed [row, column].
            t[0, 3] = x;
            t[1, 3] = y;
            t[2, 3] = z;
            return t;
        }

        // A unit quad (two triangles of material materialId) placed once per translation, each instance in its own group.
        public static Mesh Quad(int materialId, string category, params Transform[] instances)
        {
            var mesh = new Mesh { Category = category };
            foreach (var (x, y) in new[] { (0f, 0f), (1f, 0f), (1f, 1f), (0f, 1f) })
            {
                var v = new Vertex();
                v.SetPosition(x, y, 0);
                v.SetNormal(0, 0, 1);
                v.SetUV(x, y);
                mesh.Vertices.Add(v);
            }
            // Both triangles wind counterclockwise when seen from +Z, which matches the normal (0,
            // 0, 1).
            mesh.FacesByMaterial[materialId] = new List<Face> { new Face(0, 1, 2), new Face(0, 2, 3) };
            for (var i = 0; i < instances.Length; i++)
                mesh.Instances.Add(new MeshInstance(i + 1, instances[i]));
            return mesh;
        }

        // A project with one quad mesh of two instances (x = 0 and x = offset + 10), one material, two properties,
        // one layer holding both instances and one viewport.
        public static string Make(string name, float offset = 0, string dir = null)
        {
            dir = dir ?? TempDir();
            // Any non-null error throws, so a failed step stops the test with the error's text.
            Assert(Project.NewGeneric(name, new DirectoryInfo(dir), out var project));
            var document = new Document();
            document.Meshes.Add(Quad(1, "Walls", Translation(offset, 0, 0), Translation(offset + 10, 0, 0)));
            Assert(project.AddGeometry(document));

            var data = new JsonObject();
            data["clr.diffuse"] = new JsonArray { new JsonValue(1f), new JsonValue(0f), new JsonValue(0f) };
            // FormatTests reads this opacity of 0.5 back through the standard material data.
            data["mat.opacity"] = new JsonArray { new JsonValue(0.5f) };
            Assert(project.AddMaterial(new Material { Id = 1, Name = name + " red", Data = data }));

            var properties = new List<Property>();
            for (var id = 1; id <= 2; id++)
            {
                var property = new Property { Id = id, Name = name + " wall " + id, Category = "Walls" };
                property.AddParameter("Identity", "Mark", "W" + id);
                properties.Add(property);
            }
            Assert(project.AddProperties(properties));

            var layer = new Layer("Walls", true);
            // These are instance indices 0 and 1 of mesh 0.
            layer.AddMeshInstance(0, 0);
            layer.AddMeshInstance(0, 1);
            Assert(project.AddLayer(layer));

            var viewport = new Viewport { Name = name + " view", WorldPosition = new Vector3(1, 2, 3) };
            viewport.SetLayerVisibility("Walls", true);
            Assert(project.AddViewport(viewport));
            // The project is closed before the folder is returned, so callers open it afresh.
            project.Close();
            return dir;
        }

        public static void Assert(Error error)
        {
            // A null error means success.
            if (error != null)
                throw new Exception(error.ToString());
        }
    }
}
