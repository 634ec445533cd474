namespace WelmeTor.UnityApp.Network.Adapter
{
    // A networked object's adapter: whether the local player owns it, and the network views whose values it syncs.
    public interface IVRCNetViewAdapter
    {
        bool IsMine();
        bool IsActive();
        void Observe(INetworkView view);
        void UnObserve(INetworkView view);
    }
}
