using System;
using System.IO;
using WelmeTor.Format.Formatter;
using WelmeTor.Format.Optimizer;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Util;
using Xunit;
using Project = WelmeTor.Format.WelmeTor;

namespace WelmeTor.Format.Tests
{
    public class OptimizerTests
    {
        [Fact]
        public void OptimiseWritesTheThreeCachesBesideTheProject()
        {
            // A project that holds two models, as merge leaves it: two manifests, a layer of one of them.
            var dir = Projects.Make("Site");
            Assert.Null(Project.Open(new DirectoryInfo(dir), out var project));
            var first = new Manifest("A");
            Assert.Null(project.AddManifest(first));
            Assert.Null(project.AddManifest(new Manifest("B")));
            // The layer is tied to the first manifest's GUID and holds instance 1 of mesh 0.
            var layer = new Layer(new Guid(first.GUID), "Doors", true);
            layer.AddMeshInstance(0, 1);
            Assert.Null(project.AddLayer(layer));

            new UnityOptimizer(project).Optimise();
            project.Close();

            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "UnityOptimizer.vrc.cache"))))
            {
                reader.ReadString(); // version
                reader.ReadString(); // date
                // bounding of both instances (x 0..11, y 0..1), moved to the centre
                Assert.Equal(new[] { -5.5f, 5.5f, -0.5f, 0.5f, 0f, 0f }, new[] { reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle() });
                Assert.Equal(1, reader.ReadInt32());
                Assert.Equal("Site view", reader.ReadString());
                // The viewport's x of 1, moved by the centre offset of 5.5, gives -4.5.
                Assert.Equal(-4.5f, reader.ReadSingle());
                reader.ReadBytes(8 * 4); // rest of position, up, forward
                Assert.Equal(1, reader.ReadInt32());
                Assert.Equal("Walls", reader.ReadString());
                reader.ReadBoolean();

                // meshes: one mesh, one sub-mesh; a two-face mesh is made double-faced (4 + 6 vertices, 4 faces)
                Assert.Equal(1, reader.ReadInt32());
                Assert.Equal(1, reader.ReadInt32());
                var vertexCount = reader.ReadInt32();
                Assert.Equal(10, vertexCount);
                Assert.Equal(1, reader.ReadInt32());
                float[] vertices = null;
                FastArraySerializer.AsFloatArray(reader.ReadBytes(8 * 4 * vertexCount), data => vertices = data);
                // Each vertex takes 8 floats, so floats 16 to 18 begin the third vertex: the quad
                // corner (1, 1, 0).
                Assert.Equal(new[] { 1f, 1f, 0f }, new[] { vertices[16], vertices[17], vertices[18] });
                Assert.Equal(1, reader.ReadInt32()); // material id
                var faceCount = reader.ReadInt32();
                Assert.Equal(4, faceCount);
                int[] faces = null;
                FastArraySerializer.AsIntArray(reader.ReadBytes(4 * 3 * faceCount), data => faces = data);
                // Floats are not involved here: faces[6..8] is the third face, the first one that
                // uses the added vertices from index 4.
                Assert.Equal(new[] { 4, 5, 6 }, new[] { faces[6], faces[7], faces[8] });
            }

            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "LayerLookUp.vrc.cache"))))
            {
                // The project holds two manifests, so there are two entries.
                Assert.Equal(2, reader.ReadInt32());
                Assert.Equal(new Guid(first.GUID), new Guid(reader.ReadBytes(16)));
                Assert.Equal("A", reader.ReadUTF8String());
            }

            using (var reader = new BinaryReader(File.OpenRead(Path.Combine(dir, "VertexLookUp.vrc.cache"))))
            {
                // the merged meshes of the two layer sets, each registered with the group of its instance
                Assert.Equal(2, reader.ReadInt32());
            }
        }
    }
}
