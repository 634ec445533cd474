// Stand-in for the Navisworks COM API and its bridge (Autodesk.Navisworks.Api.ComApi,
// Autodesk.Navisworks.Api.Interop.ComApi): paths, fragments whose GenerateSimplePrimitives hands each triangle to the
// caller's InwSimplePrimitivesCB, local-to-world matrices and appearances. COM arrays are 1-based.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace Autodesk.Navisworks.Api.ComApi
{
    public static class ComApiBridge
    {
        public static InwOaPath ToInwOaPath(ModelItem item) => new InwOaPath(item);

        public static ModelItem ToModelItem(InwOaPath path) => path.Item;
    }
}

namespace Autodesk.Navisworks.Api.Interop.ComApi
{
    public enum nwEVertexProperty { eNORMAL = 1, eCOLOR = 2, eTEX_COORD = 4 }

    public interface InwSimplePrimitivesCB
    {
        void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3);
        void Line(InwSimpleVertex v1, InwSimpleVertex v2);
        void Point(InwSimpleVertex v1);
        void SnapPoint(InwSimpleVertex v1);
    }

    public class InwSimpleVertex
    {
        internal InwSimpleVertex(float[] coord, float[] normal, float[] texCoord)
        {
            this.coord = ComArray(coord);
            this.normal = ComArray(normal);
            tex_coord = ComArray(texCoord);
        }

        public object coord { get; }
        public object normal { get; }
        public object tex_coord { get; }

        internal static Array ComArray<T>(T[] values)
        {
            Array array = Array.CreateInstance(typeof(T), new[] { values.Length }, new[] { 1 });
            for (int i = 0; i < values.Length; i++) array.SetValue(values[i], i + 1);
            return array;
        }
    }

    public class InwOaPath
    {
        internal InwOaPath(ModelItem item) { Item = item; }

        internal ModelItem Item { get; }

        public InwFragmentsColl Fragments() => new InwFragmentsColl(Item.Fragments);
    }

    public class InwFragmentsColl : IEnumerable
    {
        private readonly List<InwOaFragment3> fragments;

        internal InwFragmentsColl(List<InwOaFragment3> fragments) { this.fragments = fragments; }

        public int Count => fragments.Count;

        public IEnumerator GetEnumerator() => fragments.GetEnumerator();
    }

    public class InwLTransform3f3
    {
        internal InwLTransform3f3(double[] matrix) { Matrix = InwSimpleVertex.ComArray(matrix); }

        /// <summary>16 values, row by row, translation in the fourth row (13, 14, 15).</summary>
        public object Matrix { get; }
    }

    /// <summary>One piece of an item's geometry: triangles in local coordinates, placed by a local-to-world matrix.</summary>
    public class InwOaFragment3
    {
        private readonly List<float[]> positions = new List<float[]>();
        private readonly List<float[]> normals = new List<float[]>();
        private readonly List<float[]> uvs = new List<float[]>();
        private readonly List<int[]> triangles = new List<int[]>();
        private readonly double[] localToWorld;
        private readonly float[] appearance;

        /// <param name="owner">The model item the fragment draws.</param>
        /// <param name="localToWorld">16 values, row by row, translation in the fourth row.</param>
        /// <param name="appearance">Ambient, diffuse, specular, emissive RGB, shininess, transparency.</param>
        public InwOaFragment3(ModelItem owner, double[] localToWorld, float[] appearance)
        {
            path = new InwOaPath(owner);
            this.localToWorld = localToWorld;
            this.appearance = appearance;
            owner.Fragments.Add(this);
        }

        public InwOaPath path { get; }

        public object Appearance => InwSimpleVertex.ComArray(appearance);

        public nwEVertexProperty VertexProps => nwEVertexProperty.eNORMAL | nwEVertexProperty.eTEX_COORD;

        public int AddVertex(float[] position, float[] normal, float[] uv)
        {
            positions.Add(position);
            normals.Add(normal);
            uvs.Add(uv);
            return positions.Count - 1;
        }

        public void AddTriangle(int a, int b, int c) => triangles.Add(new[] { a, b, c });

        public InwLTransform3f3 GetLocalToWorldMatrix() => new InwLTransform3f3(localToWorld);

        public void GenerateSimplePrimitives(nwEVertexProperty props, InwSimplePrimitivesCB callback)
        {
            foreach (int[] t in triangles)
                callback.Triangle(Vertex(t[0], props), Vertex(t[1], props), Vertex(t[2], props));
        }

        private InwSimpleVertex Vertex(int i, nwEVertexProperty props)
        {
            return new InwSimpleVertex(positions[i],
                (props & nwEVertexProperty.eNORMAL) != 0 ? normals[i] : new float[3],
                (props & nwEVertexProperty.eTEX_COORD) != 0 ? uvs[i] : new float[2]);
        }

        internal IEnumerable<double[]> WorldPoints()
        {
            double[] m = localToWorld;
            foreach (float[] p in positions)
                yield return new[]
                {
                    p[0] * m[0] + p[1] * m[4] + p[2] * m[8] + m[12],
                    p[0] * m[1] + p[1] * m[5] + p[2] * m[9] + m[13],
                    p[0] * m[2] + p[1] * m[6] + p[2] * m[10] + m[14],
                };
        }
    }
}
