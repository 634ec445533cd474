/*
 * Exports a chosen 3D view of the active Revit document to a zip package. Execute wraps
 * ExecuteExport, reports any exception through Exceptions.Write and then returns Failed.
 * ExecuteExport asks for a view and a save path, makes a temp folder beside the target, shows a
 * progress form on its own STA thread and runs a CustomExporter with ExceptionsExportContext.
 * Afterwards it records usage, zips the first subfolder of the temp folder with PackageToZip and
 * removes the temp folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using WelmeTor.Format.Util;
using WelmeTor.Integration.Revit.Exporter;
using WelmeTor.Integration.Revit.Extension;

using Ionic.Zip;

namespace WelmeTor.Integration.Revit.Command
{
    using UI = WelmeTor.Plugin.Revit.Command.UI;

    [Transaction(TransactionMode.ReadOnly)]
	public class Bridge : IExternalCommand
	{
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                return ExecuteExport(commandData, ref message, elements);
            }
            catch (Exception e)
            {
                // Frame 0 of a new StackTrace is the current method, so the log names Execute, not
                // the method that threw.
                var method = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod();
                Exceptions.Write(Exceptions.SourceType.Revit, string.Format("Revit [Bridge/{0}]", method), e.Message, e.StackTrace);
            }

            return Result.Failed;
		}

		public Result ExecuteExport(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Document document = commandData.Application.ActiveUIDocument.Document;
            // Replaced by the folder next to the chosen file before any use.
            DirectoryInfo tempDir = WelmeTor.Format.WelmeTor.TempFolderDirectoryInfo;

			var viewsEnumerable = document.GetView3Ds();

			using (UI.ViewPicker pickerForm = new UI.ViewPicker(document.Title, viewsEnumerable.ToList()))
			{
                // Cancelling either dialog returns Cancelled before anything is written.
                if (pickerForm.ShowDialog() != DialogResult.OK)
				{
					return Result.Cancelled;
				}

				View3D view = pickerForm.SelectedView3D;
				if (view == null)
				{
					TaskDialog.Show("Error", "Selected view is not a valid 3D view.");
					return Result.Failed;
				}

				string defaultFileName = System.IO.Path.GetFileNameWithoutExtension(document.PathName);
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "WelmeTor files (*.welmetor)|*.welmetor|All files (*.*)|*.*";
				saveFileDialog.DefaultExt = "welmetor";
				saveFileDialog.FileName = defaultFileName;
				if (saveFileDialog.ShowDialog() != DialogResult.OK)
				{
					return Result.Cancelled;
				}

				FileInfo saveFileInfo = new FileInfo(saveFileDialog.FileName);
				// The temp folder is named after the document's file name plus "_temp", not after
				// the name chosen in the dialog.
				tempDir = new DirectoryInfo(Path.Combine(saveFileInfo.Directory.FullName, defaultFileName + "_temp"));
				if(!tempDir.Exists) { tempDir.Create(); }

				ExportSettings exportSettings = new ExportSettings(commandData, view, tempDir);

                // The form gets its own message loop on a separate STA thread, so it keeps
                // responding while Export blocks this thread.
                Thread progressThread = new Thread(() => 
                { 
                    System.Windows.Forms.Application.Run(exportSettings.ExportingForm); 
                }); //This will make a new thread to show the form and allow for cancellation.
				progressThread.SetApartmentState(System.Threading.ApartmentState.STA);
                progressThread.Start();

				ExceptionsExportContext context = new ExceptionsExportContext(exportSettings);
				CustomExporter customExporter = new CustomExporter(document, context);
				// Revit keeps exporting after element errors instead of stopping.
				customExporter.ShouldStopOnError = false;

				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();
				customExporter.Export(view);
				stopwatch.Stop();

				// Cancellation skips usage logging and packaging.
				if (context.IsCanceled())
				{
					return Result.Cancelled;
				}

				try
				{
                    // Seconds use integer division and the size is rounded to whole MB; any
                    // failure here is ignored.
                    Utilizations.Write(Utilizations.SourceType.Revit_SDK, (int)(stopwatch.ElapsedMilliseconds / 1000), "[Revit/SDK] " + document.Title, (int)System.Math.Round(context.SizeOnDiskMB()));
				}
                catch { }

                // An existing target file is removed before the zip is written.
                if (saveFileInfo.Exists)
                {
                    saveFileInfo.Delete();
                }

                //Create VRC
                int zipResult = 0;
                // Only the first subfolder is packaged; with no subfolder, zipResult stays 0 and
                // the command reports success.
                DirectoryInfo[] subDirs = tempDir.GetDirectories();
                if (subDirs.Length >= 1)
                {
                    DirectoryInfo subDir = subDirs[0];
                    zipResult = PackageToZip(subDir.FullName, saveFileInfo.FullName);
                    try { subDir.Delete(true); } catch { }
                }
				try { tempDir.Delete(true); } catch { }
				while (!exportSettings.ExportingForm.IsHandleCreated && progressThread.IsAlive) Thread.Sleep(10);
				// The loop before this waits until the form has a handle or its thread has ended;
				// Invoke then runs Close on the form's own thread.
				exportSettings.ExportingForm.Invoke(new Action(() => exportSettings.ExportingForm.Close()));

				return zipResult == 0 ? Result.Succeeded : Result.Failed;
			}
		}

        /// <summary>
        /// Puts the three fixed files at the archive root and adds the assets folder if it exists,
        /// with Zip64 only when needed and level-1 compression. Any exception, such as a missing
        /// file, shows a dialog and returns 1, while success returns 0.
        /// </summary>
        public int PackageToZip(string projectDir, string saveFileLocation)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level1;
                    zip.AddFiles(new[]
                    {
                       Path.Combine(projectDir, "geometry.vrc"),
                       Path.Combine(projectDir, "data.vrc"),
                       Path.Combine(projectDir, "manifest.json")
                    }, "");

                    if (Directory.Exists(Path.Combine(projectDir, "assets")))
                    {
                        zip.AddDirectory(Path.Combine(projectDir, "assets"), "assets");
                    }
                    zip.Save(saveFileLocation);
                }
            }
            catch (Exception e)
            {
                TaskDialog.Show("Error", "Error: " + e.Message);
                return 1;
            }

            return 0;
        }
    }
}
