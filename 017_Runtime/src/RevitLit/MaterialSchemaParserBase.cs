/*
 * Base for the per-schema material parsers. GetParsingRootToken decides whether an appearance
 * token belongs to a subclass, using its schema name and tags. The ParseTexture overloads hand a
 * connected texture to the first texture parser that recognises it. Parse calls a fixed sequence
 * of virtual steps and copies each step's outputs into a BridgeMaterial. The first step that
 * returns false stops Parse, and fields already written by earlier steps stay set. The defaults
 * give a white base, no textures, zero strengths, black emission and full opacity.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;


namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    /// <summary>
    /// 材质解析器基类
    /// </summary>
    public abstract class MaterialSchemaParserBase : SchemaParserBase
    {
        // 纹理解析器列表
        private readonly List<TextureSchemaParserBase> _textureParsers = new List<TextureSchemaParserBase>();

        /// <summary>
        /// Order matters: ParseTexture tries the unified bitmap parser before the bump map parser
        /// and uses the first one that accepts. Each material parser instance owns its own pair.
        /// </summary>
        protected MaterialSchemaParserBase()
        {
            _textureParsers.Add(new UnifiedBitmapSchemaParser());
            _textureParsers.Add(new BumpMapSchemaParser());
        }
        /// <summary>
        /// A matching BaseSchema returns the appearance at once. A mismatch does not reject it but
        /// falls through to the tag check. For example, an appearance with BaseSchema
        /// "CeramicSchema" that also contains "generic_diffuse" is still accepted by
        /// GenericSchemaParser. The token returned is always the appearance itself or null.
        /// </summary>
        public override JToken GetParsingRootToken(JToken appearance)
        {
            string matSchemaName = JsonUtility.GetValue(appearance, (string)null, "BaseSchema", "Value");
            

            if (matSchemaName != null && matSchemaName == GetSchemaName())
            {
                return appearance;
            }

            var tags = GetTags();

            // Only whether any tag is present matters; which tag matched is not used.
            var firstOrDefault = tags.FirstOrDefault(tag => JsonUtility.GetJToken(appearance, tag) != null);

            if (firstOrDefault == null)
            {
                return null;
            }

            return appearance;
        }

        /// <summary>
        /// 解析颜色模式
        /// </summary>
        protected Color ParseColorSchema(JToken token)
        {
            // White opaque is passed as the fallback array. Components missing from a shorter
            // array also become 1, so [0.2, 0.4, 0.6] gives (0.2, 0.4, 0.6, 1).
            var colorArray = JsonUtility.GetValue(
                token,
                new[] { 1f, 1f, 1f, 1f },
                "Value");
            
            float r = colorArray.Length >= 1 ? colorArray[0] : 1f;
            float g = colorArray.Length >= 2 ? colorArray[1] : 1f;
            float b = colorArray.Length >= 3 ? colorArray[2] : 1f;
            float a = colorArray.Length >= 4 ? colorArray[3] : 1f;
            
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// 解析纹理（使用默认名称）
        /// </summary>
        protected BridgeTexture ParseTexture(JToken token)
        {
            // The three shorter overloads all forward to the four-argument version, discarding the
            // strength or passing a null internal name.
            return ParseTexture(token, out _);
        }

        /// <summary>
        /// 解析纹理（指定内部名称）
        /// </summary>
        protected BridgeTexture ParseTexture(JToken token, string internalName)
        {
            return ParseTexture(token, internalName, out _);
        }

        /// <summary>
        /// 解析纹理并返回强度
        /// </summary>
        protected BridgeTexture ParseTexture(JToken token, out float strength)
        {
            return ParseTexture(token, null, out strength);
        }

        /// <summary>
        /// 解析纹理（完整参数）
        /// </summary>
        protected BridgeTexture ParseTexture(JToken token, string internalName, out float strength)
        {
            // Strength is cleared first, so every null return reports 0.
            strength = 0;
            var valuesJToken = JsonUtility.GetJToken(token, "ConnectedValues");
            
            // A colour with no ConnectedValues child has no texture; this returns null without any
            // warning.
            if (valuesJToken == null)
            {
                return null;
            }

            JToken textureRootJToken = null;
            TextureSchemaParserBase textureParser = null;
            
            // The first parser whose GetParsingRootToken is non-null wins, and the rest are
            // skipped.
            foreach (var parser in _textureParsers)
            {
                
                var rootToken = parser.GetParsingRootToken(valuesJToken);
                if (rootToken != null)
                {
                    textureParser = parser;
                    textureRootJToken = rootToken;
                    break;
                }
            }
            
            if (textureParser != null)
            {
                return textureParser.ParseSchema(textureRootJToken, internalName, out strength);
            }
            
            // Reached only when ConnectedValues exists but no texture parser recognises it; the
            // texture is dropped with a warning.
            Debug.LogWarning("Schema not parsed : " + valuesJToken);
            return null;
        }

        /// <summary>
        /// 解析材质数据到 MaterialInfo
        /// </summary>
        public bool Parse(JToken appearance, BridgeMaterial info)
        {
            // 解析着色器类型
            if (!ParseShaderType(appearance, out var shaderType))
            {
                // Each step's outputs are copied into info immediately. A later failure therefore
                // leaves a partly filled material rather than rolling back.
                return false;
            }
            info.ShaderType = shaderType;

            // 解析基础颜色和纹理
            if (!ParseBase(appearance, out var baseColor, out var baseTexture, out var baseStrength))
            {
                return false;
            }
            info.AlbedoColor = baseColor;
            info.AlbedoMap = baseTexture;
            info.AlbedoColorAmount = baseStrength;

            // 解析色调Color
            if (!ParseTintColor(appearance, out var tintColor))
            {
                return false;
            }
            info.TintColor = tintColor;

            // 解析凹凸贴图
            if (!ParseBump(appearance, out var bumpTexture, out var bumpStrength))
            {
                return false;
            }
            info.BumpMap = bumpTexture;
            info.BumpStrength = bumpStrength;

            // 解析涂层
            if (!ParseCoat(appearance, out var coatTexture, out var coatStrength))
            {
                return false;
            }
            info.CoatMap = coatTexture;
            info.CoatStrength = coatStrength;

            // 解析金属度
            if (!ParseMetallic(appearance, out var metallicTexture, out var metallicStrength))
            {
                return false;
            }
            info.MetallicMap = metallicTexture;
            info.MetallicStrength = metallicStrength;

            // 解析光滑度
            if (!ParseSmoothness(appearance, out var smoothnessTexture, out var smoothnessStrength, out var isSmoothness))
            {
                return false;
            }
            info.SmoothnessMapIsSmoothness = isSmoothness;
            info.SmoothnessMap = smoothnessTexture;
            info.SmoothnessStrength = smoothnessStrength;

            // 解析环境光遮蔽
            if (!ParseOcclusion(appearance, out var occlusionTexture, out var occlusionStrength))
            {
                return false;
            }
            info.OcclusionMap = occlusionTexture;
            info.OcclusionStrength = occlusionStrength;

            // 解析不透明度
            if (!ParseAlpha(appearance, out info.alphaMap, out info.alphaCutoff))
            {
                // ParseAlpha's out arguments are info.alphaMap and info.alphaCutoff themselves, so
                // both fields are overwritten even when it returns false.
                return false;
            }

            // 解析自发光
            if (!ParseEmission(appearance, out var emissionColor, out var emissionTexture, out var emissionStrength))
            {
                return false;
            }
            info.EmissionColor = emissionColor;
            info.EmissionMap = emissionTexture;
            info.EmissionStrength = emissionStrength;

            // 解析透明效果（颜色、折射等）
            if (!ParseTransparent(
                    appearance,
                    out info.refractionColor,
                    out info.refractionIndex,
                    out info.refractionDistance,
                    out info.thickness,
                    out var transparent))
            {
                return false;
            }

            // This must run after ParseTransparent. Its value replaces the alpha that ParseBase's
            // colour carried, so a generic transparency of 0.3 ends as alpha 0.7 and the defaults
            // end at 1. Color is a struct, so the alpha is changed on a copy that is then written
            // back.
            var albedoColor = info.AlbedoColor;
            albedoColor.a = transparent;
            info.AlbedoColor = albedoColor;

            return true;
        }

        /// <summary>
        /// 解析着色器类型
        /// </summary>
        protected virtual bool ParseShaderType(JToken appearance, out BridgeShaderType shaderType)
        {
            shaderType = BridgeShaderType.DefaultShader;
            return true;
        }

        /// <summary>
        /// 解析基础颜色和纹理
        /// </summary>
        protected virtual bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            // The default base is white with no texture and a zero colour amount.
            baseColor = Color.white;
            texture = null;
            amount = 0;
            return true;
        }

        /// <summary>
        /// 解析色调Color
        /// </summary>
        protected virtual bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            // White is the default tint.
            tintColor = Color.white;
            return true;
        }

        /// <summary>
        /// 解析凹凸贴图
        /// </summary>
        protected virtual bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            texture = null;
            bumpStrength = 0;
            return true;
        }

        /// <summary>
        /// 解析涂层
        /// </summary>
        protected virtual bool ParseCoat(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;
            strength = 0;
            return true;
        }

        /// <summary>
        /// 解析金属度
        /// </summary>
        protected virtual bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;
            strength = 0;
            return true;
        }

        /// <summary>
        /// 解析光滑度（表面粗糙度）
        /// </summary>
        protected virtual bool ParseSmoothness(
            JToken appearance,
            out BridgeTexture texture,
            out float strength,
            out bool isSmoothness)
        {
            texture = null;
            strength = 0;
            // The default smoothness is 0 with no texture, and isSmoothness stays true.
            isSmoothness = true;
            return true;
        }

        /// <summary>
        /// 解析环境光遮蔽
        /// </summary>
        protected virtual bool ParseOcclusion(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;
            strength = 0;
            return true;
        }

        /// <summary>
        /// 解析 Alpha 透明度
        /// </summary>
        protected virtual bool ParseAlpha(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;
            strength = 0;
            return true;
        }

        /// <summary>
        /// 解析自发光颜色和强度
        /// </summary>
        protected virtual bool ParseEmission(JToken appearance, out Color emissionColor, out BridgeTexture texture, out float strength)
        {
            // The default emission is black with zero strength and no texture.
            emissionColor = Color.black;
            texture = null;
            strength = 0;
            return true;
        }

        /// <summary>
        /// 解析透明效果
        /// </summary>
        protected virtual bool ParseTransparent(
            JToken appearance, 
            out Color color, 
            out float index, 
            out float distance, 
            out float thickness,
            out float transparent)
        {
            color = Color.white;
            index = 1;
            distance = 1;
            thickness = 1;
            // A transparent value of 1 leaves the albedo alpha fully opaque once the base Parse
            // applies it. The refraction index defaults to 1.
            transparent = 1;
            return true;
        }
    }
}
