// Stand-in for UMod's runtime library (UMod.ModDontCompileAttribute): marks host-side classes that UMod's build leaves out of mods.
using System;

namespace UMod
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModDontCompileAttribute : Attribute { }
}
