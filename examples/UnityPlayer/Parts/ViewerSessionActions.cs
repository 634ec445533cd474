using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelmeTor.UGC;
using WelmeTor.UnityApp;
using NetworkManager = WelmeTor.UnityApp.Network.NetworkManager;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's actions in a multi-user session (--do=...; a host and a client, each its own player): the session's
    /// messages go through the network manager (Mirror), its UGC (chat messages) through UGCManager and the session's
    /// UGC server (the app's HttpClient on the session's server address):
    ///   wait-users:N     waits until N players are connected (the host counts itself; a client counts the users
    ///                    it sees) and N users are spawned,
    ///                    then prints each User with its name and position
    ///   wait-left:N      waits until N users are left (the other user has left), then prints them
    ///   chat:TEXT        sends a chat message, as UIChatsPage does
    ///   wait-chat:N      waits until N chat messages are shown, then prints them
    ///   end              the host ends the session: the clients are told to leave (SessionManager loads "3.Terminated")
    ///   wait-end         waits until the session has ended here, then prints the scene loaded
    /// </summary>
    public partial class ViewerPart
    {
        private readonly List<string> _chat = new List<string>();
        private bool _chatShown;

        private async Task DoSession(string[] action)
        {
            if (!_chatShown)
            {
                _chatShown = true;
                UGCManager.Instance.GetAddStream<ChatMessage>().Subscribe(new Observer<KeyValuePair<BaseProperties, ChatMessage>>(m => _chat.Add(m.Key.uid + ": " + m.Value.text)));
            }
            switch (action[0])
            {
                case "wait-users":
                    var wanted = int.Parse(action[1]);
                    while (Players() < wanted || Users().Count < wanted) await Task.Delay(10);
                    Console.WriteLine("[session] {0} players: {1}", Players(), NetworkServer.active ? "host with " + NetworkServer.connections.Count + " connections" : "client");
                    PrintUsers();
                    break;
                case "wait-left":
                    while (Users().Count > int.Parse(action[1])) await Task.Delay(10);
                    PrintUsers();
                    break;
                case "chat":
                    UGCManager.Instance.CreateOrUpdate(new ChatMessage(action[1]), null);
                    Console.WriteLine("[session] chat sent: {0}", action[1]);
                    break;
                case "wait-chat":
                    while (_chat.Count < int.Parse(action[1])) await Task.Delay(10);
                    Console.WriteLine("[session] chat: {0}", string.Join(" | ", _chat));
                    break;
                case "end":
                    NetworkManager.Instance.SendTerminationMessage();
                    await Task.Delay(500);
                    NetworkManager.Instance.EndSession();
                    Console.WriteLine("[session] ended by the host");
                    break;
                case "wait-end":
                    while (SceneManager.GetActiveScene().name != "3.Terminated") await Task.Delay(10);
                    Console.WriteLine("[session] terminated: scene '{0}' loaded", SceneManager.GetActiveScene().name);
                    break;
                case "move-user":
                case "wait-moved":
                    await DoUserSync(action);
                    break;
                case "wait-preview":
                    await WaitPreview(action[1]);
                    break;
                default:
                    if (!await DoFollow(action) && !await DoVoiceOrSync(action)) await DoUgc(action);
                    break;
            }
        }

        private static List<User> Users() => SessionManager.Instance.UserList.Where(u => u != null).ToList();

        private static void PrintUsers()
        {
            foreach (var user in Users())
                Console.WriteLine("[session] user '{0}'{1} at {2}", user.RxUserName.Value, user == User.LocalInstance ? " (local)" : "", user.RxKBCamPos.Value);
        }

        private static int Players() => NetworkServer.active ? NetworkServer.connections.Count : NetworkClient.isConnected ? Users().Count : 0;

        private class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _next;
            public Observer(Action<T> next) { _next = next; }
            public void OnNext(T value) => _next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
