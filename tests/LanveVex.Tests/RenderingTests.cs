using System.Linq;
using MiddleVR;
using UnityEngine;
using Xunit;

public class RenderingTests
{
    [Fact]
    public void TheRenderTextureTransmitterAndTheCameraCallbackRunTheirFrame()
    {
        PlayerLoop.Initialize();
        QuaviTra.VRInitialize();
        var eye = VRStandIn.AddCamera("TransmitterEye");
        var texture = VRStandIn.AddRenderTexture();
        var go = new GameObject("TransmitterEye", typeof(Camera));
        var camera = go.GetComponent<Camera>();
        var transmitter = go.AddComponent<MVRRenderTextureTransmitter>();
        transmitter.VRCamera = eye;
        transmitter.VRRenderTexture = texture;
        var image = new RenderTexture(960, 1080, 24);
        transmitter.CameraRenderTexture = image;
        var copies = NativePlugin.CopyCameraCalls;

        PlayerLoop.RunFrame();
        Assert.Same(image, camera.targetTexture);
        Assert.True(image.IsCreated());
        Assert.Equal((uint)image.GetNativeTexturePtr(), texture.OpenGLTextureId);
        Assert.Equal(copies + 1, NativePlugin.CopyCameraCalls);
        Assert.Equal((int)eye.GetId(), NativePlugin.LastCopiedCamera);

        // Rendered at the end of the frame: the camera no longer renders by itself, the end-of-frame event goes once a frame.
        var endOfFrames = NativePlugin.EndOfFrameCalls;
        transmitter.DoEndOfFrameRendering = true;
        Assert.False(camera.enabled);
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        Assert.Equal(endOfFrames + 2, NativePlugin.EndOfFrameCalls);

        // The camera callback copies the MiddleVR camera named as its GameObject, when it renders into a texture.
        var other = VRStandIn.AddCamera("CallbackEye");
        var callback = new GameObject("CallbackEye", typeof(Camera));
        callback.AddComponent<MVRCameraCB>();
        PlayerLoop.RunFrame();
        Assert.Equal((int)eye.GetId(), NativePlugin.LastCopiedCamera);
        callback.GetComponent<Camera>().targetTexture = new RenderTexture(64, 64, 0);
        PlayerLoop.RunFrame();
        Assert.Equal((int)other.GetId(), NativePlugin.LastCopiedCamera);

        Object.DestroyImmediate(go);
        Assert.Equal(0u, texture.OpenGLTextureId);
        Object.DestroyImmediate(callback);
    }

    [Fact]
    public void TheRiftDK2CameraManagerSetsUpItsCamerasFromTheDisplays()
    {
        PlayerLoop.Initialize();
        QuaviTra.VRDestroy();
        VRRiftDK2Configuration.Load();
        Screen.SetResolution(VRRiftDK2Configuration.WindowWidth, VRRiftDK2Configuration.WindowHeight, true);
        var material = new Material(Shader.Find("MiddleVR/VRRiftDK2DistortionMesh")) { name = "VRRiftDK2DistortionMesh" };
        Resources.Register("VRRiftDK2DistortionMesh", material);

        // The cameras MiddleVR's manager makes from the display manager's viewports.
        var rift = new GameObject("VRRiftDK2", typeof(Camera));
        var displays = QuaviTra.VRDisplayMgr;
        for (uint i = 0; i < displays.GetViewportsNb(); i++)
        {
            var viewport = displays.GetViewportByIndex(i);
            var eye = new GameObject(viewport.GetCamera().GetName(), typeof(Camera));
            eye.transform.SetParent(rift.transform, false);
            eye.GetComponent<Camera>().rect = new Rect(viewport.GetLeft() / (float)Screen.width, 0f, viewport.GetWidth() / (float)Screen.width, 1f);
            eye.GetComponent<Camera>().depth = 1 + i;
            eye.AddComponent<VRRiftDK2Camera>();
        }
        Graphics.ClearDraws();
        for (var frame = 0; frame < 2; frame++)
        {
            PlayerLoop.RunFrame();
            QuaviTra.VRKernel.Update();
        }

        var manager = rift.GetComponent<VRRiftDK2CameraManager>();
        Assert.NotNull(manager);
        Assert.True(NativePlugin.Initialized);
        var camera = rift.GetComponent<Camera>();
        Assert.Equal(2f, camera.depth);
        Assert.Equal(0, camera.cullingMask);
        Assert.True(camera.orthographic);
        Assert.Equal(CameraClearFlags.Depth, camera.clearFlags);
        Assert.Equal(RenderingPath.Forward, camera.renderingPath);

        var draws = Graphics.Draws.Where(d => d.Material == material).ToList();
        Assert.Equal(2, draws.Count);
        Assert.All(draws, d => Assert.Equal(9, d.Mesh.vertexCount));
        Assert.Equal(new[] { -1f, 1f }, new[] { draws[0].Mesh.vertices.Min(v => v.x), draws[0].Mesh.vertices.Max(v => v.x) });
        Assert.Equal(new Vector4(0.75f, 0.5f, 0, 0), material.GetVector("_DMOffset"));
        Assert.Equal(Matrix4x4.identity, material.GetMatrix("_TimeWarpEnd"));
        // each eye draws with its own offset: the values are set before its pass is applied
        Assert.Equal(new[] { 0.25f, 0.75f }, draws.Select(d => d.PassValues.GetVector("_DMOffset").x));
        var driver = QuaviTra.VRKernel.GetObject(VRRiftDK2Configuration.DriverName);
        Assert.False(driver.GetProperty("EndOfFrame").GetBool());

        // A driver that isn't initialized: the manager turns itself off.
        driver.GetProperty("IsInitialized").SetBool(false);
        PlayerLoop.RunFrame();
        Assert.False(manager.enabled);
        Object.DestroyImmediate(rift);
    }
}
