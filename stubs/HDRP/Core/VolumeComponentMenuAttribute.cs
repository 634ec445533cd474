// Stand-in for SRP core's VolumeComponentMenuAttribute: the editor menu path of a volume component.
using System;

namespace UnityEngine.Rendering
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VolumeComponentMenuAttribute : Attribute
    {
        public VolumeComponentMenuAttribute(string menu) { this.menu = menu; }

        public readonly string menu;
    }
}
