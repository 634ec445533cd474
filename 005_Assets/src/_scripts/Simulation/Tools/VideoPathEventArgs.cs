using System;

public class VideoPathEventArgs : EventArgs
{
	public readonly WelmeTor.UnityApp.Simulation.VideoPathData VideoPath;

	public VideoPathEventArgs(WelmeTor.UnityApp.Simulation.VideoPathData videoPath)
	{
		VideoPath = videoPath;
	}
}
