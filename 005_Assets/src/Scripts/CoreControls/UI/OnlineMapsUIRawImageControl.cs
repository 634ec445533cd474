using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RawImage control
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Controls/UI RawImage")]
public class OnlineMapsUIRawImageControl : OnlineMapsControlBaseUI<RawImage>
{
    public static OnlineMapsUIRawImageControl Instance
    {
        // Returns null when the shared instance is a different control type, because as never
        // throws.
        get { return OnlineMapsControlBase._instance as OnlineMapsUIRawImageControl; }
    }

    /// <summary>
    /// Function for setting the map texture.
    /// </summary>
    /// <param name="t">Texture</param>
    public override void SetTexture(Texture2D t)
    {
        base.SetTexture(t);
        // Runs after the base call, so the RawImage displays the texture.
        mapRenderer.texture = t;
    }
}
