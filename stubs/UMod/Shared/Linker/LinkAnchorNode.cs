// Stand-in for UMod's runtime library (UMod.Shared.Linker.LinkAnchorNode): a mod object root that a LinkAnchor relinks,
// with the active state it had when the scene was saved.
using UnityEngine;

namespace UMod.Shared.Linker
{
    internal sealed class LinkAnchorNode : MonoBehaviour
    {
        public bool initialEnabledState = true;
    }
}
