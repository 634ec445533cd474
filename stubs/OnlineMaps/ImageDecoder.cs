// Stand-in for the Online Maps core's software image decoder (absent from the repository): decodes a PNG or JPEG
// tile into its pixels (through the engine stand-in's image loading).
using UnityEngine;

public static class ImageDecoder
{
    public static Color32[] Decode(byte[] bytes)
    {
        Texture2D texture = new Texture2D(1, 1);
        return texture.LoadImage(bytes) ? texture.GetPixels32() : null;
    }
}
