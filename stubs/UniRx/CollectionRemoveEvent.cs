// Stand-in for UniRx.CollectionRemoveEvent<T>: an item removed from a ReactiveCollection, with its former index.
namespace UniRx
{
    public struct CollectionRemoveEvent<T>
    {
        public CollectionRemoveEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }
        public T Value { get; }
    }
}
