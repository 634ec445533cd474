// Stand-in for UnityEngine.ImageConversion: decodes PNG/JPEG/BMP/TGA with the StbImageSharp package.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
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
    }
}
