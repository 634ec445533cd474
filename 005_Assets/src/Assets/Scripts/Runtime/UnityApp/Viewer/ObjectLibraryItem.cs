using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    // An object of the object library that CreateAndPlace places: its prefab and variations, and how it is placed
    // (rotation, scale, repeated on a grid of RepeatLength x RepeatHeight cells).
    public class ObjectLibraryItem : MonoBehaviour
    {
        public bool PreviewOnly;
        public GameObject MainPrefab;
        public List<GameObject> Variations = new List<GameObject>();
        public bool IsRepeatedObject;
        public float RepeatLength = 1f;
        public float RepeatHeight = 1f;
        public bool UseRandomRotation;
        public float InitialRotationOffset;
        public float ScaleMul = 1f;
        public float RandomScalePercentage;
        public bool RaycastToGround;
    }
}
