// Stand-in for the Revit API (Autodesk.Revit.Exceptions): the base of the API's exceptions. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }
}
