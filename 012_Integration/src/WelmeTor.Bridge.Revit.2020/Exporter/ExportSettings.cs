/*
 * Collects what one export run reads and fills: the target geometry document, the library
 * directory, the 3D view with its document and linked documents, the project placement and a
 * progress form. The constructor derives all of these from the view and the command data.
 * LineCount and LevelCount are public counters for the export code to advance.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelmeTor.Plugin.Revit.Command.UI;
using WelmeTor.Integration.Revit.Utility;
using WelmeTor.Format;
using DocumentFile = WelmeTor.Format.Resources.Geometry.Document;

namespace WelmeTor.Integration.Revit.Exporter
{
    public class ExportSettings
    {
        public readonly DocumentFile ExportFile = new DocumentFile();
        public readonly DirectoryInfo ExportLibraryDirectory;
        public readonly ExternalCommandData ExternalCommandData;
        public readonly View3D View3D;
        public readonly Exporting ExportingForm;
        public readonly Document Document;
        public readonly List<Document> LinkedDocuments;
        public readonly ProjectPosition ProjectPositionInfo;
        public readonly SiteLocation SiteLocationInfo;
        public int LineCount;
        public int LevelCount;

        public ExportSettings(ExternalCommandData commandData, View3D view3D, DirectoryInfo library = null)
        {
            ExternalCommandData = commandData;
            View3D = view3D;
            LineCount = 0;
            Document = view3D.Document;
            LinkedDocuments = DocumentUtility.FindLinkedDocuments(Document);
            // A null library argument falls back to the format's shared library directory.
            ExportLibraryDirectory = library ?? WelmeTor.Format.WelmeTor.LibraryDirectoryInfo;
            // Without an active project location both placement fields stay null, so readers must
            // check them before use. Otherwise the position is taken at the internal origin,
            // XYZ.Zero.
            if (Document.ActiveProjectLocation != null)
            {
                ProjectPositionInfo = Document.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
                SiteLocationInfo = Document.ActiveProjectLocation.GetSiteLocation();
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
