/*
 * Event arguments that carry a single video node's data, fixed once at construction, to event
 * handlers.
 */
using System;

public class VideoNodeEventArgs : EventArgs
{
	public readonly WelmeTor.UnityApp.Simulation.VideoNodeData VideoNode;

	public VideoNodeEventArgs(WelmeTor.UnityApp.Simulation.VideoNodeData videoNode)
	{
		VideoNode = videoNode;
	}
}
