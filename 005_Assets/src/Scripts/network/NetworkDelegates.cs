using System.Collections.Generic;

namespace WelmeTor.UnityApp.Network
{
    // The session events that NetworkManager raises for the app (server side: a client connected, a user added;
    // client side: connected, disconnected with the retry state; both: a broadcast message received).
    public delegate void OnNewClientConnected(int connectionId);
    public delegate void OnNewUserAdded();
    public delegate void OnConnectedToServer();
    public delegate void OnDisconnectedFromServer(bool retrying, int retryCount);
    public delegate void OnNetworkMessageReceived(Dictionary<string, byte[]> message);
}
