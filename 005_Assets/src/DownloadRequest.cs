/*
 * Wraps one web download that either runs through a UnityWebRequest or is completed by outside
 * code in direct mode through SetByteBody or SetErrorState. Each public constructor rewrites the
 * URL and checks it against UrlFilter. It then either starts a polling coroutine on a shared
 * MonoBehaviour, schedules a cancel coroutine, or in direct mode starts nothing. Completion goes
 * through CallComplete, which fires OnCompleted, logs, and disposes unless the object has been
 * yielded on. Readers such as Text, ResponseData and ErrorMessage take their values from the
 * UnityWebRequest in UnityWeb mode and from stored fields in direct mode.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public partial class DownloadRequest : CustomYieldInstruction, IDisposable
{

    /// <summary>
    /// Uses OnlineMaps.instance when it exists. Otherwise it lazily creates one hidden GameObject
    /// carrying OnlineMapsWWWBehaviour, caches it in dummy, and reuses it for every later request.
    /// </summary>
    private static MonoBehaviour coroutineInvoker
    {
        get {
            if (OnlineMaps.instance != null) return OnlineMaps.instance;
            if (dummy == null) dummy = new GameObject("__OnlineMapsWWW__")
            {
                hideFlags = HideFlags.HideInHierarchy
            }.AddComponent<OnlineMapsWWWBehaviour>();
            return dummy;
        }
    }

    public enum RequestMode
    {
        direct = 0,
        UnityWeb = 1
    }

    /// <summary>
    /// UrlRewriter is applied in InitUrl before the URL is logged and stored. UrlFilter sees the
    /// rewritten URL, and returning false cancels the request.
    /// </summary>
    public static Func<string, string> UrlRewriter;
    public static Predicate<string> UrlFilter;
    public Action<DownloadRequest> OnCompleted;

    private static MonoBehaviour dummy;
    private byte[] bytes;
    private Dictionary<string, object> _metaData;
    private string error;
    private string tag;
    private bool isDirectDone;
    private string url;
    private MonoBehaviour coroutineHolder;
    /// <summary>
    /// Set by keepWaiting. Once it is true, CallComplete no longer calls Dispose, so the code that
    /// yielded on this object must dispose it.
    /// </summary>
    private bool manualDisposeCoroutine;
    private string headers;
    private RequestMode type;
    private IEnumerator wwwInstruction;
    private UnityWebRequest www;

    /// <summary>
    /// In direct mode no request is started here; the caller must later call SetByteBody or
    /// SetErrorState to complete it.
    /// </summary>
    public DownloadRequest(string url, RequestMode type, string tag)
    {
        this.type = type;

        InitUrl(url);

        // Cancellation runs in a coroutine that waits one frame first, so OnCompleted assigned
        // after the constructor returns still receives the "Request canceled." result.
        if (UrlFilter != null && !UrlFilter(this.url))
        {
            coroutineHolder = coroutineInvoker;
            coroutineHolder.StartCoroutine(CancelCoroutine());
            return;
        }

        this.tag = tag;

        if (type == RequestMode.UnityWeb)
        {
            www = UnityWebRequest.Get(this.url);
            www.SendWebRequest();

            wwwInstruction = DownloadCoroutine();
            coroutineHolder = coroutineInvoker;
            coroutineHolder.StartCoroutine(wwwInstruction);
        }
    }

    public string Url
    {
        get { return url; }
    }

    /// <summary>
    /// Wraps an existing UnityWebRequest without calling SendWebRequest itself. It only polls
    /// isDone until the request finishes.
    /// </summary>
    private DownloadRequest(UnityWebRequest www)
    {
        InitUrl(www.url);
        type = RequestMode.UnityWeb;

        if (UrlFilter != null && !UrlFilter(url))
        {
            coroutineHolder = coroutineInvoker;
            coroutineHolder.StartCoroutine(CancelCoroutine());
            return;
        }

        this.www = www;

        wwwInstruction = DownloadCoroutine();
        coroutineHolder = coroutineInvoker;
        coroutineHolder.StartCoroutine(wwwInstruction);
    }

    public DownloadRequest(string url)
    {
        InitUrl(url);
        type = RequestMode.UnityWeb;

        if (UrlFilter != null && !UrlFilter(this.url))
        {
            coroutineHolder = coroutineInvoker;
            coroutineHolder.StartCoroutine(CancelCoroutine());
            return;
        }

        www = UnityWebRequest.Get(this.url);
        www.SendWebRequest();

        wwwInstruction = DownloadCoroutine();
        coroutineHolder = coroutineInvoker;
        coroutineHolder.StartCoroutine(wwwInstruction);
    }

    public Dictionary<string, string> ResponseHeaders
    {
        get {
            // Throws until IsDownloaded is true. In direct mode the raw header string stored by
            // SetByteBody is parsed anew on each read.
            if (!IsDownloaded) throw new UnityException("WWW is not finished downloading yet");
            if (type == RequestMode.UnityWeb) return www.GetResponseHeaders();
            return ParseResponseHeaders(headers);
        }
    }

    /// <summary>
    /// Example: "HTTP/1.1 200 OK\nContent-Type: text/html" gives STATUS = "HTTP/1.1 200 OK" and
    /// CONTENT-TYPE = "text/html". Keys are upper-cased, lines without ": " are skipped, a repeated
    /// key keeps its last value, and null or empty input gives an empty dictionary.
    /// </summary>
    internal static Dictionary<string, string> ParseResponseHeaders(string s)
    {
        var dict = new Dictionary<string, string>();
        if (string.IsNullOrEmpty(s)) return dict;
        var sr = new StringReader(s);

        var i = 0;

        while (true)
        {
            var line = sr.ReadLine();
            if (line == null) return dict;

            // i is incremented on every line, so only the first line can be taken as the status
            // line.
            if (i++ == 0 && line.StartsWith("HTTP"))
            {
                dict["STATUS"] = line;
                continue;
            }

            var n = line.IndexOf(": ");
            if (n != -1)
            {
                var key = line.Substring(0, n).ToUpper();
                var value = line.Substring(n + 2);
                dict[key] = value;
            }
        }
    }

    public string Tag
    {
        get { return tag; }
    }

    private void CallComplete()
    {
        // The callback runs before Dispose, so handlers can still read www-backed data such as
        // Text before www is set to null.
        if (OnCompleted != null) OnCompleted(this);
        if (!HasFailure) OnlineMapsLog.Info("Response: " + (www != null ? www.responseCode : 0) + " from " + url, OnlineMapsLog.LogLevel.request);
        else OnlineMapsLog.Warning("Error: " + ErrorMessage + "\nfrom " + url, OnlineMapsLog.LogLevel.request);
        if (!manualDisposeCoroutine) Dispose();
    }

    /// <summary>
    /// Only Text calls this, in direct mode. For "text/html; charset=utf-8; x" it takes "utf-8; x"
    /// after '=', trims spaces and quotes, and cuts at ';' to get "utf-8". A missing header, no
    /// charset, or an unknown name all fall back to UTF-8.
    /// </summary>
    private Encoding GetResponseEncoding()
    {
        string charset;
        if (ResponseHeaders.TryGetValue("CONTENT-TYPE", out charset))
        {
            var i = charset.IndexOf("charset", StringComparison.OrdinalIgnoreCase);
            if (i > -1)
            {
                var s = charset.IndexOf('=', i);
                if (s > -1)
                {
                    var c = new[] { '\'', '"' };
                    var enc = charset.Substring(s + 1).Trim().Trim(c).Trim();
                    var n = enc.IndexOf(';');
                    if (n > -1) enc = enc.Substring(0, n);

                    try
                    {
                        return Encoding.GetEncoding(enc);
                    }
                    catch (Exception)
                    {
                        Debug.Log("Unsupported encoding: '" + enc + "'");
                    }
                }
            }
        }

        return Encoding.UTF8;
    }

    public byte[] ResponseData
    {
        get {
            if (type == RequestMode.UnityWeb) return www.downloadHandler.data;
            return bytes;
        }
    }

    /// <summary>
    /// Custom dictionary for store meta data.
    /// </summary>
    public Dictionary<string, object> CustomValues
    {
        get {
            if (_metaData == null) _metaData = new Dictionary<string, object>();
            return _metaData;
        }
    }

    public int ContentLength
    {
        get {
            // downloadedBytes is an unsigned count that is cast to int here.
            if (type == RequestMode.UnityWeb) return (int)www.downloadedBytes;
            if (bytes == null) return 0;
            return bytes.Length;
        }
    }

    public bool HasFailure
    {
        get { return !string.IsNullOrEmpty(ErrorMessage); }
    }

    private void InitUrl(string url)
    {
        if (UrlRewriter != null) url = UrlRewriter(url);
        OnlineMapsLog.Info(url, OnlineMapsLog.LogLevel.request);
        this.url = url;
    }

    public void LoadTextureFromPayload(Texture2D tex)
    {
        if (tex == null) throw new Exception("Texture is null");
        if (type == RequestMode.UnityWeb) tex.LoadImage(ResponseData);
        else tex.LoadImage(bytes);
    }

    public void Dispose()
    {
        // Only an unfinished request is disposed here; a finished one is just dropped. The
        // coroutine is stopped only while wwwInstruction is set, and DownloadCoroutine clears it
        // before calling CallComplete.
        if (www != null && !www.isDone) www.Dispose();
        www = null;
        _metaData = null;
        if (wwwInstruction != null) coroutineHolder.StopCoroutine(wwwInstruction);
    }

    public override bool keepWaiting
    {
        get {
            // Unity polls this while a coroutine yields on the request, so being yielded on hands
            // the job of disposing to the caller.
            manualDisposeCoroutine = true;
            return !IsDownloaded;
        }
    }

    private IEnumerator CancelCoroutine()
    {
        // Switches to direct mode so ErrorMessage, HasFailure and IsDownloaded read the stored
        // fields, because www is never created for a filtered URL.
        type = RequestMode.direct;
        yield return null;
        error = "Request canceled.";
        CallComplete();
    }

    private IEnumerator DownloadCoroutine()
    {
        while (!www.isDone) yield return null;
        // Cleared before completion so that Dispose, called from CallComplete, does not stop the
        // coroutine that is running.
        wwwInstruction = null;
        CallComplete();
    }

    public void SetErrorState(string errorMsg)
    {
        // Direct-mode completion: it records the error, marks the request done and fires
        // completion at once, on the caller's frame.
        if (type == RequestMode.UnityWeb) throw new Exception("OnlineMapsWWW.SetError available only for type = direct.");
        error = errorMsg;
        isDirectDone = true;
        CallComplete();
    }

    public string Text
    {
        get {
            if (type == RequestMode.UnityWeb) return www.downloadHandler.text;
            if (bytes == null) return null;
            // Decodes with the charset from the parsed Content-Type header and returns null when
            // no body has been set.
            return GetResponseEncoding().GetString(bytes, 0, bytes.Length);
        }
    }

    public DownloadRequest(StringBuilder url) : this(url.ToString())
    {
    }

    public void SetByteBody(string headers, byte[] bytes)
    {
        // headers is the raw response header text that ResponseHeaders parses later; bytes becomes
        // the body for Text, ResponseData and LoadTextureFromPayload.
        if (type == RequestMode.UnityWeb) throw new Exception("OnlineMapsWWW.SetBytes available only for type = direct.");
        this.headers = headers;
        this.bytes = bytes;
        isDirectDone = true;
        CallComplete();
    }

    public string ErrorMessage
    {
        get {
            if (type == RequestMode.UnityWeb) return www.error;
            return error;
        }
    }

    public static string EscapeUrlPart(string url)
    {
        return UnityWebRequest.EscapeURL(url);
    }

    /// <summary>
    /// Check if progress is finished.
    /// </summary>
    public bool IsDownloaded
    {
        get {
            // Also false when www is null, for example after Dispose.
            if (type == RequestMode.UnityWeb) return www != null && www.isDone;
            return isDirectDone;
        }
    }

    public object this[string key]
    {
        get {
            object value;
            // Missing keys read as null rather than throwing, and the first access creates the
            // backing dictionary.
            if (!CustomValues.TryGetValue(key, out value)) return null;
            return value;
        }
        set {
            CustomValues[key] = value;
        }
    }

    /// <summary>
    /// Sends jsonData as a UTF-8 POST body with any extra request headers, and buffers the response
    /// for Text and ResponseData.
    /// </summary>
    public DownloadRequest(string url, string jsonData, Dictionary<string, string> headers = null)
    {
        InitUrl(url);
        type = RequestMode.UnityWeb;

        if (UrlFilter != null && !UrlFilter(this.url))
        {
            coroutineHolder = coroutineInvoker;
            coroutineHolder.StartCoroutine(CancelCoroutine());
            return;
        }

        var postData = Encoding.UTF8.GetBytes(jsonData);

        www = new UnityWebRequest(this.url, UnityWebRequest.kHttpVerbPOST);
        www.uploadHandler = new UploadHandlerRaw(postData);
        www.downloadHandler = new DownloadHandlerBuffer();

        if (headers != null)
            foreach (var h in headers)
                www.SetRequestHeader(h.Key, h.Value);

        www.SendWebRequest();

        wwwInstruction = DownloadCoroutine();
        coroutineHolder = coroutineInvoker;
        coroutineHolder.StartCoroutine(wwwInstruction);
    }
}
