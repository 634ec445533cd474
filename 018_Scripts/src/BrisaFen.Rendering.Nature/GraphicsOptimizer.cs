using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Raises the filtering quality of the textures that detail materials use (anisotropic filtering, a sharper mip bias)
    /// while at least one owner asks for it, and puts back each texture's own settings when the last owner lets go.
    /// </summary>
    public class GraphicsOptimizer
    {
        private const int AnisoLevel = 8;
        private const float MipMapBias = -0.5f;

        private struct TextureSettings
        {
            public int AnisoLevel;
            public float MipMapBias;
            public HashSet<int> Owners;
        }

        public static GraphicsOptimizer Instance { get; } = new GraphicsOptimizer();

        private readonly Dictionary<Texture, TextureSettings> _originals = new Dictionary<Texture, TextureSettings>();

        public void OptimizeTextureSettings(Material material, int owner)
        {
            if (material == null) return;
            foreach (var texture in Textures(material))
            {
                if (!_originals.TryGetValue(texture, out var settings))
                {
                    settings = new TextureSettings { AnisoLevel = texture.anisoLevel, MipMapBias = texture.mipMapBias, Owners = new HashSet<int>() };
                    _originals[texture] = settings;
                }
                settings.Owners.Add(owner);
                texture.anisoLevel = Mathf.Max(settings.AnisoLevel, AnisoLevel);
                texture.mipMapBias = Mathf.Min(settings.MipMapBias, MipMapBias);
            }
        }

        public void RestoreTextureSettings(Material material, int owner)
        {
            if (material == null) return;
            foreach (var texture in Textures(material))
            {
                if (!_originals.TryGetValue(texture, out var settings) || !settings.Owners.Remove(owner) || settings.Owners.Count > 0) continue;
                texture.anisoLevel = settings.AnisoLevel;
                texture.mipMapBias = settings.MipMapBias;
                _originals.Remove(texture);
            }
        }

        private static IEnumerable<Texture> Textures(Material material)
        {
            foreach (var name in material.GetTexturePropertyNames())
            {
                var texture = material.GetTexture(name);
                if (texture != null) yield return texture;
            }
        }
    }
}
