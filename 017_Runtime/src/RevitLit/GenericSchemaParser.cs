/*
 * Parses the generic appearance schema and overrides most of the base steps. Emission comes from
 * luminance and colour temperature, alpha from a cutout opacity texture, and metallic from a
 * boolean. Smoothness comes from glossiness, and transparency from generic_transparency, with the
 * diffuse colour used as the refraction colour. TemperatureToRGB turns a Kelvin value into an
 * approximate RGB colour using piecewise polynomials split at 2000 K and 6600 K.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 通用材质解析器
    /// </summary>
    public class GenericSchemaParser : MaterialSchemaParserBase
    {
        /// <summary>
        /// Any one of these keys being present lets the base GetParsingRootToken accept the
        /// appearance.
        /// </summary>
        public override string[] GetTags() => new[]
        {
            "generic_diffuse", 
            "generic_glossiness", 
            "generic_is_metal", 
            "generic_ao_on",
        };
        
        public override string GetSchemaName() => "GenericSchema";

        /// <summary>
        /// 解析自发光颜色和强度
        /// </summary>
        protected override bool ParseEmission(JToken appearance, out Color emissionColor, out BridgeTexture texture, out float strength)
        {
            texture = null;
            emissionColor = Color.black;

            strength = JsonUtility.GetValue(appearance, 0f, "generic_self_illum_luminance", "Value");
            // A zero or missing luminance returns a black emission with strength 0 and never reads
            // the colour temperature.
            if (strength == 0)
            {
                return true;
            }

            // 解析色温并转换为 RGB 颜色 (自发光需减去 500K 偏移)
            float kelvin = JsonUtility.GetValue(appearance, 0f, "generic_self_illum_color_temperature", "Value");
            // The 500 K offset is applied before conversion: a stored 6500 becomes
            // TemperatureToRGB(6000).
            emissionColor = TemperatureToRGB(kelvin - 500);

            return true;
        }

        /// <summary>
        /// 解析不透明度（alpha）
        /// </summary>
        protected override bool ParseAlpha(JToken appearance, out BridgeTexture texture, out float strength)
        {
            // The base Parse writes these two outputs straight into alphaMap and alphaCutoff. The
            // strength is 0.1 when a cutout texture exists and 0 when it does not.
            texture = ParseTexture(JsonUtility.GetJToken(appearance, "generic_cutout_opacity"));
            
            // 有透明度贴图时设置强度为 0.1（用于 Cutout 模式的 CutoffThreshold）
            strength = texture != null ? 0.1f : 0f;
            
            return true;
        }

        /// <summary>
        /// 解析基础颜色和纹理
        /// </summary>
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            var diffuseToken = JsonUtility.GetJToken(appearance, "generic_diffuse");
            baseColor = ParseColorSchema(diffuseToken);

            texture = ParseTexture(diffuseToken);
            // The image fade scales the base colour amount only when a diffuse texture exists. If
            // the fade key is missing, a texture still yields an amount of 0.
            float imageFade = JsonUtility.GetValue(appearance, 0f, "generic_diffuse_image_fade", "Value");

            amount = texture != null ? imageFade : 0;
            return true;
        }

        /// <summary>
        /// 解析色调Color
        /// </summary>
        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            bool haveTintColor = JsonUtility.GetValue(appearance, false, "common_Tint_toggle", "Value");
            tintColor = haveTintColor
                ? ParseColorSchema(JsonUtility.GetJToken(appearance, "common_Tint_color"))
                : Color.white;
            return true;
        }

        /// <summary>
        /// 解析金属度
        /// </summary>
        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            // The boolean maps to 0.95 or 0; there is no in-between metallic value.
            bool isMetal = JsonUtility.GetValue(appearance, false, "generic_is_metal", "Value");
            strength = isMetal ? 0.95f : 0;
            texture = null;
            return true;
        }

        /// <summary>
        /// 解析凹凸贴图
        /// </summary>
        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            var bumpToken = JsonUtility.GetJToken(appearance, "generic_bump_map");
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
                texture.TextureType = BridgeTextureType.BumpMap;
                // Bump, height and normal textures keep their parser's strength. Other types are
                // retyped to BumpMap and take generic_bump_amount, defaulting to 1.
                bumpStrength = JsonUtility.GetValue(appearance, 1f, "generic_bump_amount", "Value");
            }

            return true;
        }

        /// <summary>
        /// 解析光滑度（高光度）
        /// </summary>
        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            isSmoothness = true;
            // The same generic_glossiness token serves as both texture source and scalar. With a
            // connected texture the strength is fixed at 1; otherwise the scalar Value is used,
            // defaulting to 0.
            texture = ParseTexture(JsonUtility.GetJToken(appearance, "generic_glossiness"));
            strength = texture != null
                ? 1f
                : JsonUtility.GetValue(appearance, 0f, "generic_glossiness", "Value");
            return true;
        }

        /// <summary>
        /// 解析透明效果
        /// </summary>
        protected override bool ParseTransparent(
            JToken appearance, 
            out Color color, 
            out float index, 
            out float distance, 
            out float thickness, 
            out float transparent)
        {
            // The refraction colour reuses the diffuse colour rather than a separate key.
            color = ParseColorSchema(JsonUtility.GetJToken(appearance, "generic_diffuse"));
            index = JsonUtility.GetValue(appearance, 1.52f, "generic_refraction_index", "Value");
            // The output is opacity, not transparency: a transparency of 0.3 gives 0.7, and a
            // missing key gives 1. The base Parse then writes this value into the albedo alpha.
            transparent = 1 - JsonUtility.GetValue(appearance, 0f, "generic_transparency", "Value");
            distance = 1f;
            thickness = 1f;
            return true;
        }

        /// <summary>
        /// 将色温转换为 RGB 颜色
        /// </summary>
        private static Color TemperatureToRGB(float temp)
        {
            // The temperature is scaled to thousands, so 6000 becomes 6.0, and its powers up to
            // the fifth feed the polynomials below.
            float kelvin = (float)(temp / 1000d);
            float kelvin2 = kelvin * kelvin;
            float kelvin3 = kelvin2 * kelvin;
            float kelvin4 = kelvin3 * kelvin;
            float kelvin5 = kelvin4 * kelvin;

            // At exactly 6600, red and green take the low-temperature branches while blue takes
            // the ≥ 6600 branch and becomes 1. Below 2000, blue is 0.
            float r = temp <= 6600
                ? 1f
                : 0.0002889f * kelvin5 - 0.01258f * kelvin4 + 0.2148f * kelvin3 - 1.776f * kelvin2 + 6.907f * kelvin - 8.723f;

            float g = temp <= 6600
                ? -0.00004593f * kelvin5 + 0.001424f * kelvin4 - 0.01489f * kelvin3 + 0.0498f * kelvin2 + 0.1669f * kelvin - 0.1653f
                : -0.0000001308f * kelvin5 + 0.00001745f * kelvin4 - 0.0009116f * kelvin3 + 0.02348f * kelvin2 - 0.3048f * kelvin + 2.159f;

            float b = temp <= 2000
                ? 0
                : (temp >= 6600
                    ? 1f
                    : 0.00001764f * kelvin5 + 0.0003575f * kelvin4 - 0.01554f * kelvin3 + 0.1549f * kelvin2 - 0.3682f * kelvin + 0.2386f);

            return new Color(r, g, b, 1);
        }
    }
}
