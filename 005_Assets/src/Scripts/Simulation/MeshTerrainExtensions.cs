/*
 * Converts a mesh, optionally cut down to chosen submeshes, into Unity terrain data. ToTerrainData
 * first calls ExtractSubmesh, then puts the result on a temporary GameObject with a MeshCollider.
 * It casts one downward ray per heightmap sample across the mesh bounds to fill the heights and
 * the holes mask. The temporary object is destroyed before the terrain data is returned.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MeshTerrainExtensions {
    public static Mesh ExtractSubmesh(
         this Mesh mesh,
         List<int> submeshIndices = null) {
        // Without indices the input mesh itself is returned, not a copy, so ToTerrainData samples
        // the whole mesh.
        Mesh newMesh = mesh;

        if (submeshIndices != null && submeshIndices.Count > 0) {
            // Get triangles from desired submeshes
            var triangles = new List<int>();

            foreach (var submeshIndex in submeshIndices) {
                triangles.AddRange(mesh.GetTriangles(submeshIndex));
            }

            // Maps each original vertex index to a compact new index in first-seen order. For
            // triangles 5,2,5 the new vertices are v5,v2 and the indices 0,1,0, so vertices no
            // chosen submesh uses are dropped.
            var oldToNewIndex = new Dictionary<int, int>();
            var oldVertices = mesh.vertices;
            var newVertices = new List<Vector3>();
            var newTriangles = new List<int>();

            // Track duplicates and populate vertex and triangle data
            foreach (var oldIndex in triangles) {
                int newIndex;
                if (!oldToNewIndex.TryGetValue(oldIndex, out newIndex)) {
                    oldToNewIndex[oldIndex] = newVertices.Count;
                    newIndex = newVertices.Count;

                    newVertices.Add(oldVertices[oldIndex]);
                }

                newTriangles.Add(newIndex);
            }

            // Only positions carry over, and vertex counts above 65535 switch to 32-bit indices.
            // Normals, tangents and bounds are rebuilt below, and the bounds drive ToTerrainData.
            newMesh = new Mesh {
                name = mesh.name,
                indexFormat = newVertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
                vertices = newVertices.ToArray(),
                triangles = newTriangles.ToArray()
            };

            // Recalculate mesh properties
            newMesh.RecalculateNormals();
            newMesh.RecalculateTangents();
            newMesh.RecalculateBounds();
        }

        return newMesh;
    }

    public static TerrainData ToTerrainData(
         this Mesh mesh,
         int resolution = 512,
         List<int> submeshIndices = null) {
        // Extract submeshes into a new, temporary object
        var tempMesh = ExtractSubmesh(mesh, submeshIndices);

        // Create a temporary object for the preprocessed mesh and add components
        var tempObject = new GameObject();

        tempObject
            .AddComponent<MeshFilter>()
            .sharedMesh = tempMesh;

        // The collider lets each sample ray test against this mesh alone.
        var tempObjectMeshCollider = tempObject
            .AddComponent<MeshCollider>();

        // Extract the mesh bounds
        var bounds = tempMesh.bounds;

        // Initialize the temporary terrain layer - Unity seems to require at least 1 terrain layer
        var tempLayer = new TerrainLayer();

        // Initialize the terrain data
        var tempTerrain = new TerrainData {
            heightmapResolution = resolution,
            size = bounds.size,
            name = tempMesh.name,
            alphamapResolution = resolution,
            terrainLayers = new[] { tempLayer }
        };

        // Extract the heightmap data
        var heights = new float[tempTerrain.heightmapResolution, tempTerrain.heightmapResolution];
        var holes = new bool[tempTerrain.holesResolution, tempTerrain.holesResolution];

        // Rays start a full bounds height above the top and point straight down, so the first hit
        // is the highest surface at that x,z.
        var raycastStart = new Ray(new Vector3(bounds.min.x, bounds.max.y + bounds.size.y, bounds.min.z), -Vector3.up);
        var raycastPosition = raycastStart.origin;

        // Multiplying by the reciprocal avoids a division per sample
        var boundsHeightDividend = 1f / bounds.size.y;

        var heightsLength0 = heights.GetLength(0);
        var heightsLength1 = heights.GetLength(1);

        // Each step is the size divided by the sample count minus one, so the last sample lands on
        // the max edge. For example, 513 samples over 100 units gives steps of 100/512 ≈ 0.195.
        var terrainStep = new Vector2(bounds.size.x / (heightsLength1 - 1), bounds.size.z / (heightsLength0 - 1));

        for (int i = 0; i < heightsLength0; i++) {
            for (int j = 0; j < heightsLength1; j++) {
                // Assume that terrain will not be created here by default
                var height = 0f;
                var hole = false;

                if (tempObjectMeshCollider.Raycast(raycastStart, out var hitInfo, float.MaxValue)) {
                    // Scales the hit into 0..1 of the bounds height, so a hit at min.y plus half
                    // the size gives 0.5. Hits mark true in holes, while misses keep height 0 and
                    // false.
                    height = (hitInfo.point.y - bounds.min.y) * boundsHeightDividend;
                    hole = true;
                }

                if (height < 0f) {
                    height = 0f;
                }

                heights[i, j] = height;
                // Skips samples outside the holes array, which can be smaller than the heightmap.
                if (i < holes.GetLength(0) && j < holes.GetLength(1)) {
                    holes[i, j] = hole;
                }

                raycastPosition.x += terrainStep[0];
                raycastStart.origin = raycastPosition;
            }

            // Each row advances one step along z and resets x to the min edge.
            raycastPosition.z += terrainStep[1];

            raycastPosition.x = bounds.min.x;
            raycastStart.origin = raycastPosition;
        }

        tempTerrain.SetHeights(0, 0, heights);
        tempTerrain.SetHoles(0, 0, holes);

        Object.DestroyImmediate(tempObject);

        return tempTerrain;
    }
}
