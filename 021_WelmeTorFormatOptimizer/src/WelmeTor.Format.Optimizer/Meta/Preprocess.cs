/*
 * Orders a document's meshes by cost and groups them by category.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Optimizer.Meta
{
    public class Preprocess
    {
        private class MeshComparer : IComparer<Mesh>
        {
            public int Compare(Mesh x, Mesh y)
            {
                if (x != null && y != null)
                {
                    // Ascending by vertex count times instance count. A mesh with 100 vertices and
                    // 3 instances (300) sorts before one with 50 and 10 (500).
                    return x.Vertices.Count * x.Instances.Count - y.Vertices.Count * y.Instances.Count;
                }

                // If either mesh is null, the pair counts as equal.
                return 0;
            }
        }
        public static void SortMeshList(Document document)
        {
            document?.Meshes.Sort(new MeshComparer());
        }
        public static Dictionary<string, List<Mesh>> SortMeshListByCategory(Document document)
        {
            if (document == null)
            {
                return null;
            }
            // Each list keeps the meshes in their order within the document.
            var categories = new Dictionary<string, List<Mesh>>();
            foreach (var mesh in document.Meshes)
            {
                if (!categories.ContainsKey(mesh.Category))
                {
                    categories[mesh.Category] = new List<Mesh>();
                }

                categories[mesh.Category].Add(mesh);
            }

            return categories;
        }
    }
}
