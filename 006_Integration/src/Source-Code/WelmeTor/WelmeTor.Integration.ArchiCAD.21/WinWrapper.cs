using System;
using System.Windows.Forms;

namespace WelmeTorCommon
{
    /// <summary>
    /// A native window handle (ArchiCAD's main window) as the owner of a Windows Forms dialog.
    /// </summary>
    public class WinWrapper : IWin32Window
    {
        public WinWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
