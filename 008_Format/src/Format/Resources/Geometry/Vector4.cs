using System;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Vector4
    {
        [JsonProperty] public float X;
        [JsonProperty] public float Y;
        [JsonProperty] public float Z;
        [JsonProperty] public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public float Magnitude => (float) Math.Sqrt(X * X + Y * Y + Z * Z + W * W);

        public static implicit operator Vector4(global::WelmeTor.FileStream.Vector4 v) => new Vector4(v.x, v.y, v.z, v.w);
    }
}
