// Stand-in for Battlehub's ObjectToTexture: renders an object into a preview texture.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class ObjectToTexture : MonoBehaviour
    {
        public Vector3 defaultRotation;
    }
}
