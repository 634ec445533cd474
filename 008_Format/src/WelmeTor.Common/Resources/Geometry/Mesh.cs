/*
 * Stores one mesh as faces grouped by material index, plus a shared vertex list and the placements
 * (instances) of that mesh. The binary form writes the category, the face dictionary, the vertices
 * and the instances in that order. In pipe mode the mesh id is also carried; otherwise reading
 * assigns a fresh id.
 */
using System;
using System.IO;
using System.Collections.Generic;
using WelmeTor.Format.Extensions;
using WelmeTor.Format.Formatter;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    [Serializable]
    public class Mesh : ISerializable
    {
        public Guid MeshId;
        public Guid ProjectId;

        /// <summary>
        /// The NonSerialized marker affects only runtime serializers that honour it; WriteData
        /// below still writes both Category and Instances.
        /// </summary>
        [NonSerialized]
        public string Category = "Uncategorized";

        [NonSerialized]
        public List<MeshInstance> Instances = new List<MeshInstance>();
        
        public Dictionary<int, List<Face>> FacesByMaterial = new Dictionary<int, List<Face>>();
        public List<Vertex> Vertices = new List<Vertex>();

        public Mesh()
        {
            MeshId = Guid.NewGuid();
        }

        /// <summary>
        /// MemberwiseClone shares the same face dictionary, vertex list and instance list with the
        /// original, so editing one mesh's geometry changes both.
        /// </summary>
        public Mesh ShallowCopy()
        {
            return (Mesh) MemberwiseClone();
        } 

        /// <summary>
        /// Each vertex normal becomes the normalized sum of the unnormalized cross products of its
        /// faces. Because a cross product's length is twice the triangle's area, larger faces weigh
        /// more. Face indices outside Vertices throw.
        /// </summary>
        public void RecalculateNormals()
        {
            Vertices.ForEach(v => v.Normal = new Vector3(0, 0, 0));
            foreach (var element in FacesByMaterial.Values)
            {
                foreach (var face in element)
                {
                    Vector3 faceNormal = Vector3.Cross(
                        Vertices[face.Index1].Position - Vertices[face.Index0].Position,
                        Vertices[face.Index2].Position - Vertices[face.Index1].Position);
                    Vertices[face.Index0].Normal += faceNormal;
                    Vertices[face.Index1].Normal += faceNormal;
                    Vertices[face.Index2].Normal += faceNormal;
                }
            }
            Vertices.ForEach(v => v.Normal = v.Normal.Normalized());   
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false) // Mesh (MeshId)
        {
            // The 16-byte id is written only in pipe mode, and GetData expects it under the same
            // flag.
            if (isPipe)
            {
                writer.Write(MeshId.ToByteArray());
            }

            writer.WriteUTF8String(Category);
            this.WriteEntityDictSetData(FacesByMaterial, writer);
            this.WriteEntitySetData(Vertices, writer);
            
            this.WriteEntitySetData(Instances, writer, isPipe);
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        { 
            if (isPipe) {
                MeshId = new Guid(reader.ReadBytes(16)); 
            } else {
                // Generate a new MeshId since MeshInstances should point to a unique Id (mesh directory)
                MeshId = Guid.NewGuid(); 
            }

            Category = reader.ReadUTF8String();
            FacesByMaterial = this.ReadEntityDictSetData<Face>(reader);
            Vertices = this.ReadEntitySetData<Vertex>(reader);
            Instances = this.ReadEntitySetData<MeshInstance>(reader, isPipe); // Instances connected 1 : 1 with Mesh (MeshId)
        }
    }
}
