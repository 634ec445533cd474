/*
 * Shows a small fixed-size export dialog for a target file path supplied by the caller. When the
 * form loads, it sets the window icon and the header picture, and it replaces the placeholder
 * title with that path. The Export button is the only control that sets an OK result, so a caller
 * treats any other outcome of ShowDialog as a cancel.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ArchiCADUI
{
    //******************************************************************************
    //** Export Dialog Window
    public partial class ViewPicker : Form
    {
        private void ViewPicker_Load(object sender, EventArgs e)
        {
            //** Place UI elements.
            this.Icon = GetIcon();
            this.headerImage.Image = GetHeaderImage();
            // The title shows the full path it was given, not just the file name, e.g. a temp
            // folder path ending in a generated name and ".3ds".
            this.titleLabel.Text = this.fileName;
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            //** Return "Export" choice.
            DialogResult = DialogResult.OK;
            Close();
        }

        //******************************************************************************
        //** Perform any other cleanup.
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    // Placing this in finally means the base form is still disposed even when
                    // ReleaseResources throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
