using System;
using System.Linq;
using System.Windows.Forms;
using WelmeTor.Plugin.Revit.Extension;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace WelmeTor.Plugin.Revit.Command
{
    using WelmeTor.Plugin.Revit.Exporter;

    /// <summary>
    /// Live link: the first run exports the chosen 3D view into the library's "live_link" folder, starts the pipe
    /// server and registers WelmeTorUpdater; each change the updater exports afterwards is handed to the viewer as
    /// batches. The next run stops the link.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class Link : IExternalCommand
    {
        public static bool LiveLinkActive { get; private set; }

        private static WelmeTorUpdater _updater;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var application = commandData.Application.Application;
            if (LiveLinkActive)
            {
                Stop(application);
                return Result.Succeeded;
            }

            var document = commandData.Application.ActiveUIDocument.Document;
            ExportDataHolder.ClearAllData();
            ExportDataHolder.IsLiveLink = true;
            View3D view;
            using (var form = new UI.ViewPicker(document.Title, document.GetView3Ds().ToList()))
            {
                if (form.ShowDialog() != DialogResult.OK) return Result.Cancelled;
                view = form.SelectedView3D;
            }

            var exportSettings = new ExportSettings(commandData, view, null, true);
            new CustomExporter(document, new ExportContext(exportSettings)) { ShouldStopOnError = false }.Export(view);
            ExportDataHolder.Pipe.StartServer();

            _updater = new WelmeTorUpdater(commandData.Application.ActiveAddInId);
            UpdaterRegistry.RegisterUpdater(_updater);
            var filter = new ElementIsElementTypeFilter(true);
            UpdaterRegistry.AddTrigger(_updater.GetUpdaterId(), filter, Element.GetChangeTypeAny());
            UpdaterRegistry.AddTrigger(_updater.GetUpdaterId(), filter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(_updater.GetUpdaterId(), filter, Element.GetChangeTypeElementDeletion());
            application.DocumentChanged += SendBatches;
            LiveLinkActive = true;
            return Result.Succeeded;
        }

        private static void SendBatches(object sender, DocumentChangedEventArgs e)
        {
            foreach (var batch in _updater.GetBatchesAndCleanUp())
                ExportDataHolder.Pipe.EnqueueBatch(batch);
        }

        private static void Stop(Autodesk.Revit.ApplicationServices.Application application)
        {
            application.DocumentChanged -= SendBatches;
            UpdaterRegistry.UnregisterUpdater(_updater.GetUpdaterId());
            LiveLinkActive = false;
            ExportDataHolder.Pipe.CloseServer();
            ExportDataHolder.Pipe.Dispose();
            ExportDataHolder.Pipe = null;
            ExportDataHolder.ClearAllData();
        }
    }
}
