// Stand-in for MiddleVR's vrCommand (SWIG wrapper of a native cluster command): Do queues the value for the
// kernel's next update, which runs the command's handler on every node (here: this one).
using System;

public class vrCommand : IDisposable
{
    public delegate vrValue CommandHandler(vrValue iValue);

    private readonly string m_Name;
    private readonly CommandHandler m_Handler;

    public vrCommand(string iName, CommandHandler iHandler)
    {
        m_Name = iName;
        m_Handler = iHandler;
    }

    public string GetName() => m_Name;

    public void Do(vrValue iValue) => MiddleVR.VRStandIn.QueueCommand(this, iValue);

    internal void Execute(vrValue iValue) => m_Handler?.Invoke(iValue);

    public void Dispose() => MiddleVR.VRStandIn.RemoveCommand(this);
}
