// Stand-in for UniRx.ReplaySubject<T>: handed on to System.Reactive's ReplaySubject.
using System;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReplaySubject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.ReplaySubject<T> m_Subject = new System.Reactive.Subjects.ReplaySubject<T>();
        public void OnNext(T value) => m_Subject.OnNext(value);
        public void OnError(Exception error) => m_Subject.OnError(error);
        public void OnCompleted() => m_Subject.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => m_Subject.Subscribe(observer);
        public void Dispose() => m_Subject.Dispose();
    }
}
