// Stand-in for the Online Maps core's text web-service request (absent from the repository): a DownloadTask whose
// WebResourceLoader (context) the request classes start with their URL; when it completes, the answer's text (or
// error) is kept and handed to OnComplete, then to OnSuccess or OnFailed and OnFinished.
using System;

public abstract partial class RequestBase : DownloadTask
{
    public Action<string> OnComplete;
    public Action<RequestBase> OnSuccess;
    public Action<RequestBase> OnFailed;

    protected string _response;

    /// <summary>The answer's text (or the error).</summary>
    public string response { get { return _response; } }

    public override void Start()
    {
        if (OnStarted != null) OnStarted(this);
    }

    protected void OnRequestComplete(WebResourceLoader loader)
    {
        bool failed = !string.IsNullOrEmpty(loader.ErrorText);
        state = failed ? DownloadState.error : DownloadState.success;
        _response = failed ? loader.ErrorText : loader.DecodedText;
        if (OnComplete != null) OnComplete(_response);
        if (failed) { if (OnFailed != null) OnFailed(this); }
        else if (OnSuccess != null) OnSuccess(this);
        if (OnFinished != null) OnFinished(this);
    }
}
