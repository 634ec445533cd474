// Stand-in for UniRx.CollectionAddEvent<T>: an item added to a ReactiveCollection, with its index.
namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }
        public T Value { get; }
    }
}
