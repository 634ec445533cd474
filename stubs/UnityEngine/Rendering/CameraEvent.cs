// Stand-in for UnityEngine.Rendering.CameraEvent (the events the project names).
namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeForwardOpaque = 2, AfterEverything = 20 }
}
