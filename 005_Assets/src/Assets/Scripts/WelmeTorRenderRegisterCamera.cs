using UnityEngine;

/**
 * This class needs to be attached to any camera that needs to apply postprocessing effects handled by WelmeTor
 */
public class WelmeTorRenderRegisterCamera : MonoBehaviour
{
    // Disable screen space post-processing (AO, reflections...)
    public bool DisableScreenSpaceFX = true;
    // Disable SSAO on instance data material (ambient occlusion)
    public bool DisableAO = true;
    // Set a reference to WelmeTorRenderer.ScreenSpaceBuffer if screen space fx are used in this scene (These are screen space reflections for example)
    public WelmeTorRenderer.ScreenSpaceBuffer ssrBuffers;

    private bool _needInitialUpdate = true;
    private Camera _camera;


    public void UpdatePostFX()
    {
        // A disabled flag maps to 0 and an enabled one to 1.
        WelmeTorRenderControl.GetGlobalInstance().PostFXUpdate(
            _camera,
            this,
            DisableScreenSpaceFX ? 0 : 1,
            DisableAO ? 0 : 1
        );
        _needInitialUpdate = false;
    }

    private void OnPreCull()
    {
        // A disabled camera only culls when rendered explicitly, and OnPostRender restored the
        // global values after its last render, so it reapplies its own every time.
        if (_needInitialUpdate || !_camera.enabled)
        {
            UpdatePostFX();
        }

        // BLOCK-1: start - stuff that is done just before rendering. do not try to put other things into this block
        if (ssrBuffers != null)
        {
            // Updates per camera screenspace buffers for fancy fx, these buffers are available globally by the pixel shader
            ssrBuffers.UpdateBuffersNow(GetComponent<Camera>());
        }
        // BLOCK-1: end
    }
    private void OnPostRender()
    {
        // Only disabled cameras restore both values to 1 with no camera, so cameras rendered after
        // them do not inherit the disabled effects.
        if (!_camera.enabled)
        {
            if (DisableScreenSpaceFX || DisableAO)
            {
                // Revert things back to original, only for cameras that dont need to be rendered later.
                WelmeTorRenderControl.GetGlobalInstance().PostFXUpdate(null, this, 1, 1);
            }
        }
    }

    private void OnEnable() 
    {
        // OnPreCull and OnPostRender rely on this cached camera.
        _camera = GetComponent<Camera>();
        WelmeTorRenderControl.RegisterCamera(gameObject,true);
    }

    private void OnDisable()
    {
        WelmeTorRenderControl.RegisterCamera(gameObject,false);
    }
}
