/*
 * Turns Revit polymesh topology into the format's Mesh, and defines the helper types used to key
 * and nest symbol geometry. ConvertPolymesh first appends every point of a polymesh as a vertex
 * and then appends its facets as faces. The faces are grouped by material index and shifted by the
 * vertex count the mesh had before the call. When normals are given per facet, a vertex shared by
 * facets with different normals is split into copies, so each vertex keeps one normal. Several
 * polymeshes can therefore be merged into one Mesh by calling ConvertPolymesh repeatedly.
 */
using System;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using WelmeTor.Integration.Revit.Utility;
using WelmeTor.Format.Resources.Geometry;
using Mesh = WelmeTor.Format.Resources.Geometry.Mesh;
using Face = WelmeTor.Format.Resources.Geometry.Face;
using Transform = Autodesk.Revit.DB.Transform;

namespace WelmeTor.Integration.Revit.Exporter
{
    static class MeshConverter
    {
        /// <summary>
        /// transform places points and normals; realTransform only decides the triangle winding.
        /// Vertices must be added before faces, because face indices point into them.
        /// </summary>
        public static void ConvertPolymesh(Mesh mesh, PolymeshTopology node, Transform transform, 
            Transform realTransform, int materialIndex)
        {
            // Example: if the mesh already holds 10 vertices, a facet (0,1,2) becomes a face that
            // indexes vertices 10 to 12.
            var indexOffset = mesh.Vertices.Count;
            ExportContext.LogWriter(3, string.Format("[ConvertPolymesh] Start. Mesh stats: [Vertices.Count:{0}/FacesByMaterial.Count:{1}]",
                mesh.Vertices.Count, mesh.FacesByMaterial.Count));
            AddVerticesFromPolymesh(mesh, node, transform);
            AddFacesFromPolymesh(mesh, node, transform, realTransform, indexOffset, materialIndex);
            ExportContext.LogWriter(3, string.Format("[ConvertPolymesh] End. Mesh stats: [Vertices.Count:{0}/FacesByMaterial.Count:{1}]",
                mesh.Vertices.Count, mesh.FacesByMaterial.Count));
        }

        private static void AddFacesFromPolymesh(Mesh ivrMesh, PolymeshTopology node, Transform transform,
            Transform realTransform, int indexOffset, int materialIndex)
        {
            var facets = node.GetFacets();
            var normals = node.GetNormals();
            List<Face> faces;
            // The face list for this material is created on first use and then shared by later
            // polymeshes with the same material.
            if (!ivrMesh.FacesByMaterial.TryGetValue(materialIndex, out faces))
            {
                faces = new List<Face>();
                ivrMesh.FacesByMaterial[materialIndex] = faces;
            }
            for (var i = 0; i < facets.Count; i++)
            {
                var vertices = facets[i].GetVertices();
                Face newFace;
                // A conformal transform with a reflection keeps the facet order. Any other
                // transform swaps the last two indices, so facet (0,1,2) at offset 10 becomes face
                // (10,12,11).
                if (realTransform.IsConformal && realTransform.HasReflection)
                {
                    newFace = new Face(vertices[0] + indexOffset, vertices[1] + indexOffset, vertices[2] + indexOffset);
                }
                else
                {
                    newFace = new Face(vertices[0] + indexOffset, vertices[2] + indexOffset, vertices[1] + indexOffset);
                }

                // Per-facet normals can't be stored on shared vertices, so each corner gets this
                // facet's normal and may be redirected to a copied vertex.
                if (node.DistributionOfNormals == DistributionOfNormals.OnEachFacet)
                {
                    var normal = transform.OfVector(normals[i]).Normalize();
                    newFace.Index0 = DuplicateVertexIfNormalExists(ivrMesh, newFace.Index0, normal);
                    newFace.Index1 = DuplicateVertexIfNormalExists(ivrMesh, newFace.Index1, normal);
                    newFace.Index2 = DuplicateVertexIfNormalExists(ivrMesh, newFace.Index2, normal);
                }
                faces.Add(newFace);
            }
            ExportContext.LogWriter(3, string.Format("[AddFacesFromPolymesh] " +
                "[Facets:{0}/Faces:{1}]", facets.Count, ivrMesh.FacesByMaterial[materialIndex].Count));
        }

        private static void AddVerticesFromPolymesh(Mesh ivrMesh, PolymeshTopology node, Transform transform)
        {
            var points = node.GetPoints();
            var normals = node.GetNormals();
            var uvs = node.GetUVs();
            var normal = XYZ.Zero;
            // With OnePerFace, the first normal is applied to every vertex. OnEachFacet leaves
            // vertex normals at their default here, for the face pass to fill.
            if (node.DistributionOfNormals == DistributionOfNormals.OnePerFace)
            {
                normal = transform.OfVector(normals[0]).Normalize();
            }
            for (var i = 0; i < points.Count; i++)
            {
                var newVertex = new Vertex
                {
                    Position = transform.OfPoint(points[i]).ToMeterVector3()
                };
                switch (node.DistributionOfNormals)
                {
                    case DistributionOfNormals.OnePerFace:
                        newVertex.Normal = normal.ToVector3();
                        break;
                    case DistributionOfNormals.AtEachPoint:
                        newVertex.Normal = transform.OfVector(normals[i]).Normalize().ToVector3();
                        break;
                }
                // UVs are copied only when the polymesh provides them, indexed in step with the
                // points.
                if (uvs.Count > 0)
                {
                    newVertex.UV = uvs[i].ToVector2();
                }
                ivrMesh.Vertices.Add(newVertex);
            }
            ExportContext.LogWriter(3, string.Format("[AddVerticesFromPolymesh] " +
                "[Points:{0}/Normals:{1}/UVs:{2}/NormalDistribution:{3}]",
                points.Count, normals.Count, uvs.Count, node.DistributionOfNormals));
        }

