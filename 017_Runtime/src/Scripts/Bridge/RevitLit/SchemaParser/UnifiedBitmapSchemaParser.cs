/*
 * Reads a unified bitmap schema from a JSON token into an albedo BridgeTexture. The file path is
 * the text before the first '|' in the bitmap value, and the caller's internal texture name is
 * used when that part is empty. Real-world scale and offset come from unifiedbitmap_ keys or the
 * generic texture_ keys, and the RGB amount is copied into RgbaAmount. Known library paths are
 * then shortened to bare file names.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit 
{
    public class UnifiedBitmapSchemaParser : TextureSchemaParserBase
    {
        public override string GetSchemaName()
        {
            return "UnifiedBitmapSchema";
        }

        public override string[] GetTags()
        {
            return new[] { "unifiedbitmap_Bitmap", "unifiedbitmap_Bitmap_urn", "unifiedbitmap_Blur", "unifiedbitmap_Blur_Offset" };
        }



        public override BridgeTexture ParseSchema(JToken token, string internalTextureName, out float strength)
        {
            // Strength is never changed after this, so callers always get 0 from this parser.
            strength = 0f;
            var filePath = JsonUtility.GetValue(token, "", "unifiedbitmap_Bitmap", "Value");
            var filePathValue = filePath.Split('|');
            
            
            // Null is returned only when both the path part and the internal name are missing; a
            // value such as "a.png|x" keeps "a.png".
            if (filePathValue.Length == 0 || ((string.IsNullOrEmpty(filePathValue[0]) && internalTextureName == null)))
            {
                return null;
            }

            var urlValue = filePathValue[0];
            
            if (string.IsNullOrEmpty(urlValue))
            {
                urlValue = internalTextureName;
            }
            

            // Coordinate-aware scale and offset
            var widthRealSizeToken = JsonUtility.GetJToken(token, "unifiedbitmap_RealWorldScaleX") ?? JsonUtility.GetJToken(token, "texture_RealWorldScaleX");
            var heightRealSizeToken = JsonUtility.GetJToken(token, "unifiedbitmap_RealWorldScaleY") ?? JsonUtility.GetJToken(token, "texture_RealWorldScaleY");
            var widthRealOffsetToken = JsonUtility.GetJToken(token, "unifiedbitmap_RealWorldOffsetX") ??JsonUtility.GetJToken(token, "texture_RealWorldOffsetX");
            var heightRealOffsetToken = JsonUtility.GetJToken(token, "unifiedbitmap_RealWorldOffsetY") ?? JsonUtility.GetJToken(token, "texture_RealWorldOffsetY");

            // ScaleAndOffset stores scale in X and Y and offset in Z and W, each read with 1 as
            // the default; RgbaAmount is read with 0 as its default.
            var tex = new BridgeTexture
            {
                FilePath = urlValue,

                ScaleAndOffset = new Vector4(
                    JsonUtility.GetValue(widthRealSizeToken, 1f, "Value"),
                    JsonUtility.GetValue(heightRealSizeToken, 1f, "Value"),
                    JsonUtility.GetValue(widthRealOffsetToken, 1f, "Value"),
                    JsonUtility.GetValue(heightRealOffsetToken, 1f, "Value")
                ),
                TextureType = BridgeTextureType.AlbedoMap,
                RgbaAmount = JsonUtility.GetValue(token, 0f, "unifiedbitmap_RGBAmount", "Value")
            };
            // The same fixed path table as the bump map parser rewrites the listed paths to bare
            // file names and leaves any other path as read.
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
