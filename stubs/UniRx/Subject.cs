// Stand-in for UniRx.Subject<T>: handed on to System.Reactive's Subject.
using System;
using System.Reactive.Subjects;

namespace UniRx
{
    public class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> m_Subject = new System.Reactive.Subjects.Subject<T>();
        public bool HasObservers => m_Subject.HasObservers;
        public void OnNext(T value) => m_Subject.OnNext(value);
        public void OnError(Exception error) => m_Subject.OnError(error);
        public void OnCompleted() => m_Subject.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => m_Subject.Subscribe(observer);
        public void Dispose() => m_Subject.Dispose();
    }
}
