/*
 * Bakes mesh instances into world-space vertex buffers grouped by layer set, and writes them as
 * chunks under 65000 vertices each. MergeMeshesByLayers drives MergeAndWriteMeshesForLayer per
 * layer set. That method fills a reused holder mesh and flushes it through SplitAndWriteMeshes,
 * which offsets vertices by material, recomputes normals, splits the mesh and writes packed
 * arrays. The static meshCounter and lastInstanceId are shared by every call, so Split and the
 * registration it triggers depend on sequential use. DoubleFacing and ShiftToCenter are separate
 * per-mesh edits.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;
using System;
using WelmeTor.Format.Optimizer.Meta;


namespace WelmeTor.Format.Optimizer.Transformer
{
    public class UnityMeshTransformer
    {
        /// <summary>
        /// Incremented before each chunk Split produces; its value is the chunk id passed to
        /// VertexLookUp.RegisterMesh.
        /// </summary>
        private static int meshCounter = 0;
        /// <summary>
        /// Reset to -1 at each chunk start, so the first new vertex of a chunk registers unless its
        /// own instanceId is -1.
        /// </summary>
        private static int lastInstanceId = -1;

        /// <summary>
        /// indexMap maps original vertex index to chunk index, so vertices shared between faces are
        /// copied once per chunk. When registerMesh is set, each run of newly added vertices with
        /// the same instanceId is registered once at the position of its first vertex.
        /// </summary>
        private static void AddFace(IDictionary<int, int> indexMap, Mesh originalMesh, Mesh mesh, int materialId,
            Face face, bool registerMesh = false)
        {
            int key0;
            if (indexMap.ContainsKey(face.Index0))
            {
                key0 = indexMap[face.Index0];
            }
            else
            {
                // The new index equals the current count because the vertex is appended right
                // after.
                indexMap[face.Index0] = mesh.Vertices.Count;
                key0 = mesh.Vertices.Count;
                int instanceId = originalMesh.Vertices[face.Index0].instanceId;

                if (instanceId != lastInstanceId && registerMesh)
                {
                    VertexLookUp.RegisterMesh(meshCounter, mesh.Vertices.Count, instanceId);
                    lastInstanceId = instanceId;
                }

                mesh.Vertices.Add(originalMesh.Vertices[face.Index0]);
            }

            int key1;
            if (indexMap.ContainsKey(face.Index1))
            {
                key1 = indexMap[face.Index1];
            }
            else
            {
                indexMap[face.Index1] = mesh.Vertices.Count;
                key1 = mesh.Vertices.Count;
                int instanceId = originalMesh.Vertices[face.Index1].instanceId;

                if (instanceId != lastInstanceId && registerMesh)
                {
                    VertexLookUp.RegisterMesh(meshCounter, mesh.Vertices.Count, instanceId);
                    lastInstanceId = instanceId;
                }

                mesh.Vertices.Add(originalMesh.Vertices[face.Index1]);
            }

            int key2;
            if (indexMap.ContainsKey(face.Index2))
            {
                key2 = indexMap[face.Index2];
            }
            else
            {
                indexMap[face.Index2] = mesh.Vertices.Count;
                key2 = mesh.Vertices.Count;
                int instanceId = originalMesh.Vertices[face.Index2].instanceId;

                if (instanceId != lastInstanceId && registerMesh)
                {
                    VertexLookUp.RegisterMesh(meshCounter, mesh.Vertices.Count, instanceId);
                    lastInstanceId = instanceId;
                }

                mesh.Vertices.Add(originalMesh.Vertices[face.Index2]);
            }


            if (!mesh.FacesByMaterial.ContainsKey(materialId))
            {
                mesh.FacesByMaterial[materialId] = new List<Face>();
            }

            mesh.FacesByMaterial[materialId].Add(new Face(key0, key1, key2));
        }

        /// <summary>
        /// Lazy iterator: the counter updates and any registrations happen only as the caller
        /// enumerates, in chunk order.
        /// </summary>
        public static IEnumerable<Mesh> Split(Mesh originalMesh, bool registerMesh = false)
        {
            IDictionary<int, int> indexMap = new Dictionary<int, int>();
            meshCounter++;
            lastInstanceId = -1;

            // Every chunk shares the same Instances list as the original mesh.
            Mesh mesh = new Mesh {Instances = originalMesh.Instances};
            foreach (KeyValuePair<int, List<Face>> facesByMaterial in originalMesh.FacesByMaterial)
            {
                foreach (Face face in facesByMaterial.Value)
                {
                    // Assumes the worst case of three new vertices per face. Example: at 64998
                    // vertices, a face could reach 65001, so the current chunk is yielded first
                    // and a new one begins.
                    if (mesh.Vertices.Count + 3 > 65000)
                    {
                        yield return mesh;
                        // A fresh indexMap means vertices shared across the chunk boundary are
                        // copied again into the new chunk.
                        indexMap = new Dictionary<int, int>();
                        meshCounter++;
                        lastInstanceId = -1;
                        mesh = new Mesh {Instances = originalMesh.Instances};
                    }

                    AddFace(indexMap, originalMesh, mesh, facesByMaterial.Key, face, registerMesh);
                }
            }

            // The last chunk is yielded even when empty, so a mesh with no faces still produces
            // one chunk.
            yield return mesh;
        }

        /// <summary>
        /// A negative limit disables the size check; otherwise only meshes with at most limit faces
        /// in total are doubled.
        /// </summary>
        public static void DoubleFacing(Mesh mesh, int limit)
        {
            if (limit >= 0 && mesh.FacesByMaterial.Sum(f => f.Value.Count) > limit)
            {
                return;
            }

            // Each face gets three appended vertices taken in the order Index0, Index2, Index1,
            // which reverses the winding of the added back face.
            foreach (KeyValuePair<int, List<Face>> facesByMaterial in mesh.FacesByMaterial)
            {
                List<Face> allFaces = new List<Face>();
                foreach (Face face in facesByMaterial.Value)
                {
                    int newIndex0 = mesh.Vertices.Count;
                    mesh.Vertices.Add(mesh.Vertices[face.Index0]);
                    int newIndex1 = mesh.Vertices.Count;
                    mesh.Vertices.Add(mesh.Vertices[face.Index2]);
                    int newIndex2 = mesh.Vertices.Count;
                    mesh.Vertices.Add(mesh.Vertices[face.Index1]);
                    allFaces.Add(new Face(newIndex0, newIndex1, newIndex2));
                }

                // New faces are collected separately and appended afterwards because the inner
                // loop enumerates this same list.
                mesh.FacesByMaterial[facesByMaterial.Key].AddRange(allFaces);
            }
        }

        /// <summary>
        /// Each vertex takes the material id of the first face, in dictionary order, that uses it.
        /// Zero means unset, so a vertex first claimed by material 0 can be taken over by a later
        /// material. Vertices used by no face keep 0.
        /// </summary>
        public static void ResolveZFighting(Mesh mesh)
        {
            int[] materialIdByVertexIndex = new int[mesh.Vertices.Count];
            foreach (KeyValuePair<int, List<Face>> facesByMaterial in mesh.FacesByMaterial)
            {
                foreach (Face face in facesByMaterial.Value)
                {
                    if (materialIdByVertexIndex[face.Index0] == 0)
                    {
                        materialIdByVertexIndex[face.Index0] = facesByMaterial.Key;
                    }

                    if (materialIdByVertexIndex[face.Index1] == 0)
                    {
                        materialIdByVertexIndex[face.Index1] = facesByMaterial.Key;
                    }

                    if (materialIdByVertexIndex[face.Index2] == 0)
                    {
                        materialIdByVertexIndex[face.Index2] = facesByMaterial.Key;
                    }
                }
            }

            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // For a non-negative id each value lies in [0, 0.001). Example: id 1 gives about
                // 0.00056, 0.00056 and 0.00096; id 0 gives zeros.
                mesh.Vertices[i].ResolveZFighting(materialIdByVertexIndex[i] * 2.73356f % 0.001f,
                    materialIdByVertexIndex[i] * 3.23256f % 0.001f, materialIdByVertexIndex[i] * 2.53296f % 0.001f);
            }
        }

        public static void ShiftToCenter(Mesh mesh, Vector3 translation)
        {
            // Adds the translation to the [row,3] entries of rows 0–2 of each instance's
            // Transform.
            foreach (MeshInstance instance in mesh.Instances)
            {
                Transform transform = instance.Transform;
                transform[0, 3] += translation.X;
                transform[1, 3] += translation.Y;
                transform[2, 3] += translation.Z;
            }
        }

        /// <summary>
        /// Writes the layer count, each layer's name (prefixed with its Id when
        /// IsValidMergedProject holds) and visibility, and an int chunk count. The count starts as
        /// a placeholder and is back-patched after all chunks for this layer set are written.
        /// </summary>
        public static void MergeAndWriteMeshesForLayer(Document document,
            KeyValuePair<LayerSet, List<ulong>> layerSet,
            BinaryWriter writer, Mesh holderMesh)
        {
            writer.Write(layerSet.Key.GetLayers().Count);
            foreach (KeyValuePair<string, Layer> layer in layerSet.Key.GetLayers()){
                if (LayerLookUpWriter.IsValidMergedProject())
                {
                    writer.Write(layer.Value.Id.ToString() + " " + layer.Value.Name);
                } else
                {
                    writer.Write(layer.Value.Name);
                }
                writer.Write(layer.Value.Visibility);
            }

            // Position of the placeholder, kept so the real count can be written after the chunks.
            long splittedMeshOffset = writer.BaseStream.Position;
            writer.Write(0);

            int splittedMeshCount = 0;
            // The holder is reused across layer sets and must be emptied before each set.
            holderMesh.Vertices.Clear();
            holderMesh.FacesByMaterial.Clear();
            holderMesh.Instances.Clear();

            int totalSplitedCount = 0;
            foreach (ulong key in layerSet.Value)
            {
                // Inverse of the key encoding in Layers.GetLayerMap.
                int meshId = (int) (key / Layers.MeshShift);
                int instanceId = (int) (key % Layers.MeshShift);

                Mesh mesh = document.Meshes[meshId];

                // Flushes the holder before it would pass 100,000,000 vertices, so one layer set
                // can produce several flush batches.
                if (holderMesh.Vertices.Count + mesh.Vertices.Count > 100000000)
                {
                    SplitAndWriteMeshes(holderMesh, writer, out totalSplitedCount);
                    splittedMeshCount += totalSplitedCount;
                    holderMesh.Vertices.Clear();
                    holderMesh.FacesByMaterial.Clear();
                    holderMesh.Instances.Clear();
                    GC.Collect();
                }

                // Face indices of this instance are rebased by the holder's vertex count before it
                // was appended.
                int offset = holderMesh.Vertices.Count;

                try
                {
                    foreach (Vertex vertex in mesh.Vertices)
                    {
                        Vertex newVertex = mesh.Instances[instanceId].Transform * vertex;
                        // The instance's GroupId replaces the vertex's instanceId; AddFace later
                        // registers runs of this value.
                        newVertex.instanceId = mesh.Instances[instanceId].GroupId;
                        holderMesh.Vertices.Add(newVertex);
                    }

                    foreach (KeyValuePair<int, List<Face>> facesByMaterial in mesh.FacesByMaterial)
                    {
                        if (!holderMesh.FacesByMaterial.ContainsKey(facesByMaterial.Key))
                        {
                            holderMesh.FacesByMaterial[facesByMaterial.Key] = new List<Face>();
                        }

                        try
                        {
                            foreach (Face face in facesByMaterial.Value)
                            {
                                // When the transform reports that it needs a normal flip, Index1
                                // and Index2 are swapped, reversing the winding.
                                if (mesh.Instances[instanceId].Transform.DoesMatrixNeedNormalFlip())
                                {
                                    holderMesh.FacesByMaterial[facesByMaterial.Key]
                                        .Add(new Face(face.Index0 + offset,
                                            face.Index2 + offset,
                                            face.Index1 + offset));
                                }
                                else
                                {
                                    holderMesh.FacesByMaterial[facesByMaterial.Key]
                                        .Add(new Face(face.Index0 + offset,
                                            face.Index1 + offset,
                                            face.Index2 + offset));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure here is logged, and faces already added for this material
                            // stay in the holder.
                            Console.WriteLine(e.ToString());
                            Console.WriteLine(String.Format("Unable to add Faces for [{0}] and current count of mesh.FacesByMaterial[facesByMaterial.Key] is [{1}].", facesByMaterial.Key, holderMesh.FacesByMaterial[facesByMaterial.Key].Count));
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    Console.WriteLine(String.Format("Unable to add Vertex at offset [{0}] and current count of mesh.Vertices is [{1}].", offset, holderMesh.Vertices.Count));
                    // On a vertex failure, this instance's vertices are removed back to offset and
                    // the loop moves to the next key.
                    while (holderMesh.Vertices.Count > offset)
                    {
                        holderMesh.Vertices.RemoveAt(holderMesh.Vertices.Count - 1);
                    }
                    continue;
                }
            }

            // The final flush always runs, so an empty holder still writes one empty chunk and
            // counts it.
            SplitAndWriteMeshes(holderMesh, writer, out totalSplitedCount);
            splittedMeshCount += totalSplitedCount;
            holderMesh.Vertices.Clear();
            holderMesh.FacesByMaterial.Clear();
            holderMesh.Instances.Clear();
            GC.Collect();
            long currentPosition = writer.BaseStream.Position;
            // Back-patch the chunk count, then return to the end so later writes continue after
            // the chunks.
            writer.BaseStream.Seek(splittedMeshOffset, SeekOrigin.Begin);
            writer.Write(splittedMeshCount);
            writer.BaseStream.Seek(currentPosition, SeekOrigin.Begin);
            writer.Flush();
        }

        /// <summary>
        /// Per chunk it writes the vertex count and material count, then 8 floats per vertex
        /// (position, normal, UV). Then, for each material, it writes the id, face count and 3 ints
        /// per face. splitedCount is the number of chunks written.
        /// </summary>
        public static void SplitAndWriteMeshes(Mesh mergedMesh, BinaryWriter writer, out int splitedCount)
        {
            ResolveZFighting(mergedMesh);
            mergedMesh.RecalculateNormals();
            // registerMesh is true here, so VertexLookUp entries are recorded as the loop below
            // enumerates the chunks.
            IEnumerable<Mesh> result = Split(mergedMesh, registerMesh: true);
            splitedCount = 0;

            foreach (Mesh newMesh in result)
            {
                writer.Write(newMesh.Vertices.Count);
                writer.Write(newMesh.FacesByMaterial.Count);

                // Example: a chunk of 1000 vertices packs into 8000 floats.
                int stride = 8;
                float[] vertices = new float[newMesh.Vertices.Count * stride];
                for (int i = 0; i < newMesh.Vertices.Count; ++i)
                {
                    vertices[i * stride] = newMesh.Vertices[i].Position.X;
                    vertices[i * stride + 1] = newMesh.Vertices[i].Position.Y;
                    vertices[i * stride + 2] = newMesh.Vertices[i].Position.Z;
                    vertices[i * stride + 3] = newMesh.Vertices[i].Normal.X;
                    vertices[i * stride + 4] = newMesh.Vertices[i].Normal.Y;
                    vertices[i * stride + 5] = newMesh.Vertices[i].Normal.Z;
                    vertices[i * stride + 6] = newMesh.Vertices[i].UV.X;
                    vertices[i * stride + 7] = newMesh.Vertices[i].UV.Y;
                }

                FastArraySerializer.AsByteArray(vertices, writer.Write);
                writer.Flush();

                foreach (KeyValuePair<int, List<Face>> f in newMesh.FacesByMaterial)
                {
                    writer.Write(f.Key);
                    writer.Write(f.Value.Count);

                    int[] faces = new int[f.Value.Count * 3];
                    int idx = 0;

                    foreach (Face face in f.Value)
                    {
                        faces[idx] = face.Index0;
                        faces[idx + 1] = face.Index1;
                        faces[idx + 2] = face.Index2;
                        idx += 3;
                    }

                    FastArraySerializer.AsByteArray(faces, writer.Write);

                    writer.Flush();
                }

                ++splitedCount;
            }
        }

        /// <summary>
        /// Writes the layer-set count, then each set in dictionary order. meshCounter is reset so
        /// chunk ids in this output start at 1.
        /// </summary>
        public static void MergeMeshesByLayers(Document document, Dictionary<LayerSet, List<ulong>> layerMap,
            BinaryWriter writer)
        {
            writer.Write(layerMap.Count);
            meshCounter = 0;
            Mesh holderMesh = new Mesh();
            foreach (KeyValuePair<LayerSet, List<ulong>> layerSet in layerMap)
            {
                MergeAndWriteMeshesForLayer(document, layerSet, writer, holderMesh);
            }
        }
    }
}
