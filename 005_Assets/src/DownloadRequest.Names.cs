// The download's members under the names its callers use.
using UnityEngine;

public partial class DownloadRequest
{
    /// <summary>
    /// Both escape through EscapeUrlPart, which is UnityWebRequest.EscapeURL.
    /// </summary>
    public static string EscapeUrlSegment(string s) { return EscapeUrlPart(s); }
    public static string EscapeQueryValue(string s) { return EscapeUrlPart(s); }
    /// <summary>
    /// Bytes, GetResponseBytes and GetBodyBytes all return ResponseData.
    /// </summary>
    public byte[] Bytes { get { return ResponseData; } }
    public byte[] GetResponseBytes() { return ResponseData; }
    public byte[] GetBodyBytes() { return ResponseData; }
    public int GetBufferLength() { return ContentLength; }
    public bool HasErrorStatus() { return HasFailure; }
    public bool IsLoaded() { return IsDownloaded; }
    /// <summary>
    /// Returns null for a missing key.
    /// </summary>
    public object ReadCustomValue(string key) { return this[key]; }
    public void LoadTextureFromSource(Texture2D texture) { LoadTextureFromPayload(texture); }
}
