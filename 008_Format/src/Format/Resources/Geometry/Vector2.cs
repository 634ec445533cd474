using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Vector2
    {
        [JsonProperty] public float X;
        [JsonProperty] public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 Zero => zero;

        public static implicit operator Vector2(global::WelmeTor.FileStream.Vector2 v) => new Vector2(v.x, v.y);
    }
}
