using System.Drawing;

namespace ArchiCADUI
{
    //******************************************************************************
    //** Images and cleanup the dialogs share. The add-on's icon and header art are not in the repository:
    //** blank placeholders of the dialogs' sizes stand in for them.
    internal static class FormResources
    {
        public static Icon GetIcon()
        {
            using (Bitmap blank = new Bitmap(32, 32))
            {
                return Icon.FromHandle(blank.GetHicon());
            }
        }

        public static Image GetHeaderImage()
        {
            Bitmap blank = new Bitmap(304, 179);
            using (Graphics g = Graphics.FromImage(blank))
            {
                g.Clear(Color.White);
            }
            return blank;
        }
    }

    public partial class ViewPicker
    {
        private Icon GetIcon() { return FormResources.GetIcon(); }

        private Image GetHeaderImage() { return FormResources.GetHeaderImage(); }

        private void ReleaseResources() { DisposeComponents(); }
    }

    public partial class Exporting
    {
        private Icon GetIcon() { return FormResources.GetIcon(); }

        private Image GetHeaderImage() { return FormResources.GetHeaderImage(); }

        private void ReleaseResources() { DisposeComponents(); }
    }

    public partial class LibraryPicker
    {
        private Icon GetIcon() { return FormResources.GetIcon(); }

        private Image GetHeaderImage() { return FormResources.GetHeaderImage(); }

        private void ReleaseResources() { DisposeComponents(); }
    }
}
