using Newtonsoft.Json;

namespace WelmeTor.FileStream
{
    /// <summary>
    /// RGBA colour, each channel 0..1 (materials and graphic overrides).
    /// </summary>
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color gray => new Color(.5f, .5f, .5f, 1);

        [JsonIgnore] public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(float f, Color c) => new Color(f * c.r, f * c.g, f * c.b, f * c.a);

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }
}
