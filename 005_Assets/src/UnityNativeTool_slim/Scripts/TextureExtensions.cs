using UnityEngine;
using UnityEngine.UI;

public static class TextureExtensions {

    /// <summary>
    /// Resizes the texture.
    /// </summary>
    /// <param name="text">Texture.</param>
    /// <param name="sizeX">Size x.</param>
    /// <param name="sizeY">Size y.</param>
    public static void ResizeTexture(this Texture2D text, int sizeX, int sizeY)
    {
        RenderTexture rt = RenderTexture.GetTemporary(sizeX, sizeY);
        // ReadPixels copies from the active render texture, so rt must be active first.
        RenderTexture.active = rt;
        Graphics.Blit(text, rt);
        // Reinitialize only after Blit has copied the old contents into rt.
        text.Reinitialize(sizeX, sizeY);
        text.ReadPixels(new Rect(0, 0, sizeX, sizeY), 0, 0);
        text.Apply();
        RenderTexture.ReleaseTemporary(rt);
    }
    /// <summary>
    /// Adapts the image.
    /// </summary>
    /// <param name="rawImage">Raw image.</param>
    /// <param name="text">Texture.</param>
    public static void SetRawImageTexture(this RawImage rawImage, Texture2D text)
    {
        rawImage.texture = text;
        // For example, 1920 by 1080 gives 1.78.
        rawImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)text.width / (float)text.height;
    }
}
