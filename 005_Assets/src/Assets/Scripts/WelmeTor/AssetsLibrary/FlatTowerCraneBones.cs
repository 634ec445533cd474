/*
 * Stores two serialized Transform references: the car bone root and the hook bone root.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace WelmeTor.UnityApp.AssetsLibrary
{
    public class FlatTowerCraneBones:MonoBehaviour
    {
        public Transform carBoneRoot;
        public Transform hookBoneRoot;
    }
}
