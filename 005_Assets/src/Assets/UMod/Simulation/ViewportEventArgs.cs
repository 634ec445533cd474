/*
 * Carries the viewport that a row's refresh or remove click refers to.
 */
using System;
using WelmeTor.UnityApp.Simulation;

public class ViewportEventArgs : EventArgs {

	public readonly ViewportData Viewport;

	public ViewportEventArgs( ViewportData viewport ) {
		this.Viewport = viewport;
	}
}
