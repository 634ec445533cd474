using System;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Vector3
    {
        [JsonProperty] public float X;
        [JsonProperty] public float Y;
        [JsonProperty] public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 Zero => zero;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 One => one;

        public float Magnitude => (float) Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3 Normalized()
        {
            var magnitude = Magnitude;
            return magnitude > 0 ? new Vector3(X / magnitude, Y / magnitude, Z / magnitude) : zero;
        }

        public float Dot(Vector3 other) => Dot(this, other);

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static implicit operator Vector3(global::WelmeTor.FileStream.Vector3 v) => new Vector3(v.x, v.y, v.z);
    }
}
