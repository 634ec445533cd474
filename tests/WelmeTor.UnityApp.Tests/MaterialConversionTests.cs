using System;
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp;
using Xunit;
using Converter = WelmeTor.FileStream.MaterialConverter.MaterialConverter;

namespace WelmeTor.UnityApp.Tests
{
    // The conversion BuilderFactory makes of each material of a project: the stored JSON (as MaterialFinder writes it)
    // through the built MaterialConverter, then the Tweaker shader's values on the engine's material.
    public class MaterialConversionTests
    {
        // the app's fallback bump map is an asset of its Resources folder: a placeholder stands for it
        static MaterialConversionTests() => Resources.Register("noise-bump-fallback", new Texture2D(4, 4) { name = "noise-bump-fallback" });

        private static UnityEngine.Material Convert(float transparency, string name = "Brick")
        {
            // the stored material as MaterialFinder writes it (MaterialConverter.GenerateRawJson's shape)
            var json = Converter.DeserializeJson(@"{ ""Source"": { ""Type"": ""Revit"", ""Version"": ""2015"" }, ""Name"": """ + name + @""", ""Id"": 7,
                ""Data"": { ""Generic"": { ""Color"": [ 200.0, 100.0, 50.0 ], ""Transparency"": " + transparency.ToString(System.Globalization.CultureInfo.InvariantCulture) + @",
                ""Glossiness"": 64.0, ""Smoothness"": 50.0 }, ""Appearance"": { ""unknown_property"": { ""Value"": 1.0 } } } }");
            var material = Converter.GetMaterialFromMaterialJson(json, 7);
            var outMaterial = new UnityEngine.Material(Shader.Find("Standard")) { name = material.Name };
            TweakerShaderSupport.CreateTweakerShader(material, outMaterial, null, null);
            return outMaterial;
        }

        [Fact]
        public void AnOpaqueMaterialGetsTheTweakerShaderWithItsColor()
        {
            var material = Convert(0f);
            Assert.Equal("WelmeTor/Tweaker", material.shader.name);
            Assert.StartsWith("7 Brick", material.name);
            var color = material.GetColor("_Color");
            Assert.Equal(200f / 255f, color.r, 3);
            Assert.Equal(1f, color.a, 3);
            Assert.Equal(1f, material.GetFloat("_Opacity"), 3);
            Assert.False(material.IsKeywordEnabled("_TS_USE_OPACITY_ON"));
            // without a normal map the internal fallback bump is used
            Assert.True(material.GetFloat("_BumpAmount") > 0);
            Assert.True(material.IsKeywordEnabled("_TS_USE_BUMP_ON"));
        }

        [Fact]
        public void ATransparentMaterialTurnsOnOpacityAndLowAlphaBecomesZero()
        {
            var half = Convert(0.5f);
            Assert.Equal(0.5f, half.GetFloat("_Opacity"), 3);
            Assert.True(half.IsKeywordEnabled("_TS_USE_OPACITY_ON"));
            Assert.Equal(0f, half.GetColor("_Color").a, 3);

            var light = Convert(0.3f);
            Assert.Equal(0.7f, light.GetFloat("_Opacity"), 3);
            Assert.Equal(0.7f, light.GetColor("_Color").a, 3);
        }

        [Fact]
        public void EachMaterialThatAsksForATransparentTextureLearnsItIsTransparent()
        {
            // the second material gets the texture from the converter's cache
            var name = "leaf-" + Guid.NewGuid().ToString("N") + ".png";
            var leaf = new Texture2D(16, 16);
            leaf.SetPixel(0, 0, new Color(0, 1, 0, 0));
            Assert.Null(global::WelmeTor.Format.WelmeTor.Open(new System.IO.DirectoryInfo(ViewerTests.ObjProject()), out var welmetor));
            Assert.Null(welmetor.AddAsset(name, leaf.EncodeToPNG()));
            var converter = new WelmeTor.Viewer.MaterialConverterV2(null, null);
            foreach (var id in new[] { 1, 2 })
            {
                var meta = new WelmeTor.Viewer.MaterialConverterV2.TextureMetaData();
                converter.GetTexture(name, welmetor, "", "", meta, id, true);
                Assert.Equal(WelmeTor.Viewer.MaterialConverterV2.TextureMetaData.IsTransparent.Yes, meta.transparent);
            }
        }

        [Fact]
        public void ACutoutTextureKeepsItsColoursAndAMissingInternalTextureIsNoError()
        {
            // a main texture marked cutout, as BuilderFactory has TextureSupport read it: its green gives the alpha
            var leaf = new Texture2D(4, 4);
            leaf.SetPixels(System.Linq.Enumerable.Repeat(new Color(1f, 0.5f, 0f, 1f), 16).ToArray());
            var texture = new WelmeTor.FileStream.Texture("leaf.png", true, WelmeTor.FileStream.Texture.TextureType.Cutout);
            var data = new WelmeTor.FileStream.TextureData("leaf.png", WelmeTor.FileStream.TextureData.FileType.PNG, leaf.EncodeToPNG());
            var pixel = TextureSupport.GetTexture(new WelmeTor.FileStream.Material(), texture, data, out _).GetPixel(1, 1);
            Assert.Equal(new[] { 1f, 0.5f, 0f, 0.5f }, new[] { pixel.r, pixel.g, pixel.b, pixel.a }.Select(c => (float)Math.Round(c, 1)));
            // an internal texture that the app's resources lack
            Assert.Null(TextureSupport.GetInternalTexture("no-such-texture", false));
        }
    }
}
