// Stand-in for UniRx.Pair<T>: a value and the one before it (Pairwise).
namespace UniRx
{
    public struct Pair<T>
    {
        public T Previous { get; }
        public T Current { get; }
        public Pair(T previous, T current) { Previous = previous; Current = current; }
    }
}
