/*
 * Serializes mesh geometry, inspection instances and prefabs into a BinaryWriter as
 * length-prefixed blocks. Where a count is only known after writing, a zero placeholder is written
 * and then patched by seeking back. Because of that, the underlying stream must support Position
 * and Seek. Instance keys in the layer map pack a mesh index and an instance index into one ulong,
 * split here with Layers.MeshShift.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeTor.Format.Optimizer.Meta;
using WelmeTor.Format.Optimizer.Transformer;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;

namespace WelmeTor.Format.Optimizer.Cache
{
    public class UnityMeshCacheWriter
    {
        /// <summary>
        /// Layout: mesh count, then for each mesh a submesh count followed by each submesh's vertex
        /// count, material count, vertex floats, and per material its key, face count and face
        /// indices.
        /// </summary>
        public static void CacheUnityMesh(Document document, BinaryWriter writer)
        {
            writer.Write(document.Meshes.Count);
            foreach (var mesh in document.Meshes)
            {
                var submeshes = UnityMeshTransformer.Split(mesh, false);
                var totalSizePos = writer.BaseStream.Position;
                // This placeholder is overwritten after the loop with the submesh count. Its
                // position is saved first so the seek can find it.
                writer.Write(0);
                var totalSize = 0;
                foreach (var smesh in submeshes)
                {
                    writer.Write(smesh.Vertices.Count);
                    writer.Write(smesh.FacesByMaterial.Count);
                    // Each vertex packs into 8 floats: position xyz, normal xyz, uv xy. Vertex i
                    // starts at i * 8, so vertex 2 fills slots 16 to 23.
                    var vertices = new float[smesh.Vertices.Count * 8];
                    for (int i = 0; i < smesh.Vertices.Count; i++)
                    {
                        vertices[i * 8] = smesh.Vertices[i].Position.X;
                        vertices[i * 8 + 1] = smesh.Vertices[i].Position.Y;
                        vertices[i * 8 + 2] = smesh.Vertices[i].Position.Z;

                        vertices[i * 8 + 3] = smesh.Vertices[i].Normal.X;
                        vertices[i * 8 + 4] = smesh.Vertices[i].Normal.Y;
                        vertices[i * 8 + 5] = smesh.Vertices[i].Normal.Z;

                        vertices[i * 8 + 6] = smesh.Vertices[i].UV.X;
                        vertices[i * 8 + 7] = smesh.Vertices[i].UV.Y;
                    }

                    FastArraySerializer.AsByteArray(vertices, writer.Write);

                    foreach (var keyValue in smesh.FacesByMaterial)
                    {
                        writer.Write(keyValue.Key);
                        writer.Write(keyValue.Value.Count);
                        
                        // Three indices per triangle, stored back to back. Two faces give six
                        // ints: 0-2 for the first face, 3-5 for the second.
                        var faces = new int[keyValue.Value.Count * 3];
                        var index = 0;
                        foreach (var face in keyValue.Value)
                        {
                            faces[index] = face.Index0;
                            faces[index + 1] = face.Index1;
                            faces[index + 2] = face.Index2;
                            index += 3;
                        }

                        FastArraySerializer.AsByteArray(faces, writer.Write);
                    }

                    ++totalSize;
                }

                // The current end is saved, the count is patched into the placeholder, and the
                // stream returns to the end so later writes append rather than overwrite.
                var curPos = writer.BaseStream.Position;
                writer.BaseStream.Seek(totalSizePos, SeekOrigin.Begin);
                writer.Write(totalSize);
                writer.BaseStream.Seek(curPos, SeekOrigin.Begin);
            }
        }

        public static void CacheUnityInspectionMeshInstance(Document document, Dictionary<LayerSet, List<ulong>> layerMap, BinaryWriter writer)
        {
            writer.Write(layerMap.Count);

            foreach (var pair in layerMap)
            {
                writer.Write(pair.Key.GetLayers().Count);
                foreach (var layer in pair.Key.GetLayers())
                {
                    // Write the layer name
                    if (LayerLookUpWriter.IsValidMergedProject())
                    {
                        // When more than one project manifest is registered, the layer's Id is
                        // prefixed to its name. This keeps same-named layers from different
                        // projects apart.
                        writer.Write(layer.Value.Id.ToString() + " " + layer.Value.Name);
                    }
                    else
                    {
                        writer.Write(layer.Value.Name);
                    }

                    writer.Write(layer.Value.Visibility);
                }

                writer.Write(pair.Value.Count);
                foreach (var instance in pair.Value)
                {
                    // Division gives the mesh index and the remainder gives the instance index.
                    // With shift S, key 3*S + 7 gives mesh 3, instance 7.
                    var meshIndex = (int) (instance / Layers.MeshShift);
                    var instanceIndex = (int) (instance % Layers.MeshShift);

                    writer.Write(meshIndex);

                    var meshInstance = document.Meshes[meshIndex].Instances[instanceIndex];

                    writer.Write(meshInstance.GroupId);

                    // Per instance, 12 floats follow the mesh index and group id: translation,
                    // look rotation, up vector and scale, each as xyz.
                    Vector3 translation = default(Vector3), rotation = default(Vector3), scale = default(Vector3), up = default(Vector3);
                    meshInstance.Transform.ExtractPosition(out translation);
                    meshInstance.Transform.ExtractLookRotation(out rotation, out up);

                    meshInstance.Transform.ExtractScale(out scale);

                    writer.Write(translation.X);
                    writer.Write(translation.Y);
                    writer.Write(translation.Z);

                    writer.Write(rotation.X);
                    writer.Write(rotation.Y);
                    writer.Write(rotation.Z);

                    writer.Write(up.X);
                    writer.Write(up.Y);
                    writer.Write(up.Z);

                    writer.Write(scale.X);
                    writer.Write(scale.Y);
                    writer.Write(scale.Z);
                }
            }
        }

        /// <summary>
        /// Returns 1 so the Sum in the overload below counts the prefabs as it writes them.
        /// </summary>
        public static int CachePrefab(Prefab prefab, BinaryWriter writer)
        {
            prefab.WriteData(writer, false);
            return 1;
        }

        public static void CachePrefab(Document document, BinaryWriter writer)
        {
            var btotalPos = writer.BaseStream.Position;
            // A count placeholder, patched after all prefabs are written. Sum runs the lambda once
            // per prefab, in list order, so each write happens exactly once.
            writer.Write(0);
            var btotalCount = 0;

            btotalCount = document.Prefabs.Sum((p) =>
            {
                return CachePrefab(p, writer);
            });

            var bcurPos = writer.BaseStream.Position;
            writer.BaseStream.Seek(btotalPos, SeekOrigin.Begin);
            writer.Write(btotalCount);
            writer.BaseStream.Seek(bcurPos, SeekOrigin.Begin);
        }
    }
}
