/*
 * Copies a converter material's properties onto a Unity material driven by the "WelmeTor/Tweaker"
 * shader. CreateTweakerShader builds a WelmeTorShader wrapper, which switches the shader and blend
 * mode. It then pushes each value through setters that translate logical names into shader
 * property names. Finally it calls PrepareMaterial, which reads several of those values back to
 * choose shader keywords. A missing bump map is replaced by a cached fallback from TextureSupport.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using WelmeTor.FileStream.MaterialConverter;
using WelmeTor.FileStream;
using Color = UnityEngine.Color;
using Vector4 = UnityEngine.Vector4;

namespace WelmeTor.UnityApp
{
    public class TweakerShaderSupport
    {
        /// <summary>
        /// Wraps one Unity material. The name table is static, so it is built on the first
        /// construction and shared by all later instances.
        /// </summary>
        class WelmeTorShader
        {
            UnityEngine.Material m;

            public WelmeTorShader(UnityEngine.Material outMaterial, BlendModePortable mode)
            {
                m = outMaterial;
                m.shader = Shader.Find("WelmeTor/Tweaker");
                // The cast relies on BlendModePortable and SetStandardBlendingMode.BlendMode
                // sharing numeric values.
                SetStandardBlendingMode.SetupMaterialWithBlendMode(m, (SetStandardBlendingMode.BlendMode)mode);

                if (map == null)
                {
                    var mtmp = new Dictionary<string, string>();
                    mtmp.Add("SpecularAmount", "_SpecularAmount");
                    mtmp.Add("SpecularSize", "_SpecularSize");
                    mtmp.Add("SpecularMetal", "_SpecularMetal");

                    mtmp.Add("MainTex_Rotation", "_MainTex_Rotation");
                    mtmp.Add("MainTex_ST", "_MainTex_ST");
                    mtmp.Add("MainTex", "_MainTex");
                    mtmp.Add("Color", "_Color");
                    mtmp.Add("EmissionColor", "_EmissionColor");
                    mtmp.Add("Tint", "_Tint");

                    mtmp.Add("ReflectAmount", "_ReflectAmount");
                    mtmp.Add("ReflectMetal", "_ReflectMetal");
                    mtmp.Add("ReflectByAngle", "_ReflectByAngle");
                    mtmp.Add("OpacityStyle", "_OpacityStyle");

                    mtmp.Add("ReflectGlossiness", "_ReflectGlossiness");
                    mtmp.Add("RefractAmount", "_RefractAmount");
                    mtmp.Add("RefractGlossiness", "_RefractGlossiness");
                    mtmp.Add("RefractMetal", "_RefractMetal");
                    mtmp.Add("RefractIOR", "_RefractIOR");

                    mtmp.Add("BumpAmount", "_BumpAmount");
                    mtmp.Add("RGBNormalMap", "_RGBNormalMap");
                    mtmp.Add("Opacity", "_Opacity");
                    mtmp.Add("Cull", "_Cull");

                    mtmp.Add("MainTexAmount", "_MainTexAmount");
                    mtmp.Add("MainTexGain", "_MainTexGain");

                    map = mtmp;
                }
            }

            /// <summary>
            /// Maps logical property names to shader property names; it stays null until the first
            /// WelmeTorShader is constructed.
            /// </summary>
            static Dictionary<string, string> map;

            public void SetColor(string name, Color col)
            {
                // Names absent from the table are ignored rather than throwing.
                if (map.ContainsKey(name))
                {
                    m.SetColor(map[name], col);
                }
            }

            public void SetTexture(string name, Texture2D tex)
            {
                if (map.ContainsKey(name))
                {
                    m.SetTexture(map[name], tex);
                }
            }

            public void SetFloat(string name, float f)
            {
                if (map.ContainsKey(name))
                {
                    m.SetFloat(map[name], f);
                }
            }

            public void SetFloat4(string name, float f1, float f2, float f3, float f4)
            {
                if (map.ContainsKey(name))
                {
                    m.SetVector(map[name], new Vector4(f1, f2, f3, f4));
                }
            }

            /// <summary>
            /// Must run after the setters, because it reads _Opacity, _ReflectAmount and
            /// _BumpAmount back from the material to choose keywords.
            /// </summary>
            public void PrepareMaterial<TMaterialSource>(TMaterialSource t, string special)
            {
                float a = m.GetFloat("_Opacity");
                Color col = m.GetColor("_Color");
                col.a = a;

                // Opacity becomes the colour's alpha, and anything under 0.6 is forced to 0:
                // opacity 0.5 gives full transparency, while 0.7 stays 0.7.
                if (col.a < .6f)
                    col.a = 0f;

                m.SetColor("_Color", col);
                RenderTools.KeywordEnable(m, "_TS_DONT_MULTIPLY_TEXTURE_BY_COLOR_ON", true);
                // Each feature keyword is enabled only when its amount differs from the neutral
                // value: reflection other than 0, opacity other than 1, bump other than 0.
                RenderTools.KeywordEnable(m, "_TS_USE_REFLECTION_ON", !(m.GetFloat("_ReflectAmount") == 0));
                RenderTools.KeywordEnable(m, "_TS_USE_OPACITY_ON", !(m.GetFloat("_Opacity") == 1));
                RenderTools.KeywordEnable(m, "_TS_USE_POSTFX_ON", true);
                RenderTools.KeywordEnable(m, "_TS_USE_BUMP_ON", !(m.GetFloat("_BumpAmount") == 0));

                // Animated water swaps to a separate shader after the keywords have been set on
                // the material.
                if (special == "water")
                    m.shader = Shader.Find("WelmeTor/TweakerWater");
                RenderTools.KeywordEnable(m, "_TS_USE_SEQUENCE_TIME_POS_ON", true);
            }
        }

        public static void CreateTweakerShader(FileStream.Material inMat, UnityEngine.Material outMaterial, UnityEngine.Texture2D main, UnityEngine.Texture2D normal)
        {

            float BUMP_INTENSITY = 0.8f;
            // With no bump strength or no normal map, the strength becomes 0.8 × opacity (opacity
            // 0.5 gives 0.4) and a shared noise normal map is used. This writes into inMat, so the
            // caller's material is changed.
            if (inMat.BumpAmount == 0d || normal == null)
            {
                inMat.BumpAmount = (float)BUMP_INTENSITY * inMat.Opacity;
                normal = TextureSupport.GetInternalTexture("noise-bump-fallback", true);
            }
            WelmeTorShader s = new WelmeTorShader(outMaterial, inMat.Mode);
            s.SetFloat("SpecularAmount", inMat.SpecularAmount);
            s.SetFloat("SpecularSize", inMat.SpecularSize);
            s.SetFloat("SpecularMetal", inMat.SpecularMetal);

            // Convert rotation from degrees to cos + i * sin quaternion.
            s.SetFloat4("MainTex_Rotation", inMat.MainTex_UVRotationCenter.x, inMat.MainTex_UVRotationCenter.y,
                Mathf.Cos(inMat.MainTex_Angle * Mathf.Deg2Rad), Mathf.Sin(inMat.MainTex_Angle * Mathf.Deg2Rad));
            // Scale and offset are passed as one four-component vector in x, y, z, w order.
            s.SetFloat4("MainTex_ST", inMat.MainTex_ScaleAndOffset.x, inMat.MainTex_ScaleAndOffset.y, inMat.MainTex_ScaleAndOffset.z, inMat.MainTex_ScaleAndOffset.w);
            s.SetTexture("MainTex", main);
            s.SetColor("Color", inMat.Color.ToU3DColor());
            s.SetColor("EmissionColor", inMat.EmissionColor.ToU3DColor());
            s.SetColor("Tint", inMat.Tint.ToU3DColor());

            s.SetFloat("ReflectAmount", inMat.ReflectAmount);
            s.SetFloat("ReflectMetal", inMat.ReflectMetal);
            s.SetFloat("ReflectByAngle", inMat.ReflectByAngle);
            s.SetFloat("OpacityStyle", inMat.OpacityStyle);
            s.SetFloat("ReflectGlossiness", inMat.ReflectGlossiness);

            // Reads BumpAmount after the fallback above may have replaced it.
            s.SetFloat("BumpAmount", inMat.BumpAmount);
            s.SetTexture("RGBNormalMap", normal);
            s.SetFloat("Opacity", inMat.Opacity);
            s.SetFloat("Cull", inMat.Cull);
            s.SetFloat("MainTexAmount", inMat.MainTexAmount);
            s.SetFloat("MainTexGain", inMat.MainTexGain);
            s.PrepareMaterial(inMat.MaterialSource, inMat.IsAnimatedWater ? "water" : "");

            // Write editor color
            outMaterial.SetColor("_ConceptualColor", inMat.ConceptualColor.ToU3DColor());
        }
    }
}
