// Stand-in for Battlehub's PropertyChangedEventHandler<T>: a setting's change from an old to a new value.
namespace Battlehub.RTEditor
{
    public delegate void PropertyChangedEventHandler<T>(T oldValue, T newValue);
}
