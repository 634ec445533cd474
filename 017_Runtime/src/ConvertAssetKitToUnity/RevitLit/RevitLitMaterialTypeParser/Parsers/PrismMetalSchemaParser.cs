/*
 * Maps a metal appearance token to a fully metallic material. Color and texture come from
 * metal_f0, the bump from surface_normal, and smoothness from surface_roughness. Only metallic is
 * a fixed value.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class PrismMetalSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new[] { "metal_f0", "metal_f0_urn" };
        }

        public override string GetSchemaName()
        {
            return "PrismMetalSchema";
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("metal_f0"));
            texture   = ParseTexture(appearance.GetJToken("metal_f0"));
            amount    = texture != null ? 1f : 0f;
            return true;
        }

        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            // Any surface_normal texture is retyped as a bump map whatever type ParseTexture gave
            // it, and the strength it reported is kept.
            texture = ParseTexture(appearance.GetJToken("surface_normal"), out bumpStrength);
            if (texture != null)
                texture.TextureType = BridgeTextureType.BumpMap;
            return true;
        }

        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 1f;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture  = ParseTexture(appearance.GetJToken("surface_roughness"));
            // Without a texture, strength is 1 minus surface_roughness, so 0.4 gives 0.6. With a
            // texture it is 1.
            strength = texture != null ? 1f : 1f - appearance.GetValue(0f, "surface_roughness", "Value");

            isSmoothness = false;
            return true;
        }
    }
}
