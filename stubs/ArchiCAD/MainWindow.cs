// Stand-in for the ArchiCAD main window of the ArchiCAD .NET wrapper: the handle that add-on dialogs are owned by.
using System;

namespace ArchiCAD
{
    public class MainWindow
    {
        /// <summary>No ArchiCAD window exists here: dialogs are shown without a native owner.</summary>
        public IntPtr Hwnd { get; } = IntPtr.Zero;
    }
}
