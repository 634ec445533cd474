// Stand-in for SRP core's IPostProcessComponent: a volume component that says whether its effect is on.
namespace UnityEngine.Rendering
{
    public interface IPostProcessComponent
    {
        bool IsActive();
    }
}
