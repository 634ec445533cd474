using System;
using System.IO;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
	[Serializable]
	public class VideoNodeData
	{
		/// <summary>
		/// Random GUID string set by the capturing constructor; it is also the base name of the
		/// snapshot file, so renaming it after capture loses the link to that file.
		/// </summary>
		public string name;
		[Newtonsoft.Json.JsonIgnore]
		public Texture2D screenshot;
		public TransformValue cameraTransformValues;
		public Vector3 targetTransformValues;
		public float snow;
		public float rain;
		public float time;
		public float season;
		public float cloudSpeed;
		public float windStrength;
		public float startPlayingProgress; 
		public float currentDateTime; // Useless for now but could be used to set where the video should start
		public int cloudPreset;
		
		/// <summary>
		/// Captures a node from the current view; the name must be assigned first because
		/// SaveJpgSnapshot builds the file path from it.
		/// </summary>
		public VideoNodeData(Texture2D texture, Transform cameraTransform)
		{
			name = Guid.NewGuid().ToString();
			SaveJpgSnapshot(texture, cameraTransform);
			File.WriteAllBytes(Path.Combine(PanelContent_Video.ProjectVideosDir, name + ".jpg"), screenshot.EncodeToPNG());
		}
		
		public void SaveJpgSnapshot(Texture2D texture, Transform cameraTransform)
		{
			// Scales the height to keep the aspect ratio at a width of 320; e.g. 1920x1080 gives
			// 320/1920*1080 = 180.
			TextureExtensions.ResizeTexture(texture, 320, (int)(320f / ((Texture)texture).width * ((Texture)texture).height));
			screenshot = texture;
			cameraTransformValues = new TransformValue(cameraTransform);
			// Look-at point 200 units ahead of the camera along its forward direction, later
			// passed as the target when blending.
			targetTransformValues = cameraTransformValues.position + cameraTransform.forward * 200f;
			snow = EnviorSettings.Instance.SnowIntensity;
			rain = EnviorSettings.Instance.RainIntensity;
			time = EnviorSettings.Instance.TimeOfDay;
			season = EnviorSettings.Instance.SeasonLevel;
			cloudSpeed = EnviorSettings.Instance.CloudSpeed;
			windStrength = EnviorSettings.Instance.WindPower;
			cloudPreset = EnviorSettings.Instance.CloudPreset;
			// Writes to the same path on each call, replacing any earlier snapshot for this name.
			File.WriteAllBytes(Path.Combine(PanelContent_Video.ProjectVideosDir, name + ".jpg"), screenshot.EncodeToPNG());
		}

		public static void RestoreCameraPose(Sim_SceneComponent sceneComponent, TransformValue transformValue, VideoNodeData fromNode, VideoNodeData toNode, float t)
		{
			sceneComponent.ForceSetPositionAndRotation(transformValue.position, transformValue.rotation);
		}

		/// <summary>
		/// Places the camera and linearly interpolates each float setting: t=0 gives fromNode, t=1
		/// gives toNode, and snow 0.2→0.6 at t=0.5 gives 0.4.
		/// </summary>
		public static void BlendTargetEnvironment(Sim_SceneComponent sceneComponent, Vector3 position, Vector3 target, VideoNodeData fromNode, VideoNodeData toNode, float t)
		{
			sceneComponent.ForceSetPositionAndTarget(position, target);
			EnviorSettings.Instance.SnowIntensity = Mathf.Lerp(fromNode.snow, toNode.snow, t);
			EnviorSettings.Instance.RainIntensity = Mathf.Lerp(fromNode.rain, toNode.rain, t);
			EnviorSettings.Instance.TimeOfDay = Mathf.Lerp(fromNode.time, toNode.time, t);
			EnviorSettings.Instance.SeasonLevel = Mathf.Lerp(fromNode.season, toNode.season, t);
			EnviorSettings.Instance.CloudSpeed = Mathf.Lerp(fromNode.cloudSpeed, toNode.cloudSpeed, t);
			EnviorSettings.Instance.WindPower = Mathf.Lerp(fromNode.windStrength, toNode.windStrength, t);
			// The cloud preset is not interpolated; fromNode's value holds for every t.
			EnviorSettings.Instance.CloudPreset = fromNode.cloudPreset;
		}

		/// <summary>
		/// Removes both the file on disk and the in-memory texture, so screenshot must not be used
		/// afterwards.
		/// </summary>
		public void DeleteJpgFileSnapshot()
		{
			File.Delete(Path.Combine(PanelContent_Video.ProjectVideosDir, name + ".jpg"));
			UnityEngine.Object.Destroy(screenshot);
		}

		/// <summary>
		/// Leaves all fields at their defaults, including a null name, for a JSON deserializer to
		/// fill in.
		/// </summary>
		public VideoNodeData()
		{
		}
	}
}
