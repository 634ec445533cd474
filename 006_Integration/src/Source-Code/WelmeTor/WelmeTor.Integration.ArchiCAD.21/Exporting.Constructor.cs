using System.Windows.Forms;

namespace ArchiCADUI
{
    //******************************************************************************
    //** Exporting's constructor half: builds the form and keeps the status line's format; and the calls the
    //** Navisworks and Rhino exporters make on the same dialog.
    public partial class Exporting : Form
    {
        public Exporting(string fileName)
        {
            _fileName = fileName;
            InitializeComponent();
            _statusFormat = statusLabel.Text;
            _meshCount = 0;
            _instanceCount = 0;
            statusLabel.Text = string.Format(_statusFormat, _meshCount, _instanceCount);
        }

        public bool IsCancelled
        {
            get { return DialogResult == DialogResult.Abort; }
        }

        public void UpdatePercentage(float percentage)
        {
            SetProgress(percentage / 100.0);
        }

        public void AddModelItem(int modelItemCount)
        {
            statusLabel.Text = string.Format("Model items found: {0}", modelItemCount);
        }

        public void AddFragment(int fragmentCount)
        {
            statusLabel.Text = string.Format("Fragments found: {0}", fragmentCount);
        }
    }
}
