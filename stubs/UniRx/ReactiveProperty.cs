// Stand-in for UniRx.ReactiveProperty<T>: a value that tells its subscribers its current value and each change
// (a value equal to the current one is no change). Handed on to System.Reactive's BehaviorSubject.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        private readonly BehaviorSubject<T> m_Subject;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue) => m_Subject = new BehaviorSubject<T>(initialValue);

        // A property that follows a source: it takes each value the source gives (ToReactiveProperty).
        public ReactiveProperty(IObservable<T> source) : this(source, default(T)) { }

        public ReactiveProperty(IObservable<T> source, T initialValue) : this(initialValue)
        {
            m_Source = source.Subscribe(x => Value = x);
        }

        private IDisposable m_Source;

        /// <summary>
        /// After Dispose, reading or subscribing throws here; UniRx's ReactiveProperty gives the
        /// last value or completes.
        /// </summary>
        public T Value
        {
            get => m_Subject.Value;
            set
            {
                if (m_Subject.IsDisposed || EqualityComparer<T>.Default.Equals(m_Subject.Value, value)) return;
                m_Subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) => m_Subject.Subscribe(observer);

        public void Dispose()
        {
            if (m_Subject.IsDisposed) return;
            m_Source?.Dispose();
            m_Subject.OnCompleted();
            m_Subject.Dispose();
        }

        public override string ToString() => Value == null ? "(null)" : Value.ToString();
    }
}
