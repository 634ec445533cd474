/*
 * Maps a concrete appearance onto the base material steps. Base colour and texture come from
 * concrete_color. Bump comes from concrete_bump_map, with concrete_bump_amount as its strength.
 * Tint comes from the common_Tint keys. Smoothness, metallic and the remaining steps keep the base
 * defaults of zero strength and no texture.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 混凝土材质解析器
    /// </summary>
    public class ConcreteSchemaParser : MaterialSchemaParserBase
    {
        /// <summary>
        /// Detection keys only. concrete_bump_map is absent from this list, so its presence alone
        /// does not make this parser accept an appearance.
        /// </summary>
        public override string[] GetTags() => new[]
        {
            "concrete_color",
            "concrete_finish",
            "concrete_ao_on"
        };

        public override string GetSchemaName() => "ConcreteSchema";
        
        /// <summary>
        /// 解析混凝土的基础颜色和纹理
        /// </summary>
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            var colorJToken = JsonUtility.GetJToken(appearance, "concrete_color");
            baseColor = ParseColorSchema(colorJToken);
            // The amount is 1 when concrete_color has a connected texture and 0 when it does not.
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
            var bumpToken = JsonUtility.GetJToken(appearance, "concrete_bump_map");
            // A null texture comes back with bumpStrength already 0 from ParseTexture.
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
                // Only textures that are not bump, height or normal maps are retyped. They take
                // concrete_bump_amount, defaulting to 1, in place of the texture parser's
                // strength.
                texture.TextureType = BridgeTextureType.BumpMap;
                bumpStrength = JsonUtility.GetValue(appearance, 1f, "concrete_bump_amount", "Value");
            }

            return true;
        }

        /// <summary>
        /// 解析色调Color
        /// </summary>
        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            // White is the tint when the toggle is off or missing.
            bool haveTintColor = JsonUtility.GetValue(appearance, false, "common_Tint_toggle", "Value");
            tintColor = haveTintColor
                ? ParseColorSchema(JsonUtility.GetJToken(appearance, "common_Tint_color"))
                : Color.white;
            return true;
        }
    }
}
