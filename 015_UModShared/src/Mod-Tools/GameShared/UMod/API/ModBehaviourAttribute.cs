using System;

namespace UMod
{
    /// <summary>
    /// Marks a class as a pure gameplay class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModBehaviourAttribute : Attribute { }
}
