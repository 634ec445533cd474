// Stand-in for Terrain To Mesh's exporter of one terrain: the heightmap as a grid mesh (whole, or one chunk of a
// chunk grid), the splatmap material, basemap textures (diffuse from the terrain layers by their alphamap weights,
// normal from the heights, mask), and the trees and detail instances as positions and scales in terrain space.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace AmazingAssets.TerrainToMesh
{
    public class TerrainToMeshExporter
    {
        private readonly TerrainData terrainData;

        public TerrainToMeshExporter(TerrainData terrainData) { this.terrainData = terrainData; }

        public Mesh ExportMesh(int vertexCountHorizontal, int vertexCountVertical, Normal normal = Normal.CalculateFromHeights, Action<float> progress = null) =>
            ExportMesh(vertexCountHorizontal, vertexCountVertical, 1, 1, 0, 0, true, normal, progress);

        /// <summary>Chunk (positionX, positionY) of a chunkCountX by chunkCountY split of the terrain; in terrain space when
        /// keepTerrainPosition, else from the chunk's corner.</summary>
        public Mesh ExportMesh(int vertexCountHorizontal, int vertexCountVertical, int chunkCountX, int chunkCountY, int positionX, int positionY,
            bool keepTerrainPosition, Normal normal, Action<float> progress)
        {
            int w = Mathf.Max(2, vertexCountHorizontal), h = Mathf.Max(2, vertexCountVertical);
            Vector3 size = terrainData.size;
            Rect area = Chunk(chunkCountX, chunkCountY, positionX, positionY);
            Vector3 origin = keepTerrainPosition ? Vector3.zero : new Vector3(area.x * size.x, 0, area.y * size.z);

            Vector3[] vertices = new Vector3[w * h];
            Vector2[] uv = new Vector2[w * h];
            float[,] heights = new float[h, w];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float u = area.x + area.width * x / (w - 1), v = area.y + area.height * y / (h - 1);
                    heights[y, x] = terrainData.GetInterpolatedHeight(u, v);
                    vertices[y * w + x] = new Vector3(u * size.x, heights[y, x], v * size.z) - origin;
                    uv[y * w + x] = new Vector2(u, v);
                }
                progress?.Invoke((y + 1f) / h);
            }

            int[] triangles = new int[(w - 1) * (h - 1) * 6];
            int t = 0;
            for (int y = 0; y < h - 1; y++)
                for (int x = 0; x < w - 1; x++)
                {
                    int i = y * w + x;
                    triangles[t++] = i; triangles[t++] = i + w; triangles[t++] = i + w + 1;
                    triangles[t++] = i; triangles[t++] = i + w + 1; triangles[t++] = i + 1;
                }

            Mesh mesh = new Mesh { name = terrainData.name, indexFormat = vertices.Length > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16 };
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.normals = Normals(heights, area, normal);
            return mesh;
        }

        public Material ExportSplatmapMaterial(bool holes)
        {
            Material material = new Material(Shader.Find(TerrainToMeshConstants.shaderSplatmap)) { name = terrainData.name + " Splatmap" };
            material.SetTexture("_Control", terrainData.GetAlphamapTexture(0));
            TerrainLayer[] layers = terrainData.terrainLayers;
            for (int i = 0; i < layers.Length; i++)
            {
                material.SetTexture("_Splat" + i, layers[i].diffuseTexture);
                material.SetTextureScale("_Splat" + i, new Vector2(terrainData.size.x / layers[i].tileSize.x, terrainData.size.z / layers[i].tileSize.y));
            }
            if (holes) material.EnableKeyword("_ALPHATEST_ON");
            return material;
        }

        public Texture2D ExportBasemapDiffuseTexture(int resolution, bool holes, bool linear) => ExportBasemapDiffuseTexture(resolution, 1, 1, 0, 0, holes, linear);

        public Texture2D ExportBasemapDiffuseTexture(int resolution, int chunkCountX, int chunkCountY, int positionX, int positionY, bool holes, bool linear)
        {
            Rect area = Chunk(chunkCountX, chunkCountY, positionX, positionY);
            int ar = terrainData.alphamapResolution;
            float[,,] alphamaps = terrainData.GetAlphamaps(0, 0, ar, ar);
            TerrainLayer[] layers = terrainData.terrainLayers;
            return Fill(resolution, "Basemap Diffuse", linear, (u, v) =>
            {
                int ax = Mathf.Clamp((int)(u * ar), 0, ar - 1), ay = Mathf.Clamp((int)(v * ar), 0, ar - 1);
                Color c = new Color(0, 0, 0, 1);
                for (int l = 0; l < layers.Length && l < alphamaps.GetLength(2); l++)
                {
                    Texture2D diffuse = layers[l].diffuseTexture;
                    if (diffuse == null) continue;
                    Color s = diffuse.GetPixelBilinear(u * terrainData.size.x / layers[l].tileSize.x, v * terrainData.size.z / layers[l].tileSize.y);
                    c += s * alphamaps[ay, ax, l];
                }
                c.a = 1;
                return c;
            }, area);
        }

        public Texture2D ExportBasemapNormalTexture(int resolution, bool linear) => ExportBasemapNormalTexture(resolution, 1, 1, 0, 0, linear);

        public Texture2D ExportBasemapNormalTexture(int resolution, int chunkCountX, int chunkCountY, int positionX, int positionY, bool linear)
        {
            Rect area = Chunk(chunkCountX, chunkCountY, positionX, positionY);
            return Fill(resolution, "Basemap Normal", true, (u, v) =>
            {
                Vector3 n = TerrainNormal(u, v);
                return new Color(n.x * 0.5f + 0.5f, n.z * 0.5f + 0.5f, n.y * 0.5f + 0.5f, 1);
            }, area);
        }

        /// <summary>The mask map: metallic (R) 0, occlusion (G) 1, detail (B) 0, smoothness (A) 0: the stand-in's terrain layers hold none of them.</summary>
        public Texture2D ExportBasemapMaskTexture(int resolution, int chunkCountX, int chunkCountY, int positionX, int positionY, bool linear) =>
            Fill(resolution, "Basemap Mask", true, (u, v) => new Color(0, 1, 0, 0), Chunk(chunkCountX, chunkCountY, positionX, positionY));

        /// <summary>The trees by prototype, in the terrain's space, on the exported mesh's surface.</summary>
        public TreePrototypesData[] ExportTreeData(int vertexCountHorizontal, int vertexCountVertical)
        {
            TreePrototype[] prototypes = terrainData.treePrototypes;
            TreePrototypesData[] data = new TreePrototypesData[prototypes.Length];
            for (int p = 0; p < prototypes.Length; p++) data[p] = new TreePrototypesData { prefab = prototypes[p].prefab };
            foreach (TreeInstance tree in terrainData.treeInstances)
            {
                if (tree.prototypeIndex < 0 || tree.prototypeIndex >= data.Length) continue;
                data[tree.prototypeIndex].position.Add(SurfacePoint(tree.position.x, tree.position.z, vertexCountHorizontal, vertexCountVertical));
                data[tree.prototypeIndex].scale.Add(new Vector3(tree.widthScale, tree.heightScale, tree.widthScale));
            }
            return data;
        }

        public DetailPrototypesData[] ExportGrassData(int vertexCountHorizontal, int vertexCountVertical, int chunkCountX, int chunkCountY, int maxInstancesPerCell, float density) =>
            ExportDetails(vertexCountHorizontal, vertexCountVertical, chunkCountX, chunkCountY, maxInstancesPerCell, density, false);

        public DetailPrototypesData[] ExportDetailMeshData(int vertexCountHorizontal, int vertexCountVertical, int chunkCountX, int chunkCountY, int maxInstancesPerCell, float density) =>
            ExportDetails(vertexCountHorizontal, vertexCountVertical, chunkCountX, chunkCountY, maxInstancesPerCell, density, true);

        // Each detail cell holding instances gives min(count, max) * density of them, spread over the cell, scaled
        // between the prototype's min and max sizes by the cell's noise.
        private DetailPrototypesData[] ExportDetails(int w, int h, int chunkCountX, int chunkCountY, int maxInstancesPerCell, float density, bool meshes)
        {
            DetailPrototype[] prototypes = terrainData.detailPrototypes;
            List<DetailPrototypesData> result = new List<DetailPrototypesData>();
            int res = terrainData.detailResolution;
            for (int layer = 0; layer < prototypes.Length; layer++)
            {
                if (prototypes[layer].usePrototypeMesh != meshes) continue;
                DetailPrototypesData data = new DetailPrototypesData { detailPrototype = prototypes[layer] };
                int[,] counts = terrainData.GetDetailLayer(0, 0, res, res, layer);
                for (int y = 0; y < res; y++)
                    for (int x = 0; x < res; x++)
                    {
                        int n = Mathf.RoundToInt(Mathf.Min(counts[y, x], maxInstancesPerCell) * density);
                        for (int i = 0; i < n; i++)
                        {
                            float u = (x + (i + 0.5f) / n) / res, v = (y + 0.5f) / res;
                            float noise = Mathf.PerlinNoise(u * prototypes[layer].noiseSpread * 100f, v * prototypes[layer].noiseSpread * 100f);
                            float width = Mathf.Lerp(prototypes[layer].minWidth, prototypes[layer].maxWidth, noise);
                            data.position.Add(SurfacePoint(u, v, w, h));
                            data.scale.Add(new Vector3(width, Mathf.Lerp(prototypes[layer].minHeight, prototypes[layer].maxHeight, noise), width));
                        }
                    }
                result.Add(data);
            }
            return result.ToArray();
        }

        private Rect Chunk(int chunkCountX, int chunkCountY, int positionX, int positionY)
        {
            chunkCountX = Mathf.Max(1, chunkCountX);
            chunkCountY = Mathf.Max(1, chunkCountY);
            return new Rect((float)Mathf.Clamp(positionX, 0, chunkCountX - 1) / chunkCountX, (float)Mathf.Clamp(positionY, 0, chunkCountY - 1) / chunkCountY, 1f / chunkCountX, 1f / chunkCountY);
        }

        // A point of the exported mesh's surface: the height of the grid triangle's plane under (u, v).
        private Vector3 SurfacePoint(float u, float v, int w, int h)
        {
            float gx = Mathf.Clamp01(u) * (Mathf.Max(2, w) - 1), gy = Mathf.Clamp01(v) * (Mathf.Max(2, h) - 1);
            int x0 = Mathf.Min((int)gx, Mathf.Max(2, w) - 2), y0 = Mathf.Min((int)gy, Mathf.Max(2, h) - 2);
            float fx = gx - x0, fy = gy - y0;
            float H(int x, int y) => terrainData.GetInterpolatedHeight(x / (Mathf.Max(2, w) - 1f), y / (Mathf.Max(2, h) - 1f));
            float height = fx > fy
                ? H(x0, y0) + (H(x0 + 1, y0) - H(x0, y0)) * fx + (H(x0 + 1, y0 + 1) - H(x0 + 1, y0)) * fy
                : H(x0, y0) + (H(x0, y0 + 1) - H(x0, y0)) * fy + (H(x0 + 1, y0 + 1) - H(x0, y0 + 1)) * fx;
            return new Vector3(u * terrainData.size.x, height, v * terrainData.size.z);
        }

        private Vector3 TerrainNormal(float u, float v)
        {
            int res = terrainData.heightmapResolution;
            float d = 1f / (res - 1);
            float dx = terrainData.GetInterpolatedHeight(Mathf.Clamp01(u + d), v) - terrainData.GetInterpolatedHeight(Mathf.Clamp01(u - d), v);
            float dz = terrainData.GetInterpolatedHeight(u, Mathf.Clamp01(v + d)) - terrainData.GetInterpolatedHeight(u, Mathf.Clamp01(v - d));
            return new Vector3(-dx / (2 * d * terrainData.size.x), 1f, -dz / (2 * d * terrainData.size.z)).normalized;
        }

        private Vector3[] Normals(float[,] heights, Rect area, Normal mode)
        {
            int h = heights.GetLength(0), w = heights.GetLength(1);
            float sx = area.width * terrainData.size.x / (w - 1), sz = area.height * terrainData.size.z / (h - 1);
            float At(int x, int y) => heights[Mathf.Clamp(y, 0, h - 1), Mathf.Clamp(x, 0, w - 1)];
            Vector3[] normals = new Vector3[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Vector3 n;
                    switch (mode)
                    {
                        case Normal.Top:
                            n = Vector3.up;
                            break;
                        case Normal.SampledFromHeightmap:
                        case Normal.CalculateFromTerrain:
                            n = TerrainNormal(area.x + area.width * x / (w - 1), area.y + area.height * y / (h - 1));
                            break;
                        case Normal.RecalculateNormalsSobel:
                            float gx = (At(x + 1, y - 1) + 2 * At(x + 1, y) + At(x + 1, y + 1)) - (At(x - 1, y - 1) + 2 * At(x - 1, y) + At(x - 1, y + 1));
                            float gz = (At(x - 1, y + 1) + 2 * At(x, y + 1) + At(x + 1, y + 1)) - (At(x - 1, y - 1) + 2 * At(x, y - 1) + At(x + 1, y - 1));
                            n = new Vector3(-gx / (8 * sx), 1f, -gz / (8 * sz)).normalized;
                            break;
                        default:
                            n = new Vector3(-(At(x + 1, y) - At(x - 1, y)) / (2 * sx), 1f, -(At(x, y + 1) - At(x, y - 1)) / (2 * sz)).normalized;
                            break;
                    }
                    normals[y * w + x] = n;
                }
            return normals;
        }

        private Texture2D Fill(int resolution, string suffix, bool linear, Func<float, float, Color> color, Rect area)
        {
            Texture2D texture = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false, linear) { name = terrainData.name + " " + suffix };
            Color[] pixels = new Color[resolution * resolution];
            for (int y = 0; y < resolution; y++)
                for (int x = 0; x < resolution; x++)
                    pixels[y * resolution + x] = color(area.x + area.width * (x + 0.5f) / resolution, area.y + area.height * (y + 0.5f) / resolution);
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
