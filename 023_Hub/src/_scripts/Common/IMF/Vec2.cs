using Newtonsoft.Json;
using System;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Vec2
    {
        public static readonly Vec2 Zero = new Vec2(0, 0);
        public static readonly Vec2 One = new Vec2(1, 1);

        [JsonProperty] public float X;
        [JsonProperty] public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Magnitude => (float)Math.Sqrt(X * X + Y * Y);

        public float[] AsArray => new[] { X, Y };

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.X + b.X, a.Y + b.Y);
        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.X - b.X, a.Y - b.Y);
        public static Vec2 operator -(Vec2 a) => new Vec2(-a.X, -a.Y);
        public static Vec2 operator *(Vec2 a, float s) => new Vec2(a.X * s, a.Y * s);
        public static Vec2 operator *(float s, Vec2 a) => a * s;
        public static Vec2 operator /(Vec2 a, float s) => new Vec2(a.X / s, a.Y / s);

        public override string ToString() => $"({X}, {Y})";
    }
}
