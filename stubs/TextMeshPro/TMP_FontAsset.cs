// Stand-in for TMPro.TMP_FontAsset: a TextMeshPro font made from a font, with its fallbacks.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Font sourceFontFile { get; private set; }
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; }

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = font.name + " SDF";
            asset.sourceFontFile = font;
            return asset;
        }
    }
}
