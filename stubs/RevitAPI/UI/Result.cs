// Stand-in for the Revit API (Autodesk.Revit.UI): the result of a command. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }
}
