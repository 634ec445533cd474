/*
 * Moves the crane's two hat bones onto a given parent and spaces them apart along the X axis.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary{
    public class FlatTowerCraneHat:MonoBehaviour{
        public Transform hatBone1;
        public Transform hatBone2;
        public void SetBones(Transform parent, float bone1Offset, float bone2Offset){
            TransformHelpers.AttachAndReset(hatBone1, parent);
            // Each bone is attached first, then placed only along X, with Y and Z zeroed.
            hatBone1.localPosition=new Vector3(bone1Offset,0f,0f);
            TransformHelpers.AttachAndReset(hatBone2, parent);
            hatBone2.localPosition=new Vector3(bone2Offset,0f,0f);
        }
    }
}
