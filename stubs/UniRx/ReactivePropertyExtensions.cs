// Stand-in for UniRx's Subscribe(Action) on a reactive property (UniRx's ObservableExtensions): chosen over
// System.Reactive's own where a file imports both System and UniRx.
using System;

namespace UniRx
{
    public static class ReactivePropertyExtensions
    {
        public static IDisposable Subscribe<T>(this ReactiveProperty<T> source, Action<T> onNext) => ObservableExtensions.Subscribe(source, onNext);
    }
}
