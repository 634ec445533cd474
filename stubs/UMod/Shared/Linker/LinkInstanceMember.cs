// Stand-in for UMod's runtime library (UMod.Shared.Linker.LinkInstanceMember): one serialized field of a linked instance.
using System;

namespace UMod.Shared.Linker
{
    [Serializable]
    internal sealed class LinkInstanceMember
    {
        public string memberName;
        public LinkMember memberLink;
    }
}
