// Stand-in for UnityEngine.XR.InputTracking: with no headset no node is tracked.
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        public static void GetNodeStates(List<XRNodeState> nodeStates) => nodeStates.Clear();
    }
}
