// Stand-in for the geometry types of the Navisworks API (Autodesk.Navisworks.Api): vectors, points, boxes,
// rotations (unit quaternions) and 3x3 matrices, with real math.
using System;

namespace Autodesk.Navisworks.Api
{
    public class Vector3D
    {
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double Dot(Vector3D v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3D Normalize() => Multiply(1.0 / Length);

        public Vector3D Multiply(double s) => new Vector3D(X * s, Y * s, Z * s);

        public Point3D ToPoint3D() => new Point3D(X, Y, Z);
    }

    public class UnitVector3D : Vector3D
    {
        public UnitVector3D(double x, double y, double z) : base(x / Math.Sqrt(x * x + y * y + z * z), y / Math.Sqrt(x * x + y * y + z * z), z / Math.Sqrt(x * x + y * y + z * z)) { }
    }

    public class Point3D : IDisposable
    {
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public Vector3D ToVector3D() => new Vector3D(X, Y, Z);

        /// <summary>
        /// Dispose does nothing in this stub, unlike the real Navisworks Point3D, which wraps a
        /// native object that Dispose frees.
        /// </summary>
        public void Dispose() { }
    }

    public class Point2D
    {
        public Point2D(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }
    }

    public class BoundingBox3D
    {
        public BoundingBox3D(Point3D min, Point3D max) { Min = min; Max = max; }

        public Point3D Min { get; }
        public Point3D Max { get; }

        public Point3D Center => new Point3D((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        /// <summary>The box around points given as x, y, z triples; null for none.</summary>
        internal static BoundingBox3D Around(System.Collections.Generic.IEnumerable<double[]> points)
        {
            double[] min = null, max = null;
            foreach (double[] p in points)
            {
                if (min == null) { min = (double[])p.Clone(); max = (double[])p.Clone(); continue; }
                for (int i = 0; i < 3; i++) { min[i] = Math.Min(min[i], p[i]); max[i] = Math.Max(max[i], p[i]); }
            }
            return min == null ? null : new BoundingBox3D(new Point3D(min[0], min[1], min[2]), new Point3D(max[0], max[1], max[2]));
        }
    }

    public class Matrix3
    {
        private readonly double[,] m = new double[3, 3];

        internal Matrix3(double[,] values) { Array.Copy(values, m, 9); }

        public double Get(int row, int column) => m[row, column];
    }

    /// <summary>A rotation as the unit quaternion (A, B, C) vector part, D scalar part.</summary>
    public class Rotation3D : IDisposable
    {
        public Rotation3D(double a, double b, double c, double d) { A = a; B = b; C = c; D = d; }

        public double A { get; }
        public double B { get; }
        public double C { get; }
        public double D { get; }

        /// <summary>Rotation about X, then Y, then Z (radians).</summary>
        public static Rotation3D CreateFromEulerAngles(double x, double y, double z)
        {
            double cx = Math.Cos(x / 2), sx = Math.Sin(x / 2), cy = Math.Cos(y / 2), sy = Math.Sin(y / 2), cz = Math.Cos(z / 2), sz = Math.Sin(z / 2);
            return new Rotation3D(
                sx * cy * cz - cx * sy * sz,
                cx * sy * cz + sx * cy * sz,
                cx * cy * sz - sx * sy * cz,
                cx * cy * cz + sx * sy * sz);
        }

        internal double[,] ToMatrix()
        {
            double x = A, y = B, z = C, w = D;
            return new[,]
            {
                { 1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w) },
                { 2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w) },
                { 2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y) },
            };
        }

        internal Vector3D Rotate(Vector3D v)
        {
            double[,] m = ToMatrix();
            return new Vector3D(
                m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        /// <summary>
        /// Dispose is empty here too, unlike the real Rotation3D, which frees its native object.
        /// </summary>
        public void Dispose() { }
    }

    public class Transform3D : IDisposable
    {
        public Transform3D(Rotation3D rotation) { Linear = new Matrix3(rotation.ToMatrix()); }

        public Matrix3 Linear { get; }

        public void Dispose() { }
    }
}
