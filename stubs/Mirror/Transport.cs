// Stand-in for Mirror's Transport component: the TCP port that the server listens on and clients connect to.
using UnityEngine;

namespace Mirror
{
    public class Transport : MonoBehaviour
    {
        public static Transport activeTransport;
        public ushort port = 7777;
    }
}
