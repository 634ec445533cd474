/*
 * Turns a portable material description into a Unity material using the "WelmeTor/Tweaker" shader.
 * CreateTweakerShader wraps the output material in a private helper, which sets the shader and
 * blend mode. It then copies each value through a shared name map of shader properties.
 * PrepareMaterial must run last: it reads back _Opacity, _Color, _ReflectAmount and _BumpAmount to
 * fix alpha, toggle keywords and, for water, swap the shader.
 */
using System.Collections.Generic;
using System.Drawing;
using UnityEngine;
using WelmeTor.Format;
using static WelmeTor.Format.Source;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Unity;
using Material = UnityEngine.Material;
using Color = UnityEngine.Color;

namespace WelmeTor.Viewer
{
    public class TweakerShaderSupport
    {
        private class WelmeTorShader
        {
            private Material m;

            /// <summary>
            /// Static and shared by all helper instances, filled once by the first constructor.
            /// Setters ignore any name missing from it.
            /// </summary>
            private static Dictionary<string, string> map;

            public WelmeTorShader(Material outMaterial, SetStandardBlendingMode.BlendMode mode)
            {
                m = outMaterial;
                // The shader is assigned before the blend-mode setup, so that setup works on the
                // Tweaker material.
                m.shader = Shader.Find("WelmeTor/Tweaker");

                SetStandardBlendingMode.SetupMaterialWithBlendMode(m, mode);

                if (map == null)
                {
                    map = new Dictionary<string, string>();

                    map.Add("SpecularAmount", "_SpecularAmount");
                    map.Add("SpecularSize", "_SpecularSize");
                    map.Add("SpecularMetal", "_SpecularMetal");

                    map.Add("MainTex_Rotation", "_MainTex_Rotation");
                    map.Add("MainTex_ST", "_MainTex_ST");
                    map.Add("MainTex", "_MainTex");

                    map.Add("Color", "_Color");
                    map.Add("EmissionColor", "_EmissionColor");
                    map.Add("Tint", "_Tint");

                    map.Add("ReflectAmount", "_ReflectAmount");
                    map.Add("ReflectMetal", "_ReflectMetal");
                    map.Add("ReflectByAngle", "_ReflectByAngle");
                    map.Add("OpacityStyle", "_OpacityStyle");
                    map.Add("ReflectGlossiness", "_ReflectGlossiness");

                    map.Add("RefractAmount", "_RefractAmount");
                    map.Add("RefractGlossiness", "_RefractGlossiness");
                    map.Add("RefractMetal", "_RefractMetal");
                    map.Add("RefractIOR", "_RefractIOR");

                    map.Add("BumpAmount", "_BumpAmount");
                    map.Add("RGBNormalMap", "_RGBNormalMap");

                    map.Add("Opacity", "_Opacity");
                    map.Add("Cull", "_Cull");
                    map.Add("MainTexAmount", "_MainTexAmount");
                    map.Add("MainTexGain", "_MainTexGain");
                }
            }

            /// <summary>
            /// A name missing from the map is skipped silently, so a misspelled key leaves the
            /// property unchanged.
            /// </summary>
            public void SetColor(string name, Color col)
            {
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
            /// Finalizes the material from values already written, so it must come after every
            /// setter.
            /// </summary>
            public void PrepareMaterial(Types t, string special)
            {
                float opa = m.GetFloat("_Opacity");
                Color col = m.GetColor("_Color");
                // The color's alpha is replaced by the separate _Opacity value.
                col.a = opa;

                // Alpha below 0.6 is forced to 0. Opacity 0.5 gives alpha 0, while 0.8 stays 0.8.
                if (col.a < 0.6f)
                {
                    col.a = 0.0f;
                }

                m.SetColor("_Color", col);

                RenderTools.KeywordEnable(m, "_TS_DONT_MULTIPLY_TEXTURE_BY_COLOR_ON", true);
                // Each optional shader feature is switched on only when its amount differs from
                // its neutral value: reflection and bump at 0, opacity at 1.
                RenderTools.KeywordEnable(m, "_TS_USE_REFLECTION_ON", m.GetFloat("_ReflectAmount") != 0);
                RenderTools.KeywordEnable(m, "_TS_USE_OPACITY_ON", m.GetFloat("_Opacity") != 1);
                RenderTools.KeywordEnable(m, "_TS_USE_POSTFX_ON", true);
                RenderTools.KeywordEnable(m, "_TS_USE_BUMP_ON", m.GetFloat("_BumpAmount") != 0);

                if (special == "water")
                {
                    // The water shader replaces the Tweaker shader after the keywords are set, and
                    // the keywords stay on the material.
                    m.shader = Shader.Find("WelmeTor/TweakerWater");
                }

                RenderTools.KeywordEnable(m, "_TS_USE_SEQUENCE_TIME_POS_ON", true);
            }
        }

