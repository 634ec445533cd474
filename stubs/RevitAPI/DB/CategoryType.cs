// Stand-in for the Revit API (Autodesk.Revit.DB): the kind of a category. Not Autodesk code; written from the add-ins' calls.

namespace Autodesk.Revit.DB
{
    public enum CategoryType
    {
        Invalid = 0,
        Model = 1,
        Annotation = 2,
        Internal = 3,
        AnalyticalModel = 4,
    }
}
