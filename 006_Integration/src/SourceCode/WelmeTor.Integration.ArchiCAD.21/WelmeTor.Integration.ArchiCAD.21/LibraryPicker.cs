/*
 * Lets the user pick a library directory from a list dialog. Loading adds a default entry first,
 * then one entry for each item of directories, and each entry holds its DirectoryInfo in Tag.
 * Selecting an entry copies that Tag into SelectedDirectory and enables the export button. Export
 * closes the form with DialogResult.OK, and it stays disabled until a selection succeeds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;

namespace ArchiCADUI
{
    public partial class LibraryPicker : Form
    {

        /// <summary>
        /// directoryinfo for configured root directory
        /// </summary>
        public static DirectoryInfo DefaultDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.welmetor.library"));

        /// <summary>
        /// picks selected directory
        /// </summary>
        /// <param name="sender">sender Object</param>
        /// <param name="e">EventArgs</param>
        void LibraryPicker_Select(object sender, EventArgs e)
        {
            // With nothing selected, export is disabled so the dialog cannot return OK without a
            // directory, and SelectedDirectory keeps its previous value.
            if (viewList.SelectedItems.Count == 0)
            {
                exportButton.Enabled = false;
                return;
            }
            try
            {
                // Only the first selected item counts, and the cast throws if its Tag is not a
                // DirectoryInfo.
                SelectedDirectory = (DirectoryInfo)viewList.SelectedItems[0].Tag;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}", ex);
                MessageBox.Show("This is not a valid library", "Error", MessageBoxButtons.OK);
                // When the Tag is bad, the choice falls back to the default library, but export
                // stays disabled.
                SelectedDirectory = DefaultDirectory;
                exportButton.Enabled = false;
                return;
            }
            exportButton.Enabled = true;
        }
        /// <summary>
        /// initialises view
        /// </summary>
        /// <param name="sender">sender Object</param>
        /// <param name="e">EventArgs</param>
        void LibraryPicker_Load(object sender, EventArgs e)
        {
            DirectoryInfo directory = null;
            Icon = GetIcon();
            headerImage.Image = GetHeaderImage();
            titleLabel.Text = fileName;
            exportButton.Enabled = false;
            ListViewItem itemDefault;
            // The default entry is added before the loop, so it always sits at index 0 ahead of
            // the configured directories.
            itemDefault = new ListViewItem("Default Library");
            itemDefault.Tag = DefaultDirectory;
            viewList.Items.Add(itemDefault);
            for (int i = 0; i < directories.Count; i++)
            {
                // A failure on one entry is shown and skipped, so the remaining directories are
                // still listed.
                try
                {
                    directory = directories[i];
                    ListViewItem item;
                    item = new ListViewItem(directory.FullName);
                    item.Tag = directory;
                    viewList.Items.Add(item);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "Error", MessageBoxButtons.OK);
                }
            }
        }
        /// <summary>
        /// close form and set OK
        /// </summary>
        /// <param name="sender">sender Object</param>
        /// <param name="e">EventArgs</param>
        void exportButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close makes ShowDialog return OK to the caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
