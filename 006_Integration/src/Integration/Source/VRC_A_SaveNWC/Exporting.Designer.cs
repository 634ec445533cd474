using System;
using System.Windows.Forms;

namespace ArchiCADUI
{
    public partial class Exporting : Form
    {
        static Exporting _instance = null;

        static System.Object @lock = new System.Object();

        void Update()
        {
            if ( _progress < 0 )
            {
                Close();
            }

            //** Until the form's own thread has made its window, the labels are left to it (the counts are kept).
            if ( !Created )
            {
                return;
            }

            int now = CRuntime.clock();

            float interval = ( now - _lastUpdateTime ) / 1000f;
            if ( interval < 0.5f )
            {
                return;
            }

            _lastUpdateTime = now;
            MethodInvoker show = () =>
            {
                progressLabel.Text = string.Format( "{0}%", _progress );
                statusLabel.Text = string.Format( _statusFormat, _meshCount, _instanceCount );
            };
            if ( InvokeRequired )
            {
                Invoke( show );
            }
            else
            {
                show();
            }
        }

        public void SetProgress( double progress )
        {
            int p = (int) ( progress * 100 );
            _progress = p < 100 ? p : 100;
            this.Update();
        }

        public void AddMesh()
        {
            ++_meshCount;
            this.Update();
        }

        public void AddInstance()
        {
            ++_instanceCount;
            this.Update();
        }

        private void Exporting_Load( object sender, EventArgs e )
        {
            this.titleLabel.Text = _fileName;
            this.headerImage.Image = GetHeaderImage();
            this.Icon = GetIcon();
        }

        private void Exporting_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            SetInstance( null );
        }

        private void cancelButton_Click( object sender, EventArgs e )
        {
            DialogResult = DialogResult.Abort;
            SetInstance( null );
            Close();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose( true );
                }
            }
            else
            {
                base.Dispose( false );
            }
        }
    }
}
