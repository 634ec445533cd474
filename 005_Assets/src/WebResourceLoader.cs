using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

using SylaRa.RealWorldTerrain.ExtraTypes;

/// <summary>
/// Alternative WWW implementation for WebGL applications,<br/> 
/// that uses UnityWebRequest instead of WWW<br/>
/// </summary>
public class WebResourceLoader
{
    /// <summary>
    /// Callback called when the request is finished.<br/>
    /// When using the WebRequest type, the callback is called from a coroutine.
    /// </summary>
    public Action<WebResourceLoader> OnComplete;

    public object UserState;

    /// <summary>
    /// Use a direct result or a web request.<br/>
    /// With a direct result the data is supplied by the caller.<br/>
    /// </summary>
    public enum DownloadMode {
        /// <summary>
        /// Result supplied directly.
        /// </summary>
        direct,
        
        /// <summary>
        /// Request via UnityWebRequest.
        /// </summary>
        WebRequest
    }

    private UnityWebRequest request;               // reference for web requests
    private DownloadMode type;     // save type request

    private byte[] bytes;                 // bytes supplied for a direct request
    private string error;                 // error message
    private bool isDone;                  // download completed ?
    private string url;               // an absolute URL - current url
    private string responseHeaders;            // raw response headers supplied for a direct request
    private string label;               // label passed to the constructor
    private IEnumerator routine;                     // reference to the coroutine method
    private RealWorldTerrainWWWHelper helper;

    //---------------------------------------------
    // constructor
    //---------------------------------------------

    /// <summary>
    /// You should be able to use this class synonomously with the<br/>
    /// Unity WWW class.<br/>
    /// Type of query - will be WebRequest.
    /// </summary>
    public WebResourceLoader(string uri)
    {
        url = uri;
        type = DownloadMode.WebRequest;

        // download data into byte array. 
        request = UnityWebRequest.Get(uri);
        request.SendWebRequest();

        // OnComplete must be assigned right after construction. WaitResponse polls isDone once per
        // frame and fires the callback when it turns true.
        if (IsUsingHelper) Helper.StartCoroutine(WaitResponse());
    }

    /// <summary>
    /// Specify the type of query - direct or WebRequest.<br/>
    /// A request is only sent when type = WebRequest.
    /// </summary>
    /// <param name="label">A label kept with the request.</param>
    public WebResourceLoader(string uri, DownloadMode type, string label)
    {
        this.type = type;
        url = uri;
        this.label = label;

        // In direct mode no request is sent and request stays null. Results come only from
        // SetBytesForRelease or SetErrorText.
        if (type == DownloadMode.WebRequest)
        {
            request = UnityWebRequest.Get(uri);
            request.SendWebRequest(); 

            if (IsUsingHelper) Helper.StartCoroutine(WaitResponse());
        }
    }

    //---------------------------------------------
    // properties
    //---------------------------------------------

    /// <summary>
    /// text property allows us to access a retrieved file as a string
    /// - return   : null if there are no bytes yet, otherwise the bytes<br/>
    ///             decoded with the charset of the response.<br/>
    /// </summary>
    public string DecodedText =>
                                                                
        (type == DownloadMode.WebRequest)

            ? request.downloadHandler.text  // when using UnityWebRequest
            : (bytes == null)
                ? null
                : GetEncoding()
                    .GetString(bytes, 0, bytes.Length);

    /// <summary>
    /// Query is done ?
    /// </summary>
    public bool IsFinished =>
      
        (type == DownloadMode.WebRequest) 
            ? request.isDone 
            : isDone;

    /// <summary>
    /// Returns the error message - (null if no error)
    /// </summary>
    public string ErrorText =>
                                                                
        (type == DownloadMode.WebRequest) 
            ? request.error  // when using UnityWebRequest
            : error;

    /// <summary>
    /// Number of downloaded bytes
    /// </summary>
    public int ByteSize => (type == DownloadMode.WebRequest ? (int)request.downloadedBytes : (bytes == null ? 0 : bytes.Length));

    /// <summary>
    /// Bytes represantion of readed data
    /// </summary>
    public byte[] ByteContent => (type == DownloadMode.WebRequest) ? request.downloadHandler.data : bytes;

    /// <summary>
    /// The URL of the original request
    /// </summary>
    public string Address => url;

    /// <summary>
    /// The label passed to the constructor
    /// </summary>
    public string LabelText => label;

    /// <summary>
    /// Returns the headers for the request response (can be called only after query has completed)
    /// </summary>
    public Dictionary<string, string> Headers
    {
        get
        {
            // GetEncoding reaches this through Headers. In direct mode bytes and isDone are set
            // together, so DecodedText does not throw here once data exists.
            if (!IsFinished) throw new UnityException("WWW is not finished downloading yet");
            return type == DownloadMode.WebRequest
                       ? request.GetResponseHeaders()
                       : ParseHeaders(responseHeaders);
        }
    }

    /// <summary>
    /// The helper GameObject is created on first access and cached per loader. It only hosts
    /// WaitResponse and is destroyed on disposal.
    /// </summary>
    private RealWorldTerrainWWWHelper Helper
    {
        get
        {
            if (helper != null) return helper;
            GameObject go = new GameObject("WWW Helper");
            return helper = go.AddComponent<RealWorldTerrainWWWHelper>();
        }
    }

    /// <summary>
    /// Fixed at true, so every WebRequest loader starts WaitResponse on a helper, and disposal
    /// always takes the deferred Destroy path.
    /// </summary>
    private bool IsUsingHelper => true;

    //---------------------------------------------
    // methods
    //---------------------------------------------

