// Stand-in for UnityEngine.AvatarIKGoal.
namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
}
