// Stand-in for SRP core's RTHandle: a render target sized relative to the camera, wrapping a RenderTexture.
namespace UnityEngine.Rendering
{
    public class RTHandle
    {
        internal RTHandle(RenderTexture rt, string name) { this.rt = rt; this.name = name; }

        public RenderTexture rt { get; }
        public string name { get; }

        public static implicit operator RenderTexture(RTHandle handle) => handle?.rt;
        public static implicit operator Texture(RTHandle handle) => handle?.rt;
    }
}
