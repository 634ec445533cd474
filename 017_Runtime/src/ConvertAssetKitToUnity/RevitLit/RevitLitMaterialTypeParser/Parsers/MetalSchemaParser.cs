/*
 * Maps a metal appearance token onto Unity material values by overriding MaterialSchemaParserBase
 * hooks. Numeric selectors (metal_type, metal_perforations, metal_pattern and metal_finish) are
 * compared with fixed float values. Each match picks a preset color, a strength, or an internal
 * texture name that is handed to ParseTexture together with a shader token. Metallic is fixed at
 * 0.95 with no texture, and each hook returns true.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class MetalSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new string[] { "metal_color", "metal_finish", "metal_pattern", "metal_type" };
        }

        public override string GetSchemaName()
        {
            return "MetalSchema";
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            var metal_type = appearance.GetValue(0f, "metal_type", "Value");

            // Only type 1 reads a color from metal_color. Types 0 and 2 share one preset and 3 to
            // 7 each have their own. Any other value, for example 8 or 1.5, gives white, because
            // each test is an exact float match.
            baseColor = metal_type == 0f ? new Color(0.957f, 0.957f, 0.957f) : metal_type == 1f ? ParseColorSchema(appearance.GetJToken("metal_color")) :
                        metal_type == 2f ? new Color(0.957f, 0.957f, 0.957f) : metal_type == 3f ? new Color(0.737f, 0.314f, 0.184f) :
                        metal_type == 4f ? new Color(0.796f, 0.604f, 0.231f) : metal_type == 5f ? new Color(0.412f, 0.302f, 0.231f) :
                        metal_type == 6f ? new Color(0.745f, 0.737f, 0.729f) : metal_type == 7f ? new Color(0.647f, 0.678f, 0.694f) : Color.white;

            texture  = null;
            amount   = 0f;

            return true;
        }

        protected override bool ParseAlpha(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0f;

            // The fallback here is 7, which matches no name in the chain below, so an absent key
            // yields a null texture name. Zero or negative values return with a null texture and 0
            // strength.
            var metal_perforations = appearance.GetValue(7f, "metal_perforations", "Value");
            if (metal_perforations <= 0f)
                return true;

            string texture_name = metal_perforations == 1f ? "internal:Staggered Circle" : metal_perforations == 2f ? "internal:Straight Circles" :
                                  metal_perforations == 3f ? "internal:Squares" : metal_perforations == 4f ? "internal:Grecian" : metal_perforations == 5f ? "internal:Cloverleaf" :
                                  metal_perforations == 6f ? "internal:Hexagon" : null;

            var material_texture = ParseTexture(appearance.GetJToken("metal_perforations_shader"), texture_name);

            // Strength is taken from the texture's RgbaAmount, so when there is no texture the
            // outputs stay null and 0.
            if (material_texture == null)
                return true;

            texture = material_texture;
            strength = material_texture.RgbaAmount;
            return true;
        }

        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            var metal_pattern = appearance.GetValue(0f, "metal_pattern", "Value");
            // Pattern 0 (also the fallback) and any value outside 1 to 3 give a null name.
            string texture_name = metal_pattern == 1f ? "internal:metal_knurl" : metal_pattern == 2f ? "internal:metal_diamond_plate" : metal_pattern == 3f ? "internal:metal_checker_plate" : null;

            texture = ParseTexture(appearance.GetJToken("metal_pattern_shader"), texture_name, out bumpStrength);

            // A texture already typed as a bump, height or normal map keeps the strength
            // ParseTexture reported. Any other type is retyped below and gets metal_pattern_height
            // as its strength, or 1 when that key is absent.
            if (texture == null || texture.TextureType == BridgeTextureType.BumpMap || texture.TextureType == BridgeTextureType.HeightMap || texture.TextureType == BridgeTextureType.NormalMap)
                return true;

            texture.TextureType = BridgeTextureType.BumpMap;
            bumpStrength        = appearance.GetValue(1f, "metal_pattern_height", "Value");
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            isSmoothness = true;

            var metal_type = appearance.GetValue(0f, "metal_type", "Value");

            string texture_name = "";
            // Values within 0.01 of 1, such as 0.995, take this branch with a fixed 0.6 strength.
            if (Math.Abs(metal_type - 1f) < 0.01f)
            {
                texture_name = "internal:Break_pattern";
                strength = 0.6f;
            }
            else
            {
                var metal_finish = appearance.GetValue(0f, "metal_finish", "Value");
                // Finish 0 gives 1, 1 gives 0.8, 2 gives 0.7 with Break_pattern and 3 gives 0.8
                // with Brush_pattern. Any other finish gives 0 with an empty name.
                strength = metal_finish == 0f ? 1f : metal_finish == 1f ? 0.8f : metal_finish == 2f ? 0.7f : metal_finish == 3f ? 0.8f : 0f;
                texture_name = metal_finish == 2f ? "internal:Break_pattern" : metal_finish == 3f ? "internal:Brush_pattern" : "";

            }

            // The texture token is metal_perforations_shader, the same token ParseAlpha reads,
            // combined with the name chosen above.
            texture = ParseTexture(appearance.GetJToken("metal_perforations_shader"), texture_name);

            return true;
        }

        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0.95f;
            return true;
        }

        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            var common_Tint_toggle = appearance.GetValue(false, "common_Tint_toggle", "Value");
            tintColor = common_Tint_toggle ? ParseColorSchema(appearance.GetJToken("common_Tint_color")) : Color.white;
            return true;
        }
    }
}
