/*
 * Maps a ceramic appearance token onto the material steps that the base Parse calls in fixed
 * order. Base colour and texture come from ceramic_color and bump from ceramic_bump. Smoothness
 * comes from a numeric application code, metallic is a constant 0.3, and tint comes from the
 * shared common_Tint keys. Steps not overridden here, such as occlusion and emission, take the
 * base defaults. The schema name and tags are only used by the base GetParsingRootToken to decide
 * whether this parser accepts an appearance.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 陶瓷材质解析器
    /// </summary>
    public class CeramicSchemaParser : MaterialSchemaParserBase
    {
        public override string GetSchemaName() => "CeramicSchema";
        /// <summary>
        /// Finding any one of these keys makes the base GetParsingRootToken accept the appearance,
        /// even when BaseSchema names a different schema.
        /// </summary>
        public override string[] GetTags() => new[]
        {
            "ceramic_color", "ceramic_bump", "ceramic_type"
        };
        
        /// <summary>
        /// 解析陶瓷的基础颜色和纹理
        /// </summary>
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            var colorJToken = JsonUtility.GetJToken(appearance, "ceramic_color");
            baseColor = ParseColorSchema(colorJToken);
            // Base colour and texture read the same token. The colour amount is 1 when a connected
            // texture exists and 0 when it does not.
            texture = ParseTexture(colorJToken);
            
            // 有纹理时颜色强度为 1，无纹理时为 0
            amount = texture != null ? 1 : 0;
            return true;
        }

        /// <summary>
        /// 解析凹凸贴图
        /// </summary>
        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            var bumpToken = JsonUtility.GetJToken(appearance, "ceramic_bump");
            // ParseTexture first sets bumpStrength to 0, so a missing bump texture returns here
            // with zero strength.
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
                // Textures already typed as bump, height or normal keep the strength from their
                // texture parser. Any other type, such as a plain bitmap, is retyped to BumpMap
                // and gets ceramic_bump_amount instead, defaulting to 1.
                texture.TextureType = BridgeTextureType.BumpMap;
                bumpStrength = JsonUtility.GetValue(appearance, 1f, "ceramic_bump_amount", "Value");
            }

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
            isSmoothness = true;
            texture = null;
            
            // The code is read as a float and matched against whole numbers. A missing key gives 0
            // and so smoothness 1. A value of 3 or any non-integer, such as 1.5, falls to 0.
            float application = JsonUtility.GetValue(appearance, 0f, "ceramic_application", "Value");
            strength = application switch
            {
                0 => 1f,    // Highly polished
                1 => 0.5f,  // Glossy
                2 => 0.1f,  // Matte
                _ => 0f     // Eggshell
            };

            return true;
        }

        /// <summary>
        /// 解析金属度
        /// </summary>
        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;
            // Metallic is the same for every ceramic appearance; nothing in the token is read.
            strength = 0.3f;
            return true;
        }

        /// <summary>
        /// 解析色调Color
        /// </summary>
        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            // The tint colour is read only when the toggle is true; otherwise it stays white,
            // which leaves the tint without effect.
            bool haveTintColor = JsonUtility.GetValue(appearance, false, "common_Tint_toggle", "Value");
            tintColor = haveTintColor
                ? ParseColorSchema(JsonUtility.GetJToken(appearance, "common_Tint_color"))
                : Color.white;
            return true;
        }
    }
}
