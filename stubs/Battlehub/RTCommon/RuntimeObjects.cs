// Stand-in for Battlehub's RuntimeObjects: the component beside the editor that tracks the exposed objects.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RuntimeObjects : MonoBehaviour
    {
    }
}
