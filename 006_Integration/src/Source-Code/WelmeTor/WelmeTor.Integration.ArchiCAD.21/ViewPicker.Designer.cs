using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ArchiCADUI
{
    public partial class ViewPicker : Form
    {
        private string fileName;
        private Button exportButton;
        private Label titleLabel;
        private Label descriptionLabel;
        private Label label1;
        private PictureBox headerImage;
        private Label viewLabel;
        private Container components;

        public ViewPicker(string _fileName)
        {
            fileName = _fileName;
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

        private void InitializeComponent()
        {
            this.exportButton = new Button();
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
            this.exportButton.Location = new Point(12, 297);
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new Size(280, 32);
            this.exportButton.TabIndex = 0;
            this.exportButton.Text = "Export";
            this.exportButton.UseVisualStyleBackColor = true;
            this.exportButton.Click += new EventHandler(this.exportButton_Click);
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
            this.label1.Text = "label1";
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
            this.viewLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.viewLabel.Location = new Point(15, 259);
            this.viewLabel.Name = "viewLabel";
            this.viewLabel.Size = new Size(277, 36);
            this.viewLabel.TabIndex = 2;
            this.viewLabel.Text = "WelmeTor will start automatically after exportation.";
            this.viewLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // ViewPicker
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(304, 341);
            this.Controls.Add(this.headerImage);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.viewLabel);
            this.Controls.Add(this.exportButton);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(320, 380);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 380);
            this.Name = "ViewPicker";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WelmeTor - Export ArchiCAD Model";
            this.Load += new EventHandler(this.ViewPicker_Load);
            ((ISupportInitialize)(this.headerImage)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
