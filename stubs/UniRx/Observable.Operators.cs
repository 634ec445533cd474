// Stand-in for more of UniRx.Observable: the frame streams of the player loop (EveryUpdate, EveryLateUpdate) and the
// operators the Unity app (005) calls, handed on to System.Reactive.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // The frame count, once per frame after the scripts' Update (the player loop's Updated event). As UniRx's
        // dispatcher does, an exception thrown by a subscriber is logged and ends that stream, not the frame.
        public static IObservable<long> EveryUpdate() => Rx.Create<long>(observer =>
        {
            Action tick = null;
            tick = () =>
            {
                try { observer.OnNext(Time.frameCount); }
                catch (Exception e) { PlayerLoop.Updated -= tick; Debug.LogException(e); }
            };
            PlayerLoop.Updated += tick;
            return Disposable.Create(() => PlayerLoop.Updated -= tick);
        });

        public static IObservable<long> EveryLateUpdate() => EveryUpdate();

        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Empty<T>() => Rx.Empty<T>();

        public static IObservable<TR> CombineLatest<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
            => Rx.CombineLatest(left, right, selector);
        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources) => Rx.CombineLatest(sources);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<TA> Scan<T, TA>(this IObservable<T> source, TA seed, Func<TA, T, TA> accumulator) => Rx.Scan(source, seed, accumulator);
        public static IObservable<T> Concat<T>(this IObservable<T> first, IObservable<T> second) => Rx.Concat(first, second);
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => Rx.Switch(sources);

        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source) => Rx.Create<Pair<T>>(observer =>
        {
            var hasPrevious = false;
            var previous = default(T);
            return source.Subscribe(x =>
            {
                if (hasPrevious) observer.OnNext(new Pair<T>(previous, x));
                previous = x;
                hasPrevious = true;
            }, observer.OnError, observer.OnCompleted);
        });

        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe) => Rx.Defer(() =>
        {
            onSubscribe();
            return source;
        });

        // A ReactiveProperty's subscription without the current value: only the changes.
        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this ReactiveProperty<T> source) => Rx.Skip(source, 1);

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source) => new ReactiveProperty<T>(source);
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source, T initialValue) => new ReactiveProperty<T>(source, initialValue);

        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, TR>(this IObservable<T1> first, IObservable<T2> second, IObservable<T3> third, IObservable<T4> fourth, Func<T1, T2, T3, T4, TR> selector)
            => Rx.CombineLatest(first, second, third, fourth, selector);
        public static IObservable<TR> WithLatestFrom<TL, TRight, TR>(this IObservable<TL> left, IObservable<TRight> right, Func<TL, TRight, TR> selector)
            => Rx.WithLatestFrom(left, right, selector);
        public static IObservable<T> Scan<T>(this IObservable<T> source, Func<T, T, T> accumulator) => Rx.Scan(source, accumulator);
        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector) => Rx.DistinctUntilChanged(source, keySelector);
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);
    }
}
