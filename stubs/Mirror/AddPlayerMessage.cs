// Stand-in for Mirror's AddPlayerMessage: a client asks the server for its player object.
namespace Mirror
{
    public class AddPlayerMessage : MessageBase { }
}
