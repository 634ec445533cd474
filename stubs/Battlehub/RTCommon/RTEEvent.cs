// Stand-in for Battlehub's RTEEvent delegate.
namespace Battlehub.RTCommon
{
    public delegate void RTEEvent();
}
