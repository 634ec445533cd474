// Stand-in for UnityEngine.CanvasRenderer: the renderer of a UI element; its material is the element's Graphic's.
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        public Material GetMaterial() => GetComponent<UI.Graphic>()?.material;
    }
}
