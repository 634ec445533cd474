/*
 * Wraps a raw window handle as an IWin32Window for WinForms calls that expect one.
 */
using System;
using System.Windows.Forms;

public class NativeWindow : IWin32Window
{
	private nint handle;

	public NativeWindow(nint handle)
	{
		this.handle = handle;
	}

	public nint Handle => handle;
}
