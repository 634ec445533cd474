/*
 * Reads a bump map schema from a JSON token into a BridgeTexture and an output strength. The path
 * is the part of the bitmap value before the first '|', and the caller's internal texture name is
 * used when that part is empty. Scale and offset come from schema-specific keys or generic texture
 * keys. The type code chooses height, normal or bump and also decides how strength is computed,
 * and a fixed table then rewrites some known library paths to bare file names.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit 
{
    public class BumpMapSchemaParser : TextureSchemaParserBase
    {
        public override string GetSchemaName()
        {
            return "BumpMapSchema";
        }

        public override string[] GetTags()
        {
            return new[] { "bumpmap_Bitmap", "bumpmap_Bitmap_urn", "bumpmap_Depth",  "bumpmap_Type"};
        }

        public override BridgeTexture ParseSchema(JToken token, string internalTextureName, out float strength)
        {
            // Strength is set first so that the early null return also leaves it at 0.
            strength = 0f;
            var filePath = JsonUtility.GetValue(token, "", "bumpmap_Bitmap", "Value");
            var filePathValue = filePath.Split('|');

            // Null is returned only when the path part is empty and no internal name was given; an
            // empty path with a non-null internal name continues.
            if (filePathValue.Length == 0 || ((string.IsNullOrEmpty(filePathValue[0]) && internalTextureName == null)))
            {
                return null;
            }

            var urlValue = filePathValue[0];

            if (string.IsNullOrEmpty(urlValue))
            {
                urlValue = internalTextureName;
            }
            var textureType = JsonUtility.GetValue(token, 0f, "bumpmap_Type", "Value");


            // Coordinate-aware scale and offset
            var widthRealSizeToken = JsonUtility.GetJToken(token, "bumpmap_RealWorldScaleX") ?? JsonUtility.GetJToken(token, "texture_RealWorldScaleX");
            var heightRealSizeToken = JsonUtility.GetJToken(token, "bumpmap_RealWorldScaleY") ?? JsonUtility.GetJToken(token, "texture_RealWorldScaleY");
            var widthRealOffsetToken = JsonUtility.GetJToken(token, "bumpmap_RealWorldOffsetX") ?? JsonUtility.GetJToken(token, "texture_RealWorldOffsetX");
            var heightRealOffsetToken = JsonUtility.GetJToken(token, "bumpmap_RealWorldOffsetY") ?? JsonUtility.GetJToken(token, "texture_RealWorldOffsetY");

            // X and Y of ScaleAndOffset hold the real-world scale and Z and W hold the offset,
            // each read with 1 as the default.
            var tex = new BridgeTexture
            {
                FilePath = urlValue,
                ScaleAndOffset = new Vector4(
                    JsonUtility.GetValue(widthRealSizeToken, 1f, "Value"),
                    JsonUtility.GetValue(heightRealSizeToken, 1f, "Value"),
                    JsonUtility.GetValue(widthRealOffsetToken, 1f, "Value"),
                    JsonUtility.GetValue(heightRealOffsetToken, 1f, "Value")
                ),
                TextureType = textureType == 0f ? BridgeTextureType.HeightMap : textureType == 1f ? BridgeTextureType.NormalMap : BridgeTextureType.BumpMap //Autodesk BumpMap is just HeighMap
            };

            // Type code 0 (height map) multiplies bumpmap_Depth by 30, so a depth of 0.02 gives a
            // strength of 0.6; any other code reads bumpmap_NormalScale unchanged.
            strength = textureType == 0f ? JsonUtility.GetValue(token, 0f, "bumpmap_Depth", "Value")*30 : JsonUtility.GetValue(token, 0f, "bumpmap_NormalScale", "Value");
            // Maps a fixed list of known relative or library-folder paths to their bare file
            // names; any other path is kept as read.
            if (tex.FilePath == "1/Mats/texture_diamond_plate_3_norm.png") { tex.FilePath = "texture_diamond_plate_3_norm.png"; }
            else if (tex.FilePath == "1/Mats/concrete_cast-in-place_bump.jpg") { tex.FilePath = "concrete_cast-in-place_bump.jpg"; }
            else if (tex.FilePath == "C:/Program Files (x86)/Common Files/Autodesk Shared/Materials/Textures/\\1/Mats/concrete_cast-in-place_bump.jpg") { tex.FilePath = "concrete_cast-in-place_bump.jpg"; }
            else if (tex.FilePath == "1/Mats/mulch_brown_mixed_bump.jpg") { tex.FilePath = "mulch_brown_mixed_bump.jpg"; }
            else if (tex.FilePath == "C:/Program Files (x86)/Common Files/Autodesk Shared/Materials/Textures/\\1/Mats/texture_rough_height.png") { tex.FilePath = "texture_rough_height.png"; }
            else if (tex.FilePath == "C:/Program Files (x86)/Common Files/Autodesk Shared/Materials/Textures/\\1/Mats/texture_diamond_plate_3_norm.png") { tex.FilePath = "texture_diamond_plate_3_norm.png"; }
            else if (tex.FilePath == "1/Mats/texture_diamond_plate_2_norm.png") { tex.FilePath = "texture_diamond_plate_2_norm.png"; }
            else if (tex.FilePath == "1/Mats/texture_rough_height.png") { tex.FilePath = "texture_rough_height.png"; }
            else if (tex.FilePath == "1/Mats/concrete_cast-in-place_formwork_bump.jpg") { tex.FilePath = "concrete_cast-in-place_formwork_bump.jpg"; }

            return tex;
        }
    }
}
