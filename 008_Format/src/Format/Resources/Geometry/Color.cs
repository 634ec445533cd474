using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    // Linear RGBA colour, components 0..1.
    public class Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);

        [JsonIgnore]
        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        public static Color operator *(Color c1, Color c2) => new Color(c1.r * c2.r, c1.g * c2.g, c1.b * c2.b, c1.a * c2.a);

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);

        public static Color operator *(float f, Color c) => c * f;
    }
}
