// Stand-in for UnityEngine.Texture2D: pixels held in memory as float colours (so half/float formats keep their
// values), bottom row first as in the engine.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        internal Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        public TextureFormat format { get; private set; }
        public bool isReadable => true;

        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "UnityWhite" };
        public static Texture2D blackTexture
        {
            get { var t = new Texture2D(4, 4) { name = "UnityBlack" }; t.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 0), 16).ToArray()); return t; }
        }

        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color; }
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(Mathf.Repeat(u, 1f) * width), (int)(Mathf.Repeat(v, 1f) * height));
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        // One mip level is kept: level 0 is the texture's pixels.
        public Color[] GetPixels(int miplevel) => GetPixels();
        public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
        public Color32[] GetPixels32() => m_Pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels(Color[] colors) => m_Pixels = (Color[])colors.Clone();

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i < width && y + j < height) m_Pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
        }

        public void SetPixels32(Color32[] colors) => m_Pixels = colors.Select(c => (Color)c).ToArray();
        public byte[] GetRawTextureData() => GetPixels32().SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();
        public void Apply() { }
        public void Compress(bool highQuality) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
            return true;
        }

        internal void SetDecoded(int width, int height, byte[] rgbaTopRowFirst)
        {
            this.width = width;
            this.height = height;
            format = TextureFormat.RGBA32;
            m_Pixels = new Color[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var s = ((height - 1 - y) * width + x) * 4;
                    m_Pixels[y * width + x] = new Color32(rgbaTopRowFirst[s], rgbaTopRowFirst[s + 1], rgbaTopRowFirst[s + 2], rgbaTopRowFirst[s + 3]);
                }
            }
        }

        // Reads the active render target's pixels into the texture; nothing is drawn here, so the target is black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) SetPixel(destX + x, destY + y, Color.black);
        }
    }
}
