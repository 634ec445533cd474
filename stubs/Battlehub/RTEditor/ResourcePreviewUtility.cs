// Stand-in for Battlehub's ResourcePreviewUtility: makes preview images of objects.
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class ResourcePreviewUtility : MonoBehaviour
    {
        public Camera Camera;
    }
}