        public static void CreateTweakerShader(WelmeTorMaterialData inMat, MaterialConverterV2.ResourceDependenciesForMaterial resources, Material outMaterial, BlendModePortable mode)
        {
            var tweakerShader = new WelmeTorShader(outMaterial, (SetStandardBlendingMode.BlendMode)mode);

            tweakerShader.SetFloat("SpecularAmount", inMat.SpecularAmount);
            tweakerShader.SetFloat("SpecularSize", inMat.SpecularSize);
            tweakerShader.SetFloat("SpecularMetal", inMat.SpecularMetal);

            // Packed as rotation center x and y, then the cosine and sine of the angle in radians.
            // For example, 90 degrees gives cos 0 and sin 1.
            tweakerShader.SetFloat4("MainTex_Rotation",
                inMat.MainTex_UVRotationCenter.X,
                inMat.MainTex_UVRotationCenter.Y,
                Mathf.Cos(inMat.MainTex_Angle * Mathf.Deg2Rad),
                Mathf.Sin(inMat.MainTex_Angle * Mathf.Deg2Rad));

            tweakerShader.SetFloat4("MainTex_ST",
                inMat.MainTex_ScaleAndOffset.X,
                inMat.MainTex_ScaleAndOffset.Y,
                inMat.MainTex_ScaleAndOffset.Z,
                inMat.MainTex_ScaleAndOffset.W);

            tweakerShader.SetTexture("MainTex", resources.MainTex);
            tweakerShader.SetColor("Color", MaterialConverterV2.FromPortable(inMat.Color));
            tweakerShader.SetColor("EmissionColor", MaterialConverterV2.FromPortable(inMat.EmissionColor));
            tweakerShader.SetColor("Tint", MaterialConverterV2.FromPortable(inMat.Tint));
            tweakerShader.SetFloat("ReflectAmount", inMat.ReflectAmount);
            tweakerShader.SetFloat("ReflectMetal", inMat.ReflectMetal);
            tweakerShader.SetFloat("ReflectByAngle", inMat.ReflectByAngle);
            tweakerShader.SetFloat("OpacityStyle", inMat.OpacityStyle);
            tweakerShader.SetFloat("ReflectGlossiness", inMat.ReflectGlossiness);
            tweakerShader.SetFloat("BumpAmount", inMat.BumpAmount);

            tweakerShader.SetTexture("RGBNormalMap", resources.BumpTex);
            tweakerShader.SetFloat("Opacity", inMat.Opacity);
            tweakerShader.SetFloat("Cull", inMat.Cull);
            tweakerShader.SetFloat("MainTexAmount", inMat.MainTexAmount);
            tweakerShader.SetFloat("MainTexGain", inMat.MainTexGain);
            // Runs after all setters because it reads their results. Only animated water switches
            // to the water shader.
            tweakerShader.PrepareMaterial(inMat.MaterialSource, inMat.IsAnimatedWater ? "water" : "");
            // _ConceptualColor is not in the name map, so it is written straight to the material.
            outMaterial.SetColor("_ConceptualColor", MaterialConverterV2.FromPortable(inMat.ConceptualColor));
        }
    }
}
