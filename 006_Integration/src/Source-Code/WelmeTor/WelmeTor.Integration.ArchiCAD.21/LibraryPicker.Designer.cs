using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ArchiCADUI
{
    //******************************************************************************
    //** Library Picker Window: constructor and designer half.
    public partial class LibraryPicker : Form
    {
        public DirectoryInfo SelectedDirectory;

        private string fileName;
        private List<DirectoryInfo> directories;
        private Button exportButton;
        private ListView viewList;
        private ColumnHeader name;
        private Label titleLabel;
        private Label descriptionLabel;
        private Label label1;
        private PictureBox headerImage;
        private Label viewLabel;
        private Container components;

        public LibraryPicker(string _fileName, List<DirectoryInfo> _directories)
        {
            fileName = _fileName;
            directories = _directories;
            SelectedDirectory = DefaultDirectory;
            bool initialized = false;
            try
            {
                InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        private void DisposeComponents()
        {
            Container container = components;
            if (container != null)
            {
                container.Dispose();
            }
        }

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
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeComponent()
        {
            this.exportButton = new Button();
            this.viewList = new ListView();
            this.name = new ColumnHeader();
            this.titleLabel = new Label();
            this.descriptionLabel = new Label();
            this.label1 = new Label();
            this.headerImage = new PictureBox();
            this.viewLabel = new Label();
            ((ISupportInitialize)(this.headerImage)).BeginInit();
            this.SuspendLayout();
            // 
            // exportButton
            // 
            this.exportButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.exportButton.Enabled = false;
            this.exportButton.Location = new Point(15, 567);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new Size(277, 32);
            this.exportButton.TabIndex = 0;
            this.exportButton.Text = "Next";
            this.exportButton.UseVisualStyleBackColor = true;
            this.exportButton.Click += new EventHandler(this.exportButton_Click);
            // 
            // viewList
            // 
            this.viewList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.viewList.Columns.AddRange(new ColumnHeader[] { this.name });
            this.viewList.FullRowSelect = true;
            this.viewList.HeaderStyle = ColumnHeaderStyle.None;
            this.viewList.HideSelection = false;
            this.viewList.Location = new Point(15, 298);
            this.viewList.MultiSelect = false;
            this.viewList.Name = "viewList";
            this.viewList.Size = new Size(277, 263);
            this.viewList.TabIndex = 1;
            this.viewList.UseCompatibleStateImageBehavior = false;
            this.viewList.View = View.Details;
            this.viewList.SelectedIndexChanged += new EventHandler(this.LibraryPicker_Select);
            // 
            // name
            // 
            this.name.Text = "Name";
            this.name.Width = 273;
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold | FontStyle.Italic);
            this.titleLabel.Location = new Point(15, 182);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(277, 30);
            this.titleLabel.TabIndex = 5;
            this.titleLabel.Text = "Default Title";
            this.titleLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.descriptionLabel.Location = new Point(0, 206);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(304, 42);
            this.descriptionLabel.TabIndex = 4;
            this.descriptionLabel.Text = "Ready for exportation into WelmeTor software.\r\nOnly visible geometry in your current view will be exported.";
            this.descriptionLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.BackColor = SystemColors.ActiveCaptionText;
            this.label1.Location = new Point(0, 256);
            this.label1.Name = "label1";
            this.label1.Size = new Size(304, 2);
            this.label1.TabIndex = 3;
            // 
            // headerImage
            // 
            this.headerImage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.headerImage.BackColor = SystemColors.ActiveCaptionText;
            this.headerImage.Location = new Point(0, 0);
            this.headerImage.Name = "headerImage";
            this.headerImage.Size = new Size(304, 179);
            this.headerImage.SizeMode = PictureBoxSizeMode.StretchImage;
            this.headerImage.TabIndex = 6;
            this.headerImage.TabStop = false;
            // 
            // viewLabel
            // 
            this.viewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.viewLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.viewLabel.Location = new Point(15, 259);
            this.viewLabel.Name = "viewLabel";
            this.viewLabel.Size = new Size(277, 36);
            this.viewLabel.TabIndex = 2;
            this.viewLabel.Text = "Select library to export to";
            this.viewLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LibraryPicker
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(304, 611);
            this.Controls.Add(this.headerImage);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.viewLabel);
            this.Controls.Add(this.viewList);
            this.Controls.Add(this.exportButton);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(320, 720);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 650);
            this.Name = "LibraryPicker";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WelmeTor - Select Library";
            this.Load += new EventHandler(this.LibraryPicker_Load);
            ((ISupportInitialize)(this.headerImage)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
