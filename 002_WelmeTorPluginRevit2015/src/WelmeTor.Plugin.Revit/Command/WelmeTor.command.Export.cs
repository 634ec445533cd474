/*
 * Runs the full export of one 3D view for the desktop application. The user picks a view, the free
 * space on the library drive is checked, and a progress form is started on its own thread. Revit's
 * CustomExporter then walks the view with an ExportContext built from the shared ExportSettings.
 * After a finished, uncancelled export the launcher is started and the progress form is closed
 * from the command thread. Shared export state in ExportDataHolder is cleared at the start, so
 * every run begins from empty caches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WelmeTor.Plugin.Revit.Extension;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;


namespace WelmeTor.Plugin.Revit.Command
{
    using WelmeTor.Plugin.Revit.Exporter;

    [Transaction(TransactionMode.Manual)]
    public class Export : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var document = commandData.Application.ActiveUIDocument.Document;
            ExportDataHolder.ClearAllData();
            var directoryInfo = Utils.DefaultData.ImportLibraryDirectoryInfo;
            var view3Ds = document.GetView3Ds();

            using (var form = new UI.ViewPicker(document.Title, view3Ds.ToList()))
            {
                if (form.ShowDialog() != DialogResult.OK) return Result.Cancelled;

                // Only the drive that holds the import library directory is checked; names are
                // lowercased so the match ignores case.
                var rootDrive = directoryInfo.Root.Name.ToLower();
                foreach (var driveInfo in DriveInfo.GetDrives())
                    if (driveInfo.Name.ToLower() == rootDrive)
                    {
                        var driveName = driveInfo.Name.Replace("\\", "");
                        // 5368709120 bytes is 5 × 1024³, the 5 GB in the warning. A ready drive
                        // above that passes silently. A drive that is not ready also gets the
                        // warning.
                        if (driveInfo.IsReady && driveInfo.AvailableFreeSpace > 5368709120L) break;

                        // Shown in GB to two places, e.g. 2147483648 bytes / 1073741824 = 2.0.
                        var GBUD = Math.Round(driveInfo.AvailableFreeSpace / 1073741824.0, 2, MidpointRounding.AwayFromZero);
                        var taskDialog = new TaskDialog("Warning: Insufficient Space");
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Cancel export");
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Ignore and continue export");
                        taskDialog.MainInstruction = $"You only have {GBUD} GB of disk space available on {driveInfo.VolumeLabel} ({driveName}). Please make at least 5 GB of disk space available to avoid potential errors during export.";
                        // Only the first command link cancels; the second link or closing the
                        // dialog any other way falls through and continues the export.
                        if (taskDialog.Show() == TaskDialogResult.CommandLink1) return Result.Cancelled;

                        break;
                    }

                var view = form.SelectedView3D;

                if (view == null)
                {
                    TaskDialog.Show("Error", $"Selected view is not a valid 3D view.");
                    return Result.Failed;
                }

                var exportSettings = new ExportSettings(commandData, view, directoryInfo, false);

                // WinForms needs an STA thread with its own message loop, so the progress form
                // stays responsive while Export below blocks the Revit thread.
                var thread = new Thread(() =>
               {
                   System.Windows.Forms.Application.Run(exportSettings.ExportingForm);
               });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                var ctx = new ExportContext(exportSettings);
                var exporter = new CustomExporter(document, ctx);
                // Errors on single elements do not abort the whole export.
                exporter.ShouldStopOnError = false;
                var time = new Stopwatch();
                time.Start();
                exporter.Export(view);
                time.Stop();
                // A cancellation requested through the context is only seen after Export returns;
                // the launcher is then not started.
                if (ctx.IsCanceled()) return Result.Cancelled;
                // Any failure to start the launcher is caught and only reported, so the command
                // still ends as Succeeded.
                try
                {
                    var myLauncherFileInfo = Utils.DefaultData.LauncherFileInfo;
                    Process.Start(new ProcessStartInfo(myLauncherFileInfo.FullName)
                        {
                            WorkingDirectory = myLauncherFileInfo.Directory.FullName
                        });
                }
                catch
                {
                    TaskDialog.Show("Error", $"WelmeTor is not found, please start WelmeTor manually");
                }
                while (!exportSettings.ExportingForm.IsHandleCreated && thread.IsAlive) Thread.Sleep(10);
                exportSettings.ExportingForm.Invoke(new Action(() => exportSettings.ExportingForm.Close()));
            }


            return Result.Succeeded;
        }
    }
}
