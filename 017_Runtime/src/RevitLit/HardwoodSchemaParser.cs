/*
 * Hardwood parser in which the wood texture, tint and finish codes drive several steps. The
 * hardwood_color texture is always the base map, and it is reused as the bump source when the
 * imperfections code is 1. One hardwood_finish code feeds both the coat strength and the
 * smoothness, through two separate tables that differ only for code 0. Tint uses the common_Tint
 * keys, and metallic, occlusion, alpha and emission keep the base defaults.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 硬木材质解析器
    /// </summary>
    public class HardwoodSchemaParser : MaterialSchemaParserBase
    {
        /// <summary>
        /// Finding any one of these keys lets the base GetParsingRootToken accept the appearance.
        /// </summary>
        public override string[] GetTags() => new[]
        {
            "hardwood_color", "hardwood_finish",
            "hardwood_ao_on",
            "hardwood_tint_color"
        };

        public override string GetSchemaName() => "HardwoodSchema";
        
        /// <summary>
        /// 解析基础颜色和纹理
        /// </summary>
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            // The tint flag is read as a number, so any value above 0 counts as enabled. When it
            // is on, the base colour is hardwood_tint_color and the amount drops to 0.5. When it
            // is off, the colour is white and the amount is 1. The texture is parsed either way.
            bool haveTintColor = JsonUtility.GetValue(appearance, 0f, "hardwood_tint_enabled", "Value") > 0;
            baseColor = haveTintColor
                ? ParseColorSchema(JsonUtility.GetJToken(appearance, "hardwood_tint_color"))
                : Color.white;

            texture = ParseTexture(JsonUtility.GetJToken(appearance, "hardwood_color"));
            amount = haveTintColor ? 0.5f : 1;
            return true;
        }

        /// <summary>
        /// 解析凹凸贴图
        /// </summary>
        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            bumpStrength = 0;
            // Only code 1 produces a bump texture, taken from the same hardwood_color token as the
            // base map. Codes 0, 2 and any other value give null, and the strength stays at 0 from
            // the line above.
            int imperfections = JsonUtility.GetValue(appearance, 0, "hardwood_imperfections", "Value");
            texture = imperfections switch
            {
                0 => null, // None
                1 => ParseTexture(JsonUtility.GetJToken(appearance, "hardwood_color"), out bumpStrength), // Color
                2 => null,
                _ => null
            };

            if (texture == null)
            {
                return true;
            }

            // 如果类型不是高度图或法线贴图，则设为凹凸贴图
            if (texture.TextureType != BridgeTextureType.BumpMap &&
                texture.TextureType != BridgeTextureType.HeightMap &&
                texture.TextureType != BridgeTextureType.NormalMap)
            {
                // When the reused colour texture is not already a bump, height or normal map, it
                // is retyped to BumpMap. Its strength then comes from
                // hardwood_imperfections_amount, defaulting to 1.
                texture.TextureType = BridgeTextureType.BumpMap;
                bumpStrength = JsonUtility.GetValue(appearance, 1f, "hardwood_imperfections_amount", "Value");
            }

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
        /// 解析涂层强度
        /// </summary>
        protected override bool ParseCoat(JToken appearance, out BridgeTexture texture, out float strength)
        {
            // A missing key gives code 0 and a coat strength of 0.95. Codes above 3 or below 0
            // give 0.
            int finishType = JsonUtility.GetValue(appearance, 0, "hardwood_finish", "Value");
            strength = finishType switch
            {
                0 => 0.95f, // Float finish
                1 => 0.5f,  // Matte finish
                2 => 0.2f,  // Satin Finish
                3 => 0.1f,  // Semi-Gloss finish
                _ => 0
            };
            texture = null;
            return true;
        }

        /// <summary>
        /// 解析光滑度（表面粗糙度）
        /// </summary>
        protected override bool ParseSmoothness(
            JToken appearance, 
            out BridgeTexture texture, 
            out float strength, 
            out bool isSmoothness)
        {
            isSmoothness = true;
            // This reads the same finish code as ParseCoat but uses its own table: code 0 gives 1
            // here and 0.95 there. Changing one table does not change the other.
            int finishType = JsonUtility.GetValue(appearance, 0, "hardwood_finish", "Value");
            strength = finishType switch
            {
                0 => 1f,    // Float finish
                1 => 0.5f,  // Matte finish
                2 => 0.2f,  // Satin Finish
                3 => 0.1f,  // Semi-Gloss finish
                _ => 0
            };
            texture = null;
            return true;
        }
    }
}
