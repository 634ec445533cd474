// Stand-in for UniRx.CompositeDisposable: disposables held together; Clear disposes and removes them. The work is
// System.Reactive's CompositeDisposable.
using System;

namespace UniRx
{
    public sealed class CompositeDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable m_Inner = new System.Reactive.Disposables.CompositeDisposable();

        public void Add(IDisposable item) => m_Inner.Add(item);
        public void Clear() => m_Inner.Clear();
        public void Dispose() => m_Inner.Dispose();
    }
}
