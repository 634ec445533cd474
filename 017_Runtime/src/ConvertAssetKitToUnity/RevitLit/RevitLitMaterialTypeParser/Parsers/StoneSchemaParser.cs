/*
 * Maps a stone appearance token: the stone_color texture carries the color over a white base.
 * Smoothness is chosen from stone_application, and the bump texture comes from stone_bump_map.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class StoneSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new[] { "stone_ao_on", "stone_bump", "stone_bump_amount", "stone_color" };
        }

        public override string GetSchemaName()
        {
            return "StoneSchema";
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            // Amount is fixed at 1 even when ParseTexture finds no texture, and the base color
            // stays white in either case.
            baseColor = Color.white;
            texture   = ParseTexture(appearance.GetJToken("stone_color"));
            amount    = 1;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            isSmoothness = true;
            texture      = null;

            var ceramic_application = appearance.GetValue(0f, "stone_application", "Value");
            // Application 0 (also the fallback) gives 1, 1 gives 0.5, 2 gives 0.1, and 3 or any
            // other value gives 0.
            strength = ceramic_application == 0f ? 1f : ceramic_application == 1f ? 0.5f : ceramic_application == 2f ? 0.1f : ceramic_application == 3f ? 0f : 0f;
            return true;
        }

        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            texture = ParseTexture(appearance.GetJToken("stone_bump_map"), out bumpStrength);

            // Bump, height and normal map textures keep ParseTexture's strength. Other types
            // become bump maps with stone_bump_amount as strength, or 1 when that key is absent.
            if (texture == null || texture.TextureType == BridgeTextureType.BumpMap || texture.TextureType == BridgeTextureType.HeightMap || texture.TextureType == BridgeTextureType.NormalMap)
                return true;

            texture.TextureType = BridgeTextureType.BumpMap;
            bumpStrength        = appearance.GetValue(1f, "stone_bump_amount", "Value");
            return true;
        }
    }
}
