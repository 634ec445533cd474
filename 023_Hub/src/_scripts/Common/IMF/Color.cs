using Newtonsoft.Json;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Color
    {
        public static Color White => new Color(1, 1, 1, 1);
        public static Color Black => new Color(0, 0, 0, 1);
        public static Color Gray => new Color(0.5f, 0.5f, 0.5f, 1);

        [JsonProperty] public float R;
        [JsonProperty] public float G;
        [JsonProperty] public float B;
        [JsonProperty] public float A;

        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Luminance of the colour (Rec. 601 luma weights).</summary>
        public float Grayscale => 0.299f * R + 0.587f * G + 0.114f * B;

        public static Color operator *(Color a, Color b) => new Color(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
        public static Color operator *(float s, Color a) => new Color(a.R * s, a.G * s, a.B * s, a.A * s);
        public static Color operator *(Color a, float s) => s * a;

        public override string ToString() => $"RGBA({R}, {G}, {B}, {A})";
    }
}
