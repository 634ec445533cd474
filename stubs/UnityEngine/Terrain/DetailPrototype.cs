// Stand-in for UnityEngine.DetailPrototype: one detail layer's prototype (a mesh prefab or a grass texture) and its sizes and colours.
namespace UnityEngine
{
    public sealed class DetailPrototype
    {
        public GameObject prototype { get; set; }
        public Texture2D prototypeTexture { get; set; }
        public bool usePrototypeMesh { get; set; }
        public float minWidth { get; set; } = 1f;
        public float maxWidth { get; set; } = 2f;
        public float minHeight { get; set; } = 1f;
        public float maxHeight { get; set; } = 2f;
        public float noiseSpread { get; set; } = 0.1f;
        public Color healthyColor { get; set; } = new Color(67 / 255f, 249 / 255f, 42 / 255f);
        public Color dryColor { get; set; } = new Color(205 / 255f, 188 / 255f, 26 / 255f);
    }
}
