/// <summary>
/// Build target and video format choices; Windows and MP4 are the defaults at 0.
/// </summary>
public enum PlatformTarget { Windows, Mac }
public enum VideoFormat { MP4 }
