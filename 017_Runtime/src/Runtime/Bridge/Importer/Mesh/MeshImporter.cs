/*
 * Builds scene objects for one mesh group. It merges the group's geometry into a single Unity
 * mesh, looks up one material per submesh through the bridge, and post-processes the mesh. It
 * reports the mesh once, then creates one GameObject per instance transform. All instances share
 * that one mesh and material array, and each new object is reported through importedGameObject.
 */
using System.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public class MeshImporterContext : ImporterContext
    {
        public BridgeMeshGroup meshGroup;
        public GameObject rootGameObject;
    }

    public static class MeshImporter
    {

        public static void Import(MeshImporterContext ctx)
        {

            Bridge bridge = ctx.bridge;
            ModelImportSettings settings = bridge.modelImportSettings;
            BridgeMeshGroup meshGroup = ctx.meshGroup;
            Mesh mesh = meshGroup.Mesh.GenerateAsSingleUnityMesh();
            // A group that produces no mesh creates no assets or objects.
            if (mesh == null)
            {
                return;
            }
            // The material array follows SubMeshMaterialIds order, so material i renders submesh
            // i.
            Material[] materials = meshGroup.Mesh.SubMeshMaterialIds
                .Select(bridge.ReadMaterial)
                .ToArray();

            mesh.RecalculateBounds();
            // Tangents are computed here before the optional normal recalculation. When
            // recalculateNormal is on, the tangents therefore derive from the source normals, not
            // the recalculated ones.
            mesh.RecalculateTangents();
            mesh.OptimizeIndexBuffers();
            mesh.OptimizeReorderVertexBuffer();
            mesh.Optimize();

            if (settings.recalculateNormal)
            {
                mesh.RecalculateNormals();
            }

            // The mesh is reported once even though many objects reference it.
            ctx.importedAsset?.Invoke(mesh);

            for (int i = 0; i < meshGroup.MeshInstances.Count; i++)
            {
                GameObject go = new GameObject(
                    $"{meshGroup.Mesh.MeshId}_{i}");
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterials = materials;
                if (ctx.bridge.modelImportSettings.addCollider)
                {
                    go.AddComponent<MeshCollider>();
                }
                // Position is taken from the matrix's fourth column, while rotation and lossyScale
                // are decomposed from the same matrix. Object names are MeshId_index, such as
                // "wall_0" and "wall_1".
                go.transform.SetPositionAndRotation(
                    new Vector3(
                        meshGroup.MeshInstances[i].Matrix[0, 3],
                        meshGroup.MeshInstances[i].Matrix[1, 3],
                        meshGroup.MeshInstances[i].Matrix[2, 3]),
                    meshGroup.MeshInstances[i].Matrix.rotation
                );
                go.transform.localScale = meshGroup.MeshInstances[i].Matrix.lossyScale;
                ctx.importedGameObject?.Invoke(go);
            }
        }
    }
}
