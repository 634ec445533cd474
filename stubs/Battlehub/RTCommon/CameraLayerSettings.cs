// Stand-in for Battlehub's CameraLayerSettings: the layers that the editor's raycasts hit.
namespace Battlehub.RTCommon
{
    public class CameraLayerSettings
    {
        public int RaycastMask = ~0;
    }
}
