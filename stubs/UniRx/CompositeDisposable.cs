// Stand-in for UniRx.CompositeDisposable: disposables held together; Clear disposes and removes them, Dispose also
// disposes what is added later. The work is System.Reactive's CompositeDisposable.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable m_Inner;

        public CompositeDisposable(params IDisposable[] disposables) =>
            m_Inner = new System.Reactive.Disposables.CompositeDisposable(disposables);

        public int Count => m_Inner.Count;
        public bool IsReadOnly => false;
        public bool IsDisposed => m_Inner.IsDisposed;

        public void Add(IDisposable item) => m_Inner.Add(item);
        public bool Remove(IDisposable item) => m_Inner.Remove(item);
        public void Clear() => m_Inner.Clear();
        public bool Contains(IDisposable item) => m_Inner.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => m_Inner.CopyTo(array, arrayIndex);
        public void Dispose() => m_Inner.Dispose();
        public IEnumerator<IDisposable> GetEnumerator() => m_Inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
