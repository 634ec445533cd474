// Stand-in for the Revit API (Autodesk.Revit.Exceptions): an invalid argument. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
