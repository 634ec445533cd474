// Stand-in for UnityEngine.ImageConversion: decodes PNG/JPEG/BMP/TGA with the StbImageSharp package and
// encodes PNG with StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                tex.SetDecoded(image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception)
            {
                // The engine leaves an 8x8 error texture when the bytes are no image.
                tex.Reinitialize(8, 8);
                return false;
            }
        }
    

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var rgba = new byte[tex.width * tex.height * 4];
            var pixels = tex.GetPixels32();
            for (var y = 0; y < tex.height; y++)
            {
                for (var x = 0; x < tex.width; x++)
                {
                    var c = pixels[(tex.height - 1 - y) * tex.width + x];
                    var d = (y * tex.width + x) * 4;
                    rgba[d] = c.r; rgba[d + 1] = c.g; rgba[d + 2] = c.b; rgba[d + 3] = c.a;
                }
            }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(rgba, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            var rgba = new byte[tex.width * tex.height * 4];
            var pixels = tex.GetPixels32();
            for (var y = 0; y < tex.height; y++)
                for (var x = 0; x < tex.width; x++)
                {
                    var c = pixels[(tex.height - 1 - y) * tex.width + x];
                    var d = (y * tex.width + x) * 4;
                    rgba[d] = c.r; rgba[d + 1] = c.g; rgba[d + 2] = c.b; rgba[d + 3] = c.a;
                }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rgba, tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }
}
