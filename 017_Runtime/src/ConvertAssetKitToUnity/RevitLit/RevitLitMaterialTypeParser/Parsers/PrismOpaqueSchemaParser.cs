/*
 * Maps an opaque appearance token to a non-metallic material. Albedo color and texture come from
 * opaque_albedo, cutout alpha from surface_cutout, the bump from surface_normal and smoothness
 * from surface_roughness. Coat, metallic and occlusion are zero with no texture, and the tint is
 * always white.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class PrismOpaqueSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new[] { "opaque_f0", "opaque_f0_urn", "opaque_mfp", "opaque_translucency" };
        }

        public override string GetSchemaName()
        {
            return "PrismOpaqueSchema";
        }

        protected override bool ParseAlpha(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture      = ParseTexture(appearance.GetJToken("surface_cutout"));
            // A cutout texture gets the fixed strength 0.2; without one, the alpha strength is 0.
            strength     = texture != null ? 0.2f : 0f;
            return true;
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("opaque_albedo"));
            texture   = ParseTexture(appearance.GetJToken("opaque_albedo"));
            // The texture weight is prism_opaque_diffuse_image_fade (1 when absent), but only when
            // a texture exists; otherwise it is 0.
            amount    = texture != null ? appearance.GetValue(1f, "prism_opaque_diffuse_image_fade", "Value") : 0f;
            return true;
        }

        protected override bool ParseCoat(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0f;
            return true;
        }

        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            texture = ParseTexture(appearance.GetJToken("surface_normal"), out bumpStrength);
            // Every surface_normal texture is retyped as a bump map, keeping the strength
            // ParseTexture reported.
            if (texture != null)
                texture.TextureType = BridgeTextureType.BumpMap;
            return true;
        }

        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0f;
            return true;
        }

        protected override bool ParseOcclusion(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0f;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture  = ParseTexture(appearance.GetJToken("surface_roughness"));
            // The strength is 1 with a roughness texture, otherwise 1 minus surface_roughness; a
            // missing roughness gives 1.
            strength = texture != null ? 1f : 1f - appearance.GetValue(0f, "surface_roughness", "Value");

            isSmoothness = false;
            return true;
        }

        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            tintColor = Color.white;
            return true;
        }
    }
}
