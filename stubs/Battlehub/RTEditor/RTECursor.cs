// Stand-in for Battlehub's RTECursor: a cursor image for one of the known cursors.
using Battlehub.Utils;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class RTECursor
    {
        public KnownCursor Type;
        public Texture2D Texture;
    }
}
