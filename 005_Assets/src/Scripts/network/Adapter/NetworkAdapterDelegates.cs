using System.Collections.Generic;

namespace WelmeTor.UnityApp.Network.Adapter
{
    // The events that a network library's adapter raises to NetworkManager, and a network view's local changes.
    public delegate void OnConnectedToServer();
    public delegate void OnDisconnectedFromServer();
    public delegate void OnUserAdded();
    public delegate void OnClientConnected(int connectionId);
    public delegate void OnBroadCastMessageReceived(Dictionary<string, byte[]> message);
    public delegate void OnLocalValueUpdated(Dictionary<string, byte[]> dataDelta, INetworkView view);
}
