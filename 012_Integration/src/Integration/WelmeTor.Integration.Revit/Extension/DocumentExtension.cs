using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace WelmeTor.Integration.Revit.Extension
{
    public static class DocumentExtension
    {
        #region Public functions
        /// <summary>
        /// Returns the enumerable list of views of document.
        /// </summary>
        /// <param name="document">The source document.</param>
        /// <returns>The enumerable list of View3D.</returns>
        public static IEnumerable<View3D> GetView3Ds(this Document document)
        {
            // Templates and views that cannot be printed are skipped. Sorting by name keeps the
            // dropdown order stable from one call to the next.
            return new FilteredElementCollector(document).OfClass(typeof(View3D)).Cast<View3D>().Where(v => v.CanBePrinted && !v.IsTemplate).OrderBy(v => v.Name);
        }
        #endregion
    }
}
