using System.Windows.Forms;
using ArchiCADUI;

namespace WelmeTorCommon
{
    /// <summary>
    /// Saves the visible 3D model through ArchiCAD into the file WelmeTor opens (.3ds for mode 1, .3mf for mode 2),
    /// showing the Exporting form; its Cancel button stops the export.
    /// </summary>
    public static class CollaborationFileExportService
    {
        public static bool CreateFile(int mode, string fileName)
        {
            Exporting form = new Exporting(fileName);
            Exporting.SetInstance(form);
            form.Show();
            bool saved = ArchiCAD.Registry.GetApplication().Save3D(fileName, mode == 2, progress =>
            {
                Exporting exporting = Exporting.GetInstance();
                if (exporting != null)
                {
                    exporting.AddMesh();
                    exporting.AddInstance();
                    exporting.SetProgress(progress);
                }
                System.Windows.Forms.Application.DoEvents();
            }, Exporting.JobCanceled);
            if (!Exporting.JobCanceled())
                form.Close();
            form.Dispose();
            return saved;
        }
    }
}
