// Stand-in for the Revit API (Autodesk.Revit.Attributes): how a command's regeneration is handled. Not Autodesk code; written from the add-ins' calls.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum RegenerationOption
    {
        Manual = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}
