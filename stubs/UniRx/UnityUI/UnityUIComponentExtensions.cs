// Stand-in for UniRx's UnityUIComponentExtensions: a UI control's events as observables.
using System;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => Rx.Create<Unit>(observer =>
        {
            UnityAction handler = () => observer.OnNext(Unit.Default);
            button.onClick.AddListener(handler);
            return System.Reactive.Disposables.Disposable.Create(() => button.onClick.RemoveListener(handler));
        });

        // The slider's value now, then each change.
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) => Rx.Create<float>(observer =>
        {
            observer.OnNext(slider.value);
            UnityAction<float> handler = observer.OnNext;
            slider.onValueChanged.AddListener(handler);
            return System.Reactive.Disposables.Disposable.Create(() => slider.onValueChanged.RemoveListener(handler));
        });
    }
}
