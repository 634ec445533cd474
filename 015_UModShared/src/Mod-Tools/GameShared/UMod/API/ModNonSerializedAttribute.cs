using System;

namespace UMod
{
    /// <summary>
    /// Mark a field as not serializable. This prevents a field from rolling back it's value to it's initialized state 
    /// when loading or unloading a mod. This is useful when you want to store data that may only be applicable during 
    /// the time the mod's binary data remains loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ModNonSerialized : Attribute { }
}
