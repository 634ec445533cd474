/*
 * Lists a document's printable, non-template 3D views, sorted by view name, for the export view
 * picker.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace WelmeTor.Plugin.Revit.Extension
{
    public static class DocumentExtension
    {
        public static IEnumerable<View3D> GetView3Ds(this Document document)
        {
            // Deferred query: the collector runs each time the result is enumerated.
            return new FilteredElementCollector(document)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .Where(v => v.CanBePrinted && !v.IsTemplate)
                .OrderBy(v => v.ViewName);
        }
    }
}
