// Stand-in for UniRx.DictionaryRemoveEvent.
namespace UniRx
{
    public struct DictionaryRemoveEvent<TKey, TValue>
    {
        public TKey Key { get; }
        public TValue Value { get; }
        public DictionaryRemoveEvent(TKey key, TValue value) { Key = key; Value = value; }
    }
}
