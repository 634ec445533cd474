// Stand-in for UnityEngine.HumanBodyBones (the bones the app names).
namespace UnityEngine
{
    public enum HumanBodyBones { Hips, LeftFoot, RightFoot, Spine, Chest, Neck, Head, LeftHand, RightHand }
}
