using System;
using UnityEngine;

/// <summary>
/// Object that stores information about the requested data.
/// </summary>
public abstract partial class AsyncOperationBase
{
    /// <summary>
    /// Occurs when async operation has failed
    /// </summary>
    public Action<AsyncOperationBase> FailedListeners;
    
    /// <summary>
    /// Occurs when async operation is complete
    /// </summary>
    public Action<AsyncOperationBase> CompletedListeners;

    /// <summary>
    /// Occurs when async operation is disposed
    /// </summary>
    public Action<AsyncOperationBase> DisposingListeners;

    /// <summary>
    /// Occurs when async operation has succeeded
    /// </summary>
    public Action<AsyncOperationBase> SucceededListeners;
    
    /// <summary>
    /// Custom info of the request.
    /// Can be used to store some additional information.
    /// </summary>
    public object UserState;

    /// <summary>
    /// Backing field for CurrentState. Subclasses set it as the operation progresses.
    /// </summary>
    protected OperationState State2;
    protected DownloadRequest Response;

    /// <summary>
    /// Status of the request.
    /// </summary>
    public OperationState CurrentState
    {
        get { return State2; }
    }

    /// <summary>
    /// Releasing all resources that are associated with current state.
    /// </summary>
    public abstract void Release();

    /// <summary>
    /// Returns the received data.
    /// </summary>
    /// <returns>Received data.</returns>
    public DownloadRequest GetResponse()
    {
        // LoadOperation clears this on completion and on Release, so it returns null afterwards.
        return Response;
    }
}
