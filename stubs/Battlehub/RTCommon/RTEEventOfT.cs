// Stand-in for Battlehub's RTEEvent<T> delegate.
namespace Battlehub.RTCommon
{
    public delegate void RTEEvent<T>(T arg);
}
