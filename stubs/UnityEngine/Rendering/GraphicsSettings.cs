// Stand-in for UnityEngine.Rendering.GraphicsSettings: the built-in pipeline (no render pipeline asset).
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; set; }
        public static RenderPipelineAsset renderPipelineAsset { get => currentRenderPipeline; set => currentRenderPipeline = value; }
    }
}
