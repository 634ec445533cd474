// Stand-in for Battlehub's RuntimeCameraWindow: a runtime window that renders through a camera (the scene window).
namespace Battlehub.RTCommon
{
    public class RuntimeCameraWindow : RuntimeWindow
    {
    }
}
