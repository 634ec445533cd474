using UnityEngine;

// The sun's shadow settings that WelmeTorRenderControl drives: when the shadow map is rendered, its resolution, the
// softness and cascades, and the bounds of the scene it covers (UpdateBoundMesh). No shadow map is rendered here.
public class ManualShadowLight : MonoBehaviour
{
    public enum RefreshMode { OnEnable, OnDemand, Manual }
    public enum TextureSize { _512 = 512, _1024 = 1024, _2048 = 2048, _4096 = 4096 }

    public RefreshMode shadowRefreshMode = RefreshMode.OnEnable;
    public TextureSize shadowMapResolution = TextureSize._2048;
    public float CascadeRatio = 0.2f;
    public float Angle = 5f;
    public float ShadowSoftness;
    public float ShadowSoftnessPCSS;
    public bool UsePCSS;
    public bool UseCascade;
    public int cullingMask = -1;
    public Bounds ShadowBounds { get; private set; }
    public int RenderCount { get; private set; }

    // Renders the shadow map now (RefreshMode.Manual); counted, as nothing is drawn here.
    public void RenderShadow() => RenderCount++;

    public void UpdateBoundMesh(Vector3 min, Vector3 max)
    {
        var bounds = new Bounds(min, Vector3.zero);
        bounds.Encapsulate(max);
        ShadowBounds = bounds;
    }
}
