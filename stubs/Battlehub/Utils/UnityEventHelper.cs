// Stand-in for Battlehub's UnityEventHelper: adds or removes a listener of an event that a selector picks from a component.
using System;
using UnityEngine.Events;

namespace Battlehub.Utils
{
    public static class UnityEventHelper
    {
        public static void AddListener<T, TArg>(this T target, Func<T, UnityEvent<TArg>> getEvent, UnityAction<TArg> action)
        {
            if (target != null) getEvent(target).AddListener(action);
        }

        public static void RemoveListener<T, TArg>(this T target, Func<T, UnityEvent<TArg>> getEvent, UnityAction<TArg> action)
        {
            if (target != null) getEvent(target).RemoveListener(action);
        }
    }
}
