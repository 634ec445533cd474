// The TALSARIX (UL_*) lighting's manager, which the repository lacks (written from its callers): the scene's lighting
// settings (the layers the traced rays hit) and, each frame before the cameras render, the shading of the lights:
// the ray-traced lights trace their rays, the fast GI lights apply their culling, the fast lights add themselves to
// CameraMaterialHelper's frame list, which TALSARIX_Lighting hands to its material.
using UnityEngine;

/// <summary>
/// Runs in edit mode too, so lighting updates without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class UL_Manager : MonoBehaviour
{
    public static UL_Manager instance;

    /// <summary>
    /// -1 selects every layer.
    /// </summary>
    public LayerMask layersToRayTrace = -1;

    /// <summary>
    /// The last enabled manager becomes instance. OnDisable clears it only if it is still this one.
    /// </summary>
    private void OnEnable() => instance = this;

    private void OnDisable()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        // ToArray snapshots each list, so a light that registers or unregisters while updating
        // does not break the loop. Order: traced rays, then culling, then shading.
        foreach (var light in UL_RayTracedGI.all.ToArray()) light.UpdateSpotAndPointRays();
        foreach (var light in UL_FastGI.all.ToArray()) light.ApplyCulling();
        foreach (var light in UL_FastLight.all.ToArray()) light.ShadeLight();
    }
}
