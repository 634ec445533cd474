/*
 * Appends one Revit polymesh to a growing TriangleMesh: ConvertPolymesh first records how many
 * vertices the mesh already holds. AddVerticesFromPolymesh then appends the transformed points,
 * normals and optional UVs, and AddFacesFromPolymesh appends three indices per facet, shifted by
 * that recorded count. Vertices must be added before faces, because a facet normal can split a
 * vertex by appending a copy at the end of the lists. Vertices and Normals grow in step, one entry
 * per vertex, while UV gets entries only for a polymesh that has UVs.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using WelmeTor.Plugin.Revit.Utility;
using WelmeTor.FileStream;
using Transform = Autodesk.Revit.DB.Transform;
namespace WelmeTor.Plugin.Revit.Exporter
{
    internal static class MeshConverter
    {
        public static void ConvertPolymesh(TriangleMesh mesh, PolymeshTopology node, Transform transform, Transform realTransform)
        {
            // Because node.GetFacets() indices
            var vertexIndexOffset = mesh.NVertices;
            AddVerticesFromPolymesh(mesh, node, transform);
            AddFacesFromPolymesh(mesh, node, transform, realTransform, vertexIndexOffset);
        }

        /// <summary>
        /// transform places the geometry, while realTransform only decides the winding. Indices
        /// keep Revit's order only for a conformal transform with reflection; otherwise the last
        /// two are swapped.
        /// </summary>
        private static void AddFacesFromPolymesh(TriangleMesh triMesh, PolymeshTopology node, Transform transform, Transform realTransform, int indexOffset)
        {
            var facets = node.GetFacets();
            var normals = node.GetNormals();

            for (var i = 0; i < facets.Count; ++i)
            {
                var vertices = facets[i].GetVertices();
                var faceIndices = new int[3];                               

                if (realTransform.IsConformal && realTransform.HasReflection)
                {
                    faceIndices[0] = vertices[0] + indexOffset;
                    faceIndices[1] = vertices[1] + indexOffset;
                    faceIndices[2] = vertices[2] + indexOffset;
                }
                else
                {
                    faceIndices[0] = vertices[0] + indexOffset;
                    faceIndices[1] = vertices[2] + indexOffset;
                    faceIndices[2] = vertices[1] + indexOffset;
                }

                // With one normal per facet, a shared vertex cannot hold every facet's normal.
                // Each corner therefore goes through DuplicateVertexIfNormalExists, which may
                // return a new index; normals[i] is indexed by facet here.
                if (node.DistributionOfNormals == DistributionOfNormals.OnEachFacet)
                {
                    var faceNormal = transform.OfVector(normals[i]).Normalize();
                    faceIndices[0] = DuplicateVertexIfNormalExists(triMesh, faceIndices[0], faceNormal, node.DistributionOfNormals);
                    faceIndices[1] = DuplicateVertexIfNormalExists(triMesh, faceIndices[1], faceNormal, node.DistributionOfNormals);
                    faceIndices[2] = DuplicateVertexIfNormalExists(triMesh, faceIndices[2], faceNormal, node.DistributionOfNormals);
                }

                triMesh.Indices.AddRange(faceIndices);
            }
        }

        /// <summary>
        /// Positions go through ToMeterVector3, while normals use ToVector3 after the transformed
        /// direction is normalized. Every point gets exactly one normal entry, so Normals stays
        /// aligned with Vertices.
        /// </summary>
        private static void AddVerticesFromPolymesh(TriangleMesh triMesh, PolymeshTopology node, Transform transform)
        {
            var points = node.GetPoints();
            var normals = node.GetNormals();
            var uvs = node.GetUVs();

            var vertexNormal = XYZ.Zero;

            // With OnePerFace the polymesh carries a single normal, normals[0], which is shared by
            // all its points.
            if (node.DistributionOfNormals == DistributionOfNormals.OnePerFace)
            {
                vertexNormal = transform.OfVector(normals[0]).Normalize();
            }

            for (var i = 0; i < points.Count; ++i)
            {
                triMesh.Vertices.Add(transform.OfPoint(points[i]).ToMeterVector3());
                switch (node.DistributionOfNormals)
                {
                    case DistributionOfNormals.AtEachPoint:
                        triMesh.Normals.Add(transform.OfVector(normals[i]).Normalize().ToVector3());
                        break;
                    case DistributionOfNormals.OnePerFace:
                        triMesh.Normals.Add(vertexNormal.ToVector3());
                        break;
                    // Any other distribution, OnEachFacet included, stores a zero placeholder;
                    // DuplicateVertexIfNormalExists treats zero as a normal not yet set.
                    default:
                        triMesh.Normals.Add(FileStream.Vector3.zero);
                        break;
                }
                // Optional 
                if (uvs.Count != 0)
                {
                    triMesh.UV.Add(uvs[i].ToVector2());
                }
            }
        }

        /// <summary>
        /// Reuses the vertex if its normal slot still holds the zero placeholder, filling it in;
        /// otherwise it appends a copy of the vertex with the new normal and returns the copy's
        /// index. For example, corner 12 first used by facet A gets A's normal, and facet B
        /// touching 12 gets a new vertex at the end of the list.
        /// </summary>
        private static int DuplicateVertexIfNormalExists(TriangleMesh triMesh,
                                                          int vertexIndex,
                                                          XYZ normal,
                                                          DistributionOfNormals distribution)
        {
            // Vertex can be shared by faces
            // If the normal is already defined for this vertex,
            // it can't be adjusted, we need a new vertex
            if (distribution == DistributionOfNormals.OnEachFacet &&
                triMesh.Normals.Count > vertexIndex && 
                triMesh.Normals[vertexIndex] == FileStream.Vector3.zero)
            {
                triMesh.Normals[vertexIndex] = normal.ToVector3();
                return vertexIndex;
            }

            // Copy vertex, normal and uv to new index
            triMesh.Vertices.Add(triMesh.Vertices[vertexIndex]);
            triMesh.Normals.Add(normal.ToVector3());
            // UV is copied only if the source vertex has one.
            if (triMesh.UV.Count > vertexIndex)
                triMesh.UV.Add(triMesh.UV[vertexIndex]);

            return triMesh.Vertices.Count - 1;
        }
    }
}
