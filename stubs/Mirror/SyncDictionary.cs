// Stand-in for Mirror's SyncDictionary: a SyncIDictionary over a Dictionary.
namespace Mirror
{
    public abstract class SyncDictionary<TKey, TValue> : SyncIDictionary<TKey, TValue> { }
}
