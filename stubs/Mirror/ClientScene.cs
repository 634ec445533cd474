// Stand-in for Mirror's ClientScene: asks the server for this client's player object.
namespace Mirror
{
    public static class ClientScene
    {
        public static bool AddPlayer()
        {
            if (!NetworkClient.isConnected) return false;
            NetworkClient.Send(new AddPlayerMessage());
            return true;
        }
    }
}
