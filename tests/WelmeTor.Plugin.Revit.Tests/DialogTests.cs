using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using RevitHost;
using WelmeTor.Plugin.Revit.Command.UI;
using Xunit;

namespace WelmeTor.Plugin.Revit.Tests
{
    /// <summary>
    /// Each dialog is shown for real and answered by the host's DialogDriver; a test then reads
    /// what the dialog handed back.
    /// </summary>
    public class DialogTests
    {
        /// <summary>Shows a dialog modally on a UI thread of its own, with the host's driver answering it.</summary>
        private static DialogResult ShowDialog(Form form, string choice)
        {
            // Both are written on the dialog's thread and read here only after Join has returned.
            var result = DialogResult.None;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // The driver lives only around this one ShowDialog, so it answers this dialog
                    // and no other.
                    using (new DialogDriver(choice, true))
                        result = form.ShowDialog();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // Windows Forms expects its UI thread to be a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Without the timeout, a dialog the driver cannot answer would hang the whole run.
            Assert.True(thread.Join(30000), "the dialog was not answered");
            // An exception on the dialog's thread would otherwise be lost; thrown again here, it
            // fails the test.
            if (error != null) throw error;
            return result;
        }

        [Fact]
        public void ViewPickerHandsBackTheChosenView()
        {
            var document = new Document(new Autodesk.Revit.ApplicationServices.Application(), "/tmp/Picker.rvt");
            var views = new List<View3D> { View3D.CreateIsometric(document, ElementId.InvalidElementId), View3D.CreateIsometric(document, ElementId.InvalidElementId) };
            // Only the second view has a name, so "South" can match nothing else.
            views[1].Name = "South";

            using (var picker = new ViewPicker(document.Title, views))
            {
                Assert.Equal(DialogResult.OK, ShowDialog(picker, "South"));
                Assert.Same(views[1], picker.SelectedView3D);
            }
            using (var picker = new ViewPicker(document.Title, views))
            {
                // A choice that matches no view cancels the dialog and leaves nothing selected.
                Assert.Equal(DialogResult.Cancel, ShowDialog(picker, "North"));
                Assert.Null(picker.SelectedView3D);
            }
        }

        [Fact]
        public void LibraryPickerHandsBackTheChosenFolder()
        {
            // A fresh folder per run; the finally removes it even when an assertion fails.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "library-" + Guid.NewGuid()));
            try
            {
                using (var picker = new LibraryPicker("House", new List<DirectoryInfo> { folder }))
                {
                    Assert.Equal(DialogResult.OK, ShowDialog(picker, folder.FullName));
                    Assert.Equal(folder.FullName, picker.SelectedDirectory.FullName);
                }
            }
            finally
            {
                folder.Delete();
            }
        }

        [Fact]
        public void ExportingShowsProgressAndCancels()
        {
            using (var exporting = new Exporting("House"))
            {
                var labels = new List<string>();
                // Shown fires inside the modal loop, so the labels are read while the form is up
                // and before the button closes it.
                exporting.Shown += (s, e) =>
                {
                    exporting.AddMesh();
                    exporting.AddInstance();
                    exporting.AddInstance();
                    // 5 of 10 is shown as "50%".
                    exporting.Application_ProgressChanged(null, new Autodesk.Revit.DB.Events.ProgressChangedEventArgs(5, 10));
                    labels.AddRange(exporting.Controls.OfType<Label>().Select(l => l.Text));
                    exporting.Controls.OfType<Button>().Single().PerformClick();
                };
                // The driver has no choice to give: the button's click closes the form, with
                // Abort.
                Assert.Equal(DialogResult.Abort, ShowDialog(exporting, null));
                Assert.Contains("Exported Meshes: 1, Instances: 2", labels);
                Assert.Contains("50%", labels);
                Assert.Contains("House", labels);
            }
        }
    }
}
