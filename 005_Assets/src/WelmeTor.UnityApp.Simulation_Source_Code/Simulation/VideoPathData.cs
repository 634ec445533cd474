/*
 * Holds a named, timed camera path as a linked list of nodes and builds two Bezier splines from
 * it: one through camera positions, one through target values. RebuildPathsMike creates both
 * splines once under a shared root, announces the first node's screenshot, then refills the
 * splines and gives each node a start progress fraction. DeleteCachedFilesOscar removes each
 * node's cached jpg and ignores failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluffyUnderware.Curvy;
using Newtonsoft.Json;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	[Serializable]
	public class VideoPathData
	{
		public string Name;
		public LinkedList<VideoNodeData> Nodes;
		public float Duration;
		public CameraMode videoPathMode;
		[JsonIgnore]
		public CurvySpline CameraPath;
		[JsonIgnore]
		public CurvySpline TargetPath;
		[JsonIgnore]
		public Transform pathRoot;

		public event EventHandler<TextureEventArgs> PreviewChanged;

		public void DeleteCachedFilesOscar()
		{
			foreach (VideoNodeData node in Nodes)
			{
				try
				{
					File.Delete(Path.Combine(PanelContent_Video.ProjectVideosDir, node.name + ".jpg"));
				}
				catch
				{
				}
			}
		}

		public VideoPathData(float d, CameraMode m = CameraMode.Free)
		{
			videoPathMode = m;
			// The date and time become the name, with ':' and '/' replaced by '_'.
			Name = (DateTime.Now.ToShortDateString() + "_" + DateTime.Now.ToString("HH_mm_ss")).Replace(":", "_").Replace("/", "_");
			Duration = d;
			Nodes = new LinkedList<VideoNodeData>();
		}

		/// <summary>
		/// Leaves Nodes null, so it must be set before either method runs.
		/// </summary>
		public VideoPathData()
		{
		}

		public void RebuildPathsMike()
		{
			// The root and splines are created only on the first call; this needs a scene object
			// named CurvyCameraPaths.
			if (pathRoot == null)
			{
				pathRoot = new GameObject("VideoPathRoot_" + Name).transform;
				pathRoot.transform.parent = GameObject.Find("CurvyCameraPaths").transform;
				CameraPath = CurvySpline.Create();
				CameraPath.Interpolation = CurvyInterpolation.Bezier;
				CameraPath.MaxPointsPerUnit = 20f;
				CameraPath.gameObject.name = "CameraPath_" + Name;
				CameraPath.transform.parent = pathRoot;
				TargetPath = CurvySpline.Create();
				TargetPath.Interpolation = CurvyInterpolation.Bezier;
				TargetPath.MaxPointsPerUnit = 15f;
				TargetPath.AutoHandleDistance = 0.5f;
				TargetPath.gameObject.name = "TargetPath_" + Name;
				TargetPath.transform.parent = pathRoot;
			}
			if (Nodes.First != null)
			{
				this.PreviewChanged?.Invoke(this, new TextureEventArgs(Nodes.First.Value.screenshot));
			}
			// With zero or one node, the splines keep their old points and no progress is
			// assigned.
			if (Nodes.Count <= 1)
			{
				return;
			}
			CameraPath.Clear();
			CameraPath.Add(Nodes.Select((VideoNodeData w) => w.cameraTransformValues.position).ToArray());
			TargetPath.Clear();
			TargetPath.Add(Nodes.Select((VideoNodeData w) => w.targetTransformValues).ToArray());
			// Half the duration is split evenly across segments and half by each segment's share
			// of the spline length. Example: Duration 10, three nodes, segment lengths 3 and 1
			// give steps of 2.5+3.75=6.25 and 2.5+1.25=3.75, so the starts are 0, 0.625 and then
			// 1.
			float num = Duration / (2f);
			float num2 = num;
			float num3 = 0f;
			CurvySplineSegment curvySplineSegment = CameraPath.FirstSegment;
			for (LinkedListNode<VideoNodeData> linkedListNode = Nodes.First; linkedListNode != null && linkedListNode != Nodes.Last; linkedListNode = linkedListNode.Next)
			{
				linkedListNode.Value.startPlayingProgress = num3;
				if (curvySplineSegment != null)
				{
					// A node whose position matches the next one gets only the even share.
					float num4 = ((linkedListNode.Next == null || !(linkedListNode.Value.cameraTransformValues.position == linkedListNode.Next.Value.cameraTransformValues.position)) ? (num / ((float)Nodes.Count - (1)) + curvySplineSegment.Length / CameraPath.Length * num2) : (num / ((float)Nodes.Count - (1))));
					num3 += num4 / Duration;
				}
				curvySplineSegment = CameraPath.GetNextSegment(curvySplineSegment);
			}
			Nodes.Last.Value.startPlayingProgress = 1f;
		}
	}
}
