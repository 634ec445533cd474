using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeTor.Plugin.Revit.Properties;

namespace WelmeTor.Plugin.Revit.Command.UI
{
    public class About : Form
    {
        private IContainer components;
        private PictureBox logoImage;
        private Label titleLabel;
        private Label versionLabel;
        private Button closeButton;

        #region UI Functionality

        public About()
        {
            this.InitializeComponent();
            this.versionLabel.Text = string.Format(this.versionLabel.Text, Application.Version);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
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
            this.logoImage = new PictureBox();
            this.titleLabel = new Label();
            this.versionLabel = new Label();
            this.closeButton = new Button();
            ((ISupportInitialize)this.logoImage).BeginInit();
            this.HelpRequested += new HelpEventHandler(Help.OpenHelp);
            this.SuspendLayout();

            this.logoImage.Image = Resources.Logo;
            this.logoImage.Location = new Point(0, 0);
            this.logoImage.Name = "logoImage";
            this.logoImage.Size = new Size(304, 120);
            this.logoImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.logoImage.TabStop = false;

            this.titleLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.titleLabel.Location = new Point(15, 130);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(277, 24);
            this.titleLabel.Text = "WelmeTor for Revit";
            this.titleLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.versionLabel.Location = new Point(15, 158);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(277, 36);
            this.versionLabel.Text = "Version {0}\r\nPress F1 for help.";
            this.versionLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.closeButton.Location = new Point(15, 204);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(277, 32);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Close";
            this.closeButton.Click += new EventHandler(this.closeButton_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(304, 248);
            this.Controls.Add(this.logoImage);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "WelmeTor - About";
            ((ISupportInitialize)this.logoImage).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
