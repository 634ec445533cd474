// Stand-in for UnityEngine.Rendering.RenderPipelineAsset.
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }
}