    /// <summary>
    /// Dispose your data or web request.
    /// </summary>
    public void DisposeAndDestroyNow()
    {
        // if we have a www request, clean it up
        if (request != null && !request.isDone) request.Dispose();

        request = null;
        UserState = null;

        // The coroutine has to be stopped on the same helper that started it.
        if (routine != null) Helper.StopCoroutine(routine); 

        if (IsUsingHelper) 
            UnityEngine.Object.Destroy(Helper.gameObject); 
        else 
            UnityEngine.Object.DestroyImmediate(Helper.gameObject); 
    }

    /// <summary>
    /// Sets the result of a direct request.
    /// </summary>
    public void SetBytesForRelease(string responseHeaders, byte[] bytes)
    {
        // Both direct setters complete synchronously. The callback runs and the loader is disposed
        // before this method returns.
        if (type == DownloadMode.WebRequest) throw new Exception("RealWorldTerrainWWW.SetBytes available only for type = direct.");

        this.responseHeaders = responseHeaders;
        this.bytes = bytes;
        isDone = true;
        InvokeComplete();
    }

    /// <summary>
    /// Sets the error of a direct request.
    /// </summary>
    public void SetErrorText(string errorMessage)
    {
        if (type == DownloadMode.WebRequest) throw new Exception("RealWorldTerrainWWW.SetError available only for type = direct.");

        error = errorMessage;
        isDone = true;
        InvokeComplete();
    }

    /// <summary>
    /// LoadImageIntoTexture - utility method for users that call the www.loadImageIntoTexture method.
    /// This improves the usability of this framework since it mimics the regular UnityEngine.WWW method.
    /// </summary>
    /// <param name="tex">texture into which the image is going to be loaded.</param>
    public void FillTextureFromWww(Texture2D tex)
    {
        //check for tex != null
        if (tex == null) throw new Exception("Texture is null");

        if (type == DownloadMode.WebRequest)
        {
            // load image into texture
            tex.LoadImage(request.downloadHandler.data);
            return;
        }
        // load image into texture
        tex.LoadImage(bytes);
    }

    /// <summary>
    /// Returns the encoding from the charset of the Content-Type header, UTF-8 by default.
    /// </summary>
    private System.Text.Encoding GetEncoding()
    {
        string TempContentType;
        if (Headers.TryGetValue("CONTENT-TYPE", out TempContentType)) 
        {
            int TempIndex = TempContentType.IndexOf("charset", StringComparison.OrdinalIgnoreCase);
            if (TempIndex > -1)
            {
                TempIndex = TempContentType.IndexOf('=', TempIndex);
                if (TempIndex > -1)
                {                    
                    char[] TempDobuleQuotes = { '\'', '"' };
                    // For example, "text/plain; charset=iso-8859-1; format=flowed" gives
                    // "iso-8859-1; format=flowed" after '=', and the ';' cut below leaves
                    // "iso-8859-1". A value like charset="utf-8" has its quotes trimmed first.
                    string TempCharSet = TempContentType.Substring(TempIndex + 1).Trim().Trim(TempDobuleQuotes).Trim();
                    int TempEndIndex = TempCharSet.IndexOf(';');
                    if (TempEndIndex > -1) TempCharSet = TempCharSet.Substring(0, TempEndIndex);
                    try
                    {
                        // An unknown charset name throws here. It is logged, and decoding falls
                        // back to UTF-8.
                        return Encoding.GetEncoding(TempCharSet);
                    }
                    catch (Exception)
                    {
                        Debug.Log("Unsupported encoding: '" + TempCharSet + "'");
                    }
                } // END if (TempIndex > -1)
            } // END if (TempIndex > -1)
        }
        // Reached when there is no Content-Type, no charset, no '=', or an unsupported name.
        return Encoding.UTF8;
    }

    /// <summary>
    /// Parses raw response headers into a dictionary with upper-case keys.
    /// </summary>
    internal static Dictionary<string, string> ParseHeaders(string headers)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // Null or empty headers give an empty dictionary, so GetEncoding falls back to UTF-8.
        if (string.IsNullOrEmpty(headers)) return result;

        StringReader reader = new StringReader(headers);
        int lineIndex = 0;
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            // Only the first line is checked for a status line. lineIndex is incremented on every
            // line, so a later line starting with "HTTP" is parsed as an ordinary header.
            if (lineIndex++ == 0 && line.StartsWith("HTTP"))
            {
                result["STATUS"] = line;
                continue;
            }

            // The separator must be a colon followed by a space. A line such as "Key:value" has no
            // match and is skipped.
            int index = line.IndexOf(": ");
            if (index == -1) continue;

            // Keys are upper-cased so GetEncoding can look up "CONTENT-TYPE". If a header repeats,
            // the last value wins.
            result[line.Substring(0, index).ToUpper()] = line.Substring(index + 2);
        }
        return result;
    }

    /// <summary>
    /// The callback runs before disposal. In WebRequest mode every property reads request, which is
    /// set to null right after OnComplete returns, so the response has to be read inside the
    /// callback.
    /// </summary>
    private void InvokeComplete()
    {
        if (OnComplete != null) OnComplete(this);
        DisposeAndDestroyNow();
    }

    private IEnumerator WaitResponse()
    {
        while (!request.isDone) yield return null;
        // routine is cleared before completing so the dispose step does not try to stop the
        // coroutine that is still running.
        routine = null;
        InvokeComplete();
    }

    //---------------------------------------------
    // url escaping
    //---------------------------------------------

    public static string EscapeQueryValue(string value)
    {
        // Every Escape method below delegates to the same EscapeURL call, so they all give
        // identical output.
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlText(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlSegment(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlParam(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlPath(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlToken(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlKey(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlValue(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }

    public static string EscapeUrlName(string value)
    {
        return UnityWebRequest.EscapeURL(value);
    }
}
