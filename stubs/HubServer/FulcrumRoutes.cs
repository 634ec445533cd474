// Stand-in for the Fulcrum portal's routes (TokenAuth, services/app, BCF 2.1) that the Fulcrum client calls.
namespace WelmeTor.HubServer
{
    public partial class HubServer
    {
        Reply RouteFulcrum(Request r)
        {
            return null;
        }
    }
}
