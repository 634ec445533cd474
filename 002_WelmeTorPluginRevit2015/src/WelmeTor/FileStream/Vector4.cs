using System;
using Newtonsoft.Json;

namespace WelmeTor.FileStream
{
    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        [JsonIgnore] public float X { get => x; set => x = value; }
        [JsonIgnore] public float Y { get => y; set => y = value; }
        [JsonIgnore] public float Z { get => z; set => z = value; }
        [JsonIgnore] public float W { get => w; set => w = value; }

        [JsonIgnore] public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z + w * w);
    }
}
