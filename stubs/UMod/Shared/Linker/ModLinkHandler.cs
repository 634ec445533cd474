// Stand-in for UMod's runtime library (UMod.Shared.Linker.ModLinkHandler): a registered link handler type and its attribute.
using System;

namespace UMod.Shared.Linker
{
    internal sealed class ModLinkHandler
    {
        public LinkTypeHandlerAttribute attribute;
        public Type linkerType;
    }
}
