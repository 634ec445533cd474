// Stand-in for Mirror's SyncObject: a collection whose changes the server sends to the clients.
namespace Mirror
{
    public abstract class SyncObject
    {
        internal NetworkBehaviour m_Owner;
        internal int m_Index;
        internal abstract void ApplyRemote(NetworkReader reader);
        internal abstract System.Collections.Generic.IEnumerable<byte[]> Snapshot();
    }
}
