/*
 * Defines two SQLite row types: one places a mesh with a material, an element and a 4x4 transform,
 * and the other records the counts and the byte position and length of a mesh's serialized data.
 * The transform itself is kept out of the table and stored through TransformData as a 64-byte
 * blob.
 */
using System;

// ReSharper disable once CheckNamespace
namespace WelmeTor.FileStream
{
    public class TriangleMeshInstance
    {
        [WelmeTor.SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public Guid MeshId { get; set; }
        public Guid MaterialId { get; set; }
        public Guid ElementId { get; set; }

        [global::SQLite.Ignore]
        public Transform Transform { get; set; } = new Transform();

        // the table keeps the transform as its 16 floats, row by row
        public byte[] TransformData
        {
            // Holds 16 floats at 4 bytes each, value i at offset i*4; a new array is built on
            // every read, and the setter needs at least 64 bytes.
            get { var bytes = new byte[64]; for (var i = 0; i < 16; i++) BitConverter.GetBytes(Transform[i]).CopyTo(bytes, i * 4); return bytes; }
            set { for (var i = 0; i < 16; i++) Transform[i] = BitConverter.ToSingle(value, i * 4); }
        }

        public TriangleMeshInstance()
            : this(Guid.Empty, Guid.Empty, Guid.Empty) { }
        
        public TriangleMeshInstance(Guid id, Guid meshId, Guid materialId)
            : this(id, meshId, materialId, Guid.Empty) { }
        public TriangleMeshInstance(Guid id, Guid meshId, Guid materialId, Guid elementId)
        {
            Id = id; 
            MeshId = meshId; 
            MaterialId = materialId;
            ElementId = elementId;

            // Only the diagonal is set to 1, which gives the identity when the other entries are
            // zero.
            Transform[0, 0] = 1f;
            Transform[1, 1] = 1f;
            Transform[2, 2] = 1f;
            Transform[3, 3] = 1f;
        }
    }

    public class TriangleMeshEntry
    {
        [WelmeTor.SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public int NVertices { get; set; }
        public int NIndices { get; set; }
        public int DataLength { get; set; }
        public long DataPos { get; set; }
    }

}
