// Stand-in for Rhino.Geometry.Mesh of RhinoCommon and the geometry base classes: a mesh's vertices, normals, texture
// coordinates and faces (triangles and quads; a triangle repeats its third index), and block instance geometry.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public enum MeshType { Default, Render, Analysis, Preview, Any }

    public abstract class GeometryBase
    {
        public virtual bool IsValid => true;
    }

    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Transform xform) { Xform = xform; }

        public Transform Xform { get; internal set; }
    }

    public struct MeshFace
    {
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; }
        public int B { get; }
        public int C { get; }
        public int D { get; }
        public bool IsTriangle => C == D;
    }

    public class MeshList<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(T item) => items.Add(item);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class Mesh : GeometryBase
    {
        public MeshList<Point3f> Vertices { get; } = new MeshList<Point3f>();
        public MeshList<Vector3f> Normals { get; } = new MeshList<Vector3f>();
        public MeshList<Point2f> TextureCoordinates { get; } = new MeshList<Point2f>();
        public MeshList<MeshFace> Faces { get; } = new MeshList<MeshFace>();

        public void AddTriangle(int a, int b, int c) => Faces.Add(new MeshFace(a, b, c, c));

        public void AddQuad(int a, int b, int c, int d) => Faces.Add(new MeshFace(a, b, c, d));

        /// <summary>Scales the vertices about the origin (a change of model units).</summary>
        internal void Scale(double factor)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                Point3f p = Vertices[i];
                Vertices[i] = new Point3f((float)(p.X * factor), (float)(p.Y * factor), (float)(p.Z * factor));
            }
        }
    }
}
