// Stand-in for the Rhino.Geometry value types of RhinoCommon: points, vectors and 4x4 transforms, with real math.
using System;

namespace Rhino.Geometry
{
    public struct Point3f
    {
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public double DistanceTo(Point3f p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
    }

    public struct Vector3f
    {
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public static Vector3f Zero => new Vector3f(0, 0, 0);
    }

    public struct Point2f
    {
        public Point2f(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public struct Transform
    {
        public double M00 { get; set; } public double M01 { get; set; } public double M02 { get; set; } public double M03 { get; set; }
        public double M10 { get; set; } public double M11 { get; set; } public double M12 { get; set; } public double M13 { get; set; }
        public double M20 { get; set; } public double M21 { get; set; } public double M22 { get; set; } public double M23 { get; set; }
        public double M30 { get; set; } public double M31 { get; set; } public double M32 { get; set; } public double M33 { get; set; }

        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };

        public static Transform Translation(double x, double y, double z)
        {
            Transform t = Identity;
            t.M03 = x; t.M13 = y; t.M23 = z;
            return t;
        }

        public static Transform Rotation(double angle, Vector3d axisZ)
        {
            Transform t = Identity;
            t.M00 = Math.Cos(angle); t.M01 = -Math.Sin(angle);
            t.M10 = Math.Sin(angle); t.M11 = Math.Cos(angle);
            return t;
        }

        public static Transform Scale(double factor)
        {
            Transform t = Identity;
            t.M00 = t.M11 = t.M22 = factor;
            return t;
        }

        public bool IsValid => !double.IsNaN(M00 + M01 + M02 + M03 + M10 + M11 + M12 + M13 + M20 + M21 + M22 + M23 + M30 + M31 + M32 + M33);

        public bool IsIdentity => Equals(Identity);

        public static Transform operator *(Transform a, Transform b)
        {
            double[,] x = a.ToArray(), y = b.ToArray(), r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += x[i, k] * y[k, j];
            return FromArray(r);
        }

        private double[,] ToArray() => new[,] { { M00, M01, M02, M03 }, { M10, M11, M12, M13 }, { M20, M21, M22, M23 }, { M30, M31, M32, M33 } };

        private static Transform FromArray(double[,] r) => new Transform
        {
            M00 = r[0, 0], M01 = r[0, 1], M02 = r[0, 2], M03 = r[0, 3],
            M10 = r[1, 0], M11 = r[1, 1], M12 = r[1, 2], M13 = r[1, 3],
            M20 = r[2, 0], M21 = r[2, 1], M22 = r[2, 2], M23 = r[2, 3],
            M30 = r[3, 0], M31 = r[3, 1], M32 = r[3, 2], M33 = r[3, 3],
        };
    }
}
