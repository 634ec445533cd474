// Stand-in for Mirror's NetworkTransform: the interval at which an object's transform is synced.
using UnityEngine;

namespace Mirror
{
    public class NetworkTransform : MonoBehaviour
    {
        public float syncInterval = 0.1f;
    }
}
