/*
 * Keeps a ribbon command enabled in every state, including with no document open, by always
 * reporting it available.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace WelmeTor.Plugin.Revit.UI
{
    public class ZeroDocumentAvailable : IExternalCommandAvailability
    {
        public const string TypeFullName = "WelmeTor.Plugin.Revit.UI.ZeroDocumentAvailable";

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
