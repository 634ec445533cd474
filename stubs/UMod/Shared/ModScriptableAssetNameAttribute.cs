// Stand-in for UMod's runtime library (UMod.Shared.ModScriptableAssetNameAttribute): the resource name of a settings asset.
using System;

namespace UMod.Shared
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModScriptableAssetNameAttribute : Attribute
    {
        public ModScriptableAssetNameAttribute(string name) { Name = name; }

        public string Name { get; }
    }
}
