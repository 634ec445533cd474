// The operation's state and download under the names the autocomplete request sets them.
public abstract partial class AsyncOperationBase
{
    /// <summary>
    /// These properties have no storage of their own. They read and write State2 and Response.
    /// </summary>
    protected OperationState State { get { return State2; } set { State2 = value; } }
    protected DownloadRequest Request { get { return Response; } set { Response = value; } }
}
