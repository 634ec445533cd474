// Stand-in for MiddleVR's MVRNodesMapper (the SDK's Unity helper): the pairs of Unity transforms and MiddleVR nodes
// that follow each other: the nodes that Unity drives take the transform's pose, the transforms that MiddleVR drives
// (trackers) take the node's pose.
using System.Collections.Generic;
using UnityEngine;

public class MVRNodesMapper
{
    private static MVRNodesMapper s_Instance;

    private readonly List<KeyValuePair<Transform, vrNode3D>> m_UnityDriven = new List<KeyValuePair<Transform, vrNode3D>>();
    private readonly List<KeyValuePair<Transform, vrNode3D>> m_MiddleVRDriven = new List<KeyValuePair<Transform, vrNode3D>>();

    public static MVRNodesMapper GetInstance() => s_Instance ?? (s_Instance = new MVRNodesMapper());

    public void AddMapping(Transform iUnityNode, vrNode3D iVRNode, bool iUnityDrivesNode)
    {
        (iUnityDrivesNode ? m_UnityDriven : m_MiddleVRDriven).Add(new KeyValuePair<Transform, vrNode3D>(iUnityNode, iVRNode));
    }

    public void UpdateNodesUnityToMiddleVR()
    {
        foreach (var pair in m_UnityDriven)
        {
            if (pair.Key == null) continue;
            pair.Value.SetPositionWorld(MVRTools.FromUnity(pair.Key.position));
            pair.Value.SetOrientationWorld(MVRTools.FromUnity(pair.Key.rotation));
        }
    }

    /// <summary>Moves the transforms whose nodes moved since the last call (all of them if iForceUpdate).</summary>
    public void UpdateNodesMiddleVRToUnity(bool iForceUpdate)
    {
        foreach (var pair in m_MiddleVRDriven)
        {
            if (pair.Key == null || !(iForceUpdate || pair.Value.Changed)) continue;
            pair.Key.position = MVRTools.ToUnity(pair.Value.GetPositionWorld());
            pair.Key.rotation = MVRTools.ToUnity(pair.Value.GetOrientationWorld());
            pair.Value.Changed = false;
        }
    }
}