        /// <summary>
        /// Returns the index a face should use for this corner with the given normal. If the vertex
        /// has no normal yet (the default value) or already has this one, the same index is
        /// returned with the normal assigned. If it has a different normal, a copy with the same
        /// position and UV is appended and the new last index is returned.
        /// </summary>
        private static int DuplicateVertexIfNormalExists(Mesh mesh, int vertexIndex, XYZ normal)
        {
            var vertex = mesh.Vertices[vertexIndex];
            var newNormal = normal.ToVector3();
            if (IsDefault(vertex.Normal) || AreEqual(vertex.Normal, newNormal))
            {
                vertex.Normal = newNormal;
                return vertexIndex;
            }
            var newVertex = new Vertex
            {
                Position = vertex.Position,
                Normal = newNormal,
                UV = vertex.UV
            };
            mesh.Vertices.Add(newVertex);
            return mesh.Vertices.Count - 1;
        }

        /// <summary>
        /// Compares against default(T), so a zero normal vector counts as not yet set.
        /// </summary>
        private static bool IsDefault<T>(T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }

        private static bool AreEqual<T>(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }
    }

    /// <summary>
    /// Describes a symbol by its project and element id, together with the symbols nested in it
    /// (each with its placement transform) and its material ids.
    /// </summary>
    class SymbolDefinition
    {
        public ElementId SymbolId;
        public Guid ProjectId;
        public List<NestedSymbolDefinition> NestedSymbols = new List<NestedSymbolDefinition>();
        public List<int> MaterialIds = new List<int>();

        public SymbolDefinition(Guid projectId, ElementId symbolId)
        {
            ProjectId = projectId;
            SymbolId = symbolId;
        }

        /// <summary>
        /// Builds a fresh key value each time, for lookups by project and symbol id.
        /// </summary>
        public SymbolIdentifier SymbolIdentifier
        {
            get
            {
                return new SymbolIdentifier
                {
                    ProjectId = ProjectId,
                    SymbolId = SymbolId
                };
            }
        }
    }

    /// <summary>
    /// Value key for a symbol: two identifiers count as equal only when both the element id and the
    /// project id match.
    /// </summary>
    struct SymbolIdentifier
    {
        public ElementId SymbolId;
        public Guid ProjectId;

        /// <summary>
        /// Sentinel key with an empty Guid and the invalid element id.
        /// </summary>
        public static SymbolIdentifier Empty
        {
            get
            {
                return new SymbolIdentifier
                {
                    ProjectId = Guid.Empty,
                    SymbolId = ElementId.InvalidElementId
                };
            }
        }
        /// <summary>
        /// Joins the decimal text of the project hash and the element id, keeps the last 10
        /// characters and parses them. For example, hash 12345 and id 678 give "12345678". If
        /// parsing fails, such as a value above int range or a minus sign inside the text, the
        /// element id alone is the hash. Equal keys still hash equally, because both parts are
        /// deterministic.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                var id = string.Format("{0}{1}", ProjectId.GetHashCode(), SymbolId.IntegerValue);
                if (id.Length > 10)
                {
                    id = id.Substring(id.Length - 10);
                }
                return Convert.ToInt32(id);
            }
            catch
            {
                return SymbolId.IntegerValue;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Boxed values of other types never match; matching identifiers are compared with the
            // typed overload below.
            return obj is SymbolIdentifier && Equals((SymbolIdentifier)obj);
        }

        public bool Equals(SymbolIdentifier obj)
        {
            return obj.SymbolId == SymbolId && obj.ProjectId == ProjectId;
        }

        public static bool operator ==(SymbolIdentifier s1, SymbolIdentifier s2)
        {
            return s1.Equals(s2);
        }
        public static bool operator !=(SymbolIdentifier s1, SymbolIdentifier s2)
        {
            return !s1.Equals(s2);
        }
    }

    /// <summary>
    /// Links a nested symbol to the transform that places it inside its parent.
    /// </summary>
    class NestedSymbolDefinition
    {
        public Transform Transform;
        public SymbolDefinition Symbol;
        public NestedSymbolDefinition(Transform transform, SymbolDefinition symbol)
        {
            Transform = transform;
            Symbol = symbol;
        }
    }

    /// <summary>
    /// Holds a mesh with its index, the element it came from and the transform it was placed with;
    /// IsNewMesh is a flag kept for the caller.
    /// </summary>
    class MeshTemp
    {
        public bool IsNewMesh;
        public int MeshIndex;
        public WelmeTor.Format.Resources.Geometry.Mesh Mesh;
        public ElementId ElementId;
        public Transform Transform;
    }

    /// <summary>
    /// Contains materials which are assigned to a symbol. This list only contains
    /// materials which are assigned directly to the symbol type and not its children.
    /// </summary>
    class SymbolInstanceMaterials
    {
        public readonly List<int> MaterialIds = new List<int>();

        /// <summary>
        /// The given ids are copied into this instance's own list, and null leaves the list empty.
        /// </summary>
        public SymbolInstanceMaterials(List<int> materialIds = null)
        {
            if (materialIds != null)
            {
                MaterialIds.AddRange(materialIds);
            }
        }
    }
}
