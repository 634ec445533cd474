/*
 * Holds the car and hook bones; SetBones passes each one, car first, with its target Transform to
 * TransformHelpers.AttachAndReset.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary
{
  public class FlatTowerCraneCarAndHook : MonoBehaviour
  {
    public Transform carBone;

    public Transform HookBone;

    public void SetBones(Transform carTarget, Transform hookTarget)
    {
      TransformHelpers.AttachAndReset(carBone, carTarget);
      TransformHelpers.AttachAndReset(HookBone, hookTarget);
    }
  }
}
