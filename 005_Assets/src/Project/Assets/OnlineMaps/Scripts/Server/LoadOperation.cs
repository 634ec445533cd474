using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base class for load operations that deliver a text result
/// </summary>
public abstract class LoadOperation : AsyncOperationBase
{
    /// <summary>
    /// Occurs when async operation is complete, receives the result text
    /// </summary>
    public Action<string> ResultCallback;

    /// <summary>
    /// Occurs when async operation has failed
    /// </summary>
    public Action<LoadOperation> FailedCallback;

    /// <summary>
    /// Occurs when async operation is complete
    /// </summary>
    public Action<LoadOperation> CompletedCallback;

    /// <summary>
    /// Occurs when async operation has succeeded
    /// </summary>
    public Action<LoadOperation> SucceededCallback;
    
    protected string ResultText;

    /// <summary>
    /// Text of the result (error message or result).
    /// </summary>
    public string Result
    {
        get { return ResultText; }
    }

    /// <summary>
    /// Disposing the current state
    /// </summary>
    public override void Release()
    {
        // Runs before the fields are cleared, so listeners can still read Response and UserState.
        if (DisposingListeners != null) DisposingListeners(this);
        Response = null;
        ResultText = string.Empty;
        State2 = OperationState.disposed;
        UserState = null;
        ResultCallback = null;
        CompletedCallback = null;
    }

    protected void Complete(DownloadRequest response)
    {
        // Until the download finishes, this call changes no state and fires no callbacks.
        if (response == null || !response.IsDownloaded) return;
        
        State2 = response.HasFailure ? OperationState.error : OperationState.success;
        // On failure Result holds the error message instead of the response text.
        ResultText = State2 == OperationState.success ? response.Text : response.ErrorMessage;

        // Receives the text for both success and failure, before the success or failure callback
        // runs.
        if (ResultCallback != null) ResultCallback(ResultText);
        if (CurrentState == OperationState.success)
        {
            if (SucceededCallback != null) SucceededCallback(this);
        }
        else
        {
            if (FailedCallback != null) FailedCallback(this);
        }
        if (CompletedCallback != null) CompletedCallback(this);
        // The operation disposes itself once callbacks return, so Result must be read inside a
        // callback.
        UserState = null;
        State2 = OperationState.disposed;
        ResultText = null;
        Response = null;
    }
}
