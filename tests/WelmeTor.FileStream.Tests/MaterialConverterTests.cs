using System;
using WelmeTor.FileStream.MaterialConverter;
using WelmeTor.Json;
using Xunit;
using Converter = WelmeTor.FileStream.MaterialConverter.MaterialConverter;

namespace WelmeTor.FileStream.Tests
{
    public class MaterialConverterTests
    {
        // the shape MaterialFinder gives a Revit material: its generic properties and its appearance asset
        private const string GenericProperties = @"""Generic"": { ""Color"": [ 200.0, 100.0, 50.0 ], ""Transparency"": 0.0, ""Glossiness"": 64.0, ""Smoothness"": 50.0 }";

        /// <summary>
        /// Material number 42 becomes the name prefix "42 " and, hashed with Guid.Empty, the
        /// material Id.
        /// </summary>
        private static Material Convert(string json) =>
            Converter.ConvertMaterialContainerToMaterial(new MaterialDataContainer { Name = "Brick", Type = SourceType.Revit, Data = Converter.DeserializeJson(json) }, 42, null, Guid.Empty);

        [Fact]
        public void RevitAppearanceAssetBecomesATexturedMaterial()
        {
            // The GenericSchema base schema and a bitmap under the diffuse ConnectedValues are
            // what make the appearance asset apply.
            var material = Convert(@"{ " + GenericProperties + @", ""Appearance"": {
                ""BaseSchema"": { ""Value"": ""GenericSchema"" },
                ""generic_diffuse"": { ""Value"": [ 0.5, 0.25, 0.125, 1.0 ], ""ConnectedValues"": { ""UnifiedBitmapSchema"": { ""Value"": {
                    ""unifiedbitmap_Bitmap"": { ""Value"": ""0a1b.png"" },
                    ""unifiedbitmap_RealWorldScaleX"": { ""Value"": 4.0 }, ""unifiedbitmap_RealWorldScaleY"": { ""Value"": 2.0 },
                    ""unifiedbitmap_RealWorldOffsetX"": { ""Value"": 0.0 }, ""unifiedbitmap_RealWorldOffsetY"": { ""Value"": 0.0 },
                    ""unifiedbitmap_WAngle"": { ""Value"": 0.0 }, ""unifiedbitmap_RGBAmount"": { ""Value"": 1.0 } } } } },
                ""generic_transparency"": { ""Value"": 0.0 } } }");

            Assert.Equal(SourceType.Revit, material.MaterialSource);
            Assert.Equal(BlendModePortable.Opaque, material.Mode);
            Assert.Equal("42 Brick", material.Name.Substring(0, 8));
            Assert.Equal("0a1b.png", material.MainTex.TextureName);
            // The appearance diffuse 0.5 is expected raised to 1/2.2, about 0.730, instead of
            // being copied as it is.
            Assert.Equal(Math.Pow(0.5, 1 / 2.2), material.Color.r, 3);
            // The scales are the reciprocals of the real-world sizes: 1/4 = 0.25 for X and 1/2 =
            // 0.5 for Y.
            Assert.Equal(0.25f, material.MainTex_ScaleAndOffset.x, 3);
            Assert.Equal(0.5f, material.MainTex_ScaleAndOffset.y, 3);
            Assert.Equal(Utils.GetMaterialHashedGuid(Guid.Empty, "42"), material.Id);
        }

        [Fact]
        public void WithoutAKnownSchemaTheGenericPropertiesAreUsed()
        {
            // Transparency 0.5 is expected to give Fade mode with opacity 0.5, and the colour to
            // come from Generic: 200/255 ≈ 0.784.
            var material = Convert(@"{ " + GenericProperties.Replace(@"""Transparency"": 0.0", @"""Transparency"": 0.5") + @", ""Appearance"": { ""unknown_property"": { ""Value"": 1.0 } } }");

            Assert.Equal(SourceType.Revit, material.MaterialSource);
            Assert.Equal(200f / 255f, material.Color.r, 3);
            Assert.Equal(BlendModePortable.Fade, material.Mode);
            Assert.Equal(0.5f, material.Opacity, 3);
            Assert.Null(material.MainTex);
        }
    }
}
