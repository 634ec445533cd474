/*
 * Shows progress while a model is exported or linked. On load it puts the file name in the title
 * label and picks the window caption from ExportDataHolder.IsLiveLink. Revit progress events
 * update a percentage label, and the exporter calls AddMesh and AddInstance to keep running totals
 * on screen. Those totals are read back through GetCount. The status format is taken from the
 * designer text, so InitializeComponent must run before it is read. Cancel closes the form with
 * DialogResult.Abort.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using WelmeTor.Plugin.Revit.Properties;

namespace WelmeTor.Plugin.Revit.Command.UI
{
    public class Exporting : Form
    {
        private readonly string _fileName;
        private readonly string _statusFormat;

        private int _meshCount;
        private int _instanceCount;

        private IContainer components;
        private Button cancelButton;
        private PictureBox headerImage;
        private Label titleLabel;
        private Label descriptionLabel;
        private Label viewLabel;
        private Label label1;
        private Label statusLabel;
        private Label progressLabel;

        #region UI Functionality

        public Exporting(string fileName)
        {
            this.InitializeComponent();

            this._fileName = fileName;

            // The designer text "Exported Meshes: {0}, Instances: {1}" is saved as the format
            // string. It must be read before the next lines overwrite the label, or the
            // placeholders are lost.
            this._statusFormat = this.statusLabel.Text;

            this._meshCount = 0;
            this._instanceCount = 0;

            this.statusLabel.Text = string.Format(this._statusFormat, this._meshCount, this._instanceCount);
        }

        private void Exporting_Load(object sender, EventArgs e)
        {
            this.titleLabel.Text = this._fileName;
            this.Text = ExportDataHolder.IsLiveLink ? "WelmeTor - Linking" : "WelmeTor - Exporting";
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Abort lets the caller tell a user cancel apart from other ways the dialog closes.
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }

        #endregion

        #region Event Handlers

        public void Application_ProgressChanged(object sender, Autodesk.Revit.DB.Events.ProgressChangedEventArgs e)
        {
            if (!Thread.CurrentThread.IsAlive)
            {
                return;
            }

            // Float division avoids integer truncation. For example, Position 37 of UpperRange 150
            // gives 0.2466 × 100, which the cast turns into 24.
            var percent = (int)(((float)e.Position / e.UpperRange) * 100);

            // Clamping keeps the label within 0–100% when Position runs past UpperRange or below
            // zero.
            if (percent >= 100)
            {
                percent = 100;
            }

            if (percent <= 0)
            {
                percent = 0;
            }

            this.progressLabel.Text = string.Format("{0}%", percent);
        }

        public void AddMesh()
        {
            // Each call redraws the whole status line from the saved format. After 3 meshes and 5
            // instances it reads "Exported Meshes: 3, Instances: 5".
            this._meshCount++;
            this.statusLabel.Text = string.Format(this._statusFormat, _meshCount, _instanceCount);
        }

        public void AddInstance()
        {
            this._instanceCount++;
            this.statusLabel.Text = string.Format(this._statusFormat, _meshCount, _instanceCount);
        }

        /// <summary>
        /// Hands back the running totals so the caller can read them after the dialog closes.
        /// </summary>
        public void GetCount(out int meshCount, out int instanceCount)
        {
            meshCount = this._meshCount;
            instanceCount = this._instanceCount;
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
            var resources = new ComponentResourceManager(typeof(Exporting));
            this.cancelButton = new Button();
            this.headerImage = new PictureBox();
            this.titleLabel = new Label();
            this.descriptionLabel = new Label();
            this.viewLabel = new Label();
            this.label1 = new Label();
            this.statusLabel = new Label();
            this.progressLabel = new Label();
            ((ISupportInitialize)this.headerImage).BeginInit();
            this.HelpRequested += new HelpEventHandler(Help.OpenHelp);
            this.SuspendLayout();

            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cancelButton.Location = new Point(15, 437);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(277, 32);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel Exportation";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);

            this.headerImage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.headerImage.BackgroundImageLayout = ImageLayout.None;
            this.headerImage.Image = Resources.HeaderImage;
            this.headerImage.Location = new Point(0, 0);
            this.headerImage.Name = "headerImage";
            this.headerImage.Size = new Size(304, 179);
            this.headerImage.SizeMode = PictureBoxSizeMode.StretchImage;
            this.headerImage.TabIndex = 1;
            this.headerImage.TabStop = false;

            this.titleLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, 0);
            this.titleLabel.Location = new Point(15, 182);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(277, 30);
            this.titleLabel.TabIndex = 2;
            this.titleLabel.Text = "Default Title";
            this.titleLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.descriptionLabel.Location = new Point(0, 206);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(304, 42);
            this.descriptionLabel.TabIndex = 3;
            this.descriptionLabel.Text = "Ready for exportation into WelmeTor software.\r\nOnly visible geometry in your current view will be exported.";
            this.descriptionLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.viewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.viewLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.viewLabel.Location = new Point(12, 259);
            this.viewLabel.Name = "viewLabel";
            this.viewLabel.Size = new Size(280, 36);
            this.viewLabel.TabIndex = 4;
            this.viewLabel.Text = "Your model is currently being exported.";
            this.viewLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.label1.BackColor = SystemColors.ActiveCaptionText;
            this.label1.Location = new Point(0, 256);
            this.label1.Name = "label1";
            this.label1.RightToLeft = RightToLeft.Yes;
            this.label1.Size = new Size(304, 2);
            this.label1.TabIndex = 5;

            this.statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.statusLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.statusLabel.Location = new Point(12, 398);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(280, 36);
            this.statusLabel.TabIndex = 6;
            this.statusLabel.Text = "Exported Meshes: {0}, Instances: {1}";
            this.statusLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.progressLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressLabel.Font = new Font("Microsoft Sans Serif", 63.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.progressLabel.Location = new Point(12, 303);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new Size(280, 91);
            this.progressLabel.TabIndex = 7;
            this.progressLabel.Text = "0%\r\n";
            this.progressLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(304, 481);
            this.ControlBox = false;
            this.Controls.Add(this.progressLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.viewLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.headerImage);
            this.Controls.Add(this.cancelButton);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MaximumSize = new Size(320, 520);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 520);
            this.Name = "Exporting";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WelmeTor - Exporting";
            this.Load += new EventHandler(this.Exporting_Load);
            ((ISupportInitialize)this.headerImage).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
