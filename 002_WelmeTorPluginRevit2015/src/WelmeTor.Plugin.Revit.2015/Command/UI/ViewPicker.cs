/*
 * Lets the user choose a Revit 3D view by name. On load, the prompt text follows
 * ExportDataHolder.IsLiveLink, the title shows the file name, and each given View3D becomes a row
 * with the view as its Tag. Export is enabled only while the selected row's Tag is a View3D.
 * Clicking it stores that view in SelectedView3D and closes with DialogResult.OK. The single
 * column is refit on load and after each form resize, like the library picker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelmeTor.Plugin.Revit.Properties;

namespace WelmeTor.Plugin.Revit.Command.UI
{
    public class ViewPicker : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null until Export_Click accepts a selection.
        /// </summary>
        public View3D SelectedView3D;

        private readonly string _fileName;
        private readonly List<View3D> _view3Ds;

        private IContainer components;
        private Button exportButton;
        private ListView viewList;
        private ColumnHeader name;
        private PictureBox headerImage;
        private Label titleLabel;
        private Label descriptionLabel;
        private Label viewLabel;
        private Label label1;

        #region UI Functionality

        public ViewPicker(string fileName, List<View3D> view3Ds)
        {
            this.InitializeComponent();

            this._fileName = fileName;
            this._view3Ds = view3Ds;
        }

        private void Export_Click(object sender, EventArgs e)
        {
            if (this.viewList.SelectedItems.Count == 0)
            {
                // The wording follows the same mode flag as the prompt label, "link" or "export".
                var message = ExportDataHolder.IsLiveLink
                    ? "Please select a 3D view to link."
                    : "Please select a 3D view to export.";

                TaskDialog.Show("Error", message);
                return;
            }

            // The `as` cast yields null for a Tag that is not a View3D, and the check below
            // handles that case.
            var view3D = this.viewList.SelectedItems[0].Tag as View3D;

            if (view3D == null)
            {
                TaskDialog.Show("Error", "Selected view is not a valid 3D view.");
                return;
            }

            this.SelectedView3D = view3D;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        #endregion

        #region Event Handlers

        private void ViewPicker_Load(object sender, EventArgs e)
        {
            // Replaces the designer's default prompt so that live link mode asks for a view to
            // link.
            this.viewLabel.Text = ExportDataHolder.IsLiveLink ? "Select 3D view to link." : "Select 3D view to export";

            this.titleLabel.Text = this._fileName;

            this.SizeLastColumn(this.viewList);

            // An empty list leaves no rows, so Export stays disabled and the dialog can only be
            // closed.
            foreach (var view3D in this._view3Ds)
            {
                var subItems = new[] { view3D.Name };

                var item = new ListViewItem(subItems)
                {
                    Tag = view3D,
                };

                this.viewList.Items.Add(item);
            }
        }

        /// <summary>
        /// Hooked to the form's ResizeEnd, so the column is refit once per finished resize.
        /// </summary>
        private void ViewList_Resize(object sender, EventArgs e)
        {
            this.SizeLastColumn(this.viewList);
        }

        private void ViewList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.viewList.SelectedItems.Count == 0)
            {
                this.exportButton.Enabled = false;
                return;
            }

            // Keeps Export disabled for rows without a View3D tag. Export_Click checks the cast
            // again.
            if (!(this.viewList.SelectedItems[0].Tag is View3D))
            {
                this.exportButton.Enabled = false;
                return;
            }

            this.exportButton.Enabled = true;
        }

        private void SizeLastColumn(ListView lv)
        {
            // The width is the list width minus 4 minus a vertical scroll bar width, so the name
            // column fills the row without horizontal scrolling.
            lv.Columns[lv.Columns.Count - 1].Width = this.viewList.Width - 4
                                                     - SystemInformation.VerticalScrollBarWidth;
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ViewPicker));
            this.exportButton = new Button();
            this.viewList = new ListView();
            this.name = new ColumnHeader();
            this.headerImage = new PictureBox();
            this.titleLabel = new Label();
            this.descriptionLabel = new Label();
            this.viewLabel = new Label();
            this.label1 = new Label();
            ((ISupportInitialize)this.headerImage).BeginInit();
            this.HelpRequested += new HelpEventHandler(Help.OpenHelp);
            this.SuspendLayout();

            this.exportButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.exportButton.Enabled = false;
            this.exportButton.Location = new System.Drawing.Point(15, 567);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new Size(277, 32);
            this.exportButton.TabIndex = 0;
            this.exportButton.Text = "Export";
            this.exportButton.UseVisualStyleBackColor = true;
            this.exportButton.Click += new EventHandler(this.Export_Click);

            this.viewList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.viewList.Columns.AddRange(new[] { this.name });
            this.viewList.FullRowSelect = true;
            this.viewList.HeaderStyle = ColumnHeaderStyle.None;
            this.viewList.HideSelection = false;
            this.viewList.Location = new System.Drawing.Point(15, 298);
            this.viewList.MultiSelect = false;
            this.viewList.Name = "viewList";
            this.viewList.Size = new Size(277, 263);
            this.viewList.TabIndex = 0;
            this.viewList.UseCompatibleStateImageBehavior = false;
            this.viewList.View = System.Windows.Forms.View.Details;
            this.viewList.SelectedIndexChanged += new EventHandler(this.ViewList_SelectedIndexChanged);

            this.name.Text = "Name";
            this.name.Width = 204;

            this.headerImage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.headerImage.BackgroundImageLayout = ImageLayout.None;
            this.headerImage.Image = Resources.HeaderImage;
            this.headerImage.Location = new System.Drawing.Point(0, 0);
            this.headerImage.Name = "headerImage";
            this.headerImage.Size = new Size(304, 179);
            this.headerImage.SizeMode = PictureBoxSizeMode.StretchImage;
            this.headerImage.TabIndex = 1;
            this.headerImage.TabStop = false;

            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 0);
            this.titleLabel.Location = new System.Drawing.Point(15, 182);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(277, 30);
            this.titleLabel.TabIndex = 2;
            this.titleLabel.Text = "Default Title";
            this.titleLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.descriptionLabel.Location = new System.Drawing.Point(0, 206);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(304, 42);
            this.descriptionLabel.TabIndex = 3;
            this.descriptionLabel.Text = "Ready for exportation into WelmeTor software.\r\nOnly visible geometry in your current view will be exported.";
            this.descriptionLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.viewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.viewLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.viewLabel.Location = new System.Drawing.Point(15, 259);
            this.viewLabel.Name = "viewLabel";
            this.viewLabel.Size = new Size(277, 36);
            this.viewLabel.TabIndex = 4;
            this.viewLabel.Text = "Select 3D view to export";
            this.viewLabel.TextAlign = ContentAlignment.MiddleLeft;

            this.label1.BackColor = SystemColors.ActiveCaptionText;
            this.label1.Location = new System.Drawing.Point(0, 256);
            this.label1.Name = "label1";
            this.label1.RightToLeft = RightToLeft.Yes;
            this.label1.Size = new Size(304, 2);
            this.label1.TabIndex = 5;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new Size(304, 611);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.viewLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.headerImage);
            this.Controls.Add(this.viewList);
            this.Controls.Add(this.exportButton);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MaximumSize = new Size(320, 720);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 650);
            this.Name = "ViewPicker";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WelmeTor - Select 3D View";
            this.Load += new EventHandler(this.ViewPicker_Load);
            this.ResizeEnd += new EventHandler(this.ViewList_Resize);
            ((ISupportInitialize)this.headerImage).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
