/*
 * Masonry block parser. Base colour and texture come from masonrycmu_color, with the colour amount
 * taken from an image-fade key. Smoothness comes from an application code that defaults to matte.
 * Bump comes from the pattern map, with pattern height as its strength, and tint comes from the
 * common_Tint keys. Metallic and the other steps keep the base defaults.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 砌体块材质解析器
    /// </summary>
    public class MasonryCMUSchemaParser : MaterialSchemaParserBase
    {
        /// <summary>
        /// Any one of these keys being present lets the base GetParsingRootToken accept the
        /// appearance.
        /// </summary>
        public override string[] GetTags() => new[]
        {
            "masonrycmu_ao_on", "masonrycmu_color", "masonrycmu_pattern", "masonrycmu_type"
        };

        public override string GetSchemaName() => "MasonryCMUSchema";
        
        /// <summary>
        /// 解析基础颜色和纹理
        /// </summary>
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            var colorToken = JsonUtility.GetJToken(appearance, "masonrycmu_color");
            baseColor = ParseColorSchema(colorToken);

            // The amount comes from prism_opaque_diffuse_image_fade rather than a masonrycmu_ key.
            // It defaults to 1 when a texture exists without that key, and it is 0 when there is
            // no texture.
            texture = ParseTexture(colorToken);

            // 有纹理时根据 fade 值调整颜色强度，无纹理时为 0
            amount = texture != null
                ? JsonUtility.GetValue(appearance, 1f, "prism_opaque_diffuse_image_fade", "Value")
                : 0;
            return true;
        }

        /// <summary>
        /// 解析高光度（光泽度）
        /// </summary>
        protected override bool ParseSmoothness(
            JToken appearance,
            out BridgeTexture texture,
            out float strength,
            out bool isSmoothness)
        {
            texture = null;
            isSmoothness = true;

            // The default of 2 maps to 0. Code 0 gives 0.6, code 1 gives 0.3, and every other
            // value, including non-integers, gives 0.
            float application = JsonUtility.GetValue(
                                appearance,
                                2f, // reference material: Matte, All Other Properties: Matte Finish (default)
                                "masonrycmu_application",
                                "Value");
            strength = application switch
            {
                0 => 0.6f, // Glossy
                1 => 0.3f, // Semi-gloss
                _ => 0     // Matte (default)
            };

            return true;
        }

        /// <summary>
        /// 解析凹凸贴图
        /// </summary>
        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            var bumpToken = JsonUtility.GetJToken(appearance, "masonrycmu_pattern_map");
            // A missing pattern map returns null with bumpStrength already set to 0 by
            // ParseTexture.
            texture = ParseTexture(bumpToken, out bumpStrength);

            if (texture == null)
            {
                return true;
            }

            // 如果类型不是高度图或法线贴图，则设为凹凸贴图
            if (texture.TextureType != BridgeTextureType.BumpMap &&
                texture.TextureType != BridgeTextureType.HeightMap &&
                texture.TextureType != BridgeTextureType.NormalMap)
            {
                // Textures that are not bump, height or normal maps are retyped. Their strength
                // becomes masonrycmu_pattern_height, defaulting to 1.
                texture.TextureType = BridgeTextureType.BumpMap;
                bumpStrength = JsonUtility.GetValue(appearance, 1f, "masonrycmu_pattern_height", "Value");
            }

            return true;
        }

        /// <summary>
        /// 解析色调Color
        /// </summary>
        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            // White is the tint when common_Tint_toggle is false or missing.
            bool haveTintColor = JsonUtility.GetValue(appearance, false, "common_Tint_toggle", "Value");
            tintColor = haveTintColor
                ? ParseColorSchema(JsonUtility.GetJToken(appearance, "common_Tint_color"))
                : Color.white;
            return true;
        }
    }
}
