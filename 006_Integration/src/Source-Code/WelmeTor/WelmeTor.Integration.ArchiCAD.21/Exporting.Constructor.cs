using System.Windows.Forms;

namespace ArchiCADUI
{
    //******************************************************************************
    //** Exporting's constructor half: builds the form and keeps the status line's format.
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
    }
}
