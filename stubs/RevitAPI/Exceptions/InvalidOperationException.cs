// Stand-in for the Revit API (Autodesk.Revit.Exceptions): an operation the object's state forbids. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}
