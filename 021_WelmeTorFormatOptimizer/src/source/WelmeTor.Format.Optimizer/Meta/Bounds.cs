/*
 * Computes axis-aligned bounding boxes for meshes and for a whole document, and writes a box to a
 * stream. A mesh's local box comes from the per-axis extremes of its vertex positions. That box is
 * combined with each instance's Transform through the * operator, and the results are merged by
 * per-axis minimum and maximum. The document box merges the per-mesh boxes the same way, skipping
 * meshes that return null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using WelmeTor.Format.Resources.Geometry;


namespace WelmeTor.Format.Optimizer.Meta
{
    public class Bounds
    {
        private static Bounding MergeBounding(IEnumerable<Bounding> boundings)
        {
            // Materializes the input once so the six Min/Max passes do not re-enumerate it; for a
            // document this input is a parallel query.
            Bounding[] bds = boundings as Bounding[] ?? boundings.ToArray();
            // An empty input yields a default Bounding instead of letting Min/Max throw on an
            // empty sequence.
            if (!bds.Any())
            {
                return new Bounding();
            }

            return new Bounding
            {
                MinX = bds.Min(b => b.MinX),
                MinY = bds.Min(b => b.MinY),
                MinZ = bds.Min(b => b.MinZ),
                MaxX = bds.Max(b => b.MaxX),
                MaxY = bds.Max(b => b.MaxY),
                MaxZ = bds.Max(b => b.MaxZ)
            };
        }

        public static Bounding GetBounding(Mesh mesh)
        {
            // Null marks a mesh with no faces, instances or vertices; GetBounding(Document)
            // filters these out.
            if (mesh.FacesByMaterial.Count == 0 || mesh.Instances.Count == 0 || mesh.Vertices.Count == 0)
            {
                return null;
            }

            Bounding meshBounding = new Bounding
            {
                MinX = mesh.Vertices.Min(v => v.Position.X),
                MinY = mesh.Vertices.Min(v => v.Position.Y),
                MinZ = mesh.Vertices.Min(v => v.Position.Z),
                MaxX = mesh.Vertices.Max(v => v.Position.X),
                MaxY = mesh.Vertices.Max(v => v.Position.Y),
                MaxZ = mesh.Vertices.Max(v => v.Position.Z)
            };

            return MergeBounding(mesh.Instances.Select(i => i.Transform * meshBounding));
        }

        public static Bounding GetBounding(Document document)
        {
            if (document.Meshes.Count == 0)
            {
                return new Bounding();
            }

            // If every mesh returns null, MergeBounding receives an empty sequence and returns a
            // default Bounding.
            return MergeBounding(
                document.Meshes.AsParallel().Select(GetBounding).Where(b => b != null));
        }

        /// <summary>
        /// The order is min then max for X, then Y, then Z, which differs from the property order;
        /// any reader must use the same sequence.
        /// </summary>
        public static void WriteBounding(Bounding bounding, BinaryWriter binaryWriter)
        {
            binaryWriter.Write(bounding.MinX);
            binaryWriter.Write(bounding.MaxX);
            binaryWriter.Write(bounding.MinY);
            binaryWriter.Write(bounding.MaxY);
            binaryWriter.Write(bounding.MinZ);
            binaryWriter.Write(bounding.MaxZ);
        }
    }
}
