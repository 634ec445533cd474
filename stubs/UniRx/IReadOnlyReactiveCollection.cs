// Stand-in for UniRx.IReadOnlyReactiveCollection<T>: a collection whose additions and removals can be observed.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IReadOnlyReactiveCollection<T> : IEnumerable<T>
    {
        int Count { get; }

        IObservable<CollectionAddEvent<T>> ObserveAdd();

        IObservable<CollectionRemoveEvent<T>> ObserveRemove();
    }
}
