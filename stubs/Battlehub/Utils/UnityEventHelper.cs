// Stand-in for Battlehub's UnityEventHelper: adds a listener to an event that a selector picks from a component.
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
    }
}
