using Newtonsoft.Json;
using System;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vec4
    {
        public static readonly Vec4 Zero = new Vec4(0, 0, 0, 0);
        public static readonly Vec4 One = new Vec4(1, 1, 1, 1);

        [JsonProperty] public float X;
        [JsonProperty] public float Y;
        [JsonProperty] public float Z;
        [JsonProperty] public float W;

        public Vec4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public float Magnitude => (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);

        public float[] AsArray => new[] { X, Y, Z, W };

        public static Vec4 operator +(Vec4 a, Vec4 b) => new Vec4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Vec4 operator -(Vec4 a, Vec4 b) => new Vec4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Vec4 operator -(Vec4 a) => new Vec4(-a.X, -a.Y, -a.Z, -a.W);
        public static Vec4 operator *(Vec4 a, float s) => new Vec4(a.X * s, a.Y * s, a.Z * s, a.W * s);
        public static Vec4 operator /(Vec4 a, float s) => new Vec4(a.X / s, a.Y / s, a.Z / s, a.W / s);

        public override string ToString() => $"({X}, {Y}, {Z}, {W})";
    }
}
