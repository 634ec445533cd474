// Stand-in for UMod's runtime library (UMod.Shared.Linker.LinkTypeHandlerAttribute): names the field type a link
// handler serializes; with handleInherited it also takes the types derived from it (enums from Enum).
using System;

namespace UMod.Shared.Linker
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class LinkTypeHandlerAttribute : Attribute
    {
        public LinkTypeHandlerAttribute(Type handledType, bool handleInherited = false)
        {
            HandledType = handledType;
            HandleInherited = handleInherited;
        }

        public Type HandledType { get; }
        public bool HandleInherited { get; }
    }
}
