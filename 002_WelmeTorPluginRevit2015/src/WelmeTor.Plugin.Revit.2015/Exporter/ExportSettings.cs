/*
 * Gathers what one export run needs from a 3D view: the command data, the view's document and its
 * linked documents, the target library directory, the active project position and site location,
 * and a progress form titled with the document name. The constructor also writes the live-link
 * flag and the view into the shared ExportDataHolder and changes the current thread's culture, so
 * building an instance has effects beyond the object itself.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelmeTor.Plugin.Revit.Command.UI;
using WelmeTor.Plugin.Revit.Utility;

namespace WelmeTor.Plugin.Revit.Exporter
{
    public class ExportSettings
    {
        public readonly ExternalCommandData ExternalCommandData;
        public readonly DirectoryInfo ExportLibraryDirectory;
        public readonly View3D View3D;
        public readonly Exporting ExportingForm;
        public readonly Document Document;
        public readonly List<Document> LinkedDocuments;
        public readonly ProjectPosition ProjectPositionInfo;
        public readonly SiteLocation SiteLocationInfo;
        public int LineCount;
        public int LevelCount;

        public ExportSettings(ExternalCommandData commandData, View3D view3D, DirectoryInfo library = null, bool isLiveLink = false)
        {
            // Number-to-text conversions made later on this thread then use invariant formatting
            // instead of the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            this.ExternalCommandData = commandData;
            this.View3D = view3D;
            LineCount = 0;
            ExportDataHolder.IsLiveLink = isLiveLink;
            ExportDataHolder.View = view3D;
            Document = view3D.Document;
            LinkedDocuments = DocumentUtility.FindLinkedDocuments(Document);
            // With no library passed, the default import library directory is used.
            this.ExportLibraryDirectory = library ?? Utils.DefaultData.ImportLibraryDirectoryInfo;
            // Both location fields stay null when the document has no active project location, so
            // readers must check them.
            if (Document.ActiveProjectLocation != null)
            {
                ProjectPositionInfo = Document.ActiveProjectLocation.get_ProjectPosition(XYZ.Zero);
                SiteLocationInfo = Document.ActiveProjectLocation.SiteLocation;
            }
            else
            {
                ProjectPositionInfo = null;
                SiteLocationInfo = null;
            }
            ExportingForm = new Exporting(Document.Title);
        }
    }
}
