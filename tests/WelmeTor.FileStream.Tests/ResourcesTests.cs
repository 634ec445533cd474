using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using Xunit;

namespace WelmeTor.FileStream.Tests
{
    public class ResourcesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and
        /// Dispose removes it.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "fs-tests-" + Guid.NewGuid());

        public void Dispose() { if (Directory.Exists(_directory)) Directory.Delete(_directory, true); }

        /// <summary>
        /// Only the first vertex moves, so meshes built with different offsets differ in
        /// Vertices[0].x alone.
        /// </summary>
        private static TriangleMesh Triangle(float offset)
        {
            var mesh = new TriangleMesh();
            mesh.Vertices.AddRange(new[] { new Vector3(offset, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) });
            mesh.Normals.AddRange(new[] { new Vector3(0, 0, 1), new Vector3(0, 0, 1), new Vector3(0, 0, 1) });
            mesh.UV.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) });
            mesh.Indices.AddRange(new[] { 0, 1, 2 });
            return mesh;
        }

        [Fact]
        public void AddUpdateDeleteRoundTrip()
        {
            var projectId = Guid.NewGuid();
            var mesh = Triangle(0);
            var element = new Element(projectId, "wall-1") { Visibility = true };
            var property = new Property(projectId, "wall-1") { Name = "Wall" };
            property.AddParameter("Identity Data", "Comments", "north");
            var instance = new TriangleMeshInstance(Guid.NewGuid(), mesh.Id, Guid.NewGuid(), element.Id);
            instance.Transform[0, 3] = 2.5f;
            var material = new Material { Name = "Brick", Color = new Color(0.5f, 0.25f, 0.125f, 1), MainTex = new Texture("brick.png") };

            using (var resources = new Resources(_directory))
            {
                resources.AddOrUpdate(new[] { mesh });
                resources.AddOrUpdate(new[] { instance });
                resources.AddOrUpdate(new[] { material });
                // The project's Id is set to projectId, the value TryGetMasterProjectId is
                // expected to return.
                resources.AddOrUpdate(new BimData[] { element, property, new Project(projectId, "House") { Id = projectId } });
                resources.AddOrUpdate(new[] { new Asset("brick.png", new byte[] { 1, 2, 3 }) });
            }

            // The first Resources is disposed before this one opens, so every read below comes
            // from what was persisted to the folder.
            using (var resources = new Resources(_directory))
            {
                Assert.True(resources.TryGet(mesh.Id, out TriangleMesh readMesh));
                Assert.Equal(mesh.Vertices, readMesh.Vertices);
                Assert.Equal(mesh.Indices, readMesh.Indices);
                Assert.True(resources.TryGet(instance.Id, out TriangleMeshInstance readInstance));
                Assert.Equal(2.5f, readInstance.Transform[0, 3]);
                // The untouched corner reads back as 1, so the rest of the transform round-trips
                // along with the changed cell.
                Assert.Equal(1f, readInstance.Transform[3, 3]);
                Assert.True(resources.TryGet(material.Id, out Material readMaterial));
                Assert.Equal(0.25f, readMaterial.Color.g);
                Assert.Equal("brick.png", readMaterial.MainTex.TextureName);
                Assert.True(resources.TryGet(element.Id, out BimData readElement));
                Assert.True(((Element)readElement).Visibility);
                Assert.True(resources.TryGet(property.Id, out Property readProperty));
                Assert.True(readProperty.TryGetParameter("Identity Data", "Comments", out var comments));
                Assert.Equal("north", comments);
                // For an element id this overload returns the number of instances linked to it:
                // here 1.
                Assert.Equal(1, resources.TryGet(element.Id, out IEnumerable<Guid> instanceIds));
                Assert.True(resources.TryGetMasterProjectId(out var master));
                Assert.Equal(projectId, master);
                Assert.True(resources.TryGet("brick.png", out Asset asset));
                Assert.Equal(new byte[] { 1, 2, 3 }, asset.Data);

                // update: a mesh under the same id is appended and its entry points at the new data
                var moved = Triangle(5);
                moved.Id = mesh.Id;
                resources.AddOrUpdate(new[] { moved });
                instance.Transform[0, 3] = 7f;
                resources.AddOrUpdate(new[] { instance });
                Assert.True(resources.TryGet(mesh.Id, out readMesh));
                Assert.Equal(5f, readMesh.Vertices[0].x);
                // The count stays 1 because an update under the same id replaces the entry instead
                // of adding a mesh.
                Assert.Equal(1, resources.TriangleMeshesCount);
                Assert.True(resources.TryGet(instance.Id, out readInstance));
                Assert.Equal(7f, readInstance.Transform[0, 3]);

                resources.Delete(new[] { instance });
                resources.Delete(new BimData[] { property });
                Assert.False(resources.TryGet(instance.Id, out readInstance));
                Assert.False(resources.TryGet(property.Id, out BimData _));
                // Deleting the instance and the property leaves the element they refer to in
                // place.
                Assert.True(resources.TryGet(element.Id, out BimData _));
                Assert.Equal(0, resources.TriangleMeshInstancesCount);
            }
        }

        [Fact]
        public void UnknownIdsAndFilesAreNotFound()
        {
            using (var resources = new Resources(_directory))
            {
                Assert.False(resources.TryGet(Guid.NewGuid(), out TriangleMesh mesh));
                Assert.Null(mesh);
                Assert.False(resources.TryGet(Guid.NewGuid(), out Material _));
                Assert.False(resources.TryGet("missing.png", out Asset _));
                Assert.False(resources.TryGetMasterProjectId(out _));
                // An empty id list finds nothing and returns 0.
                Assert.Equal(0, resources.TryGet(new Guid[0], out IEnumerable<Element> _));
            }
        }

        [Fact]
        public void BinaryArchiveAppendsAndReadsBackAtPositions()
        {
            Directory.CreateDirectory(_directory);
            var path = Path.Combine(_directory, "archive.data");
            long first, second;
            using (var archive = new BinaryArchive(path))
            {
                first = archive.AppendToEnd(new byte[] { 1, 2, 3 });
                // With flush: false the bytes are written only by the Flush call that follows.
                second = archive.AppendToEnd(new byte[] { 4, 5 }, flush: false);
                archive.Flush();
            }
            using (var archive = new BinaryArchive(path))
            {
                var buffer = new byte[2];
                // AppendToEnd returns the start offset: 0 for the first 3 bytes, then 3, and after
                // 5 bytes in total it returns 5.
                Assert.Equal(0, first);
                Assert.Equal(3, second);
                Assert.Equal(2, archive.SeekAndRead(buffer, second));
                Assert.Equal(new byte[] { 4, 5 }, buffer);
                Assert.Equal(5, archive.AppendToEnd(new byte[] { 6 }));
                // SeekAndRead returns the bytes actually read: 1 at the last byte, even though the
                // buffer holds 2.
                Assert.Equal(1, archive.SeekAndRead(buffer, 5));
            }
        }

        [Fact]
        public void BatchFramesCarryActionAndIds()
        {
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var copy = new Batch(new Batch(BatchAction.DeleteBimData, ids).ToByteArray());
            Assert.Equal(BatchAction.DeleteBimData, copy.Action);
            Assert.Equal(ids, copy.Ids);
            // An empty id list also round-trips.
            Assert.Empty(new Batch(new Batch(BatchAction.UpdateMaterial, new Guid[0]).ToByteArray()).Ids);
        }
    }
}
