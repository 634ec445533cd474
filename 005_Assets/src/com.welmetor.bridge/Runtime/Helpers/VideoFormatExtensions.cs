/*
 * Extension methods that turn video-capture settings into display labels, file extensions,
 * frame-rate numbers, pixel sizes and AVPro Movie Capture resolutions. Each method is a standalone
 * switch with no shared state. Values that match no case fall back to 24 FPS or 1280x720, so the
 * defaults agree across methods.
 */
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;

public static class VideoFormatExtensions
{
	/// <summary>
	/// Both branches return "MP4", so every VideoFormat value, zero or not, yields "MP4".
	/// </summary>
	public static string ToLabel(this VideoFormat format)
	{
		string result;
		if (format != 0)
		{
			result = "MP4";
		}
		else
		{
			result = "MP4";
		}
		return result;
	}

	/// <summary>
	/// Returns the extension without a leading dot, and it is "mp4" for every format.
	/// </summary>
	public static string ToFileExtension(this VideoFormat format)
	{
		string result;
		if (format != 0)
		{
			result = "mp4";
		}
		else
		{
			result = "mp4";
		}
		return result;
	}

	/// <summary>
	/// PAL_50 gets the label "PAL" rather than a number. Unknown values read "24 FPS", which
	/// matches the 24f default in ToFrameRateValue.
	/// </summary>
	public static string ToLabel(this FrameRatePreset frameRate)
	{
		string result;
		switch (frameRate)
		{
		case FrameRatePreset.Cinema_24:
			result = "24 FPS";
			break;
		case FrameRatePreset.PC_30:
			result = "30 FPS";
			break;
		case FrameRatePreset.PAL_50:
			result = "PAL";
			break;
		case FrameRatePreset.PC_60:
			result = "60 FPS";
			break;
		default:
			result = "24 FPS";
			break;
		}
		return result;
	}

	/// <summary>
	/// Returns frames per second as a float, for example PC_30 gives 30f and PAL_50 gives 50f.
	/// </summary>
	public static float ToFrameRateValue(this FrameRatePreset frameRate)
	{
		float result;
		switch (frameRate)
		{
		case FrameRatePreset.Cinema_24:
			result = 24f;
			break;
		case FrameRatePreset.PC_30:
			result = 30f;
			break;
		case FrameRatePreset.PAL_50:
			result = 50f;
			break;
		case FrameRatePreset.PC_60:
			result = 60f;
			break;
		default:
			result = 24f;
			break;
		}
		return result;
	}

	/// <summary>
	/// The default "720P" matches the 1280x720 fallback in ToPixelSize and ToCaptureResolution.
	/// </summary>
	public static string ToLabel(this ScreenResolution resolution)
	{
		string result;
		switch (resolution)
		{
		case ScreenResolution.HD_1280x720:
			result = "720P";
			break;
		case ScreenResolution.FHD_1920x1080:
			result = "1080P";
			break;
		case ScreenResolution.QHD_2560x1440:
			result = "2K";
			break;
		case ScreenResolution.UHD_3840x2160:
			result = "4K";
			break;
		default:
			result = "720P";
			break;
		}
		return result;
	}

	/// <summary>
	/// Width comes first in the vector, for example QHD_2560x1440 gives (2560, 1440).
	/// </summary>
	public static Vector2Int ToPixelSize(this ScreenResolution resolution)
	{
		switch (resolution)
		{
		case ScreenResolution.HD_1280x720:
			return new Vector2Int(1280, 720);
		case ScreenResolution.FHD_1920x1080:
			return new Vector2Int(1920, 1080);
		case ScreenResolution.QHD_2560x1440:
			return new Vector2Int(2560, 1440);
		case ScreenResolution.UHD_3840x2160:
			return new Vector2Int(3840, 2160);
		default:
			return new Vector2Int(1280, 720);
		}
	}

	/// <summary>
	/// The member names on the capture side use different tiers: FHD_1920x1080 maps to HD_1920x1080
	/// and QHD_2560x1440 maps to UHD_2560x1440, while the pixel sizes stay the same.
	/// </summary>
	public static CaptureBase.Resolution ToCaptureResolution(this ScreenResolution resolution)
	{
		CaptureBase.Resolution result;
		switch (resolution)
		{
		case ScreenResolution.HD_1280x720:
			result = CaptureBase.Resolution.HD_1280x720;
			break;
		case ScreenResolution.FHD_1920x1080:
			result = CaptureBase.Resolution.HD_1920x1080;
			break;
		case ScreenResolution.QHD_2560x1440:
			result = CaptureBase.Resolution.UHD_2560x1440;
			break;
		case ScreenResolution.UHD_3840x2160:
			result = CaptureBase.Resolution.UHD_3840x2160;
			break;
		default:
			result = CaptureBase.Resolution.HD_1280x720;
			break;
		}
		return result;
	}
}
