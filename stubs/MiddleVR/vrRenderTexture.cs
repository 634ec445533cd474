// Stand-in for MiddleVR's vrRenderTexture (SWIG wrapper of the native render texture the displays read): the
// graphics API's handle of the engine texture handed to it, for whichever renderer is in use.
using System;

public class vrRenderTexture
{
    internal vrRenderTexture() { }

    public uint OpenGLTextureId { get; private set; }
    public IntPtr Direct3D9Texture { get; private set; }
    public IntPtr D3D11Resource { get; private set; }

    public void SetOpenGLTextureId(uint iTextureId) => OpenGLTextureId = iTextureId;
    public void SetIDirect3DBaseTexture9(IntPtr iTexture) => Direct3D9Texture = iTexture;
    public void SetID3D11Resource(IntPtr iResource) => D3D11Resource = iResource;
}
