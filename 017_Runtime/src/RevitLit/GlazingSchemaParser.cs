/*
 * Glass parser that mostly returns constants. The base colour is white with no texture, metallic
 * is 0.95, smoothness is 1 and tint is black. Only the transparency step reads the token: a
 * transmittance code selects a preset refraction colour, and glazing_reflectance fills the
 * refraction distance. Index, thickness and the 0.35 opacity are fixed; the base Parse writes that
 * opacity into the albedo alpha.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 玻璃材质解析器
    /// </summary>
    public class GlazingSchemaParser : MaterialSchemaParserBase
    {
        /// <summary>
        /// These keys only serve detection in the base GetParsingRootToken; glazing_reflectance is
        /// read later but is not a tag.
        /// </summary>
        public override string[] GetTags() => new[]
        {
            "glazing_color_by_object", "glazing_no_levels", "glazing_refl_depth",
            "glazing_transmittance_color"
        };

        public override string GetSchemaName() => "GlazingSchema";
        
        /// <summary>
        /// 解析基础颜色（玻璃默认为白色）
        /// </summary>
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = Color.white;
            texture = null;
            amount = 0;
            return true;
        }

        /// <summary>
        /// 解析金属度
        /// </summary>
        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;
            strength = 0.95f;
            return true;
        }

        /// <summary>
        /// 解析光滑度（玻璃非常光滑）
        /// </summary>
        protected override bool ParseSmoothness(
            JToken appearance, 
            out BridgeTexture texture, 
            out float strength,
            out bool isSmoothness)
        {
            texture = null;
            isSmoothness = true;
            strength = 1f;
            return true;
        }

        /// <summary>
        /// 解析透明效果
        /// </summary>
        protected override bool ParseTransparent(
            JToken appearance,
            out Color refractionColor,
            out float index,
            out float distance,
            out float thickness,
            out float transparent)
        {
            // The code is read as a float and matched against whole numbers. A missing key gives 0
            // (Warm Neutral). Codes 6 and above, or non-integers, give black.
            float colorType = JsonUtility.GetValue(
                appearance, 
                0f, 
                "glazing_transmittance_color", 
                "Value");

            // 根据不同透射类型设置透光颜色
            refractionColor = colorType switch
            {
                0 => new Color(0.858f, 0.893f, 0.879f), // Warm Neutral #dbe4e0
                1 => new Color(0.676f, 0.797f, 0.737f), // Gray Green #acccbc
                2 => new Color(0.451f, 0.449f, 0.472f), // Gray Blue #737178
                3 => new Color(0.367f, 0.514f, 0.651f), // Blue #5d83a6
                4 => new Color(0.654f, 0.788f, 0.772f), // Green #a6c9c5
                5 => new Color(0.583f, 0.516f, 0.467f), // Brown #95847a
                6 => Color.black,                       // White
                _ => Color.black
            };
            index = 1.52f;
            // The refraction distance is taken from glazing_reflectance, defaulting to 0.15 when
            // the key is absent.
            distance = JsonUtility.GetValue(appearance, 0.15f, "glazing_reflectance", "Value");
            thickness = 0.05f;
            // This opacity replaces the albedo alpha at the end of the base Parse, so every glass
            // material ends with alpha 0.35.
            transparent = 0.35f;
            return true;
        }

        /// <summary>
        /// 解析色调Color（玻璃为黑色）
        /// </summary>
        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            // Black is returned no matter what the appearance contains.
            tintColor = Color.black;
            return true;
        }
    }
}
