// Stand-in for UniRx.ReactiveCollection<T>: a list that tells its observers each item added or removed.
using System;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveCollection<T> : Collection<T>, IReadOnlyReactiveCollection<T>, IDisposable
    {
        public ReactiveCollection() { }

        public ReactiveCollection(System.Collections.Generic.IEnumerable<T> items) { foreach (var item in items) Items.Add(item); }

        private readonly Subject<CollectionAddEvent<T>> m_Add = new Subject<CollectionAddEvent<T>>();
        private readonly Subject<CollectionRemoveEvent<T>> m_Remove = new Subject<CollectionRemoveEvent<T>>();

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => m_Add;

        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => m_Remove;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            m_Add.OnNext(new CollectionAddEvent<T>(index, item));
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            m_Remove.OnNext(new CollectionRemoveEvent<T>(index, item));
        }

        public void Dispose()
        {
            m_Add.OnCompleted();
            m_Remove.OnCompleted();
        }
    }
}
