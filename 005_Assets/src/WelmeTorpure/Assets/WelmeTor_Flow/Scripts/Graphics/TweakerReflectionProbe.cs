/*
 * Renders a cubemap from this object's position using a hidden, disabled camera, either all six
 * faces in one frame or one face per frame. _numRendered counts finished faces, and RenderProbe
 * resets it to 0 to start another pass. The texture is published globally when it is first
 * created. Around each render, command buffers switch two shader keywords on before opaque drawing
 * and off after everything.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TweakerReflectionProbe : MonoBehaviour 
{
    public int cubemapSize = 128;
    public bool useMipmaps = true;
    public LayerMask layerMask = ~0;
    public bool oneFacePerFrame = false;
    public bool renderContinuously = false;

    Camera _cam;
    [System.NonSerialized] RenderTexture _rtex;
    int _numRendered = 0;
    UnityEngine.Rendering.CommandBuffer[] _cmdBuffers; // cached 0 = execute shader, 1 = disable shader

    void OnEnable() => _numRendered = 0;

    void LateUpdate()
    {
        // In continuous mode, a finished pass restarts, so the faces keep refreshing.
        if (renderContinuously && _numRendered >= 6) _numRendered = 0;
        if (_numRendered < 6) {
            if (oneFacePerFrame) {
                // The face comes from the frame count rather than from progress, so six
                // consecutive frames cover all six faces in some order.
                int faceToRender = Time.frameCount % 6;
                int faceMask = 1 << faceToRender;
                UpdateCubemap(faceMask);
                _numRendered += 1;
            } 
            else {
                UpdateCubemap(63); // all six 0b111111
                _numRendered += 6;
            }
            // Mips are built manually, and only once a full set of faces has been counted, because
            // autoGenerateMips is off.
            if (useMipmaps && _numRendered >= 6) {
                _rtex.GenerateMips();
            }
        }
    }

    void UpdateCubemap(int faceMask)
    {
        if (!_cam) {
            GameObject go = new GameObject("CubemapCamera");
            go.AddComponent<Camera>();
            go.hideFlags = HideFlags.HideAndDontSave;
            go.transform.position = transform.position;
            go.transform.rotation = Quaternion.identity;
            _cam = go.GetComponent<Camera>();
            _cam.farClipPlane = 1000;
            _cam.allowHDR = true;
            // A disabled camera renders only through the explicit RenderToCubemap call.
            _cam.enabled = false;
        }

        if (!_rtex) {
            // cubemapSize and useMipmaps are read only here, so later changes take effect only
            // after the texture is recreated.
            _rtex = new RenderTexture(cubemapSize, cubemapSize, 16, RenderTextureFormat.ARGBHalf);
            _rtex.dimension = UnityEngine.Rendering.TextureDimension.Cube;
            _rtex.hideFlags = HideFlags.HideAndDontSave;
            _rtex.useMipMap = useMipmaps;
            _rtex.autoGenerateMips = false;
            Shader.SetGlobalTexture("_GlobalEnvironmentCubeForAutoExposure", _rtex);
        }

        _cam.transform.position = transform.position;
        _cam.cullingMask = layerMask;
        {
            if (_cmdBuffers == null) {
                _cmdBuffers = new UnityEngine.Rendering.CommandBuffer[] {
                    new UnityEngine.Rendering.CommandBuffer(),
                    new UnityEngine.Rendering.CommandBuffer()
                };
            }
            var cmdBuf       = _cmdBuffers[0];
            var cmdBufDisable = _cmdBuffers[1];
            // The buffers are reused on each call, so old commands are cleared before they are
            // attached again.
            cmdBuf.Clear(); cmdBufDisable.Clear();
            cmdBuf.EnableShaderKeyword("_GI_PROBE_RENDER");
            cmdBufDisable.DisableShaderKeyword("_GI_PROBE_RENDER");
            cmdBuf.EnableShaderKeyword("_DISABLE_GI");
            cmdBufDisable.DisableShaderKeyword("_DISABLE_GI");
            _cam.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeForwardOpaque, cmdBuf);
            _cam.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterEverything, cmdBufDisable);
        }
        _cam.RenderToCubemap(_rtex, faceMask);

        // Removing the buffers after the render stops them from stacking up on the camera across
        // calls.
        _cam.RemoveCommandBuffers(UnityEngine.Rendering.CameraEvent.BeforeForwardOpaque);
        _cam.RemoveCommandBuffers(UnityEngine.Rendering.CameraEvent.AfterEverything);
    }


    public int RenderProbe() {
        _numRendered = 0;
        return 0;
    }

    /// <summary>
    /// The id argument is ignored; the result depends only on the face count.
    /// </summary>
    public bool IsFinishedRendering(int id=-1) {
        return _numRendered >= 6;
    }



    void OnDisable() {
        if (Shader.GetGlobalTexture("_GlobalReflectionCube") == _rtex)
            Shader.SetGlobalTexture("_GlobalReflectionCube", null);
        // DestroyImmediate is used because the component also runs in edit mode, where Destroy is
        // not allowed.
        DestroyImmediate(_cam);
        DestroyImmediate(_rtex);
    }
}
