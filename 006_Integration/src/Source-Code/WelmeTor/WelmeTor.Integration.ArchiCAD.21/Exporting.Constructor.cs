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

        //** The exporters close the form from their export thread: the close reaches it on its own thread, once that
        //** thread has made its window (a form the user cancelled is closed already).
        public new void Close()
        {
            while (!IsHandleCreated && !IsDisposed && DialogResult == DialogResult.None)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (IsHandleCreated && InvokeRequired)
            {
                Invoke((MethodInvoker)base.Close);
            }
            else
            {
                base.Close();
            }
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
