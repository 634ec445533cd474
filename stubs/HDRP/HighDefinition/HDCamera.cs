// Stand-in for HDRP's HDCamera: the pipeline's per-camera state handed to custom post-processes.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDCamera
    {
        public HDCamera(Camera camera) { this.camera = camera; }

        public readonly Camera camera;
    }
}
