using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.Network.Adapter
{
    // What NetworkManager asks of the network library: start and end a session as host or client, spawn the local
    // user, send messages to all or to one connection; and the events it raises back.
    public interface IVRCNetManagerAdapter
    {
        void BeginSession(bool isHost, string address, GameObject userPrefab);
        void EndSession(bool isHost);
        void SpawnUser();
        void BroadcastMessage(Dictionary<string, byte[]> message);
        void TargetMessage(Dictionary<string, byte[]> message, int connId);
        void SendTerminationMessage();
        event OnDisconnectedFromServer DisconnectFromServerHandler;
        event OnConnectedToServer ConnectedToServerHandler;
        event OnUserAdded UserAddedHandler;
        event OnClientConnected ClientConnectedHandler;
        event OnBroadCastMessageReceived BroadcastMessageReceivedHandler;
    }
}
