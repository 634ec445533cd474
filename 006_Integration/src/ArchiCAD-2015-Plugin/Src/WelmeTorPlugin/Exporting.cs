/*
 * Runs a fixed-size export progress dialog and keeps the current dialog in a static slot guarded
 * by a shared lock, so other threads can fetch it or poll for cancellation. A job counts as
 * canceled whenever that slot is null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ArchiCADUI
{
	public partial class Exporting : Form
	{
		private string _fileName;
		private string _statusFormat;
		private int _progress;
		private int _meshCount;
		private int _instanceCount;
		private int _lastUpdateTime;
		private PictureBox headerImage;
		private Label titleLabel;
		private Label descriptionLabel;
		private Label label1;
		private Label viewLabel;
		private Label progressLabel;
		private Label statusLabel;
		private Button cancelButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Passing null here makes JobCanceled report true from then on.
		/// </summary>
		public static void SetInstance(Exporting i)
		{
			Monitor.Enter(@lock);
			try
			{
				_instance = i;
			}
			finally
			{
				Monitor.Exit(@lock);
			}
		}

		public static Exporting GetInstance()
		{
			Exporting _instanceReferece = null;
			Monitor.Enter(@lock);
			try
			{
				_instanceReferece = _instance;
			}
			finally
			{
				Monitor.Exit(@lock);
			}
			return _instanceReferece;
		}

		/// <summary>
		/// Marshals the result as one byte for native callers.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static Boolean JobCanceled()
		{
			Monitor.Enter(@lock);
			Boolean _instanceEnded = true;
			try
			{
				_instanceEnded = _instance == null;
			}
			finally
			{
				Monitor.Exit(@lock);
			}
			return _instanceEnded;
		}

		/// <summary>
		/// A null container is skipped, so this is harmless when none was created.
		/// </summary>
		private void DisposeComponents()
		{
			System.ComponentModel.Container container = components;
			if (container != null)
			{
				container.Dispose();
			}
		}

		/// <summary>
		/// Equal minimum and maximum sizes plus a hidden control box keep the dialog from being
		/// resized or closed from its title bar.
		/// </summary>
		private void InitializeComponent()
		{
			this.titleLabel = new Label();
			this.descriptionLabel = new Label();
			this.label1 = new Label();
			this.viewLabel = new Label();
			this.progressLabel = new Label();
			this.statusLabel = new Label();
			this.cancelButton = new Button();
			this.headerImage = new PictureBox();
			((ISupportInitialize)this.headerImage).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.Location = new Point(15, 182);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new Size(277, 30);
			this.titleLabel.TabIndex = 3;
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
			this.label1.RightToLeft = RightToLeft.Yes;
			this.label1.Size = new Size(304, 2);
			this.label1.TabIndex = 6;
			// 
			// viewLabel
			// 
			this.viewLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.viewLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.viewLabel.Location = new Point(12, 259);
			this.viewLabel.Name = "viewLabel";
			this.viewLabel.Size = new Size(280, 36);
			this.viewLabel.TabIndex = 7;
			this.viewLabel.Text = "Your model is currently being exported.";
			this.viewLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// progressLabel
			// 
			this.progressLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.progressLabel.Font = new Font("Microsoft Sans Serif", 63.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.progressLabel.Location = new Point(12, 303);
			this.progressLabel.Name = "progressLabel";
			this.progressLabel.Size = new Size(280, 91);
			this.progressLabel.TabIndex = 8;
			this.progressLabel.Text = "0%\r\n";
			this.progressLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// statusLabel
			// 
			this.statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.statusLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.statusLabel.Location = new Point(12, 398);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new Size(280, 36);
			this.statusLabel.TabIndex = 9;
			this.statusLabel.Text = "Exported Meshes: {0}, Instances: {1}";
			this.statusLabel.TextAlign = ContentAlignment.MiddleCenter;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.cancelButton.Location = new Point(12, 437);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(277, 32);
			this.cancelButton.TabIndex = 10;
			this.cancelButton.Text = "Cancel Exportation";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			// 
			// headerImage
			// 
			this.headerImage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.headerImage.BackColor = SystemColors.ActiveCaptionText;
			this.headerImage.Location = new Point(0, 0);
			this.headerImage.Name = "headerImage";
			this.headerImage.Size = new Size(304, 179);
			this.headerImage.SizeMode = PictureBoxSizeMode.StretchImage;
			this.headerImage.TabIndex = 11;
			this.headerImage.TabStop = false;
			// 
			// Exporting
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(304, 481);
			this.ControlBox = false;
			this.Controls.Add(this.headerImage);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.progressLabel);
			this.Controls.Add(this.viewLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.titleLabel);
			this.MaximizeBox = false;
			this.MaximumSize = new Size(320, 520);
			this.MinimizeBox = false;
			this.MinimumSize = new Size(320, 520);
			this.Name = "Exporting";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "WelmeTor - Exporting";
			this.Closing += new CancelEventHandler(this.Exporting_Closing);
			this.Load += new EventHandler(this.Exporting_Load);
			((ISupportInitialize)this.headerImage).EndInit();
			this.ResumeLayout(false);
		}
	}
}
