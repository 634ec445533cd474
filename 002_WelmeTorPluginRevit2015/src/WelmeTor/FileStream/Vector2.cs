using Newtonsoft.Json;

namespace WelmeTor.FileStream
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        [JsonIgnore] public float X { get => x; set => x = value; }
        [JsonIgnore] public float Y { get => y; set => y = value; }

        public static Vector2 zero => new Vector2(0, 0);
    }
}
